/*
 * A central publish-subscribe hub for the UI. Each occurrence has a delegate type, a public event
 * of that type and an On... method that raises it with the arguments it is given. Publishers call
 * On... methods on UiEvents.Instance, and subscribers add handlers with += and remove them with
 * -=, as OverlayButtonController does in Awake and OnDestroy. All code shares the one instance, so
 * a handler stays attached, and its target stays reachable, until it is removed. Raising runs the
 * handlers synchronously on the caller's thread, in the order they were added, before the On...
 * method returns.
 */
using Altom.AltTester.Server;
using AltTester.AltTesterSDK.Driver;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;

public class UiEvents
{

    /// <summary>
    /// The hub gives no meaning to either argument; both reach SelectedElementChanged handlers
    /// exactly as they were passed to OnSelectedElementChanged.
    /// </summary>
    public delegate void SelectedElementChangedEventHandler(AltObject altObject, bool someBool);
    /// <summary>
    /// Because these are events and not public delegate fields, code outside UiEvents can only add
    /// or remove handlers. It can never invoke or replace the list, which is why each event has an
    /// On... method below.
    /// </summary>
    public event SelectedElementChangedEventHandler SelectedElementChanged;

    public delegate void ObjectComponentsChangedEventHandler(List<AltComponent> listComponents);
    public event ObjectComponentsChangedEventHandler ObjectComponentsChanged;

    public delegate void ComponentMethodsChangedEventHandler(List<string> classAltMethods, List<string> inheritedAltMethods);
    public event ComponentMethodsChangedEventHandler ComponentMethodsChanged;

    /// <summary>
    /// The string is passed on without parsing or checking, so any rules about its format belong to
    /// the publisher and its subscribers.
    /// </summary>
    public delegate void ServerVersionReceivedEventHandler(string serverVersion);
    public event ServerVersionReceivedEventHandler ServerVersionReceived;

    public delegate void PropertyValueReceivedEventHandler(string value);
    public event PropertyValueReceivedEventHandler PropertyValueReceived;

    public delegate void GetAllLoadedSceneEventHandler(List<string> scenes);
    public event GetAllLoadedSceneEventHandler GetAllLoadedScene;

    public delegate void ElementsExpandEventHandler();
    public event ElementsExpandEventHandler ElementsExpand;

    /// <summary>
    /// The list is passed by reference to every subscriber, so a handler that changes it also
    /// changes what later handlers see during the same raise.
    /// </summary>
    public delegate void AllElementsChangedEventHandler(List<AltObjectLight> altObjectLights);
    public event AllElementsChangedEventHandler AllElementsChanged;

    public delegate void ComponentFieldsChangedEventHandler(List<AltProperty> classAltFields, List<AltProperty> inheritedAltFields, AltComponent altComponent);
    public event ComponentFieldsChangedEventHandler ComponentFieldsChanged;

    public delegate void ComponentPropertiesChangedEventHandler(List<AltProperty> classAltProperties, List<AltProperty> inheritedAltProperties, AltComponent altComponent);
    public event ComponentPropertiesChangedEventHandler ComponentPropertiesChanged;

    /// <summary>
    /// The values are typed as object, so a handler must cast each value to read it as its real
    /// type.
    /// </summary>
    public delegate void UIToolkitPropertiesChangedEventHandler(Dictionary<string, object> classAltProperties);
    public event UIToolkitPropertiesChangedEventHandler UIToolkitPropertiesChanged;

    public delegate void AllScenesChangedEventHandler(List<string> scenes);
    public event AllScenesChangedEventHandler AllScenesChanged;

    public delegate void ConnectedEventHandler();
    public event ConnectedEventHandler Connected;

    /// <summary>
    /// The reason is passed on unchanged. The hub keeps no record of connection state, so a
    /// subscriber added after a loss does not hear about that loss.
    /// </summary>
    public delegate void ConnectionLostEventHandler(ConnectionLostReason reason);
    public event ConnectionLostEventHandler ConnectionLost;

    /// <summary>
    /// LicenseActivated and SubscriptionStatusChanged both carry a LicenseType but are separate
    /// events; raising one never raises the other.
    /// </summary>
    public delegate void LicenseActivatedEventHandler(LicenseType licenseType);
    public event LicenseActivatedEventHandler LicenseActivated;

    public delegate void LogsActivatedEventHandler();
    public event LogsActivatedEventHandler LogsActivated;

    public delegate void AllCamerasChangedEventHandler(List<AltObject> altObjects);
    public event AllCamerasChangedEventHandler AllCamerasChanged;

    public delegate void MaxFramerateChangedEventHandler();
    public event MaxFramerateChangedEventHandler MaxFramerateChanged;

