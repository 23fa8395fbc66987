/*
 * Fills input fields with the selected object's name, id, and world and screen coordinates. Path
 * and AltId stay filled only while the same object remains selected. Submitting the Text field
 * sends the new text through the driver controller and, while recording, also registers a SetText
 * command. Subscriptions to license status and text results last from Awake until OnDestroy, and
 * selections of the Path and AltId fields are tracked from Start.
 */
using System.Globalization;
using Altom.AltTester.Server;
using AltTester.AltTesterSDK.Driver;
using TMPro;
using UnityEngine;

public class ObjectInformationView : MonoBehaviour
{
    public TMP_InputField ObjectName;
    public TMP_InputField ObjectId;
    public TMP_InputField ObjectWorldX;
    public TMP_InputField ObjectWorldY;
    public TMP_InputField ObjectWorldZ;
    public TMP_InputField ObjectScreenX;
    public TMP_InputField ObjectScreenY;
    public TMP_InputField ObjectScreenZ;
    public TMP_InputField Path;
    public TMP_InputField AltId;
    public AltObject SelectedAltObject;
    public TMP_InputField Text;
    public GameObject LockedPanel;
    public GameObject LockedTextPanel;
    Tracker tracker;

    protected void Awake()
    {
        UiEvents.Instance.SubscriptionStatusChanged += onSubscriptionStatusChanged;
        UiEvents.Instance.GetText += onGetText;
        Text.onSubmit.AddListener(onSubmitText);
    }

    void onSubmitText(string text)
    {
        AltTesterDesktopController.Instance.AltDriverController.SetTextForObject(SelectedAltObject, text);
        var recorder = RecorderController.Instance;
        if (recorder.IsRecording)
        {
            var command = new SetText(new SetTextParams() { Text = text });
            recorder.Register(command);
        }
    }

    void onGetText(bool isTextFound, string text)
    {
        Text.interactable = isTextFound;
        // When no text is found, the field becomes non-interactive and shows a fixed message
        // instead.
        Text.text = isTextFound ? text : "No Text was found on this Object";
    }

    protected void OnDestroy()
    {
        UiEvents.Instance.SubscriptionStatusChanged -= onSubscriptionStatusChanged;
        UiEvents.Instance.GetText -= onGetText;
    }
    protected void Start()
    {
        tracker = Tracker.Instance;
        Path.onSelect.AddListener(a => onSelect("Path"));
        AltId.onSelect.AddListener(a => onSelect("AltId"));
    }

    public void SetObjectInformation(AltObject altObject)
    {
        // A null object clears every field and leaves SelectedAltObject unchanged.
        if (altObject == null)
        {
            ObjectName.text = "";
            ObjectId.text = "";
            ObjectWorldX.text = "";
            ObjectWorldY.text = "";
            ObjectWorldZ.text = "";
            ObjectScreenX.text = "";
            ObjectScreenY.text = "";
            ObjectScreenZ.text = "";
            Path.text = "";
            AltId.text = "";
            Text.text = "";
            return;
        }
        ObjectName.text = altObject.name;
        ObjectId.text = altObject.id.ToString(CultureInfo.InvariantCulture);
        // Coordinates use one decimal place in invariant culture, so 3.14159 shows as "3.1"
        // whatever the locale.
        ObjectWorldX.text = altObject.worldX.ToString("0.0",CultureInfo.InvariantCulture);
        ObjectWorldY.text = altObject.worldY.ToString("0.0", CultureInfo.InvariantCulture);
        ObjectWorldZ.text = altObject.worldZ.ToString("0.0", CultureInfo.InvariantCulture);
        ObjectScreenX.text = altObject.x.ToString("0.0", CultureInfo.InvariantCulture);
        ObjectScreenY.text = altObject.y.ToString("0.0", CultureInfo.InvariantCulture);
        ObjectScreenZ.text = altObject.z.ToString("0.0", CultureInfo.InvariantCulture);
        // Path and AltId are kept only when the new object has the same id as the previous
        // selection. Any other object, or no previous selection, clears them. This comparison runs
        // before SelectedAltObject is replaced, so it checks against the old object.
        Path.text = SelectedAltObject?.id == altObject.id ? Path.text : "";
        AltId.text = SelectedAltObject?.id == altObject.id ? AltId.text : "";
        SelectedAltObject = altObject;
    }

    internal void SetPath(string path)
    {
        Path.text = path;
    }

    internal void SetAltId(string id)
    {
        AltId.text = id;
    }

    private void onSubscriptionStatusChanged(LicenseType licenseType)
    {
        // The community license shows both lock panels and makes Path read-only. Any other license
        // hides the panels and makes Path editable again.
        LockedPanel?.SetActive(licenseType == LicenseType.COMMUNITY);
        Path.interactable = licenseType != LicenseType.COMMUNITY;
        LockedTextPanel?.SetActive(licenseType == LicenseType.COMMUNITY);
    }
    private void onSelect(string selectedInputField)
    {
        tracker.AddTracker(TrackerCategory.INSPECTOR, new Details("action=input_field_selected", "details=" + selectedInputField));
    }
}
