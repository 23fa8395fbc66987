// Settings, header, inspector and widget parts of the program's scenes (the paths their scripts Find, their
// fields, the row prefab) with AltTesterDesktopController, wired inactive; Go() switches them on.
using System;
using System.Collections.Generic;
using System.Linq;
using AdvancedColorPicker;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Everything under Root is built while Root is inactive, so Unity calls no Awake on these
/// components until Go activates it, after every field is wired.
/// </summary>
public class InspectorScene
{
    /// <summary>
    /// One shared event with no EventSystem; PointerEventData defaults to the left button.
    /// </summary>
    public static readonly PointerEventData Left = new PointerEventData(null);
    public readonly AltTesterDesktopController Desktop;
    public readonly GameObject Root;
    public GameObject Content;
    public Scrollbar Bar;
    public MenuController Menu;
    public ObjectInformationView Info;
    public RecorderController Recorder;
    public SettingsView Settings;
    public ConfigureAIExtensionController Cli;
    public MainHeaderController Header;
    public VersionsController Versions;
    public AltTesterDesktopPanelsController Panels;

    public InspectorScene()
    {
        // Clears statics left by earlier tests: engine loop, licence back to defaults, not
        // connected.
        EngineLoop.Reset();
        SubscriptionController.CurrentCapabilities = new LicenseCapabilities();
        AltTesterDesktopController.IsConnected = false;
        // Not under Root, so it is live before the parts that look it up.
        Desktop = new GameObject("AltTesterDesktop").AddComponent<AltTesterDesktopController>();
        Root = new GameObject("Canvas", typeof(RectTransform));
        Root.SetActive(false);
    }

    public void Go()
    {
        Root.SetActive(true);
        // One frame, so Start runs on everything just activated.
        EngineLoop.RunFrames(1);
    }

    /// <summary>
    /// Walks the segments of path, reusing an existing child of that name or creating one with a
    /// RectTransform. So "Header/InspectButton" and "Header/RecordButton" share one Header. The
    /// components go only on the last object.
    /// </summary>
    public static GameObject Child(GameObject parent, string path, params Type[] components)
    {
        var go = parent;
        foreach (var name in path.Split('/'))
        {
            var next = go.transform.Cast<Transform>().FirstOrDefault(t => t.name == name)?.gameObject ?? new GameObject(name, typeof(RectTransform));
            next.transform.SetParent(go.transform);
            go = next;
        }
        Array.ForEach(components, type => go.AddComponent(type));
        return go;
    }

    /// <summary>
    /// T is added first, and GetComponent returns that T.
    /// </summary>
    public static T Add<T>(GameObject parent, string path, params Type[] more) where T : Component =>
        (T)Child(parent, path, new[] { typeof(T) }.Concat(more).ToArray()).GetComponent(typeof(T));

    public static T Themed<T>(GameObject parent, string path, ImageColorOptions option = ImageColorOptions.accent) where T : Component
    {
        // Distinct keeps T from being added twice when it is Image or ImageThemeColorController
        // itself, as in Themed<Image>.
        var go = Child(parent, path, new[] { typeof(T), typeof(Image), typeof(ImageThemeColorController) }.Distinct().ToArray());
        go.GetComponent<ImageThemeColorController>().ImageColorOption = option;
        return go.GetComponent<T>();
    }

    public static TMP_Text Text(GameObject parent, string path) => Add<TextMeshProUGUI>(parent, path, typeof(TextThemeController));

    /// <summary>
    /// Drops alpha to 1, so (0.2, 0.4, 0.6, 0.5) becomes (0.2, 0.4, 0.6, 1).
    /// </summary>
    public static Color Rgb(Color c) => new Color(c.r, c.g, c.b);

    public static Color Tint(Component button) => button.GetComponent<Image>().color;

    /// <summary>
    /// Searches inactive objects too and takes the first whose full path ends in "/" + path. So
    /// "CanvasSettingsPanel/SettingsPanel" matches "/Canvas/CanvasSettingsPanel/SettingsPanel".
    /// </summary>
    public T Get<T>(string path) where T : Component => Root.GetComponentsInChildren<T>(true).First(c => PathOf(c.transform).EndsWith("/" + path));

    /// <summary>
    /// Gives paths with a leading slash, such as "/Canvas/Header".
    /// </summary>
    static string PathOf(Transform t) => t == null ? "" : PathOf(t.parent) + "/" + t.name;

