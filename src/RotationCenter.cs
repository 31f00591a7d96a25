using UnityEngine;

/// <summary>
/// The point the mandala creator's strokes are copied around: the middle of the canvas.
/// </summary>
public class RotationCenter : Singleton<RotationCenter>
{
    public void setInitialPosition(int canvasHeight)
    {
        transform.position = new Vector3(Screen.width / 2f, Singleton<CanvasBackground>.Instance.CanvasMinY + canvasHeight / 2f, transform.position.z);
    }
}
