/*
 * Shares images and text on Android by building ACTION_SEND intents through Unity's Java bridge.
 * Image sharing takes two steps: a public method caches its arguments in static fields, sets a
 * permission callback and requests write storage permission. The callback then writes or copies
 * the image into the external tempshare folder and passes the path to ShareImageFileFullPathName.
 * Text sharing builds its intent directly. Each entry point first runs Initialize if it has not
 * run yet. A second image share started before the first callback runs overwrites the cached
 * arguments.
 */
using UnityEngine;
using System.IO;

public static class SharingLegacy{

	
	/// <summary>
	/// Name of the file written or copied into tempshare; each image share replaces the previous
	/// file of that name.
	/// </summary>
	private static string tempFilename;
	
	private static AndroidJavaClass unity;
	private static AndroidJavaObject currentActivity;
	private static AndroidJavaClass intentClass;
	private static AndroidJavaClass uriClass;
	
	private static bool isInitDone = false;

	
	/// <summary>
	/// The permission callback receives only a bool, so these fields carry the share arguments from
	/// the request to the callback.
	/// </summary>
	private static string cacheMessage;
	private static string cacheImageFileName;
	private static sharingMethods cacheSharingMethod;
	private static Texture2D cacheImageTexture;
	
	public static void Initialize(){
		Initialize("ShareImage.jpg");
	}
	/// <summary>
	/// Example: Initialize() uses ShareImage.jpg, so shared images land at
	/// ExternalPath/tempshare/ShareImage.jpg. Calling it again replaces the temp name and the
	/// cached Java handles.
	/// </summary>
	public static void Initialize(string tempName){
		tempFilename = tempName;
		unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
		intentClass = new AndroidJavaClass("android.content.Intent");
		uriClass = new AndroidJavaClass("android.net.Uri");
		isInitDone=true;
	}

	public static void ShareImageTextureOnAndroidWithMethod(string message,  Texture2D imageTexture, sharingMethods method){
		Debug.Log("Unitytest: Legacy ShareImageTextureOnAndroidWithMethod "+method.ToString() );
		Debug.Log("Unitytest: puzzle package "+Sharing.Packagenames[sharingMethods.Puzzle]);
		if(!isInitDone)Initialize();
		cacheMessage = message;
		cacheImageTexture=imageTexture;
		cacheSharingMethod=method;
		PermissionManager.PermissionRequestCallback = ShareImageTextureOnAndroidPermissionCallback;
		PermissionManager.GrantPermission(PermissionManager.AndroidPermission.WRITE_EXTERNAL_STORAGE);
	}
	
	public static void ShareImageTextureOnAndroidPermissionCallback(bool permissionGranted){
		if(permissionGranted){
			Debug.Log("Unitytest: ShareImageTextureOnAndroidPermissionCallback: granted");
			if(!Directory.Exists(MonkeysPath.ExternalPath+"/tempshare")){
					Directory.CreateDirectory(MonkeysPath.ExternalPath+"/tempshare");
			}
			string path = MonkeysPath.ExternalPath+"/tempshare/" + tempFilename;
			// The texture is always encoded as JPEG, and FileMode.Create truncates any earlier
			// temp file.
			byte[] bytes = cacheImageTexture.EncodeToJPG();
			using (FileStream pictureFile = new FileStream (path, FileMode.Create, FileAccess.Write))
			{
				pictureFile.Write(bytes, 0, bytes.Length);
			}
			ShareImageFileFullPathName(path, cacheMessage, cacheSharingMethod);
		}else{
			PopupManager.instance.ShowNotification("Sharing failed. \r\n \r\n For sharing your artwork we need permission to access your files.");
		}
	}