    public delegate void ThemeChangedEventHandler();
    public event ThemeChangedEventHandler ThemeChanged;

    public delegate void ScreenshotChangedEventHandler(AltTextureInformation textureInformation);
    public event ScreenshotChangedEventHandler ScreenshotChanged;

    public delegate void ScreenSizeChangedEventHandler();
    /// <summary>
    /// Raised by OnScreenSizeChanged; OverlayButtonController subscribes to it to run its width
    /// check again.
    /// </summary>
    public event ScreenSizeChangedEventHandler ScreenSizeChanged;

    public delegate void ScreenActionChangedEventHandler(ScreenAction screenAction);
    public event ScreenActionChangedEventHandler ScreenActionChanged;

    public delegate void ElementExpandToggleEventHandler(int elementId);
    public event ElementExpandToggleEventHandler ElementExpandToggle;

    /// <summary>
    /// The ShowHide events carry no flag, so the hub does not say whether to show or hide; each
    /// handler decides.
    /// </summary>
    public delegate void ShowHideLiveUpdateOverlayEventHandler();
    public event ShowHideLiveUpdateOverlayEventHandler ShowHideLiveUpdateOverlay;

    public delegate void ShowHideTimeScaleOverlayEventHandler();
    public event ShowHideTimeScaleOverlayEventHandler ShowHideTimeScaleOverlay;

    /// <summary>
    /// The Newtonsoft.Json token and the FieldElement are passed as references, so every handler
    /// sees the same token instance.
    /// </summary>
    public delegate void ComponentPropertyAddedEventHandler(JToken jToken, FieldElement fieldElement);
    public event ComponentPropertyAddedEventHandler ComponentPropertyAdded;

    public delegate void ObjectPathChangedEventHandler(string path);
    public event ObjectPathChangedEventHandler ObjectPathChanged;

    public delegate void ValueInSearchbarChangedEventHandler();
    public event ValueInSearchbarChangedEventHandler ValueInSearchbarChanged;

    public delegate void ResetSearchEventHandler();
    public event ResetSearchEventHandler ResetSearch;

    public delegate void DeselectElementEventHandler();
    public event DeselectElementEventHandler DeselectElement;

    /// <summary>
    /// FindNextMatch carries an index, while FindPreviousMatch carries none. The hub puts no limits
    /// on the index, so any bounds checks are up to the handlers.
    /// </summary>
    public delegate void FindNextMatchEventHandler(int index);
    public event FindNextMatchEventHandler FindNextMatch;

    public delegate void FindPreviousMatchEventHandler();
    public event FindPreviousMatchEventHandler FindPreviousMatch;

    public delegate void SetCurrentMatchOutOfAllMatchesEventHandler(string text);
    public event SetCurrentMatchOutOfAllMatchesEventHandler SetCurrentMatchOutOfAllMatches;

    public delegate void SelectorChosenEventHandler(By selector);
    public event SelectorChosenEventHandler SelectorChosen;

    public delegate void ObjectAltIdChangedEventHandler(string altID);
    public event ObjectAltIdChangedEventHandler ObjectAltIdChanged;

    public delegate void HighlightColorChangedEventHandler();
    public event HighlightColorChangedEventHandler HighlightColorChanged;

    public delegate void MatchingElementsResponseEventHandler(List<AltObject> altObjects);
    public event MatchingElementsResponseEventHandler MatchingElementsResponse;

    public delegate void RightClickSceneInHierarchyEventHandler(int id, string name);
    public event RightClickSceneInHierarchyEventHandler RightClickSceneInHierarchy;

    /// <summary>
    /// The error reaches handlers as an Exception object; the hub itself never throws it.
    /// </summary>
    public delegate void GetMatchingElementsErrorEventHandler(Exception error);
    public event GetMatchingElementsErrorEventHandler GetMatchingElementsError;

    /// <summary>
    /// The position, scene name and Direction are passed on untouched: a click at (120, 340, 0)
    /// reaches every handler as that same Vector3.
    /// </summary>
    public delegate void ShowHierarchyMenuEventHandler(Vector3 mousePosition, string sceneName, Direction direction);
    public event ShowHierarchyMenuEventHandler ShowHierarchyMenu;

    public delegate void ExpandChildrenInSceneEventHandler();
    public event ExpandChildrenInSceneEventHandler ExpandChildrenInScene;

    public delegate void CollapseChildrenInSceneEventHandler();
    public event CollapseChildrenInSceneEventHandler CollapseChildrenInScene;

