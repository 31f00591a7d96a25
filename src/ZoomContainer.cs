using UnityEngine;

public class ZoomContainer : Singleton<ZoomContainer> 
{

	private Vector3 startPosition;

	private Vector3 startZoomContainerScale;
	//	Holds your average finger position at the start of pinch zooming
	private Vector3 startAverageFingerPosition;
	//	Holds the vector from the average finger position to the newly zoomed container position
	private Vector3 startVectorFingersToZoomContainerPosition;
	private Vector3 startVectorSingleFingerToZoomContainerPosition;
	private float startDistanceBetweenFingers;

	private bool zooming = false;

	public Vector3 centerPosition;

	#region properties
	public Vector3 StartPosition{ 
		get{ 
			return startPosition;
		}
	}

	/// <summary>
	/// How far the container has been dragged from the position saved by ResetZoom.
	/// </summary>
	public Vector3 OffsetToStartPosition
	{
		get
		{
			return transform.position - startPosition;
		}
	}

	public bool Zooming{
		get{ 
			return zooming;
		}
		set{ 
			zooming = value;
		}
	}

	public Vector3 CenterPosition{ 
		get{ 
			return centerPosition;
		}
	}
	#endregion
	// Use this for initialization
	void Start () {
		ResetZoom ();
	}


	#region Zoom

	//	Sets up for zooming.
	public void SetStartMultitouchValues(Vector3 Finger1, Vector3 Finger2)
	{
		startZoomContainerScale = transform.localScale;
		startDistanceBetweenFingers = Vector3.Distance(Finger1, Finger2);

		// The finger midpoint is taken relative to the canvas bottom, CanvasMinY, to match the
		// container's local position.
		startAverageFingerPosition = Vector3.Lerp(Finger1,Finger2, 0.5f) - new Vector3(0, Singleton<CanvasBackground>.Instance.CanvasMinY, 0);

		startVectorFingersToZoomContainerPosition = transform.localPosition - startAverageFingerPosition;
	}


	/// <summary>
	/// Zoom the specified Finger1 and Finger2.
	/// </summary>
	public void Zoom(Vector3 Finger1, Vector3 Finger2)
	{
		if(zooming && PopupScreen.CurrentlyOpenPopup == PopupType.none)
		{
			float Factor = (Vector3.Distance(Finger1, Finger2) / startDistanceBetweenFingers);

			transform.localScale = new Vector3(startZoomContainerScale.x * Factor, startZoomContainerScale.y * Factor, 1);

			//	Defines the minimum zoom
			if (transform.localScale.x < 1) {
				transform.localScale = new Vector3 (1, 1, 1);
			}

			//	Defines the maximum zoom
			if (transform.localScale.x > 6) {
				transform.localScale = new Vector3 (6, 6, 1);

				// At the limit the start values are reset, so pinching back in shrinks at once
				// instead of first undoing the extra spread.
				SetStartMultitouchValues (Finger1, Finger2);
			}
			// Factor is worked out again from the clamped scale so the position offset matches the
			// scale actually applied.
			Factor = transform.localScale.x / startZoomContainerScale.x;

			transform.localPosition = Vector3.Lerp(Finger1,Finger2, 0.5f) - new Vector3(0, Singleton<CanvasBackground>.Instance.CanvasMinY, 0) + startVectorFingersToZoomContainerPosition * Factor;
			KeepWithinScreenBorders ();
			if (OnZoomChanged != null) {
				OnZoomChanged();
			}
		}
	}

	/// <summary>
	/// Resets the whole zoomContainer.
	/// </summary>
	public void ResetZoom()
	{
		// set transform to the center of the screen
		transform.localPosition = new Vector3(Screen.width / 2f, Singleton<CanvasBackground>.Instance.CanvasHeight / 2f, 0);
		// set the scale to 1
		transform.localScale = new Vector3(1, 1, 1);
		// save the reset position
		startPosition = transform.position;

		if (OnZoomChanged != null) {
			OnZoomChanged();
		}
	}

	/// <summary>
	/// If we use only one finger, we drag the zoomcontainer instead of zooming.
	/// </summary>
	public void SetStartDraggingPosition(Vector3 FingerPosition)
	{
		startVectorSingleFingerToZoomContainerPosition = FingerPosition - transform.localPosition; 
	}
	public void HandleSingleFingerDragging(Vector3 FingerPosition)
	{

		if (PopupScreen.CurrentlyOpenPopup != PopupType.none) {
			return;
		}
		transform.localPosition = FingerPosition - startVectorSingleFingerToZoomContainerPosition;
		KeepWithinScreenBorders ();		

		if (OnZoomChanged != null) {
			OnZoomChanged ();
		}
	}

	//	Centers the object if moved beyond screen border
	//	Called during SingleFingerDragging and Zoom
	private void KeepWithinScreenBorders()
	{
		//	if image edge is more left then left screenborder
		if(zoomContainerMinX() > 0)
		{
			transform.localPosition = new Vector3 (transform.localScale.x * Screen.width / 2, transform.localPosition.y, transform.localPosition.z);
		}

		//	if image edge is lower then lower screenborder
		if(zoomContainerMinY() > 0)
		{
			transform.localPosition = new Vector3 (transform.localPosition.x, Singleton<CanvasBackground>.Instance.CanvasHeight * transform.localScale.x / 2, startPosition.z);
		}

		//	if image edge is more right then right screenborder			
		if(zoomContainerMaxX() < Screen.width)
		{	
			transform.localPosition = new Vector3 (Screen.width - transform.localScale.x * Screen.width / 2, transform.localPosition.y, transform.localPosition.z);
		}

		//	if image edge is higher then uppper screenborder
		if(zoomContainerMaxY() < Singleton<CanvasBackground>.Instance.CanvasHeight)
		{
			transform.localPosition = new Vector3 (transform.localPosition.x, Singleton<CanvasBackground>.Instance.CanvasHeight - Singleton<CanvasBackground>.Instance.CanvasHeight * transform.localScale.x / 2, startPosition.z);
		}
	}

	private float zoomContainerMinX()
	{
		return transform.localPosition.x - ((Screen.width / 2f) * transform.localScale.x);
	}
	private float zoomContainerMinY()
	{
		// Height uses the x scale too, since Zoom keeps x and y scale equal.
		return transform.localPosition.y - (Singleton<CanvasBackground>.Instance.CanvasHeight * transform.localScale.x / 2f);
	}
	private float zoomContainerMaxX()
	{
		return transform.localPosition.x + ((Screen.width / 2f) * transform.localScale.x);
	}
	private float zoomContainerMaxY()
	{
		return transform.localPosition.y + (Singleton<CanvasBackground>.Instance.CanvasHeight * transform.localScale.x / 2f);
	}

	#endregion

	#region event handlers
	public delegate void onZoomChanged();
	public onZoomChanged OnZoomChanged;
	#endregion
}