    /// <summary>Gives each public input field of the component a child field of that name.</summary>
    static void Fields(Component owner)
    {
        // Every public TMP_InputField field gets a child named after the field, for example
        // Versions.DriverVersionInputFieldText.
        foreach (var field in owner.GetType().GetFields().Where(f => f.FieldType == typeof(TMP_InputField)))
        {
            field.SetValue(owner, Add<TMP_InputField>(owner.gameObject, field.Name));
        }
    }

    /// <summary>The hierarchy list (ScrollController over HierarchyController) and the scene menu.</summary>
    public InspectorScene WithHierarchy(float height = 400)
    {
        // The ScrollRect and HierarchyController share one object; height sets the list's visible
        // height.
        var scrollRect = Add<ScrollRect>(Root, "Hierarchy", typeof(HierarchyController));
        var list = scrollRect.gameObject;
        ((RectTransform)list.transform).sizeDelta = new Vector2(300, height);
        Child(list, "Viewport", typeof(Mask));
        Content = Child(list, "Content");
        Bar = Add<Scrollbar>(list, "Scrollbar");
        Bar.value = 1;
        scrollRect.content = (RectTransform)Content.transform;
        scrollRect.verticalScrollbar = Bar;
        // An inactive Prefabs parent keeps the Element row template's scripts from running.
        Child(Root, "Prefabs").SetActive(false);
        var row = Add<ElementController>(Root, "Prefabs/Element", typeof(LayoutElement), typeof(Button));
        row.LayoutElement = row.GetComponent<LayoutElement>();
        row.ObjectSelectionButton = row.GetComponent<Button>();
        row.PanelImage = Add<Image>(row.gameObject, "Panel");
        row.RectTransformPanel = row.PanelImage.rectTransform;
        row.DropDownImage = Themed<Image>(row.gameObject, "Arrow");
        row.SceneIconImage = Themed<Image>(row.gameObject, "SceneIcon");
        row.ObjectTypeText = Add<TextMeshProUGUI>(row.gameObject, "Type");
        row.Text = Text(row.gameObject, "Text");
        // HierarchyController gets the row template to copy from.
        list.GetComponent<HierarchyController>().ElementPrefab = row.gameObject;
        var scroll = list.AddComponent<ScrollController>();
        scroll.ScrollRect = scrollRect;
        scroll.Content = Content;

        Menu = Add<MenuController>(Root, "HierarchyMenu");
        Menu.Menu = Child(Menu.gameObject, "Menu", typeof(Image));
        Menu.SceneData = Desktop.SceneData;
        Menu.UnloadSceneButton = Add<Button>(Menu.Menu, "UnloadScene");
        Menu.UnloadOtherSceneButton = Add<Button>(Menu.Menu, "UnloadOtherScenes");
        Text(Menu.Menu, "UnloadScene/Text");
        Text(Menu.Menu, "UnloadOtherScenes/Text");
        Menu.UnloadSceneButton.onClick.AddListener(Menu.UnloadScene);
        return this;
    }

    public InspectorScene WithObjectInfo()
    {
        // Fields must cover Text, because the line below reads Info.Text.
        Info = Add<ObjectInformationView>(Root, "ObjectInformation", typeof(ElementInfoController));
        Fields(Info);
        Info.LockedPanel = Child(Info.gameObject, "Locked");
        Info.LockedTextPanel = Child(Info.gameObject, "LockedText");
        Info.GetComponent<ElementInfoController>().ObjectInformationView = Info;
        Info.Text.gameObject.AddComponent<ObjectTextFieldController>().TextInputField = Info.Text;
        Recorder = Add<RecorderController>(Root, "Recorder");
        return this;
    }

    public VisualElementController VisualRow()
    {
        var row = Add<VisualElementController>(Root, "VisualElement", typeof(EventTrigger));
        row.Name = Add<TMP_InputField>(row.gameObject, "Name");
        row.Value = Add<TMP_InputField>(row.gameObject, "Value");
        row.TextElements = new List<TMP_Text> { Add<TextMeshProUGUI>(row.gameObject, "Name/Text") };
        row.PanelColor = Themed<ImageThemeColorController>(row.gameObject, "Panel");
        // Child reuses the Value field made above, so this text sits inside it.
        Child(row.gameObject, "Value/Text", typeof(TextMeshProUGUI), typeof(ClickableText));
        return row;
    }

