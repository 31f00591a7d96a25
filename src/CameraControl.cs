/*
 * Fits the orthographic camera so one world unit equals one screen pixel, with the visible area
 * running from zero to screen width and height.
 */
using UnityEngine;


public class CameraControl : MonoBehaviour
{
    // Use this for initialization
    void Awake()
    {
        this.setCamera();
    }

    //synchronizes camera with screeensize. Adjusts total errors
    public void setCamera()
    {
        // Odd heights lose a half pixel in integer division: 801 gives 400 + 0.5 = 400.5.
        if (Screen.height % 2 == 0)
        {
            gameObject.GetComponent<Camera>().orthographicSize = Screen.height / 2;
            this.transform.position = new Vector3(Screen.width / 2, Screen.height / 2, -10);
        }
        else
        {
            gameObject.GetComponent<Camera>().orthographicSize = (Screen.height / 2) + 0.5f;
            this.transform.position = new Vector3(Screen.width / 2, (Screen.height / 2) + 0.5f, -10);
        }
    }

}
