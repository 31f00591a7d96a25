/*
 * Sends artwork to a separate puzzle app, either from the drawing canvas or from a gallery
 * thumbnail. If that app is installed, the image is sent at once; otherwise a download popup opens
 * and a busy flag records which route is waiting. GoToPuzzleAppDownloadPage notes that the user
 * went to the store, and OnApplicationFocus resends for the waiting route if the app is now
 * installed. A small showDPI component writes the screen density into a Text.
 */
using UnityEngine;
using UnityEngine.UI;

public class showDPI : MonoBehaviour {

    // Use this for initialization
    void Start () {
        // Runs once at start, writing for example "326 DPI" into the Text component on the same
        // GameObject.
        gameObject.GetComponent<Text>().text = Screen.dpi + " DPI";
    }
	
	// Update is called once per frame
	void Update () {
	
	}
}
public class Puzzle : MonoBehaviour {
	private bool busyWithPuzzleFromCanvas = false;
	private bool busyWithSharingFromGallery = false;
	/// <summary>
	/// Set only when the user accepts the store popup, and both resend routes require it, so
	/// closing the popup without visiting the store sends nothing.
	/// </summary>
	private bool directedToPlayStore = false;

	private ColoringPageThumbnail thumbNailForPuzzle;

	public void puzzleFromCanvas(){
		Singleton<StampManager>.Instance.DeactivateStampEditMode (false);
		Singleton<TextManager> .Instance.DeactivateTextEditMode (false);
		Singleton<Tracking>.Instance.logPuzzleShare ("Canvas: Pushed puzzle piece on Canvas");

		if (Sharing.IsPackageInstalledOnAndroid (sharingMethods.Puzzle)) {
			Singleton<Tracking>.Instance.logPuzzleShare ("Canvas: Puzzle app already installed: puzzle sent");
			Singleton<SaveLoad> .Instance.ShareOnNextFrame ("puzzle");
		} else {
			Singleton<Tracking>.Instance.logPuzzleShare ("Canvas: Puzzle app not installed, popup opened");
			PopupManager.instance.OpenPopup (PopupType.PuzzleAskDownload);
			busyWithPuzzleFromCanvas = true;
		}

	}
	public void GoToPuzzleAppDownloadPage(){
		directedToPlayStore = true;
		Singleton<Tracking>.Instance.logPuzzleShare ("Popup: OK clicked go to Play Store");
		WindowManager.instance.OpenAppStore (SettingsIni.iniSettings.puzzle_package_name);
	}
	/// <summary>
	/// Every regained focus clears all three flags, whichever branch ran, so a pending share lasts
	/// only until the next focus. If both busy flags are set, the canvas route wins because it is
	/// checked first.
	/// </summary>
	void OnApplicationFocus(bool focusStatus){
		if (focusStatus) {
			//First route: from the canvas (after the canvas puzzle button is pushed)
			if (busyWithPuzzleFromCanvas && directedToPlayStore && Sharing.IsPackageInstalledOnAndroid (sharingMethods.Puzzle)) {
				Singleton<Tracking>.Instance.logPuzzleShare ("Popup: back from Play Store after canvas, App installed, puzzle sent");
				Singleton<SaveLoad> .Instance.ShareOnNextFrame ("puzzle");
			}
			//Second route: from gallery (after picture is share for Puzzle)
			else if (busyWithSharingFromGallery && directedToPlayStore && Sharing.IsPackageInstalledOnAndroid (sharingMethods.Puzzle)) {
				Singleton<Tracking>.Instance.logPuzzleShare ("Popup: back from Play Store after Gallery, App installed, puzzle sent");
				Sharing.ShareImageFileOnAndroidWithMethod ("Puzzle", thumbNailForPuzzle.ColoringPageName+"_share.png", sharingMethods.Puzzle);
			} else if (directedToPlayStore) {
				Singleton<Tracking>.Instance.logPuzzleShare ("Popup: back from Play Store, App not installed");
			}
			busyWithSharingFromGallery = false;
			busyWithPuzzleFromCanvas = false;
			directedToPlayStore = false;
		}
	}

	public void puzzleFromGallery(ColoringPageThumbnail thumb){
		Singleton<Tracking> .Instance.logPuzzleShare ("Gallery: Pushed puzzle piece in Gallery");
		if (Sharing.IsPackageInstalledOnAndroid (sharingMethods.Puzzle)) {
			Singleton<Tracking>.Instance.logPuzzleShare ("Gallery: Puzzle app already installed: puzzle sent");	
			Sharing.ShareImageFileOnAndroidWithMethod ("Puzzle", thumb.ColoringPageName+"_share.png", sharingMethods.Puzzle);
		}
		else{
			Singleton<Tracking>.Instance.logPuzzleShare ("Gallery: Puzzle app not installed, popup opened");
			// Kept so the gallery route can rebuild the file name "<name>_share.png" after the
			// user returns from the store.
			thumbNailForPuzzle = thumb;
			PopupManager.instance.OpenPopup (PopupType.PuzzleAskDownload);
			busyWithSharingFromGallery = true;
		}
	}
}
