using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Class is attached to every button inside the stamp-toolbars content and handles input on down- and upState, to properly instantiate a stamp.
/// </summary>
public class StampSelectionButton : MonoBehaviour, IPointerDownHandler {

    [SerializeField]
    private ScrollRect scrollRect;

    [SerializeField]
    private RectTransform rectTransform;

    [SerializeField]
    private StampDrawer stampDrawer;

    /// <summary>
    /// Screen position where the press started; Update compares the release position with it to
    /// tell a tap from a drag.
    /// </summary>
    private Vector3 clickPosition;
    /// <summary>
    /// Set on pointer down and cleared on the next mouse-up, so Update only reacts to releases that
    /// began on this button.
    /// </summary>
    private bool wasButtonClicked;


    /// <summary>
    /// Update is called every frame.
    /// </summary>
    private void Update() {
        if (wasButtonClicked) {
            // A stamp in edit mode at this point was created by dragging out of the toolbar, so
            // its undo entry is recorded on release.
            if (Singleton<StampManager>.Instance.IsStampInEditMode) {
                if (Input.GetMouseButtonUp(0)) {
                    // Add this newly instantiated object to the undo stack object.
                    StartCoroutine(Singleton<StampManager>.Instance.StampInEditMode.CreateUndoStackObject());
                    Singleton<Tracking>.Instance.logStampAction("Stamp was instantiated by dragging");
                }

                // Disable scrollrect while dragging
                if (scrollRect.enabled)
                    scrollRect.enabled = false;
            }

            // This check runs after the drag branch, so both branches can fire on the same release
            // if the stamp stayed within the tap distance.
            if (Input.GetMouseButtonUp(0)) {
                // If the stamp is barely dragged off of the toolbar, instantiate a new stamp on default values to the center of the canvas screen. 
                // Otherwise the stampDrawer class is handling the instantiation of stamp objects, when the button is dragged further that 30 pixels
                if ((Input.mousePosition - clickPosition).magnitude <= 30f) {
                    // Vector3.zero makes the drawer use its default placement in the middle of the
                    // canvas instead of a touch position.
                    stampDrawer.DrawBegin(Vector3.zero, 0);
                    StartCoroutine(Singleton<StampManager>.Instance.StampInEditMode.CreateUndoStackObject());
                    // The canvas now holds a stamp, so it is no longer empty and must be saved.
                    Singleton<DrawerMain>.Instance.BoolCanvasClear = false;
                    Singleton<DrawerMain>.Instance.BoolSaveNecessary = true;
                    Singleton<Tracking>.Instance.logStampAction("Stamp was instantiated by tapping");
                }

                // no stamp-template as been selected in the toolbar
                Singleton<DrawerMain>.Instance.StampMotherTouched = false;

                // Re-enable scrollrect
                scrollRect.enabled = true;
                // Cleared last, so this release is handled only once.
                wasButtonClicked = false;
            }
        }
    }


    /// <summary>
    /// Is fired when player has touched this object.
    /// </summary>
    /// <param name="eventData">PointerEventData contains all information about a mouse click or a screen touch.</param>
    public void OnPointerDown(PointerEventData eventData) {
        // Deactivates editmode of currently active stamp in editmode, so the new stamp is selected by default.
        Singleton<StampManager>.Instance.DeactivateStampEditMode(false);
        handleButtonSelected();
        // PointerEventData.position and Input.mousePosition are both in screen pixels, so the two
        // can be compared directly in Update.
        clickPosition = eventData.position;
        wasButtonClicked = true;
    }


    /// <summary>
    /// Sets isStampMotherTouched true, so DrawerMain class knows that a new Stamp has be instantiated when the player presses down. Also sets stampTemplate in the StampDrawer class.
    /// </summary>
    private void handleButtonSelected() {
        // DrawerMain reads this flag to decide that the next canvas press creates a stamp from the
        // chosen template.
        Singleton<DrawerMain>.Instance.StampMotherTouched = true;
        stampDrawer.StampTemplate = gameObject;
    }

}
