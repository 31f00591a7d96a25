// Stand-in for the Android device behind AndroidJavaClass and AndroidJavaObject: the current
// activity, intents (actions, extras, type, package, chooser), Uri.parse, FileProvider.getUriForFile
// (content:// URIs), java.io.File, the package manager (a launch intent only for installed
// packages: the host's list) and runtime permissions (granted; from API 23 on, as Android's). startActivity prints the intent as
// "intent: ..." and checks that a streamed file exists.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class AndroidDevice
    {
        /// <summary>The packages installed on the device, set by the host.</summary>
        public static readonly HashSet<string> InstalledPackages = new HashSet<string>();
        internal static readonly AndroidJavaObject activity = new AndroidJavaObject("android.app.Activity");
        internal static readonly Dictionary<string, string> contentFiles = new Dictionary<string, string>();
        internal static int ApiLevel => int.Parse(SystemInfo.operatingSystem.Substring(SystemInfo.operatingSystem.IndexOf("API-") + 4));
    }

    public class AndroidJavaObject
    {
        internal readonly string className;
        internal string value;
        internal readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            if (className == "java.io.File")
                value = args[0] is AndroidJavaObject parent ? Path.Combine(parent.value, (string)args[1]) : Path.Combine((string)args[0], (string)args[1]);
        }

        public void Call(string methodName, params object[] args) => Invoke(methodName, args);
        public T Call<T>(string methodName, params object[] args) => (T)Invoke(methodName, args);

        object Invoke(string method, object[] args)
        {
            switch (className + "." + method)
            {
                case "android.content.Intent.setAction": extras["action"] = args[0]; return this;
                case "android.content.Intent.setType": extras["type"] = args[0]; return this;
                case "android.content.Intent.setPackage": extras["package"] = args[0]; return this;
                case "android.content.Intent.setFlags": extras["flags"] = args[0]; return this;
                case "android.content.Intent.putExtra": extras[(string)args[0]] = args[1]; return this;
                case "android.app.Activity.getPackageManager": return new AndroidJavaObject("android.content.pm.PackageManager");
                // Every permission reads as granted (0, PERMISSION_GRANTED); on a device the call
                // gives -1 until the user allows it.
                case "android.app.Activity.checkSelfPermission" when AndroidDevice.ApiLevel >= 23: return 0;
                // Nothing is launched and no ActivityNotFoundException is thrown; Android throws
                // that when no activity matches the intent.
                case "android.app.Activity.startActivity": StartActivity((AndroidJavaObject)args[0]); return null;
                case "android.content.pm.PackageManager.getLaunchIntentForPackage":
                    if (!AndroidDevice.InstalledPackages.Contains((string)args[0])) return null;
                    var launch = new AndroidJavaObject("android.content.Intent");
                    // Only the package is set; Android's launch intent also has action MAIN,
                    // category LAUNCHER and the launcher activity as its component.
                    launch.extras["package"] = args[0];
                    return launch;
                case "android.net.Uri.toString": return value;
            }
            throw new InvalidOperationException("Android stand-in: no method " + className + "." + method);
        }

        static void StartActivity(AndroidJavaObject intent)
        {
            string line = "intent:";
            if (Equals(intent.extras.GetValueOrDefault("action"), "android.intent.action.CHOOSER"))
            {
                line += " chooser \"" + intent.extras["android.intent.extra.TITLE"] + "\"";
                intent = (AndroidJavaObject)intent.extras["android.intent.extra.INTENT"];
            }
            foreach (string key in new[] { "action", "type", "package" })
                if (intent.extras.TryGetValue(key, out object v)) line += " " + key + "=" + v;
            if (intent.extras.TryGetValue("android.intent.extra.TEXT", out object text)) line += " text=\"" + text + "\"";
            if (intent.extras.TryGetValue("android.intent.extra.STREAM", out object stream))
            {
                string uri = ((AndroidJavaObject)stream).value;
                string file = uri.StartsWith("file://") ? uri.Substring(7) : AndroidDevice.contentFiles.GetValueOrDefault(uri);
                line += " stream=" + uri;
                // A missing streamed file throws here; Android's startActivity does not check that
                // the file behind a stream URI exists.
                if (file == null || !File.Exists(file)) throw new FileNotFoundException("Android stand-in: streamed file missing", uri);
                line += " file=" + file;
            }
            Console.WriteLine(line);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }

        public T GetStatic<T>(string fieldName)
        {
            switch (className + "." + fieldName)
            {
                case "com.unity3d.player.UnityPlayer.currentActivity": return (T)(object)AndroidDevice.activity;
                case "android.content.Intent.ACTION_SEND": return (T)(object)"android.intent.action.SEND";
                case "android.content.Intent.EXTRA_STREAM": return (T)(object)"android.intent.extra.STREAM";
                case "android.content.Intent.EXTRA_TEXT": return (T)(object)"android.intent.extra.TEXT";
            }
            throw new InvalidOperationException("Android stand-in: no field " + className + "." + fieldName);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            switch (className + "." + methodName)
            {
                case "android.content.Intent.createChooser":
                    var chooser = new AndroidJavaObject("android.content.Intent");
                    chooser.extras["action"] = "android.intent.action.CHOOSER";
                    chooser.extras["android.intent.extra.INTENT"] = args[0];
                    chooser.extras["android.intent.extra.TITLE"] = args[1];
                    return (T)(object)chooser;
                case "android.net.Uri.parse":
                    return (T)(object)new AndroidJavaObject("android.net.Uri") { value = (string)args[0] };
                case "android.support.v4.content.FileProvider.getUriForFile":
                    string path = ((AndroidJavaObject)args[2]).value;
                    // The URI path is the file's path below persistentDataPath; FileProvider
                    // builds it from the name and root declared in its paths XML and throws for a
                    // file outside them.
                    string relative = Path.GetRelativePath(Application.persistentDataPath, path).Replace('\\', '/');
                    string uri = "content://" + args[1] + "/" + relative;
                    AndroidDevice.contentFiles[uri] = path;
                    return (T)(object)new AndroidJavaObject("android.net.Uri") { value = uri };
            }
            throw new InvalidOperationException("Android stand-in: no static method " + className + "." + methodName);
        }
    }
}
