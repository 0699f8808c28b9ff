/*
 * Shows and hides a UI screen through two named Animator states, with events at the start and
 * after invokeDelay at the end. show activates the object, plays or cross-fades the first state
 * and can raise the screen to maxZIndex among its siblings. hide cross-fades to the second state
 * and later deactivates the object in hideComplete. Both cancel any pending completion call, so a
 * quick show after hide is not switched off by the earlier hide.
 */
using UnityEngine;
using UnityEngine.Events;

public class ScreenAnimatorController : MonoBehaviour
{
	private bool _inited = false;
	[HideInInspector]
	public Animator animator;
	public UnityEvent OnShowStart;
	public UnityEvent OnShowEnd;
	public UnityEvent OnHideStart;
	public UnityEvent OnHideEnd;
    public float fadeDuration = 0.1f;
    public float invokeDelay = 0.5f;
    public bool useZIndex = true;
    public int maxZIndex = 6;

    /// <summary>
    /// Index 0 is the show state and index 1 the hide state.
    /// </summary>
    public string[] animationNames = new string[]{"show", "hide"};

	void Start()
	{
        init();
	}

    [ContextMenu("init")]
	void init()
	{
		if (animator == null)
        {
            animator = GetComponent<Animator>();
        }
        _inited = true;
	}

	public void show()
    {
        if (!_inited)
        {
            init();
        }
        CancelInvoke("showComplete");
        CancelInvoke("hideComplete");
        // An inactive object is switched on and plays the show state from the start. No cross-fade
        // is used.
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
            animator.Play(animationNames[0]);
        }
        else
        {
            updateState(true);
        }
        if (useZIndex)
        {
            transform.SetSiblingIndex(maxZIndex);
        }
        Invoke("showComplete", invokeDelay);
        if (OnShowStart != null)
        {
            OnShowStart.Invoke();
        }
	}
    public void setZIndexBehind(Transform obj)
    {
        // Takes the index just before obj, clamped at 0.
        transform.SetSiblingIndex(Mathf.Max(0, obj.GetSiblingIndex() - 1));
    }
    public void setZIndexInfront(Transform obj)
    {
        transform.SetSiblingIndex(Mathf.Max(0, obj.GetSiblingIndex()));
    }
    public void setZIndex(int index)
    {
        transform.SetSiblingIndex(index);
    }
	public void hide()
    {
        if(!_inited)
        {
            init();
        }
        updateState(false);
        CancelInvoke("showComplete");
        CancelInvoke("hideComplete");
        Invoke("hideComplete", invokeDelay);
        if (OnHideStart != null)
        {
            OnHideStart.Invoke();
        }
	}
	public void showComplete()
    {
		showComplete(true);
	}
	public void showComplete(bool invokeEvent)
    {
		if (invokeEvent && OnShowEnd != null)
        {
			OnShowEnd.Invoke();
		}
	}
	public void hideComplete()
    {
		hideComplete(true);
	}
	/// <summary>
	/// Deactivates the object before raising OnHideEnd.
	/// </summary>
	public void hideComplete(bool invokeEvent)
    {
		gameObject.SetActive(false);
		if (invokeEvent && OnHideEnd != null)
        {
			OnHideEnd.Invoke();
		}
	}

	/// <summary>
	/// Cross-fades over fadeDuration when active in the hierarchy. Otherwise it jumps to the end of
	/// the state (normalized time 1) and evaluates the animator at once, since an inactive object
	/// cannot play the fade.
	/// </summary>
	private void updateState(bool value)
	{
		if (value)
        {
            if (gameObject.activeInHierarchy)
            {
                animator.CrossFadeInFixedTime(animationNames[0], fadeDuration);
            }
            else
            {
                animator.Play(animationNames[0], 0, 1);
                animator.Update(-1);
            }
        }
		else
        {
            if (gameObject.activeInHierarchy)
            {
                animator.CrossFadeInFixedTime(animationNames[1], fadeDuration);
            }
            else
            {
                animator.Play(animationNames[1], 0, 1);
                animator.Update(-1);
            }
        }
	}
}
