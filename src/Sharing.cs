using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;

/// <summary>
/// This is an extension to the Android native sharing function, which adds some options.
/// </summary>	
public static class Sharing {
	static int fileNumber = 0;
	//a dictionary of the app package names to be accesible
	public static Dictionary<sharingMethods, string> Packagenames{ get { return packagenames; } }
	static Dictionary<sharingMethods, string> packagenames = new Dictionary<sharingMethods, string> ();
	static string tempSharePath;
	static string oldExtension;

	//some java interface elements
	static AndroidJavaClass unity;
	static AndroidJavaObject currentActivity;
	static AndroidJavaClass intentClass;
	static AndroidJavaClass uriClass;
	static AndroidJavaClass fileProviderClass;
	static AndroidJavaClass buildVersion;

	/// <summary>
	/// Initialize the sharing class
	/// </summary>
	public static void Initialize(){
		#if UNITY_ANDROID && !UNITY_EDITOR
		packagenames.Add (sharingMethods.Facebook, "com.facebook.katana");
		packagenames.Add (sharingMethods.Whatsapp, "com.whatsapp");
		packagenames.Add (sharingMethods.Twitter, "com.twitter.android");
		packagenames.Add (sharingMethods.Puzzle, SettingsIni.iniSettings.puzzle_package_name);

		Debug.Log ("Unitytest Android version: " + AndroidVersionCode());


		unity = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
		currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");

		//create the interface elements
		intentClass = new AndroidJavaClass ("android.content.Intent");
		uriClass = new AndroidJavaClass("android.net.Uri");
		fileProviderClass = new AndroidJavaClass ("android.support.v4.content.FileProvider");
		#endif
		isInitDone = true;
	}

	static string getNewFileNameAndDeleteOldFile(string extension){
		string prefix = "my-artwork-";


		if (fileNumber > 0) {
			if (File.Exists (tempSharePath + "/" + prefix + fileNumber + oldExtension)) {
				File.Delete (tempSharePath + "/" + prefix + fileNumber + oldExtension);
			}
		}
		oldExtension = extension;
		if (oldExtension.Substring (0, 1) != ".") {
			oldExtension = "." + oldExtension;
		}
		fileNumber = fileNumber + 1;
		return prefix + fileNumber + oldExtension;
	}

	public static void SetPuzzlePackage(){
		if (packagenames.ContainsKey (sharingMethods.Puzzle)) {
			packagenames [sharingMethods.Puzzle] = SettingsIni.iniSettings.puzzle_package_name;
		} else {
			packagenames.Add (sharingMethods.Puzzle, SettingsIni.iniSettings.puzzle_package_name);
		}
	}

	/// <summary>
	/// Share a image using the messaging apps installed on the device with your own message. If the method isn't Email or General, the picture can only
	/// be sent to chosen messaging apps.
	/// </summary>	
	public static void ShareImageTextureOnAndroidWithMethod (string message, Texture2D imageTexture, sharingMethods method){			
		if (!isInitDone) {
			Initialize ();
		}

		if (AndroidVersionCode () < 19) { //Since Android version 4.4 the file provider is used, below that version the original mechanism 
			SharingLegacy.ShareImageTextureOnAndroidWithMethod(message, imageTexture, method);
			return;
		}

		//create a temporary folder to place the file provider file
		tempSharePath = MonkeysPath.InternalPath + "/tempshare";
		string fileName = getNewFileNameAndDeleteOldFile("jpg");

		if (!Directory.Exists (tempSharePath)) {
			Directory.CreateDirectory (tempSharePath);
		} 

		//write the texture to the file
		byte[] bytes = null;

		try{	
			bytes = imageTexture.EncodeToJPG (); // encode the image
			using (FileStream pictureFile = new FileStream (tempSharePath + "/" + fileName, FileMode.Create, FileAccess.Write)) {
				pictureFile.Write (bytes, 0, bytes.Length);
			}

			//Share the temporary files through the file provider
			ShareImageAndTextThroughFileProvider ( fileName, MonkeysPath.InternalPath, "tempshare", message, method);
		} catch {
			PopupManager.instance.ShowNotification("Sharing your artwork failed. ");
		}

	
	}

	public static void ShareImageFileOnAndroidWithMethod (string message, string imageFileName, sharingMethods method){			
		#if UNITY_ANDROID && !UNITY_EDITOR

		if (AndroidVersionCode () < 19) { //Since Android version 4.4 the file provider is used, below that version the original mechanism 
			SharingLegacy.ShareImageFileOnAndroidWithMethod(message, imageFileName, method);
			return;
		}

		//create a temporary folder to place the file provider file
		tempSharePath = MonkeysPath.InternalPath + "/tempshare";
		string fileName = getNewFileNameAndDeleteOldFile("png");

		if (!Directory.Exists (tempSharePath)) {
			Directory.CreateDirectory (tempSharePath);
		} 

		if (File.Exists (MonkeysPath.InternalPath + "/tempshare/" + fileName)) {
			File.Delete (MonkeysPath.InternalPath + "/tempshare/" + fileName);
		} 
		try{	
			File.Copy (MonkeysPath.SavingDataPath + "/" + imageFileName, MonkeysPath.InternalPath + "/tempshare/" + fileName);
			//Share the temporary files through the file provider
			ShareImageAndTextThroughFileProvider ( fileName, MonkeysPath.InternalPath, "tempshare", message, method);
		} catch (Exception){
			PopupManager.instance.ShowNotification("Sharing your artwork failed. ");
		}

		#endif	
	}

