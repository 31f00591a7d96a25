using System;
using UnityEngine;

/// <summary>
/// Android runtime permissions: GrantPermission checks the permission with the current activity
/// (from API 23 on; below, it is granted) and answers through PermissionRequestCallback.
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

    /// <summary>Runtime permissions exist from API 23 on; below, the manifest's are granted at install.</summary>
    private const int RUNTIME_PERMISSIONS_API = 23;

    public static void GrantPermission(AndroidPermission permission)
    {
        bool granted = true;
        if (Sharing.AndroidVersionCode() >= RUNTIME_PERMISSIONS_API)
        {
            AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
            granted = activity.Call<int>("checkSelfPermission", "android.permission." + permission) == PERMISSION_GRANTED;
        }
        Debug.Log("Unitytest: permission " + permission + (granted ? " granted" : " denied"));
        if (PermissionRequestCallback != null)
        {
            PermissionRequestCallback(granted);
        }
    }
}