    public delegate void SelectorsMenuActivatedEventHandler();
    public event SelectorsMenuActivatedEventHandler SelectorsMenuActivated;

    public delegate void SceneToggleChangedEventHandler(string sceneName, bool value);
    public event SceneToggleChangedEventHandler SceneToggleChanged;

    public delegate void SubscriptionStatusChangedEventHandler(LicenseType licenseType);
    public event SubscriptionStatusChangedEventHandler SubscriptionStatusChanged;

    public delegate void ServerCertificateChangedEventHandler();
    public event ServerCertificateChangedEventHandler ServerCertificateChanged;

    public delegate void AltTesterFilesPathChangedEventHandler();
    public event AltTesterFilesPathChangedEventHandler AltTesterFilesPathChanged;

    /// <summary>
    /// The event comes before its delegate type here. C# allows members in any order, so this pair
    /// works the same as the pairs above.
    /// </summary>
    public event LiveUpdateOnEventHandler LiveUpdateOn;
    public delegate void LiveUpdateOnEventHandler();

    public event LiveUpdateOffEventHandler LiveUpdateOff;
    public delegate void LiveUpdateOffEventHandler();

    public event FindObjectAtCoordinatesEventHandler FindObjectAtCoordinates;
    public delegate void FindObjectAtCoordinatesEventHandler(AltObject altObject, float duration);

    public event ShowHideIncludeSetupOverlayEventHandler ShowHideIncludeSetupOverlay;
    public delegate void ShowHideIncludeSetupOverlayEventHandler();

    public event ShowHideClickOnObjectRecorderOverlayEventHandler ShowHideClickOnObjectRecorderOverlay;
    public delegate void ShowHideClickOnObjectRecorderOverlayEventHandler();

    public event StopRecordingEventHandler StopRecording;
    public delegate void StopRecordingEventHandler();

    public delegate void ElementListAreaSizeChangedEventHandler();
    public event ElementListAreaSizeChangedEventHandler ElementListAreaSizeChanged;

    /// <summary>
    /// The default of false on the delegate applies only when the event is invoked inside this
    /// class; outside callers go through OnTrackingStatusChanged, which has the same default.
    /// </summary>
    public delegate void TrackingStatusChangedEventHandler(bool TrackingStatus, bool isFromLicenseCapabilities=false);
    public event TrackingStatusChangedEventHandler TrackingStatusChanged;

    public delegate void TermsAndConditionsAcceptedEventHandler(bool TACStatus);
    public event TermsAndConditionsAcceptedEventHandler TermsAndConditionsAccepted;

    public delegate void ClearHierarchyEventHandler();
    public event ClearHierarchyEventHandler ClearHierarchy;

    public delegate void ReCheckLicenseEventHandler();
    public event ReCheckLicenseEventHandler ReCheckLicense;

    public delegate void LiveUpdateFrameRateChangedEventHandler();
    public event LiveUpdateFrameRateChangedEventHandler LiveUpdateFrameRateChanged;

    /// <summary>
    /// Its name ends in Event rather than EventHandler, but it is used the same way as the other
    /// delegate types.
    /// </summary>
    public delegate void ConnectionPageDisplayedEvent(bool isDisplayed);
    public event ConnectionPageDisplayedEvent ConnectionPageDisplayed;

    public delegate void LicenseAddedEvent(bool added);
    public event LicenseAddedEvent LicenseAdded;

    public delegate void NewsStatusUpdatedEvent();
    public event NewsStatusUpdatedEvent NewsStatusUpdated;

    public delegate void GameEngineReceivedEventHandler(GameEngine gameEngine);
    public event GameEngineReceivedEventHandler GameEngineReceived;

    /// <summary>
    /// The found flag and the text are passed together in one call; the hub does not work out one
    /// from the other.
    /// </summary>
    public delegate void GetTextEvent(bool isTextFound, string text);
    public event GetTextEvent GetText;
    /// <summary>
    /// The backing field for Instance; it stays null until Instance is first read.
    /// </summary>
    private static UiEvents instance;

    /// <summary>
    /// A private constructor, so no other class can create a UiEvents, and all publishers and
    /// subscribers share the one from Instance.
    /// </summary>
    private UiEvents()
    {
    }

    public static UiEvents Instance
    {
        get
        {
            // The first read creates the hub, and every later read returns the same object, so
            // handlers added before anything is raised are kept.
            if (instance == null)
            {
                instance = new UiEvents();
            }
            return instance;
        }
    }

    public void OnSelectedElementChanged(AltObject altObject, bool someBool)
    {
        // ?.Invoke reads the event once and calls it only if it is not null, so raising with no
        // subscribers does nothing. The handler list is fixed at that read, so handlers added or
        // removed during a raise take effect from the next raise.
        SelectedElementChanged?.Invoke(altObject, someBool);
    }

