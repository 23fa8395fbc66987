/*
 * Binds one visual-element row of a tree. Setup stores the element and callback, fills the name
 * and value fields, sizes the row, applies the base class match styling and picks an accent or
 * background panel color by selection. Pressing the row while recording registers an assertion on
 * the element's path and value and logs two tracker events. The drop-down press does nothing.
 */
using System.Collections.Generic;
using AltTester.AltTesterSDK.Driver;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class VisualElementController : BaseTreeElementController
{

    public GameObject PrimitivePrefab;
    public TMP_InputField Name;
    public List<TMP_Text> TextElements;
    public TMP_InputField Value;
    EventTrigger eventTrigger;
    public ImageThemeColorController DropDownImageController;


    public void Setup(VisualElement visualElement, ElementsChanged elementsChanged, float elementHeight,float elementWidth, float valueWidth)
    {
        Element = visualElement;
        RectTransform nameRectTransform = Name.transform as RectTransform;
        eventTrigger = GetComponent<EventTrigger>();
        Name.text = visualElement.Name;
        Value.text = visualElement.Value;
        setElementIndentationAndWidth(elementHeight, elementWidth, valueWidth, nameRectTransform);
        ElementsChanged = elementsChanged;
        MatchedElement(DropDownImageController, TextElements);

        if (Element.isSelected)
        {
            PanelColor.ImageColorOption = ImageColorOptions.accent;
        }
        else
        {
            PanelColor.ImageColorOption = ImageColorOptions.background;
        }
        PanelColor.ThemeChanged();
    }

    /// <summary>
    /// Indentation is fixed at zero and the right offset is reset to 0. The panel is elementWidth +
    /// valueWidth + 5 wide, and the value field starts 5 units after the name. With widths of 100
    /// and 200, the panel is 305 wide and the value begins at x 105.
    /// </summary>
    private void setElementIndentationAndWidth(float elementHeight, float elementWidth, float valueWidth, RectTransform nameRectTransform)
    {
        var panelRectTransform = transform as RectTransform;
        var panelElementIndentation = 0;
        panelRectTransform.offsetMin = Vector2.right * panelElementIndentation;
        panelRectTransform.offsetMax = new Vector2(0, panelRectTransform.offsetMax.y);
        panelRectTransform.sizeDelta = new Vector2(elementWidth + valueWidth + offsetBetweenKeyAndValue, elementHeight);
 
        nameRectTransform.sizeDelta = new Vector2(elementWidth, elementHeight);
        RectTransform valueRectTransform = Value.transform as RectTransform;
        valueRectTransform.offsetMin = new Vector2(elementWidth + offsetBetweenKeyAndValue, valueRectTransform.offsetMin.y);
        valueRectTransform.sizeDelta = new Vector2(valueWidth, elementHeight);

    }
    int offsetBetweenKeyAndValue = 5;

    public override void DropDownPressed()
    {
    }

    public override void PrimitivePressed()
    {
        if (!RecorderController.Instance.IsRecording)
        {
            return;
        }
        // The cast relies on Element having been set from the VisualElement passed to Setup.
        VisualElement visualElement = (VisualElement)Element;
        RecorderController.Instance.Register(new GetVisualElementProperty(visualElement.GetPath(), visualElement.Value));
        Tracker.Instance.AddTracker(TrackerCategory.RECORDER, new Details("action=record_command", "details=assert"));
        Tracker.Instance.AddTracker(TrackerCategory.RECORDER, new Details("action=assert", "details=" + visualElement.GetPath()));
    }
}
