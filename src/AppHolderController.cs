/*
 * Shows one connected application's tags in a row of input fields and drives that row's connect
 * button. Init copies the tags, maps the engine string to a GameEngine value, wires the button,
 * applies the license styling and then sets the status. UpdateStatusText sets both the status
 * message and whether the button can be clicked. The static Instance points at whichever row's
 * button was clicked last. License changes arrive through UiEvents only while the component is
 * enabled.
 */
using System;
using Altom.AltTester.Server;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class AppHolderController : MonoBehaviour
{
    public static AppHolderController Instance;
    public TMP_InputField AppNameText;
    public TMP_InputField PlatformText;
    public TMP_InputField PlatformVersionText;
    public TMP_InputField DeviceIdText;
    public TMP_InputField AppIdText;
    public TMP_InputField StatusText;
    public string Name;
    public string AppId;
    public GameEngine GameEngine;
    public Button ConnectButton;
    public GameObject LockedFeature;
    public TMP_Text ConnectButtonText;
    private ConnectedAppTags appTags;

    private bool isActive;

    public void OnEnable()
    {
        UiEvents.Instance.SubscriptionStatusChanged += OnSubscriptionStatusChanged;
    }
    
    public void OnDisable()
    {
        UiEvents.Instance.SubscriptionStatusChanged -= OnSubscriptionStatusChanged;
    }

    internal void Init(ConnectedAppTags appTags, UnityAction clickConnectButton, bool isActive = true, LicenseType licenseType =  LicenseType.COMMUNITY)
    {
        this.appTags = appTags;
        this.isActive = isActive;
        Name = appTags.Name;
        AppId = appTags.AppId;
        // The engine string is compared case-insensitively with the enum names, so "unity" gives
        // UNITY, "Unreal" gives UNREAL, and any other text gives UNKNOWN.
        GameEngine = appTags.GameEngine.Equals(GameEngine.UNREAL.ToString(), StringComparison.CurrentCultureIgnoreCase) ? GameEngine.UNREAL : appTags.GameEngine.Equals(GameEngine.UNITY.ToString(), StringComparison.CurrentCultureIgnoreCase) ?  GameEngine.UNITY : GameEngine.UNKNOWN;
        AppNameText.text = appTags.Name;
        PlatformVersionText.text = appTags.PlatformVersion;
        PlatformText.text = appTags.Platform;
        DeviceIdText.text = appTags.DeviceInstanceId;
        AppIdText.text = appTags.AppId;
        // SelectThisApp is registered before the caller's action, so Instance already points at
        // this row when clickConnectButton runs.
        ConnectButton.onClick.AddListener(SelectThisApp);
        ConnectButton.onClick.AddListener(clickConnectButton);
        // Applies the current license once here, because the subscription event only reports later
        // changes.
        OnSubscriptionStatusChanged(licenseType);
        
        UpdateStatusText();
       
    }

    public void UpdateStatusText()
    {
        // The checks run in order of precedence and the first match returns, so an unknown engine
        // hides every other state.
        if (GameEngine == GameEngine.UNKNOWN)
        {
            ConnectButton.interactable = false;
            StatusText.text = "<#C50000>Error: Unknown game engine. Please wait!</color>";
            return;
        }

        if (appTags.IsInBackground)
        {
            StatusText.text = "<#C50000>Error! Application is not running in foreground!</color>";
            ConnectButton.interactable = false;
            return;
        }

        if (!appTags.OlderVersion)
        {
             StatusText.text = "Ok";
             ConnectButton.interactable = true;
             return;
        }
        
        // isActive only matters for apps on an older SDK: an active one gets a warning but stays
        // connectable, while any other one is shown as an error and its button is disabled.
        if (isActive)
        {
            StatusText.text = "<#C1AD00>Warning! App uses older sdk!</color>";
            ConnectButton.interactable = true;
        }
        else
        {
            StatusText.text = "<#C50000>Error! Only one application with SDK lower than 2.1.0 can be inspected at a time!</color>";
            ConnectButton.interactable = false;
        }
    }

    public void SelectThisApp()
    {
        Instance = this;
    }

    public void OnSubscriptionStatusChanged(LicenseType licenseType)
    {
        // A community license greys out the button's colour and shows the locked overlay, but does
        // not change whether the button can be clicked. ThemeChanged re-applies the chosen colour.
        ConnectButton.GetComponent<ImageThemeColorController>().ImageColorOption = licenseType == LicenseType.COMMUNITY ? ImageColorOptions.disable : ImageColorOptions.button;
        ConnectButton.GetComponent<ImageThemeColorController>().ThemeChanged();
        LockedFeature.SetActive(licenseType == LicenseType.COMMUNITY);
     
    }

    public void SetConnectionButtonInteractability(bool interactable)
    {
        ConnectButton.interactable = interactable;
    }

    public void SetTextForConnectionButton(string text)
    {
        ConnectButtonText.text = text;
    }
    
}
