using UnityEngine;

/// <summary>
/// A vote finger flying to the pin: plays animationName on the pin's animator from its start, and
/// removes itself after its one-second flight.
/// </summary>
public class VoteFingerController : MonoBehaviour
{
    public string animationName;
    public Animator animator;

    void Start()
    {
        if (animator != null)
        {
            animator.Play(animationName, 0, 0);
        }
        Destroy(gameObject, 1f);
    }
}
