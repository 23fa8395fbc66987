/*
 * Builds small scenes with the InspectorScene helpers (Add, Child, Themed, Text) and checks single
 * widgets after Go: theme colours, hyperlink actions, alert size and timeout, layout reactions to
 * the screen, the wheel and time, input clamping, drop-downs, radio buttons, the debouncer,
 * equality helpers and scroll centring. Screen size, wheel movement and time are driven by setting
 * the engine's static values and running frames through EngineLoop. Static state that a test
 * changes, such as ConnectionController.LinkDictionary, is removed again within that test.
 */
using System.Collections.Generic;
using Altom.AltTester.Server;
using AltTester.AltTesterSDK.Driver;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;
using static InspectorScene;

[Collection("Program")]
public class WidgetTests
{
    /// <summary>
    /// Wires an alert controller by hand; its container is the RectTransform whose size ShowAlert
    /// sets.
    /// </summary>
    static AlertMessageController Alert(InspectorScene s)
    {
        var alert = Add<AlertMessageController>(s.Root, "Alert");
        alert.AlertMessagePanel = Add<CanvasPanelController>(s.Root, "Alert/Panel");
        alert.AlertMessageContainer = Child(s.Root, "Alert/Panel/Container");
        alert.AlertMessageText = Add<TextMeshProUGUI>(alert.AlertMessageContainer, "Text");
        return alert;
    }

    [Fact]
    public void ThemedImagesAndTextsFollowTheTheme()
    {
        var s = new InspectorScene();
        var image = Themed<Image>(s.Root, "Image", ImageColorOptions.background);
        var custom = Themed<ImageThemeColorController>(s.Root, "Custom");
        custom.CustomImageColor = true;
        var label = Text(s.Root, "Label");
        var faded = Add<TextMeshProUGUI>(s.Root, "Label/Faded");
        faded.color = new Color(1, 1, 1, 0.5f);
        s.Go();
        var theme = s.Desktop.ThemeData;
        // On start the image takes the background colour and the faded text takes the theme text
        // colour in RGB while keeping its own alpha; the font size is expected to be 14.
        Assert.Equal((theme.BackgroundColor, Rgb(theme.TextColor), 14f), (image.color, Rgb(faded.color), faded.fontSize));
        // Changing the theme data alone is not enough; OnThemeChanged applies it, clearing the
        // custom-tinted image and keeping the faded text's alpha at 0.5.
        theme.SetThemeColors(UITheme.Light);
        UiEvents.Instance.OnThemeChanged();
        Assert.Equal((theme.BackgroundColor, theme.TextColor, Color.clear), (image.color, label.color, Tint(custom)));
        Assert.Equal(new Color(theme.TextColor.r, theme.TextColor.g, theme.TextColor.b, 0.5f), faded.color);
    }

    /// <summary>
    /// Expected actions by id: "copy:" copies the rest and alerts "Copied!", "alert:" shows the
    /// rest, a key in LinkDictionary opens its URL, "contactus" opens a URL starting with the given
    /// text, and any other id is opened as a URL; a null url means nothing was opened.
    /// </summary>
    [Theory]
    [InlineData("copy:abc", null, "abc", "Copied!")]
    [InlineData("alert:Port in use", null, "", "Port in use")]
    [InlineData("link1", "http://news.example/1", "", "")]
    [InlineData("contactus", "https://vendor.example/contact-us/?", "", "")]
    [InlineData("https://docs.example/", "https://docs.example/", "", "")]
    public void HyperlinksCopyAlertOrOpenByTheirPrefix(string id, string url, string copied, string alert)
    {
        var s = new InspectorScene();
        var links = Add<OpenHyperlinks>(s.Root, "Text");
        links.Text = links.GetComponent<TMP_Text>();
        links.Text.text = "<link=" + id + ">here</link>";
        links.AlertMessageController = Alert(s);
        // The entry is removed right after the click and before the assertions, so a failed
        // assertion cannot leave it for other tests.
        ConnectionController.LinkDictionary["link1"] = "http://news.example/1";
        s.Go();
        links.OnPointerClick(Left);
        ConnectionController.LinkDictionary.Remove("link1");
        Assert.StartsWith(url ?? "", Application.LastOpenedURL ?? "");
        Assert.Equal((url == null, copied, alert), (Application.LastOpenedURL == null, GUIUtility.systemCopyBuffer, links.AlertMessageController.AlertMessageText.text));
    }