    public void OnObjectComponentsChanged(List<AltComponent> altComponents)
    {
        // If a handler throws, the handlers after it in the list are skipped and the exception
        // reaches whoever called the On... method; this is true of every raise method here.
        ObjectComponentsChanged?.Invoke(altComponents);
    }

    public void OnComponentMethodsChanged(List<string> classAltMethods, List<string> inheritedAltMethods)
    {
        ComponentMethodsChanged?.Invoke(classAltMethods, inheritedAltMethods);
    }

    public void OnServerVersionReceived(string serverVersion)
    {
        ServerVersionReceived?.Invoke(serverVersion);
    }

    public void OnPropertyValueReceived(string value)
    {
        PropertyValueReceived?.Invoke(value);
    }

    public void OnGetAllLoadedScene(List<string> scenes)
    {
        GetAllLoadedScene?.Invoke(scenes);
    }

    public void OnElementsExpand()
    {
        ElementsExpand?.Invoke();
    }

    public void OnAllElementsChanged(List<AltObjectLight> altObjectLights)
    {
        AllElementsChanged?.Invoke(altObjectLights);
    }

    public void OnComponentFieldsChanged(List<AltProperty> classAltFields, List<AltProperty> inheritedAltFields, AltComponent altComponent)
    {
        ComponentFieldsChanged?.Invoke(classAltFields, inheritedAltFields, altComponent);
    }

    public void OnComponentPropertiesChanged(List<AltProperty> classAltProperties, List<AltProperty> inheritedAltProperties, AltComponent altComponent)
    {
        ComponentPropertiesChanged?.Invoke(classAltProperties, inheritedAltProperties, altComponent);
    }

    public void OnUIToolkitPropertiesChanged(Dictionary<string,object> classAltProperties)
    {
        UIToolkitPropertiesChanged?.Invoke(classAltProperties);
    }

    public void OnAllScenesChanged(List<string> scenes)
    {
        AllScenesChanged?.Invoke(scenes);
    }

    public void OnConnected()
    {
        Connected?.Invoke();
    }

    public void OnConnectionLost(ConnectionLostReason reason)
    {
        ConnectionLost?.Invoke(reason);
    }

    public void OnLicenseActivated(LicenseType licenseType)
    {
        LicenseActivated?.Invoke(licenseType);
    }

    public void OnLogsActivated()
    {
        LogsActivated?.Invoke();
    }

    public void OnAllCamerasChanged(List<AltObject> altObjects)
    {
        AllCamerasChanged?.Invoke(altObjects);
    }

    public void OnMaxFramerateChanged()
    {
        MaxFramerateChanged?.Invoke();
    }

    public void OnThemeChanged()
    {
        ThemeChanged?.Invoke();
    }
    public void OnScreenshotChanged(AltTextureInformation textureInformation)
    {
        ScreenshotChanged?.Invoke(textureInformation);
    }

    public void OnScreenSizeChanged()
    {
        // Every live OverlayButtonController and subclass checks its visibility again, except an
        // OverlayHelpController that is closed, which ignores the call.
        ScreenSizeChanged?.Invoke();
    }

    public void OnScreenActionChanged(ScreenAction screenAction)
    {
        ScreenActionChanged?.Invoke(screenAction);
    }

    public void OnElementExpandToggle(int elementId)
    {
        ElementExpandToggle?.Invoke(elementId);
    }

    public void OnShowHideLiveUpdateOverlay()
    {
        ShowHideLiveUpdateOverlay?.Invoke();
    }

    public void OnShowHideTimeScaleOverlay()
    {
        ShowHideTimeScaleOverlay?.Invoke();
    }

    public void OnComponentPropertyAdded(JToken jToken, FieldElement fieldElement )
    {
        ComponentPropertyAdded?.Invoke(jToken,fieldElement);
    }

    public void OnObjectPathChanged(string path)
    {
        ObjectPathChanged?.Invoke(path);
    }

    public void OnValueInSearchbarChanged()
    {
        ValueInSearchbarChanged?.Invoke();
    }

    public void OnResetSearch()
    {
        ResetSearch?.Invoke();
    }

    public void OnDeselectElement()
    {
        DeselectElement?.Invoke();
    }

    public void OnFindNextMatch(int index)
    {
        // The index is passed on as given: OnFindNextMatch(3) calls each handler with 3.
        FindNextMatch?.Invoke(index);
    }

    public void OnFindPreviousMatch()
    {
        FindPreviousMatch?.Invoke();
    }

