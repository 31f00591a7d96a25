using System;
using UnityEngine;

/// <summary>
/// Android runtime permissions: GrantPermission checks the permission with the current activity and
/// answers through PermissionRequestCallback.
/// </summary>
public static class PermissionManager
{
    public enum AndroidPermission
    {
        WRITE_EXTERNAL_STORAGE,
        READ_EXTERNAL_STORAGE
    }

    private const int PERMISSION_GRANTED = 0;

    public static Action<bool> PermissionRequestCallback;

    public static void GrantPermission(AndroidPermission permission)
    {
        AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
        bool granted = activity.Call<int>("checkSelfPermission", "android.permission." + permission) == PERMISSION_GRANTED;
        Debug.Log("Unitytest: permission " + permission + (granted ? " granted" : " denied"));
        if (PermissionRequestCallback != null)
        {
            PermissionRequestCallback(granted);
        }
    }
}