    /// <summary>The settings canvas and the CLI download panel.</summary>
    public InspectorScene WithSettings()
    {
        var panel = Child(Root, "CanvasSettingsPanel/SettingsPanel", typeof(CanvasPanelController));
        Add<Button>(panel, "Header/BackButton");
        Add<TMP_Dropdown>(panel, "ThemeSettings/Dropdown");
        Add<TMP_Dropdown>(panel, "MaxFramerateSettings/Dropdown");
        var picker = Child(panel, "HighlightColorSettings/ColorPicker", typeof(ColorPicker));
        Add<Image>(Child(picker, "Header", typeof(Toggle)), "PreviewImage");
        foreach (var name in new[] { "HighlightWidthSettings", "LiveUpdateFrameRateSettings" })
        {
            // Slider maxValue defaults to 1, so 10 lets larger settings fit without clamping.
            Add<Slider>(panel, name + "/Slider").maxValue = 10;
            Add<TMP_InputField>(panel, name + "/InputField (TMP)");
        }
        // The toggle names come from SettingsTests.Toggles, so the tests and the scene share one
        // list.
        foreach (var name in SettingsTests.Toggles)
        {
            Add<Toggle>(panel, name + "/Toggle");
        }
        Add<Button>(panel, "TestsAreSavedAt/Browse");
        Add<Button>(panel, "DownloadCLIButton");
        foreach (var path in new[] { "TestsAreSavedAt/Path", "SecureWebSocket/Path", "SecureWebSocket/Password" })
        {
            Themed<TMP_InputField>(panel, path);
        }
        Add<TextMeshProUGUI>(panel, "SecureWebSocket/Password/ShowPasswordButton/Icon");
        // The icon call above already made this object through Child's reuse; this call only adds
        // the Button.
        Child(panel, "SecureWebSocket/Password/ShowPasswordButton", typeof(Button));
        Add<TextMeshProUGUI>(Themed<Image>(panel, "SecureWebSocket/ErrorMessage").gameObject, "TextError");
        // SettingsView goes on CanvasSettingsPanel, the parent of SettingsPanel.
        Settings = panel.transform.parent.gameObject.AddComponent<SettingsView>();
        Settings.ImageQualityDropDown = Add<TMP_Dropdown>(panel, "ImageQuality");
        Settings.SettingsData = Desktop.SettingsData;
        Settings.ThemeData = Desktop.ThemeData;
        // Every settings build also includes the CLI panel.
        return WithCli();
    }

    public InspectorScene WithCli()
    {
        Cli = Add<ConfigureAIExtensionController>(Root, "CanvasConfigureAIExtensionPanel");
        Cli.Panel = Add<CanvasPanelController>(Cli.gameObject, "Panel");
        Cli.MessageText = Add<TextMeshProUGUI>(Cli.gameObject, "Panel/Message");
        Cli.DownloadButton = Add<Button>(Cli.gameObject, "Panel/Download");
        return this;
    }

    /// <summary>The header bar, help, profile, inspector/recorder panels, versions and a settings canvas.</summary>
    public InspectorScene WithHeader()
    {
        Child(Root, "CanvasConnectionPanel");
        foreach (var path in new[] { "ConnectionStatusButton", "SettingsButton", "ProfileButton", "RightButtons/ShowHelpPanelButton" })
        {
            Add<Button>(Root, "Header/" + path);
        }
        Themed<Button>(Root, "Header/InspectButton");
        Themed<Button>(Root, "Header/RecordButton");
        Child(Root, "Header/RecordingInProgress");
        Child(Root, "Header/ConnectionTitle");
        Child(Root, "Header/SettingsButtonHolder/LockedGameObject");
        // Help and SubscriptionInfoPanel are the two panels the help and profile buttons switch
        // between.
        Child(Root, "Help", typeof(OverlayHelpController));
        Child(Root, "SubscriptionInfoPanel");
        // HeaderTests finds this settings panel with Get.
        Child(Root, "CanvasSettingsPanel/SettingsPanel", typeof(CanvasPanelController));
        Panels = Add<AltTesterDesktopPanelsController>(Root, "AltTesterDesktopPanels");
        Panels.InspectorPanel = Child(Panels.gameObject, "Inspector");
        Panels.RecorderPanel = Child(Panels.gameObject, "Recorder");
        Header = Add<MainHeaderController>(Root, "Header");
        // Versions gets a child input field for each of its public TMP_InputField fields.
        Fields(Versions = Add<VersionsController>(Root, "Versions"));
        return this;
    }
}
