/*
 * Places the drawing canvas above the ad banner, keeps a further share of the remaining height
 * free at the bottom, and tells other components to rebuild for the new size. setCanvasSizes
 * computes the three sizes and then calls the other singletons in order. checkChangedScreenHeight
 * repeats that when the screen or banner height differs from the last layout.
 */
using UnityEngine;

public class CanvasBackground : Singleton<CanvasBackground>
{
    [SerializeField]
    GameObject whiteBackground;

    int bannerHeightPixels;
    int canvasMinY;
    int canvasHeight;
    int lastScreenHeightUsed;
    public float bottomPercentageFree;

    [SerializeField]
    CameraControl cameraControl;

    public int BannerHeightPixels
    {
        get { return bannerHeightPixels; }
    }

    public int CanvasMinY
    {
        get { return canvasMinY; }
    }

    public int CanvasHeight
    {
        get { return canvasHeight; }
    }

    // Use this for initialization
    void Awake ()
    {
        Screen.fullScreen = false;

        setCanvasSizes();
    }

    public void setCanvasSizes()
    {
        WindowManager.instance.ShowColoringCanvasBackground(true);

        Debug.Log("Screentest height: " + Screen.height);

        lastScreenHeightUsed = Screen.height;

        // Scaled far beyond any screen so the white background covers the whole view.
        whiteBackground.transform.localScale = new Vector3(100000, 100000, 0.1f);

        bannerHeightPixels = currentBannerHeightPixels();
        // Example: height 2000 and a banner value of 90 give 180 banner pixels; with
        // bottomPercentageFree 10, min Y is 180 + round(1820 × 0.1) = 362 and canvas height is
        // 1638.
        canvasMinY = bannerHeightPixels + Mathf.RoundToInt((Screen.height - bannerHeightPixels) * (bottomPercentageFree / 100f));
        canvasHeight = Screen.height - canvasMinY;
        
        gameObject.transform.position = new Vector3 (0, canvasMinY, 0);

        // Runs after canvasHeight is set, since Coloring sizes its fill buffers from CanvasHeight.
        Coloring.Instance.handleCanvasSizeChange();
        MandalaCreator.Instance.handleCanvasSizeChange();

        FillDrawer.Instance.handleCanvasSizeChange();
        SaveLoad.Instance.handleCanvasSizeChange();

        AdvertisingManager.Instance.setGUIContainerForBannerHeight();

        ZoomContainer.Instance.ResetZoom();

        cameraControl.setCamera();

        RotationCenter.Instance.setInitialPosition(CanvasHeight);

        WindowManager.instance.ShowColoringCanvasBackground(false);
    }

    int currentBannerHeightPixels()
    {
        return Mathf.RoundToInt ((Screen.height / 1000f) * AdvertisingManager.Instance.GetBannerHeight());
    }

    public void checkChangedScreenHeight()
    {
        // Removing the ads on the canvas leaves the banner's room until the next page switch.
        if (Screen.height != lastScreenHeightUsed || bannerHeightPixels != currentBannerHeightPixels())
        {
            // No relayout happens while the canvas page is open, because Coloring would reallocate
            // its fill mask.
            if (WindowManager.instance.ActivePage != "canvas")
            {
                Debug.Log("Canvasheight changed");
                setCanvasSizes();
            }
        }
    }
}