    [Fact]
    public void AlertFitsAndHidesAndBlurFollowsTheLicence()
    {
        var s = new InspectorScene();
        var alert = Alert(s);
        var field = Add<TMP_InputField>(Child(s.Root, "Details", typeof(BlurText)), "Path");
        s.Go();
        // Under a BlurText parent the field is expected to use the Font_Blur font until a PRO
        // status brings back the default font.
        Assert.Equal("Font_Blur", field.fontAsset.name);
        UiEvents.Instance.OnSubscriptionStatusChanged(LicenseType.PRO);
        Assert.Same(TMP_Settings.defaultFontAsset, field.fontAsset);

        var container = (RectTransform)alert.AlertMessageContainer.transform;
        // The container is expected to size itself to the text: 70 by 20 for "Copied!", 250 by 40
        // for 31 characters.
        alert.ShowAlert("Copied!");
        Assert.Equal(new Vector2(70, 20), container.sizeDelta);
        // With 0.2 given, the panel is expected to hide on its own, at a Time.time between 0.2 and
        // 0.9.
        alert.ShowAlert(new string('x', 31), 0.2f);
        Assert.Equal((new Vector2(250, 40), true), (container.sizeDelta, alert.AlertMessagePanel.gameObject.activeSelf));
        Assert.True(EngineLoop.RunUntil(() => !alert.AlertMessagePanel.gameObject.activeSelf, 3));
        Assert.InRange(Time.time, 0.2f, 0.9f);
    }

    [Fact]
    public void LayoutWidgetsFollowTheScreenTheWheelAndTime()
    {
        var s = new InspectorScene();
        Child(s.Root, "ScreenSize", typeof(ScreenSizeChangeController));
        var overlay = Child(s.Root, "Overlay", typeof(OverlayButtonController));
        var help = Child(s.Root, "Help", typeof(OverlayHelpController));
        var handle = Add<Scrollbar>(s.Root, "Handle", typeof(ScrollBarSizeController));
        // A handle size of 0.01 lets the size controller be seen raising it.
        handle.size = 0.01f;
        var details = Add<ElementDetailsScrollBarController>(s.Root, "Details/Bar", typeof(Scrollbar));
        details.ScrollRect = Add<ScrollRect>(s.Root, "Details");
        details.ScrollRect.scrollSensitivity = 10;
        details.ViewPort = (RectTransform)details.ScrollRect.transform;
        details.Content = (RectTransform)Child(s.Root, "Details/Content").transform;
        details.Content.sizeDelta = new Vector2(100, 1000);
        var circle = Child(s.Root, "Loading", typeof(LoadingCircleController)).transform;
        var popup = Add<MoveOvelayRecorderPopUpWithScreenSizeChanges>(s.Root, "RecorderPopUp");
        popup.Transform = (RectTransform)Child(s.Root, "Anchor").transform;
        popup.Transform.localPosition = new Vector3(0, 300);
        var connection = Add<CanvasPanelController>(s.Root, "ConnectionPanel");
        help.SetActive(false);
        // Help is hidden before Go so the test can check that a later resize does not show it.
        s.Go();
        Assert.True(overlay.activeSelf);
        // From the anchor at y 300, the popup is expected at y 250 and 50 high.
        Assert.Equal((250f, 50f), (popup.transform.position.y, ((RectTransform)popup.transform).sizeDelta.y));
        // A 600 by 800 screen and one wheel step over two frames are expected to hide the overlay,
        // raise the handle to 0.05, move the details bar to 0.01 and turn the loading circle.
        Screen.width = 600;
        Screen.height = 800;
        Input.mouseScrollDelta = new Vector2(0, 1);
        EngineLoop.RunFrames(2);
        Assert.Equal((false, 0.05f), (overlay.activeSelf, handle.size));
        Assert.Equal(0.01f, details.GetComponent<Scrollbar>().value, 4);
        Assert.True(circle.eulerAngles.z > 0);
        // Back at 1920 by 1080 the overlay returns, but help stays hidden.
        Screen.width = 1920;
        Screen.height = 1080;
        EngineLoop.RunFrames(1);
        Assert.Equal((true, false), (overlay.activeSelf, help.activeSelf));
        // Showing the connection panel is expected to place it at local (0, -25).
        connection.Show();
        Assert.Equal(new Vector3(0, -25), connection.transform.localPosition);
    }

