/*
 * Holds the defaults for every user setting. Making an instance also creates the tests folder in
 * the user's home directory.
 */
using System;
using System.IO;
using AltTester.AltTesterSDK.Driver;

/// <summary>
/// User settings. Each paid option has a *Pro copy that keeps the paid choice while a free licence
/// shows the defaults.
/// </summary>
[Serializable]
public class SettingsData
{
    public string TestsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".alttester");
    public string ServerCertificatePath = "";
    public string ServerCertificatePassword = "";
    public UITheme UITheme = UITheme.Dark;
    /// <summary>
    /// Quality passed with every screenshot request to the driver.
    /// </summary>
    public int ImageQuality = 100;
    /// <summary>
    /// Written to Application.targetFrameRate whenever MaxFramerateChanged fires.
    /// </summary>
    public int MaxFrameRate = 60;
    public int MaxFrameRatePro = 60;
    /// <summary>
    /// Red at full strength, the outline colour for a selected object's screenshot, drawn at
    /// HighlightWidth.
    /// </summary>
    public AltColor HighlightColor = new AltColor(1, 0, 0);
    public AltColor HighlightColorPro = new AltColor(1, 0, 0);
    public float HighlightWidth = 1.05f;
    public float HighlightWidthPro = 1.05f;
    public int LiveUpdateFrameRate = 5;
    public int LiveUpdateFrameRatePro = 5;
    public bool LiveUpdateFrameRateAutoAdjust;
    public bool LiveUpdateFrameRateAutoAdjustPro;
    public bool BackgroundLiveUpdate;
    public bool BackgroundLiveUpdatePro;
    public bool ShowDisabledObjects;
    public bool ShowDisabledObjectsPro;
    public bool CollapseHierarchyAtRefresh;
    public bool CollapseHierarchyAtRefreshPro;
    public bool ZoomInWhenLiveUpdate;
    public bool ZoomInWhenLiveUpdatePro;

    public SettingsData()
    {
        // An existing folder is left as it is; a failure to create it throws from the constructor.
        Directory.CreateDirectory(TestsPath);
    }
}
