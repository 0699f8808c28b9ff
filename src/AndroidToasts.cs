/*
 * Shows an Android toast from Unity. makeText caches the current activity, stores the text and
 * duration in static fields, and posts makeToastInUIThreat to the UI thread. That method reads
 * those fields to build and show the toast.
 */
using UnityEngine;
public class AndroidToasts
{
    static AndroidJavaObject activity;
    static string lastString;
    static int lastDuration;
 
   public static void makeText(string text, int duration)
    {
      using ( var androidToastClass = new AndroidJavaClass( "android.widget.Toast" )) {
         using( var unityPlayer = new AndroidJavaClass( "com.unity3d.player.UnityPlayer" )) {
            if(activity == null)
               activity = unityPlayer.GetStatic<AndroidJavaObject>( "currentActivity" );
            // The runnable takes no arguments, so the values travel through statics. A second call
            // made before the runnable runs overwrites them.
            lastString = text;
            lastDuration = duration;
            activity.Call( "runOnUiThread", new AndroidJavaRunnable( makeToastInUIThreat ));
         }
      }
    }

    static void makeToastInUIThreat ()
    {
        var context = activity.Call<AndroidJavaObject>("getApplicationContext");
        var toastClass = new AndroidJavaClass("android.widget.Toast");
        var javaString = new AndroidJavaObject("java.lang.String", lastString);
        AndroidJavaObject toast = toastClass.CallStatic<AndroidJavaObject>("makeText", context, 
                                          javaString, lastDuration);
        toast.Call("show");
    }
}
