/*
 * Sends named analytics events to Firebase Analytics, one method per event, each with a single
 * string parameter. Awake starts Firebase's dependency check and sets isFirebaseInitialized only
 * when the check reports Available. Until then, and whenever SettingsTheme.DoCollectAnalytics is
 * false, events are dropped. Each logging method swallows any exception, so analytics failures
 * never reach callers. As a Singleton<Tracking>, it is reached through Tracking.Instance.
 */
using Firebase.Analytics;
using Firebase;
using System;

public class Tracking : Singleton<Tracking>
{
   

    /// <summary>
    /// Set from the continuation of the dependency check, which may finish after events are already
    /// being logged; those earlier events are lost.
    /// </summary>
    private bool isFirebaseInitialized;

    void Awake()
    {
        FirebaseApp.CheckDependenciesAsync().ContinueWith(task => {
            if (task.Result == DependencyStatus.Available)
            {
                isFirebaseInitialized = true;
            }
        });
    }

    #region custom events
    /// <summary>
    /// Logs the event Index_Button with the parameter Button set to action; the other logging
    /// methods follow this pattern with their own names.
    /// </summary>
    public void logIndexButtonEvent(string action)
    {
		try{
            // The Firebase readiness flag and the theme's analytics setting must both be true for
            // the event to be sent.
            if (isFirebaseInitialized && SettingsTheme.DoCollectAnalytics)
			    FirebaseAnalytics.LogEvent("Index_Button", "Button", action);
		}
		catch{}
	}
	
	public void logCanvasButtonEvent(string action)
    {
		
	}
	
	public void logShareEvent(string action)
    {
		try{
            if (isFirebaseInitialized && SettingsTheme.DoCollectAnalytics)
			    FirebaseAnalytics.LogEvent("Share_Page", "Action", action);
		}
		catch{}
	}


    public void logPromoPopupEvent(string action)
    {
        try
        {
            if (isFirebaseInitialized && SettingsTheme.DoCollectAnalytics)
                FirebaseAnalytics.LogEvent("Show_Promo_Popup", "Promo", action);
        }
        catch { }
    }



    public void logSelectColoringPageEvent(string action)
    {
		try{
            if (isFirebaseInitialized && SettingsTheme.DoCollectAnalytics)
                FirebaseAnalytics.LogEvent("Select_Coloringpage", "Page", action);
		}
		catch{}
	}
	
	public void logColoringPageStoreEvent(string action)
    {
		try{
            if (isFirebaseInitialized && SettingsTheme.DoCollectAnalytics)
                FirebaseAnalytics.LogEvent("Shop", "Action", action);
		}
		catch{}
	}
	
	public void logHandleSavedDrawingEvent(string action)
    {
		
	}

	
	public void logAdvertisingevent(string action)
    {
		
	}
	
	#region mandalacreator
	/// <summary>
	/// Example: logMandalaCreator("save") sends Create_Mandala with Action = save when analytics
	/// are enabled.
	/// </summary>
	public void logMandalaCreator(string action){


			try{
                if (isFirebaseInitialized && SettingsTheme.DoCollectAnalytics)
                    FirebaseAnalytics.LogEvent("Create_Mandala", "Action", action);
			}
			catch{}

	}
	#endregion
	
	#region puzzles
	public void logPuzzleShare(string action){
		try{
            if (isFirebaseInitialized && SettingsTheme.DoCollectAnalytics)
                FirebaseAnalytics.LogEvent("Share_Puzzle", "Share", action);
		}
		catch{}
	}
	#endregion
	
	#region premium function
	
	public void logPremiumFunction(string action){
		try{
            if (isFirebaseInitialized && SettingsTheme.DoCollectAnalytics)
                FirebaseAnalytics.LogEvent("Premium_Function", "Function", action);
		}
		catch{}
	}
	#endregion
	#endregion
	
	#region standards
	
	public void logScreen(string screenName)
    {
		
	}

	
	public void logStampAction(string action)
    {
		try{
            if (isFirebaseInitialized && SettingsTheme.DoCollectAnalytics)
                FirebaseAnalytics.LogEvent("Stamp_Action", "Action", action);
		}
		catch {}
	}
	public void logTextAction(string action)
    {
		
		try{
            if (isFirebaseInitialized && SettingsTheme.DoCollectAnalytics)
                FirebaseAnalytics.LogEvent("Text_Action", "Action", action);
		}
		catch {}
	}

	public void logRemovePencilAction(string action)
    {
		try{
            if (isFirebaseInitialized && SettingsTheme.DoCollectAnalytics)
                FirebaseAnalytics.LogEvent("Remove_Pencil", "Action", action);
		}
		catch {}
	}

	public void logColorPickerAction(string action)
    {
		try{
            if (isFirebaseInitialized && SettingsTheme.DoCollectAnalytics)
                FirebaseAnalytics.LogEvent("ColorPicker", "Action", action);
		}
		catch {}
	}
	#endregion
	

}
