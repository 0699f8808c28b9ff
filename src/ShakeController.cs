using UnityEngine;

/// <summary>
/// Remembers which side the last vibes went to: true for Donald, false for Hillary.
/// </summary>
public class ShakeController : MonoBehaviour
{
    public bool trump;
}
