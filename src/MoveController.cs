/*
 * Turns one- and two-finger touches into pan, pinch-scale and twist-rotation of a target
 * RectTransform. Each frame, updateInput measures the gesture against a start state and produces
 * offset, scale and zangle. The three update methods then apply those values to the target's
 * position, scale and rotation as captured at the start of the gesture. The invalidate methods
 * clear the values and re-capture the target's pose, so a new gesture never makes the target jump.
 * An optional CanvasGroup stops blocking raycasts once a swipe has travelled far enough, and
 * events fire when the finger count changes and when all touches end.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

//
// 機能：ズームスワイプを担う
//
public class MoveController : MonoBehaviour {
    public RectTransform hitArea;
    private int touchCount = 0;
    private Vector2 offset = Vector2.zero;
    private Vector2 startPosition = Vector2.zero;
    private Vector2 startScaleOffset = Vector2.zero;
    private float scale = 1;
    private Vector2 rotationVector = Vector2.up;
    private Vector2 startRotationVector = Vector2.up;
    private Vector2 startTargetPosition = Vector2.zero;
    private Vector3 startTargetScale = Vector3.one;
    private Vector3 startTargetRotation = Vector3.up;
    public RectTransform target;
    private float startDistance;
    private float zangle = 0;
    public bool freezPosition = false;
    public bool freezScale = false;
    public bool freezRotation = false;
    public float screenScale = 1.0f;
    public float canvasHeight = 1334f;
    private float currentDistance = 0f;
    public float totalDistanceToLock = 5f;
    private Vector2 lastOffset;
    public CanvasGroup lockCanvasGroup = null;
    public UnityEvent OnInputDetected = null;
    public UnityEvent OnInputLost = null;

    // Use this for initialization
    void Start() {
        // This replaces any value set in the Inspector. With canvasHeight 1334 on a
        // 2668-pixel-tall screen, screenScale is 0.5, so a 100-pixel drag moves the target 50
        // canvas units.
        screenScale = canvasHeight / Screen.height;
    }

    // Update is called once per frame
    void Update() {
        // Input is read first so that the three apply steps use this frame's offset, scale and
        // zangle.
        updateInput();
        updateTargetPosition();
        updateTargetScale();
        updateTargetRotation();
    }

    public bool hitTest(Vector2 hit) {
        // With no hitArea set, every screen point counts as a hit.
        if (hitArea == null) {
            return true;
        }
        return RectTransformUtility.RectangleContainsScreenPoint(hitArea, hit);
    }

    public void reset() {
        if (target != null) {
            // The z value becomes the absolute value of the parent's local z, not zero.
            target.anchoredPosition3D = new Vector3(0, 0, Mathf.Abs(target.parent.localPosition.z));
            target.localRotation = Quaternion.identity;
            target.localScale = Vector3.one;
        }
        // The target's pose is re-captured after the reset, so later gestures build on the
        // identity pose.
        invalidateOffset();
        invalidateScale();
        invalidateRotation();
    }

    public void invalidateOffset() {
        offset = Vector2.zero;
        startPosition = Vector2.zero;
        if (target != null) {
            startTargetPosition = target.anchoredPosition;
        }
    }

    public void invalidateScale() {
        // zangle is cleared here rather than in invalidateRotation, and it feeds both the rotation
        // of the target and the pivot term of its position.
        zangle = 0;
        startDistance = 0;
        startScaleOffset = Vector2.zero;
        scale = 1;
        if (target != null) {
            startTargetScale = target.transform.localScale;
        }
    }

    public void invalidateRotation() {
        rotationVector = Vector2.up;
        startRotationVector = Vector2.up;
        if (target != null) {
            startTargetRotation = target.localRotation.eulerAngles;
        }
    }

    //
    // 機能：入力を解析する
    //
    public void updateInput() {
        if (Input.touchCount > 0) {

            //ヒットエリアタッチ検証
            if (hitArea != null) {
                // If the touch point, or the midpoint of the first two fingers, falls outside
                // hitArea, the whole frame is skipped. The previous offset, scale and angle stay
                // applied to the target.
                if (Input.touchCount > 1) {
                    if (!hitTest((Input.GetTouch(0).position + Input.GetTouch(1).position) * 0.5f)) {
                        return;
                    }
                }
                else {
                    if (!hitTest(Input.GetTouch(0).position)) {
                        return;
                    }

                }
            }
            //タッチ更新検出
            if (touchCount != Input.touchCount) {
                if (OnInputDetected != null) {
                    OnInputDetected.Invoke();
                }
                invalidateOffset();
                invalidateScale();
                invalidateRotation();
                touchCount = Input.touchCount;
                //1本指と2本指で開始位置を変える
                if (Input.touchCount > 1) {
                    Vector2 screenPoint = (Input.GetTouch(0).position + Input.GetTouch(1).position) * 0.5f;
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(
                        (RectTransform)target.transform.parent,
                        screenPoint,
                        null,
                        out startScaleOffset);
                    // This is the pinch midpoint relative to the target, in parent space. It is
                    // the pivot that scaling and twisting turn around.
                    startScaleOffset -= target.anchoredPosition;
                    startRotationVector = (Input.GetTouch(0).position - Input.GetTouch(1).position).normalized;
                    startPosition = (Input.GetTouch(0).position + Input.GetTouch(1).position) * 0.5f;
                    startDistance = Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);
                }
                else {
                    startPosition = Input.GetTouch(0).position;
                    invalidateScale();
                }
            }
            //入力値を求める
            if (Input.touchCount > 1) {
                offset = (Input.GetTouch(0).position + Input.GetTouch(1).position) * 0.5f - startPosition;
                // The ratio is taken against the start distance. Fingers 200 px apart at the start
                // and 300 px now give a scale of 1.5.
                scale = Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position) / startDistance;
                rotationVector = (Input.GetTouch(0).position - Input.GetTouch(1).position).normalized;
                zangle = Vector2.Angle(startRotationVector, rotationVector);
                // Vector2.Angle is unsigned (0 to 180), so the sign comes from the z of the two
                // vectors' cross product, which does not wrap at 180 degrees as headings do.
                zangle *= startRotationVector.x * rotationVector.y - startRotationVector.y * rotationVector.x < 0 ? -1 : 1;
            }
            else {
                offset = Input.GetTouch(0).position - startPosition;
            }

            //ロックCanvasGroupがある場合、スワイプが一定距離に達したらロックを外す
            if (lockCanvasGroup != null) {
                // This sums the path length of the offset, not the straight-line distance, so a
                // back-and-forth drag also counts toward unlocking.
                currentDistance += (offset - lastOffset).magnitude;
                lastOffset = offset;
                if (currentDistance > totalDistanceToLock) {
                    lockCanvasGroup.blocksRaycasts = false;
                }
            }
        }
        else if (touchCount > 0) {
            if (lockCanvasGroup != null) {
                lockCanvasGroup.blocksRaycasts = true;
            }
            currentDistance = 0;
            lastOffset = Vector2.zero;
            touchCount = 0;
            invalidateOffset();
            invalidateScale();
            invalidateRotation();
            if (OnInputLost != null) {
                OnInputLost.Invoke();
            }
        }
    }

    //
    // 機能：位置を変更する
    //
    public void updateTargetPosition() {
        if (target != null) {
            // The pivot is copied to a Vector3 so that a Quaternion can rotate it.
            Vector3 scaleOffset = startScaleOffset;
            // The result is the start position plus pan, plus a scale term, plus a rotation term,
            // and each frozen term is zero. With pivot (100,0), the scale term at scale 2 is
            // (-100,0), which keeps the pinch point fixed on screen. The rotation term is the
            // pivot minus the rotated pivot.
            target.anchoredPosition = startTargetPosition +
                (!freezPosition ? offset * screenScale : Vector2.zero) +
              (!freezScale ? (1 - scale) * startScaleOffset * screenScale : Vector2.zero) +
              (!freezRotation ? (Vector2)(scaleOffset - Quaternion.Euler(0, 0, zangle) * scaleOffset) * screenScale : Vector2.zero);
        }
    }

    //
    // 機能：スケールを変更する
    //
    public void updateTargetScale() {
        if (target != null) {
            // Scale multiplies the captured start scale, so it compounds per gesture rather than
            // per frame.
            target.transform.localScale = startTargetScale * scale;
        }
    }

    //
    // 機能：回転を変更する
    //
    public void updateTargetRotation() {
        if (target != null) {
            // The twist is applied after the start rotation, so it turns the target about its
            // local z axis.
            target.localRotation = Quaternion.Euler(startTargetRotation) * Quaternion.Euler(new Vector3(0, 0, zangle));
        }
    }

    public void resetRotation() {
        if (target != null) {
            // This sets the world rotation, whereas reset sets the local rotation.
            target.rotation = Quaternion.identity;
        }
    }
}
