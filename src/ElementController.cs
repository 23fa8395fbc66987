/*
 * Renders one row of the hierarchy tree from its HierarchyElement. Setup applies the name, dimming
 * for disabled objects, the selection highlight, indentation, arrow rotation and the scene or
 * object icons. Clicks go to the desktop controller singleton, and this row only reflects the
 * flags on HierarchyElement. The row width is recomputed on each screen size change through a
 * subscription held from Start until OnDestroy.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ElementController : MonoBehaviour, IPointerClickHandler
{
    public HierarchyData HierarchyData;
    public LayoutElement LayoutElement;
    public RectTransform RectTransformPanel;
    public HierarchyElement HierarchyElement;
    public Image PanelImage;
    public Image DropDownImage;
    public Image SceneIconImage;
    public TMP_Text ObjectTypeText;
    public TMP_Text Text;
    public bool IsSelected = false;
    public bool IsScene=false;
    public bool IsExpandable = true;
    public bool IsExpanded = true;
    public ThemeData ThemeData;
    public SettingsData SettingsData;
    public Button ObjectSelectionButton;
    public int ElementId { get { return HierarchyElement.Id; } }

    protected void Start()
    {
        UiEvents.Instance.ScreenSizeChanged += setElementIndentationAndWidth;
    }

    protected void OnDestroy()
    {
        UiEvents.Instance.ScreenSizeChanged -= setElementIndentationAndWidth;
    }

    public void Setup()
    {
        Text.text = HierarchyElement.Name;
        // Disabled objects keep the theme RGB but drop to 60% opacity, and later color changes
        // keep this alpha.
        Text.color = new Color(Text.color.r, Text.color.g, Text.color.b, HierarchyElement.Enabled ? 1f : 0.6f);
        SetSelected(HierarchyElement.Selected);
        setElementIndentationAndWidth();
        setDropDownImageAngle();
        setSceneTypeObject();
        setObjectType();
    }

    private void setObjectType()
    {
        ObjectTypeText?.gameObject.SetActive(!HierarchyElement.IsScene);
        ObjectTypeText.text = HierarchyElement.IsUiToolkit ? "\uF121" : "\uF1B2";
    }

    private void setSceneTypeObject()
    {
        SceneIconImage?.gameObject.SetActive(HierarchyElement.IsScene);
        ObjectSelectionButton.enabled = !HierarchyElement.IsScene;
    }
    private void setElementFontColor(Color fontColor)
    {
        // Only RGB is compared, so any alpha on the highlight color still counts as a match. On a
        // match, the text theme controller is told that a custom color is in use.
        bool isHighlighted = fontColor.r == SettingsData.HighlightColor.r && fontColor.g == SettingsData.HighlightColor.g && fontColor.b == SettingsData.HighlightColor.b;
        Text.color = new Color(fontColor.r, fontColor.g, fontColor.b,  Text.color.a);
        Text.GetComponent<TextThemeController>().CustomFontColor = isHighlighted;
        if (IsExpandable)
        {
            setImageThemeColorAndTextAlpha(DropDownImage, Text, isHighlighted, fontColor);
        }
        if (HierarchyElement.IsScene)
        {
            setImageThemeColorAndTextAlpha(SceneIconImage, Text, isHighlighted, fontColor);
        }
    }

    /// <summary>
    /// When highlighted, the icon is flagged as custom-colored. Otherwise the theme controller
    /// reapplies the theme first. In both cases the icon is then tinted with fontColor at the
    /// text's current alpha, so icons fade along with disabled text.
    /// </summary>
    private static void setImageThemeColorAndTextAlpha(Image image, TMP_Text text, bool isHighlighted, Color fontColor)//might be overkill to specify a font color for the click on the dropdown button
    {
        ImageThemeColorController imageThemeColorController = image.GetComponent<ImageThemeColorController>();
        imageThemeColorController.CustomImageColor = isHighlighted;
        if (!isHighlighted)
            imageThemeColorController.ThemeChanged();
        image.color = new Color(fontColor.r, fontColor.g, fontColor.b, text.color.a);

    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Only right clicks on scene rows are acted on here, and all other pointer clicks are
        // ignored.
        if (eventData.button == PointerEventData.InputButton.Right&&HierarchyElement.IsScene)
        {
            UiEvents.Instance.OnRightClickSceneInHierarchy(HierarchyElement.Id, HierarchyElement.Name);
        }
    }

    public void OnElementClicked()
    {
        Tracker.Instance.AddTracker(TrackerCategory.INSPECTOR, new Details("action=object_selected_from_hierarchy"));
        AltTesterDesktopController.Instance.OnSelectInHierarchy(HierarchyElement);
    }

    public void OnDropDownButtonClick()
    {
        AltTesterDesktopController.Instance.OnElementExpandToggled(HierarchyElement.Id);
    }

    public void SetSelected(bool isSelected)
    {
        IsSelected = isSelected;
        var highlightedColor = new Color(SettingsData.HighlightColor.r, SettingsData.HighlightColor.g, SettingsData.HighlightColor.b);
        // Matched rows use the highlight RGB with alpha forced to 1, and other rows use the theme
        // text color. PanelImage alone shows selection.
        setElementFontColor(HierarchyElement.Matched ? highlightedColor : ThemeData.TextColor);
        PanelImage.enabled = isSelected;
    }

    //Size the panel and text width to be as big as possible
    private void setElementIndentationAndWidth()
    {
        // Each generation indents by 11 units on top of a 2-unit base, so generation 2 gives 24.
        // The width is the larger of scroll width minus 20 and text width plus indent plus 15.
        // With a scroll width of 300 and text width of 100, that is max(280, 139) = 280.
        var panelElementIndentation = HierarchyElement.Generation * 11 + 2;
        RectTransformPanel.offsetMin = Vector2.right * panelElementIndentation;
        LayoutElement.preferredWidth = Mathf.Max(HierarchyData.ScrollWidth - 20f, Text.preferredWidth + panelElementIndentation + 15f);
    }

    private void setDropDownImageAngle()
    {
        if (!IsExpandable)
        {
            return;
        }
        // Expanded rows rotate the arrow -90 degrees about Z, and collapsed rows reset it to zero.
        DropDownImage.rectTransform.eulerAngles = HierarchyElement.Expanded ? Vector3.forward * 90 * -1 : Vector3.zero;
    }
}
