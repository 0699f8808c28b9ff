// Stands in for Unity's UI (UnityEngine.UI, UIBehaviour in UnityEngine.EventSystems, CanvasGroup
// and Sprite): the components keep their values so the scripts and the host can read them; nothing
// is drawn.
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }

    // Tells whether a finger is on a UI element: an active graphic under it whose canvas groups
    // let raycasts through.
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; private set; }

        void OnEnable() { current = this; }

        public bool IsPointerOverGameObject(int pointerId)
        {
            Touch touch = EngineHost.touches.Find(t => t.fingerId == pointerId);
            foreach (MonoBehaviour mb in EngineHost.behaviours)
            {
                var g = mb as UI.Graphic;
                if (g != null && !g.destroyed && g.isActiveAndEnabled && g.raycastTarget && g.rectTransform != null
                    && RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, touch.position) && Raycastable(g.transform)) return true;
            }
            return false;
        }

        static bool Raycastable(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                // Unity also stops climbing at a group with ignoreParentGroups set; this stub has
                // no such flag and checks every ancestor.
                if (group != null && !group.blocksRaycasts) return false;
            }
            return true;
        }
    }
}

namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
        public bool blocksRaycasts { get; set; } = true;
        public bool interactable { get; set; } = true;
    }

    // Blank placeholder art.
    public class Sprite : Object
    {
        public Sprite() { }
        public Sprite(string name) { this.name = name; }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;

    public class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public bool raycastTarget { get; set; } = true;
    }

    public class Image : Graphic
    {
        float _fillAmount = 1;
        public Sprite sprite { get; set; }
        public float fillAmount { get { return _fillAmount; } set { _fillAmount = Mathf.Clamp01(value); } }
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
            internal Button owner;
        }

        ButtonClickedEvent m_OnClick;

        // A copied button (Instantiate) gets its own event, holding the listeners the original had.
        public ButtonClickedEvent onClick
        {
            get
            {
                if (m_OnClick == null || !ReferenceEquals(m_OnClick.owner, this))
                {
                    var own = new ButtonClickedEvent { owner = this };
                    if (m_OnClick != null) m_OnClick.CopyListenersTo(own);
                    m_OnClick = own;
                }
                return m_OnClick;
            }
            set
            {
                m_OnClick = value;
                if (value != null) value.owner = this;
            }
        }
    }

    // Like Unity's, the value stays within minValue..maxValue, also when either bound changes.
    public class Slider : Selectable
    {
        float _min = 0, _max = 1, _value = 0;

        public float minValue { get { return _min; } set { _min = value; this.value = _value; } }
        public float maxValue { get { return _max; } set { _max = value; this.value = _value; } }
        public float value { get { return _value; } set { _value = Mathf.Clamp(value, _min, _max); } }
    }

    // Turning a toggle of a group on turns the group's other toggles off.
    public class ToggleGroup : UIBehaviour
    {
        internal readonly System.Collections.Generic.List<Toggle> toggles = new System.Collections.Generic.List<Toggle>();
    }

    public class Toggle : Selectable
    {
        bool _isOn;
        ToggleGroup _group;

        public ToggleGroup group
        {
            get { return _group; }
            set
            {
                if (_group != null) _group.toggles.Remove(this);
                _group = value;
                if (_group != null) _group.toggles.Add(this);
                isOn = _isOn;
            }
        }

        public bool isOn
        {
            get { return _isOn; }
            set
            {
                // Turning the last toggle of a group off is allowed here and no event fires; Unity
                // keeps it on unless the group has allowSwitchOff, and it invokes onValueChanged.
                _isOn = value;
                if (value && _group != null)
                    foreach (Toggle other in _group.toggles)
                        if (!ReferenceEquals(other, this)) other._isOn = false;
            }
        }
    }

    public class InputField : Selectable
    {
        public string text { get; set; } = "";
    }
}