	public static void ShareImageFileOnAndroidWithMethod(string message,string imageFileName, sharingMethods method){
		
		Debug.Log("Unitytest: ShareImageFileOnAndroidWithMethod: "+imageFileName);
		if(!isInitDone)Initialize();
		cacheImageFileName = imageFileName;
		cacheMessage = message;
		cacheSharingMethod=method;
		PermissionManager.PermissionRequestCallback = ShareImageFileOnAndroidPermissionCallback;
		PermissionManager.GrantPermission(PermissionManager.AndroidPermission.WRITE_EXTERNAL_STORAGE);
		
	}
	public static void ShareImageFileOnAndroidPermissionCallback(bool permissionGranted){
		Debug.Log("Unitytest: ShareImageFileOnAndroidPermissionCallback");
		if(permissionGranted){
			string path;
			// If saved drawings already sit under the external path, the file is shared in place;
			// otherwise it is first copied into tempshare under the temp name.
			if(MonkeysPath.SavingDataPath != MonkeysPath.ExternalPath){
				if(!Directory.Exists(MonkeysPath.ExternalPath+"/tempshare")){
					Directory.CreateDirectory(MonkeysPath.ExternalPath+"/tempshare");
				}
				// File.Copy without the overwrite flag throws when the target exists, so the old
				// temp file is removed first.
				if(File.Exists(MonkeysPath.ExternalPath+"/tempshare/" + tempFilename)){
					File.Delete(MonkeysPath.ExternalPath+"/tempshare/" + tempFilename);
				}
				File.Copy(MonkeysPath.SavingDataPath+"/" + cacheImageFileName,   MonkeysPath.ExternalPath+"/tempshare/"+tempFilename);
				path = MonkeysPath.ExternalPath+"/tempshare/" + tempFilename;
			}else {
				path= MonkeysPath.SavingDataPath+"/" + cacheImageFileName;
			}
			
			ShareImageFileFullPathName(path, cacheMessage, cacheSharingMethod);
		}else
		{
			PopupManager.instance.ShowNotification("Sharing failed. \r\n \r\n For sharing your artwork we need permission to access your files.");
			
		}
	}
	
	private static void ShareImageFileFullPathName(string fullPath, string message, sharingMethods method){
		Debug.Log("Unitytest: ShareImageFileFullPathName"+fullPath+" "+message);
		if(!isInitDone)Initialize();
		AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
		intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));

		// E-mail uses message/rfc822, which limits the chooser to mail clients. Every other method
		// declares the image type of the file's name.
		if(method!= sharingMethods.Email){
			// Example: ExternalPath/tempshare/ShareImage.jpg gives image/jpeg; only a path ending
			// in .png gives image/png.
			intentObject.Call<AndroidJavaObject>("setType", fullPath.EndsWith(".png") ? "image/png" : "image/jpeg");
		}
		else {
			intentObject.Call<AndroidJavaObject>("setType", "message/rfc822");
		}
		
		Debug.Log("Unitytest: sharing : file://"+fullPath);
		AndroidJavaObject fileUrl = uriClass.CallStatic<AndroidJavaObject>("parse","file://"+fullPath);
		intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), fileUrl);
		intentObject.Call<AndroidJavaObject>("putExtra",intentClass.GetStatic<string>("EXTRA_TEXT"), message);
		
	
		// Email and General open a system chooser titled Share. Any other method sends the intent
		// straight to the package that Sharing.Packagenames maps it to.
		if(method!=sharingMethods.Email &&
		   method!=sharingMethods.General){
				intentObject.Call<AndroidJavaObject>("setPackage", Sharing.Packagenames[method]);
				currentActivity.Call("startActivity",  intentObject);
		}else {
			AndroidJavaObject chooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", intentObject, "Share");
			currentActivity.Call("startActivity", chooser);
		}

	}

	/// <summary>
	/// No permission step is needed because no file is written; the intent carries only EXTRA_TEXT.
	/// </summary>
	public static void ShareTextOnAndroidWithMethod(string  message,  sharingMethods method){
		if(!isInitDone)Initialize();
		AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
		intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
		
		if(method!= sharingMethods.Email){
			intentObject.Call<AndroidJavaObject>("setType", "text/plain");
		}
		else {
			intentObject.Call<AndroidJavaObject>("setType", "message/rfc822");
		}
		
		intentObject.Call<AndroidJavaObject>("putExtra",intentClass.GetStatic<string>("EXTRA_TEXT"), message);
		
		if(method!=sharingMethods.Email &&
		   method!=sharingMethods.General){
				intentObject.Call<AndroidJavaObject>("setPackage", Sharing.Packagenames[method]);
				currentActivity.Call("startActivity",  intentObject);
		}else {
			AndroidJavaObject chooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", intentObject, "Share");
			currentActivity.Call("startActivity", chooser);
		}
		
		
		
	}
	
	/// <summary>
	/// Email and General always count as available because they use a chooser. For other methods,
	/// getLaunchIntentForPackage returns null when the package has no launchable activity, and any
	/// exception during the lookup also yields false. The activity is fetched here rather than
	/// taken from the cache, so Initialize is not required.
	/// </summary>
	public static bool IsPackageInstalledOnAndroid(sharingMethods method){
		if(method == sharingMethods.Email || method == sharingMethods.General){
			return true;
		}
		
		AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaObject packageManager = activity.Call<AndroidJavaObject>("getPackageManager");
		AndroidJavaObject launchIntent = null;
		try {
			launchIntent = packageManager.Call<AndroidJavaObject>("getLaunchIntentForPackage", Sharing.Packagenames[method]);
		} catch(System.Exception){
		}
		
		if(launchIntent == null){
			return false;
		}else {
			return true;
		}
		
	}
}
