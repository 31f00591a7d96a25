/*
 * Computes a fractional day counter once at startup as the time elapsed since a fixed reference
 * date, measured in seconds instead of days when the test flag is set. The first-start value is
 * kept in PlayerPrefs, so the day difference survives restarts. After both values are set, it
 * hands control to the coloring page store.
 */
using System;
using UnityEngine;

public class DayTool : Singleton<DayTool>
{

	#region SerializedFields
	[SerializeField]
	bool testWithSecondsInsteadOfDays;
	#endregion
	#region PrivateFields
	private float firstAppStartDay = 0f;
	private float currentDay = 0f;
	#endregion
	#region Properties
	public float FirstAppStartDay
	{
		get
		{
			return firstAppStartDay;
		}

		set
		{
			firstAppStartDay = value;
			PlayerPrefs.SetFloat("firstAppStartDay", firstAppStartDay);
		}
	}

	public float CurrentDay
	{
		get
		{
			return currentDay;
		}
	}

	/// <summary>
	/// Both values share a unit, so this is days or seconds. For example, a current value of 10.5
	/// and a first value of 3.0 give 7.5.
	/// </summary>
	public float NumberOfDaysSinceFirstStart
	{
		get
		{
			return currentDay - firstAppStartDay;
		}
	}


	#endregion
	#region Methods
	private void Awake()
	{
		if (!testWithSecondsInsteadOfDays)
		{
			currentDay = (float)((TimeSpan)(DateTime.Now - new DateTime(2016, 3, 31))).TotalDays;
		}
		else
		{
			currentDay = (float)((TimeSpan)(DateTime.Now - new DateTime(2016, 3, 31))).TotalSeconds;
		}
		// A missing key means this is the first launch: the current value is saved through the
		// setter and a notification is scheduled.
		if (!PlayerPrefs.HasKey("firstAppStartDay"))
		{
			UnityEngine.Debug.Log("Unitytest. This is FirstAppstart  on: " + currentDay);
			FirstAppStartDay = currentDay;
			PushNotifier.ScheduleNewColoringPagesAvailable();
		}
		else
		{
			firstAppStartDay = PlayerPrefs.GetFloat("firstAppStartDay");
			UnityEngine.Debug.Log("Unitytest. This is Not FirstAppstart That was on: " + firstAppStartDay);
			UnityEngine.Debug.Log("Unitytest. Currentday is: " + currentDay);

		}
		// Runs last, so the store sees the current and first-start values already set.
		ColoringPageStore.Instance.DecideActiveStoreMode();
	}

	#endregion

}