    public void OnSetCurrentMatchOutOfAllMatches(string text)
    {
        SetCurrentMatchOutOfAllMatches?.Invoke(text);
    }

    public void OnSelectorChosen(By selector)
    {
        // The selector value reaches SelectorChosen handlers unchanged.
        SelectorChosen?.Invoke(selector);
    }

    public void OnObjectAltIdChanged(string altID)
    {
        ObjectAltIdChanged?.Invoke(altID);
    }

    public void OnHighlightColorChanged()
    {
        HighlightColorChanged?.Invoke();
    }

    public void OnMatchingElementsResponse(List<AltObject> altObjects)
    {
        MatchingElementsResponse?.Invoke(altObjects);
    }

    public void OnRightClickSceneInHierarchy(int id, string name)
    {
        RightClickSceneInHierarchy?.Invoke(id, name);
    }

    public void OnGetMatchingElementsError(Exception error)
    {
        GetMatchingElementsError?.Invoke(error);
    }

    public void OnShowHierarchyMenu(Vector3 mousePosition, string sceneName, Direction direction)
    {
        ShowHierarchyMenu?.Invoke(mousePosition, sceneName, direction);
    }

    public void OnExpandChildrenInScene()
    {
        ExpandChildrenInScene?.Invoke();
    }

    public void OnCollapseChildrenInScene()
    {
        CollapseChildrenInScene?.Invoke();
    }

    public void OnSelectorsMenuActivated()
    {
        SelectorsMenuActivated?.Invoke();
    }

    public void OnSceneToggleChanged(string sceneName, bool value)
    {
        SceneToggleChanged?.Invoke(sceneName, value);
    }

    public void OnLiveUpdateOn()
    {
        LiveUpdateOn?.Invoke();
    }

    public void OnLiveUpdateOff()
    {
        LiveUpdateOff?.Invoke();
    }

    public void OnFindObjectAtCoordinates(AltObject altObject, float duration)
    {
        // The object and the duration reach handlers as given; the hub does not wait for or time
        // anything.
        FindObjectAtCoordinates?.Invoke(altObject, duration);
    }

    public void OnShowHideIncludeSetupOverlay()
    {
        ShowHideIncludeSetupOverlay?.Invoke();
    }

    public void OnShowHideClickOnObjectRecorderOverlay()
    {
        ShowHideClickOnObjectRecorderOverlay?.Invoke();
    }

    public void OnStopRecording()
    {
        StopRecording?.Invoke();
    }

    public void OnElementListAreaSizeChanged()
    {
        // This call is split across two lines, but it is the same null-checked raise as the
        // others.
        ElementListAreaSizeChanged?.Invoke()
            ;
    }

    public void OnTrackingStatusChanged(bool TrackingStatus, bool isFromLicenseCapabilities=false)
    {
        // isFromLicenseCapabilities defaults to false, so OnTrackingStatusChanged(true) reaches
        // handlers as (true, false).
        TrackingStatusChanged?.Invoke(TrackingStatus, isFromLicenseCapabilities);
    }

    public void OnTermsAndConditionsAccepted(bool TACStatus)
    {
        TermsAndConditionsAccepted?.Invoke(TACStatus);
    }

    public void OnClearHierarchy()
    {
        ClearHierarchy?.Invoke();
    }

    public void OnReCheckLicense()
    {
        ReCheckLicense?.Invoke();
    }

    public void OnLiveUpdateFrameRateChanged()
    {
        LiveUpdateFrameRateChanged?.Invoke();
    }

    public void OnSubscriptionStatusChanged(LicenseType licenseType)
    {
        SubscriptionStatusChanged?.Invoke(licenseType);
    }

    public void OnServerCertificateChanged()
    {
        ServerCertificateChanged?.Invoke();
    }

    public void OnAltTesterFilesPathChanged()
    {
        AltTesterFilesPathChanged?.Invoke();
    }

    public void OnConnectionPageDisplayed(bool isDisplayed)
    {
        ConnectionPageDisplayed?.Invoke(isDisplayed);
    }

    public void OnGetText(bool isTextFound, string text)
    {
        // Both values reach handlers together in one call.
        GetText?.Invoke(isTextFound, text);
    }

    public void OnLicenseAdded(bool added)
    {
        LicenseAdded?.Invoke(added);
    }

    public void OnNewsStatusUpdated()
    {
        NewsStatusUpdated?.Invoke();
    }

    public void OnGameEngineReceived(GameEngine gameEngine)
    {
        // Like the rest, this passes its argument on unchanged and returns only after every
        // handler has run.
        GameEngineReceived?.Invoke(gameEngine);
    }
}
