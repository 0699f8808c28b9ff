using UnityEngine;

/// <summary>
/// One edge or line piece of a route; hiding plays its "hide" state, or deactivates it when it has
/// no Animator.
/// </summary>
public class LineAnimator : MonoBehaviour
{
    public void hide()
    {
        Animator animator = GetComponent<Animator>();
        if (animator != null)
        {
            animator.Play("hide");
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}
