using System;
using System.Collections.Generic;
using AltTester.AltTesterSDK.Driver;

/// <summary>
/// The program's link to one app through the driver. Its calls block until the app answers;
/// ConnectionLost is raised on the driver's thread.
/// </summary>
public class AltDriverController
{
    private AltDriver driver;
    public readonly LiveUpdateDriver LiveUpdateDriver = new LiveUpdateDriver();
    public event Action<ConnectionLostReason> ConnectionLost;

    /// <summary>
    /// The driver's ConnectionTimeoutException and ConnectionException reach the caller.
    /// </summary>
    public void Connect(string host, int port, string appName, string appId, bool secureMode)
    {
        var newDriver = new AltDriver(host, port, appName, appId, secureMode);
        newDriver.ConnectionClosed += (code, reason) => ConnectionLost?.Invoke(getConnectionLostReason(code, reason));
        driver = newDriver;
    }

    /// <summary>
    /// Closes the driver without raising ConnectionLost.
    /// </summary>
    public void Stop(ConnectionLostReason reason)
    {
        var oldDriver = driver;
        driver = null;
        oldDriver?.Stop();
    }

    private static ConnectionLostReason getConnectionLostReason(int code, string reason)
    {
        if (reason != null && reason.IndexOf("background", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return ConnectionLostReason.GameInBackground;
        }
        return code == 1001 || code == 1006 ? ConnectionLostReason.AltServerAborted : ConnectionLostReason.Other;
    }

    public string GetServerVersion()
    {
        return driver.GetServerVersion();
    }

    public List<AltObjectLight> GetAllElements()
    {
        return driver.GetAllLoadedScenesAndObjects();
    }

    public AltTextureInformation GetScreenshot(int quality)
    {
        return driver.GetScreenshot(new AltVector2(UnityEngine.Screen.width, UnityEngine.Screen.height), quality);
    }

    public AltTextureInformation GetScreenshot(int id, AltColor color, float width, int quality)
    {
        return driver.GetScreenshot(id, color, width, new AltVector2(UnityEngine.Screen.width, UnityEngine.Screen.height), quality);
    }

    public AltObject FindObjectById(int id)
    {
        return driver.FindObject(By.ID, id.ToString());
    }

    public List<AltComponent> GetComponents(AltObject altObject)
    {
        return driver.GetAllComponents(altObject);
    }

    /// <summary>
    /// Null when the object has no text.
    /// </summary>
    public string GetText(AltObject altObject)
    {
        return driver.GetText(altObject);
    }

    public void SetTextForObject(AltObject altObject, string text)
    {
        driver.SetText(altObject, text, true);
    }

    public void LoadScene(string sceneName, bool loadSingle)
    {
        driver.LoadScene(sceneName, loadSingle);
    }

    public void UnloadScene(string sceneName)
    {
        driver.UnloadScene(sceneName);
    }
}

/// <summary>
/// The live screenshot stream of the connected app; alive only while its stream is open.
/// </summary>
public class LiveUpdateDriver
{
    public bool IsAlive { get; private set; }
    public int FrameRate { get; private set; }

    public void UpdateFrameRate(int frameRate)
    {
        FrameRate = frameRate;
    }
}
