/*
 * Small inspector parts fed by UiEvents. ElementInfoController passes a newly selected object to
 * its view and keeps that object's components and whether it has text. ScreenshotViewController
 * keeps the latest screenshot. AltTesterDesktopPanelsController shows one panel by toggling the
 * active state of two objects.
 */
using System.Collections.Generic;
using AltTester.AltTesterSDK.Driver;
using UnityEngine;

/// <summary>
/// What the inspector knows of the selected object: its components and whether it has a text.
/// </summary>
public class ElementInfoController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the last instance to wake is the one reached.
    /// </summary>
    public static ElementInfoController Instance;
    public ObjectInformationView ObjectInformationView;
    public List<AltComponent> ComponentControllers = new List<AltComponent>();
    public bool HasText;

    protected void Awake()
    {
        Instance = this;
        UiEvents.Instance.SelectedElementChanged += onSelectedElementChanged;
        UiEvents.Instance.ObjectComponentsChanged += onObjectComponentsChanged;
        UiEvents.Instance.GetText += onGetText;
    }

    /// <summary>
    /// Removes the handlers added in Awake, so UiEvents stops calling a destroyed component.
    /// </summary>
    protected void OnDestroy()
    {
        UiEvents.Instance.SelectedElementChanged -= onSelectedElementChanged;
        UiEvents.Instance.ObjectComponentsChanged -= onObjectComponentsChanged;
        UiEvents.Instance.GetText -= onGetText;
    }

    private void onSelectedElementChanged(AltObject altObject, bool someBool)
    {
        ObjectInformationView.SetObjectInformation(altObject);
    }

    private void onObjectComponentsChanged(List<AltComponent> components)
    {
        // The list from the event is stored by reference as given.
        ComponentControllers = components;
    }

    private void onGetText(bool isTextFound, string text)
    {
        // Only the flag is kept; the text itself is not stored.
        HasText = isTextFound;
    }
}

/// <summary>
/// The app's screenshot view: keeps the last screenshot and whether the pointer is over it.
/// </summary>
public class ScreenshotViewController : MonoBehaviour
{
    public bool MouseOnScreenshot;
    public AltTextureInformation Screenshot;

    protected void Awake()
    {
        UiEvents.Instance.ScreenshotChanged += onScreenshotChanged;
    }

    protected void OnDestroy()
    {
        UiEvents.Instance.ScreenshotChanged -= onScreenshotChanged;
    }

    private void onScreenshotChanged(AltTextureInformation textureInformation)
    {
        Screenshot = textureInformation;
    }
}

public class GettingStartedController : MonoBehaviour
{
    public string SelectedPlatform;
}

/// <summary>
/// Shows either the inspector or the recorder panel.
/// </summary>
public class AltTesterDesktopPanelsController : MonoBehaviour
{
    public GameObject InspectorPanel;
    public GameObject RecorderPanel;

    /// <summary>
    /// Either call leaves exactly one of the two panels active.
    /// </summary>
    public void AltTesterDesktopChosen()
    {
        RecorderPanel.SetActive(false);
        InspectorPanel.SetActive(true);
    }

    public void RecorderChosen()
    {
        InspectorPanel.SetActive(false);
        RecorderPanel.SetActive(true);
    }
}