	static void ShareImageAndTextThroughFileProvider(string fileName, string basePathName, string folderName, string message, sharingMethods method){
		#if UNITY_ANDROID && !UNITY_EDITOR
		if (!isInitDone) {
		Initialize ();
		}
		//setup the intent
		AndroidJavaObject intent = new AndroidJavaObject ("android.content.Intent");
		intent.Call<AndroidJavaObject>("setAction", new object[] {intentClass.GetStatic<string>("ACTION_SEND")});
		if (method != sharingMethods.Email) {
			intent.Call<AndroidJavaObject> ("setType", new object[] {fileName.EndsWith (".png") ? "image/png" : "image/jpeg"});
		} else {
			intent.Call<AndroidJavaObject> ("setType", new object[] {"message/rfc822"});
		}

		Debug.Log ("Unitytest: trying to create fileprovider for file " + fileName + " in basepath " + basePathName + " with specific folder " + folderName);

		//try to create the file object for that path
		AndroidJavaObject dir = new AndroidJavaObject ("java.io.File",new object[] {basePathName, folderName});
		AndroidJavaObject file = new AndroidJavaObject ("java.io.File", new object[] {dir, fileName});

		//try to get the uri through the file provider
		AndroidJavaObject fileUri = fileProviderClass.CallStatic<AndroidJavaObject>("getUriForFile", new object[] {currentActivity, Application.identifier + ".fileprovider", file});

		//put the android.intent.extra.STREAM, using the file url
		intent.Call<AndroidJavaObject>("putExtra", new object[] {intentClass.GetStatic<string>("EXTRA_STREAM"), fileUri});

		//put the android.intent.extra.TEXT parameter
		intent.Call<AndroidJavaObject>("putExtra", new object[] {intentClass.GetStatic<string>("EXTRA_TEXT"), message});

		//put the flags
		intent.Call<AndroidJavaObject>("setFlags", new object[] {1});

		//put the chosen app as first parameter, or fire the native share on screen when share is called from settings
		if (method != sharingMethods.Email && method != sharingMethods.General) {
			intent.Call<AndroidJavaObject>("setPackage", new object[] {packagenames[method]});
			currentActivity.Call ("startActivity", intent);
		} else {
			AndroidJavaObject chooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", new object[]{intent, "Share"});
			currentActivity.Call("startActivity", chooser);
		}
		#endif	
	}

	/// <summary>
	/// Share some text using the messaging apps installed on the device with your own message. If the method isn't Email or General, the text can only
	/// be sent to chosen messaging apps.
	/// </summary>	
	public static void ShareTextOnAndroidWithMethod (string message, sharingMethods method){	
		if (!isInitDone) {
			Initialize ();
		}
		//setup the intent
		AndroidJavaObject intent = new AndroidJavaObject ("android.content.Intent");
		intent.Call<AndroidJavaObject>("setAction", new object[] {intentClass.GetStatic<string>("ACTION_SEND")});
		if (method != sharingMethods.Email) {
			intent.Call<AndroidJavaObject> ("setType", new object[] {"text/plain"});
		} else {
			intent.Call<AndroidJavaObject> ("setType", new object[] {"message/rfc822"});
		}

		intent.Call<AndroidJavaObject>("putExtra", new object[] {intentClass.GetStatic<string>("EXTRA_TEXT"), message});

		//put the chosen app as first parameter, or fire the native share on screen when share is called from settings
		if (method != sharingMethods.Email && method != sharingMethods.General) {
			intent.Call<AndroidJavaObject>("setPackage", new object[] {packagenames[method]});
			currentActivity.Call ("startActivity", intent);
		} else {
			AndroidJavaObject chooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", new object[]{intent, "Share"});
			currentActivity.Call("startActivity", chooser);
		}

	}

	/// <summary>
	/// Check if a specific package corresponding to the sharing method is installed on the device.
	/// </summary>	
	public static bool IsPackageInstalledOnAndroid (sharingMethods method){	
		if (method == sharingMethods.Email || method == sharingMethods.General) {
			return true;
		}
		AndroidJavaClass unityPlayer = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
		AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject> ("currentActivity");
		AndroidJavaObject packageManager = activity.Call<AndroidJavaObject> ("getPackageManager");
		AndroidJavaObject launchIntent = null;
		try {
			launchIntent = packageManager.Call<AndroidJavaObject> ("getLaunchIntentForPackage", packagenames [method]);
		} catch (Exception) {
		}
		if (launchIntent == null) {
			return false;
		}
		return true;

	}

	/// <summary>
	/// Get the android build version as an integer or 0 if it isn't an android device
	/// </summary>	
	public static int AndroidVersionCode(){
		#if UNITY_ANDROID && !UNITY_EDITOR
		try{
		string api_version =  SystemInfo.operatingSystem.Substring(SystemInfo.operatingSystem.IndexOf("API-")+4, 2);
		return int.Parse(api_version);
		} catch (FormatException err){
			Debug.Log(err.Message);
			return 0;
		}
	#else
		return 0;
	#endif
	}


	//std sharing variables.
	static bool isInitDone = false;
	static string cacheMessage = "";
	static string cacheImageFileName = "";
	static sharingMethods cacheSharingMethod = sharingMethods.General;
	static Texture2D cacheImageTexture;

}