    [Fact]
    public void InputWidgetsKeepValuesInRangeAndMarkTheChoice()
    {
        var s = new InspectorScene();
        var sync = Add<SetValueFromSlider>(s.Root, "Sync");
        sync.Slider = Add<Slider>(s.Root, "Sync/Slider");
        sync.InputField = Add<TMP_InputField>(s.Root, "Sync/Field");
        sync.Slider.maxValue = sync.MaxValue = 10;
        sync.IsFloat = true;
        var dropDown = Add<DropDownButtonController>(s.Root, "Section/DropDown");
        Child(s.Root, "Section", typeof(LayoutController));
        dropDown.DropDownImage = Add<Image>(dropDown.gameObject, "Arrow");
        dropDown.ObjectToReveal = Child(s.Root, "Section/Body");
        dropDown.ObjectToReveal.SetActive(false);
        dropDown.DownArrow = new Sprite();
        dropDown.RightArrow = new Sprite();
        var started = Add<GettingStartedController>(s.Root, "PanelGettingStarted");
        Child(s.Root, "Platforms", typeof(RadioButtonController));
        var unity = Themed<Button>(s.Root, "Platforms/Step1");
        var unreal = Themed<Button>(s.Root, "Platforms/Step2");
        Add<TextMeshProUGUI>(unity.gameObject, "Label").text = "Unity";
        Add<TextMeshProUGUI>(unreal.gameObject, "Label").text = "Unreal";
        s.Go();

        // ChangeSliderPosition clamps "12" to the maximum 10 and ignores "abc"; ValueChanged
        // clamps "300" to 255, keeps the old text for "", and rounds "7.6" to "8".
        sync.ChangeSliderPosition("12");
        Assert.Equal(("10", 10f), (sync.InputField.text, sync.Slider.value));
        sync.ChangeSliderPosition("abc");
        Assert.Equal("10", sync.InputField.text);
        sync.ValueChanged("300");
        Assert.Equal("255", sync.InputField.text);
        sync.ValueChanged("");
        Assert.Equal("255", sync.InputField.text);
        sync.ValueChanged("7.6");
        Assert.Equal("8", sync.InputField.text);

        // Each press flips the revealed section and swaps the arrow sprite.
        dropDown.DropDownPressed();
        Assert.Equal((true, dropDown.DownArrow), (dropDown.ObjectToReveal.activeSelf, dropDown.DropDownImage.sprite));
        dropDown.DropDownPressed();
        Assert.Equal((false, dropDown.RightArrow), (dropDown.ObjectToReveal.activeSelf, dropDown.DropDownImage.sprite));

        var theme = s.Desktop.ThemeData;
        // Unity starts selected; the selected button is expected to use ButtonColor and the other
        // AccentedColor, and the colours swap when Unreal is clicked.
        Assert.Equal(("Unity", theme.ButtonColor, theme.AccentedColor), (started.SelectedPlatform, Tint(unity), Tint(unreal)));
        unreal.OnPointerClick(Left);
        Assert.Equal(("Unreal", theme.AccentedColor, theme.ButtonColor), (started.SelectedPlatform, Tint(unity), Tint(unreal)));
    }

