/*
 * Watches the public flag each frame. When it differs from the private copy, fires
 * OnAnimationEvent and then OnOn or OnOff.
 */
using UnityEngine;
using UnityEngine.Events;

public class AnimatorEventHandler : MonoBehaviour {
    public bool flag = false;
    private bool _flag = false;

    public UnityEvent OnAnimationEvent;
    public UnityEvent OnOn;
    public UnityEvent OnOff;

    void Update() {
        // _flag starts false, so the first change fires only when flag becomes true. Setting flag
        // and restoring it before the next Update fires nothing.
        if (this._flag != this.flag) {
            this._flag = this.flag;
            this.invokeEvent();

            if (this.flag) {
                this.invokeEventOn();
            } else {
                this.invokeEventOff();
            }
        }
    }

    public void invokeEvent() {
        if (this.OnAnimationEvent != null)
            this.OnAnimationEvent.Invoke();
    }

    public void invokeEventOn() {
        if (this.OnOn != null)
            this.OnOn.Invoke();
    }

    public void invokeEventOff() {
        if (this.OnOff != null)
            this.OnOff.Invoke();
    }
}
