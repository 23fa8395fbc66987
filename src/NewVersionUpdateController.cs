/*
 * Checks for a newer published desktop build and shows an update popup when one exists. Awake
 * starts an HTTP fetch of the versions page. A regex chosen by operating system finds the
 * installer URL in that page, and its version is compared with Application.version. The popup is
 * then hidden, or filled in and shown. UpdateButtonPressed opens the URL stored by that fetch.
 */
using System;
using AltTesterDesktop.Networking;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;


public class NewVersionUpdateController : MonoBehaviour
{
    private string downloadUrl;

    private string releasedVersion;

    public TMP_Text PopupDescription;

    public CanvasPanelController UpdatePanel;

    protected async void Awake()
    {
        await this.getRequest();
    }

    public void Show()
    {
        this.UpdatePanel.Show();
    }

    public void Hide()
    {
        this.UpdatePanel.Hide();
    }

    public void UpdateButtonPressed()
    {
        Application.OpenURL(this.downloadUrl);
    }

    private async System.Threading.Tasks.Task getRequest()
    {
        var response = await NetworkController.Get($"{NetworkController.ALTTESTERDOTCOM}/alttester-desktop-versions");

        if (response.IsSuccessStatusCode)
        {
            var text = await response.Content.ReadAsStringAsync();
            if (text.Contains("AltDesktopTracking:true"))
            {
                UiEvents.Instance.OnTrackingStatusChanged(true);
            }

            // Only Windows and macOS get a pattern; on any other system the method returns and the
            // panel keeps whatever state it had.
            Regex regex = null;
            if (SystemInfo.operatingSystemFamily == OperatingSystemFamily.Windows)
            {
                regex = new Regex(@"https://vendor.example/app/uploads/AltTester/desktop/AltTesterDesktop[\w\.]*.exe");
            }
            else if (SystemInfo.operatingSystemFamily == OperatingSystemFamily.MacOSX)
            {
                regex = new Regex(@"https://vendor.example/app/uploads/AltTester/desktop/AltTesterDesktop[\w\.]*.dmg");
            }
            if (regex == null) return; // no download for this operating system
            var match = regex.Match(text);
            if (match.Success)
            {
                this.downloadUrl = match.Value;
                // The version is taken from the third underscore-separated piece, minus its first
                // character. For example, a match ending in _X_v2.1.2.exe gives "2.1.2.exe", which
                // the comparison reads as 2, 1 and 2.
                var splitValues = match.Value.Split('_');
                this.releasedVersion = splitValues[2].Substring(1);
                if (this.isCurrentVersionEqualOrNewer(this.releasedVersion, Application.version))
                {
                    this.Hide();
                    return;
                }
                releasedVersion = releasedVersion.Replace(".dmg", "").Replace(".exe", "");
                this.PopupDescription.text = "There is a new version (v." + releasedVersion + ") available to download";
                this.Show();
            }
        }
        else
        {
            // A failed status hides the popup. A successful page with no matching URL leaves the
            // popup unchanged.
            this.Hide();
        }
    }

    /// <summary>
    /// Compares major, then minor, then patch, and decides at the first part that differs; true
    /// means the running version is the same or newer. For released 2.1.2 and current 2.1.0, major
    /// and minor tie and 0 &lt; 2 gives false, so the popup is shown.
    /// </summary>
    private bool isCurrentVersionEqualOrNewer(String releasedVersion, string version)
    {
        var releasedVersionSplit = releasedVersion.Split('.');
        var versionSplit = version.Split('.');
        if (short.Parse(versionSplit[0]) != short.Parse(releasedVersionSplit[0]))
        {
            if (short.Parse(versionSplit[0]) < short.Parse(releasedVersionSplit[0]))
            {
                return false;
            }
            return true;
        }
        if (short.Parse(versionSplit[1]) != short.Parse(releasedVersionSplit[1]))
        {
            if (short.Parse(versionSplit[1]) < short.Parse(releasedVersionSplit[1]))
            {
                return false;
            }
            return true;
        }

        if (short.Parse(versionSplit[2]) < short.Parse(releasedVersionSplit[2]))
        {
            return false;
        }
        return true;
    }
}
