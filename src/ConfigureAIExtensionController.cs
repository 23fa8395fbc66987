/*
 * Shows the CLI panel, then fetches the CLI configuration and picks the download link for the
 * running desktop player. The button stays disabled until a link is set. Awake wires it to open
 * whatever DownloadUrl holds when clicked.
 */
using System;
using System.Runtime.InteropServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The CLI download panel: fetches the CLI configuration and offers the download for this OS, or
/// shows why it cannot.
/// </summary>
public class ConfigureAIExtensionController : MonoBehaviour
{
    public CanvasPanelController Panel;
    public TMP_Text MessageText;
    public Button DownloadButton;
    public string DownloadUrl;

    protected void Awake()
    {
        DownloadButton.onClick.AddListener(() => Application.OpenURL(DownloadUrl));
    }

    /// <summary>
    /// async void: the panel appears at once and the rest runs after the fetch. A failed fetch
    /// leaves no link and shows the exception's message instead.
    /// </summary>
    public async void Show()
    {
        Panel.Show();
        DownloadButton.interactable = false;
        try
        {
            var configuration = await CLIConfiguration.FetchConfigurationAsync();
            switch (Application.platform)
            {
                case RuntimePlatform.WindowsPlayer:
                    DownloadUrl = configuration.WindowsX64Url;
                    break;
                case RuntimePlatform.OSXPlayer:
                    // Arm64 Macs get the ARM64 link; any other architecture gets the x64 one.
                    DownloadUrl = RuntimeInformation.OSArchitecture == Architecture.Arm64 ? configuration.MacOSARM64Url : configuration.MacOSX64Url;
                    break;
                default:
                    // Every other platform, editors included, keeps the button disabled and
                    // returns before the version text is written.
                    DownloadUrl = null;
                    MessageText.text = "The CLI " + configuration.Version + " is not available for this operating system.";
                    return;
            }
            MessageText.text = "CLI version " + configuration.Version;
            DownloadButton.interactable = true;
        }
        catch (Exception exception)
        {
            DownloadUrl = null;
            MessageText.text = exception.Message;
        }
    }
}
