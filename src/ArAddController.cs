/*
 * Spins this object around Z to follow the target's forward direction, smoothed over frames. Fades
 * a canvas group as that forward turns away from world forward.
 */
using UnityEngine;

public class ArAddController : MonoBehaviour {
    public Transform target;
    public CanvasGroup fadeGroup;

    float angleLast;

    void Start () {
        
    }
	
	// Update is called once per frame
	void Update () {
        var angle = Mathf.Atan2(target.forward.y, target.forward.x) * Mathf.Rad2Deg;
        // For example, last 170 and new -175 differ by 345, so last becomes -190 and the lerp
        // turns the short way.
        if (Mathf.Abs(angleLast - angle) > 270) {
            angleLast += angleLast < 0 ? 360 : -360;
        }

        var targetDirection = target.forward - Vector3.forward;
        // Alpha is 0 up to a length of 0.45 and 1 from 1.05.
        fadeGroup.alpha = Mathf.Clamp01( targetDirection.magnitude / 0.6f - 0.75f );

        angle = Mathf.Lerp(angleLast, angle, 0.2f);
        angleLast = angle;
        transform.localRotation = Quaternion.Euler(0, 0, angle + 180);
	}
}
