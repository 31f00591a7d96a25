using UnityEngine;

/// <summary>
/// The app's folders on the device: internal and external storage, and the folder the drawings are
/// saved in. Unity's persistentDataPath is the app's external files folder on Android, which is
/// where drawings are saved and shared from.
/// </summary>
public static class MonkeysPath
{
    public static string InternalPath
    {
        get { return Application.persistentDataPath; }
    }

    public static string ExternalPath
    {
        get { return Application.persistentDataPath; }
    }

    public static string SavingDataPath
    {
        get { return Application.persistentDataPath; }
    }
}
