/*
 * openUrl ignores its url argument and always returns false.
 */
using UnityEngine;

public class RunExtAppPluginIOS : MonoBehaviour
{
    public static bool openUrl(string url)
    {
        return false;
    }
}