    [Fact]
    public void DebouncerFiresOnlyTheLastCallWithinItsDelay()
    {
        var s = new InspectorScene();
        var host = s.Root.AddComponent<Debouncer>();
        s.Go();
        var fired = new List<int>();
        var first = new UnityEvent();
        first.AddListener(() => fired.Add(1));
        // Four calls of three kinds start in one frame: a UnityEvent, one with an argument, and a
        // plain action; only the last, 4, is expected to fire.
        host.StartCoroutine(Debouncer.Debounce(first));
        host.StartCoroutine(Debouncer.Debounce<int>(fired.Add, 2));
        host.StartCoroutine(Debouncer.Debounce(() => fired.Add(3)));
        host.StartCoroutine(Debouncer.Debounce<int>(fired.Add, 4));
        Assert.True(EngineLoop.RunUntil(() => fired.Count > 0, 2));
        // Runs another 0.3 seconds so any later, unwanted call would show up in fired.
        EngineLoop.RunUntil(() => false, 0.3f);
        Assert.Equal(new[] { 4 }, fired);
    }

    [Fact]
    public void EqualityHelpersCompareTheRightParts()
    {
        // Expected: equality ignores the number and compares the other two parts, and a HashSet
        // finds the value, so the hash follows the same rule.
        Assert.Equal(new VariableName("button", 2, "//a"), new VariableName("button", 5, "//a"));
        Assert.NotEqual(new VariableName("button", 2, "//a"), new VariableName("button", 2, "//b"));
        Assert.Contains(new VariableName("button", 5, "//a"), new HashSet<VariableName> { new VariableName("button", 2, "//a") });
        var value = new object();
        AltObject altObject(float z) => new AltObject { id = 1, name = "a", worldZ = z };
        AltComponent component(string assembly) => new AltComponent { componentName = "Text", assemblyName = assembly };
        FieldElement field(int index) => new FieldElement { Name = "f", Value = value, Index = index };
        // Expected results: AltVector2 compares order, AltColor compares alpha, AltObject compares
        // worldZ, AltComponent compares the assembly, FieldElement compares the index, and
        // comparing with null is false.
        Assert.Equal(new[] { false, false, true, false, false, true, false, true, false, false }, new[]
        {
            new AltVector2(1, 2).IsEqualTo(new AltVector2(2, 1)),
            new AltColor(1, 0, 0, 1).IsEqualTo(new AltColor(1, 0, 0, 0.5f)),
            altObject(0).IsEqualTo(altObject(0)), altObject(0).IsEqualTo(altObject(1)), altObject(0).IsEqualTo(null),
            component("UI").IsEqualTo(component("UI")), component("UI").IsEqualTo(component("TMP")),
            field(1).IsEqualTo(field(1)), field(1).IsEqualTo(field(2)), field(1).IsEqualTo(null)
        });
    }

    [Fact]
    public void ScrollToCenterStaysWithinTheEnds()
    {
        var s = new InspectorScene();
        var scroll = Add<ScrollRect>(s.Root, "Scroll");
        scroll.viewport = (RectTransform)Child(s.Root, "Scroll/Viewport").transform;
        scroll.content = (RectTransform)Child(s.Root, "Scroll/Viewport/Content").transform;
        scroll.content.sizeDelta = new Vector2(100, 1000);
        var target = (RectTransform)Child(s.Root, "Scroll/Viewport/Content/Target").transform;
        s.Go();
        scroll.verticalNormalizedPosition = 1;
        // 1 - 550/900 writes the expected position as a distance from the top over the scroll
        // range; targets at -3000 and 3000 are far outside the content and are expected to clamp
        // to 0 and 1.
        foreach (var (y, expected) in new[] { (-100f, 1 - 550 / 900f), (-3000f, 0f), (3000f, 1f) })
        {
            target.localPosition = new Vector3(0, y);
            scroll.ScrollToCenter(target);
            Assert.Equal(expected, scroll.verticalNormalizedPosition, 4);
        }
        // With content the size of the viewport there is nothing to scroll, and the position is
        // expected to stay at 1.
        scroll.content.sizeDelta = scroll.viewport.rect.size;
        scroll.verticalNormalizedPosition = 1;
        target.localPosition = Vector3.zero;
        scroll.ScrollToCenter(target);
        Assert.Equal(1, scroll.verticalNormalizedPosition);
    }
}
