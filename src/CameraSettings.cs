/*
 * Stores display and camera preferences (zoom, screen shake strength, windowed mode, aspect ratio
 * and resolution) in a MessagePack object that is written to its own binary file. SetValues
 * overwrites all of them together, flags the object as initialized and saves at once, so callers
 * need no separate Save call after it.
 */
using UnityEngine;
using MessagePack;

[MessagePackObject(true)]
public class CameraSettings
{
    bool m_initialized = false;
    /// <summary>
    /// Zoom level and resolution have no initializer, so they are zero on a new instance until
    /// SetValues or the setters assign them.
    /// </summary>
    float m_zoomLevel;
    float m_screenShakeIntensity = 1;
    bool m_windowed = false;
    LuckyTower.UI.ResolutionSelector.AspectRatios m_aspectRatio = LuckyTower.UI.ResolutionSelector.AspectRatios.Sixteen_Nine;
    int m_screenWidth;
    int m_screenHeight;

    public bool Initialized { get => m_initialized; set => m_initialized = value; }
    public float ZoomLevel { get => m_zoomLevel; set => m_zoomLevel = value; }
    public float ScreenShakeIntensity { get => m_screenShakeIntensity; set => m_screenShakeIntensity = value; }
    public bool Windowed { get => m_windowed; set => m_windowed = value; }
    public LuckyTower.UI.ResolutionSelector.AspectRatios AspectRatio { get => m_aspectRatio; set => m_aspectRatio = value; }
    public int ScreenWidth { get => m_screenWidth; set => m_screenWidth = value; }
    public int ScreenHeight { get => m_screenHeight; set => m_screenHeight = value; }

    public void SetValues(float zoomLevel, float screenShakeIntensity, bool windowed, LuckyTower.UI.ResolutionSelector.AspectRatios aspectRatio, int width, int height)
    {
        m_zoomLevel = zoomLevel;
        m_screenShakeIntensity = screenShakeIntensity;
        m_windowed = windowed;
        m_aspectRatio = aspectRatio;
        m_screenWidth = width;
        m_screenHeight = height;

        m_initialized = true;
        Save();
    }

    public void Save()
    {
        FileReadWrite.WriteBinaryFile(this, FilePaths.CameraSettings);
    }
}
