// Stands in for the NativeShare plugin (the phone's share sheet): it logs what would be shared.
using UnityEngine;

public static class NativeShare
{
    public static void Share(string body, string filePath, string url, string subject, string mimeType)
    {
        Debug.Log("NativeShare: share sheet with body \"" + body + "\", file \"" + filePath + "\", url \"" + url
            + "\", subject \"" + subject + "\", mime type \"" + mimeType + "\"");
    }
}
