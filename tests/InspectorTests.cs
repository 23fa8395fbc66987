/*
 * Drives the inspector's hierarchy, object-info, scene-menu and recorder views built by
 * InspectorScene. The first test runs them against an in-process server and a separately started
 * app. The other tests feed them element lists and UiEvents calls directly. The helpers read the
 * row controllers under the scene's Content object, so name and row assertions see only the rows
 * currently drawn, not the whole element list. All tests sit in the "Program" collection, so xUnit
 * runs them one after another. That matters because they share UiEvents.Instance and the engine
 * loop.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Altom.AltTester.Server;
using AltTester.AltTesterSDK.Driver;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static InspectorScene;

[Collection("Program")]
public class InspectorTests
{
    /// <summary>
    /// One shared right-button event, built without an event system, used to open the hierarchy
    /// context menu from a row.
    /// </summary>
    static readonly PointerEventData Right = new PointerEventData(null) { button = PointerEventData.InputButton.Right };

    /// <summary>
    /// GetComponentsInChildren skips inactive GameObjects by default, so rows parked inactive in
    /// the pool are left out, while Content's childCount still counts them.
    /// </summary>
    static ElementController[] Rows(InspectorScene s) => s.Content.GetComponentsInChildren<ElementController>();

    static string[] Names(InspectorScene s) => Rows(s).Select(r => r.Text.text).ToArray();

    /// <summary>
    /// First throws InvalidOperationException when no drawn row carries the name, so a missing row
    /// fails the test at the lookup.
    /// </summary>
    static ElementController Row(InspectorScene s, string name) => Rows(s).First(r => r.Text.text == name);

    /// <summary>
    /// Uses the same value for id and transformId, so rows are linked through transformParentId.
    /// For example, Light(2, 1, "B", false) is a disabled child of the object with id 1.
    /// </summary>
    static AltObjectLight Light(int id, int parent, string name, bool enabled = true) =>
        new AltObjectLight { id = id, transformId = id, transformParentId = parent, name = name, enabled = enabled };

    /// <summary>
    /// Renders SetText as "SetText=text" and GetComponentProperty as "component.path=value". Any
    /// other command is cast to GetVisualElementProperty and shown as "path=value", so a fourth
    /// command type throws InvalidCastException.
    /// </summary>
    static string Describe(RecorderCommand command) =>
        command is SetText set ? "SetText=" + set.Params.Text
        : command is GetComponentProperty property ? property.Params.AltComponent.componentName + "." + property.Params.PropertyPath + "=" + property.Params.Value
        : ((GetVisualElementProperty)command).Path + "=" + ((GetVisualElementProperty)command).Value;

    [Fact]
    public void InspectsTheConnectedAppThroughTheHierarchy()
    {
        int port = StandIns.FreePort();
        // The server is started before the app is launched, so the app has a listener to connect
        // to on this port.
        var server = new AltServer("127.0.0.1", port, null, LicenseType.PRO, GameEngine.ALL, 2, 2, new string[0], 1, 1, false, null, null);
        var appConnected = new ManualResetEventSlim();
        // The handler ignores the count and releases the wait on any connection.
        server.AppConnectedHandler += count => appConnected.Set();
        server.Start();
        // The app runs as its own Mono process. Its name and id must match the ones the driver
        // asks for below.
        var app = StandIns.StartMono("AltTesterApp.exe", $"--host 127.0.0.1 --port {port} --name Inspected --id i1");
        var s = new InspectorScene().WithHierarchy().WithObjectInfo();
        try
        {
            s.Go();
            // Waits at most 30000 ms for the app to reach the server before the desktop tries to
            // use it.
            Assert.True(appConnected.Wait(30000));
            var driver = s.Desktop.AltDriverController;
            driver.Connect("127.0.0.1", port, "Inspected", "i1", false);
            // After OnConnect the full tree shows seven rows: the scene first, then its objects in
            // depth-first order.
            s.Desktop.OnConnect();
            Assert.Equal(new[] { "MainScene", "Main Camera", "Canvas", "Title", "NameInput", "StartButton", "Label" }, Names(s));
            // Collapsing Canvas hides its four descendants. The second click expands it again
            // before Title is looked up.
            Row(s, "Canvas").OnDropDownButtonClick();
            Assert.Equal(new[] { "MainScene", "Main Camera", "Canvas" }, Names(s));
            Row(s, "Canvas").OnDropDownButtonClick();

            // Selecting Title fills the info panel from the live app: name, id 3, world y 3.0,
            // screen y 840.0 and the editable text "Welcome". The row's panel image marks the
            // selection.
            Row(s, "Title").OnElementClicked();
            var info = s.Info;
            Assert.Equal(("Title", "3", "3.0", "840.0", "Welcome", true), (info.ObjectName.text, info.ObjectId.text, info.ObjectWorldY.text, info.ObjectScreenY.text, info.Text.text, info.Text.interactable));
            Assert.True(Row(s, "Title").PanelImage.enabled);

            // Recording starts before the edit. The submit and the click on the text field are
            // therefore both captured: first a SetText, then a property assert on
            // TextMeshProUGUI.text.
            s.Recorder.StartRecording();
            info.Text.text = "Hello";
            info.Text.onSubmit.Invoke("Hello");
            info.Text.GetComponent<ObjectTextFieldController>().OnPointerClick(Left);
            // Reading object 3 back through the driver confirms that the submit changed the text
            // inside the app, not only in the field.
            Assert.Equal("Hello", driver.GetText(driver.FindObjectById(3)));
            Assert.Equal("SetText=Hello TMPro.TextMeshProUGUI.text=Hello", string.Join(" ", s.Recorder.Commands.Select(Describe)));

            // Loading the scene adds an "OtherScene" row, which the right-clicks below target.
            s.Desktop.OnLoadScene("OtherScene", false);
            Input.mousePosition = new Vector3(1500, 200);
            Row(s, "OtherScene").OnPointerClick(Right);
            Assert.True(s.Menu.Menu.activeSelf);
            // Scroll input during a frame closes the open menu.
            Input.mouseScrollDelta = Vector2.one;
            EngineLoop.RunFrames(1);
            Assert.False(s.Menu.Menu.activeSelf);
            Row(s, "OtherScene").OnPointerClick(Right);
            // With the pointer at (1500, 200), the reopened menu gets pivot (1, 0), so its
            // bottom-right corner sits on the pointer.
            Assert.Equal(new Vector2(1, 0), ((RectTransform)s.Menu.Menu.transform).pivot);
            s.Menu.UnloadSceneButton.OnPointerClick(Left);
            // Unloading OtherScene takes the list back to the seven rows of the first scene.
            Assert.Equal(7, Names(s).Length);
        }
        finally
        {
            // The desktop disconnects before the server and the app stop. EngineLoop.Reset runs
            // last, so the next test starts from a fresh engine even when an assertion failed.
            s.Desktop.OnDisconnect(ConnectionLostReason.UserDisconnect);
            server.Stop();
            StandIns.Stop(app);
            EngineLoop.Reset();
        }
    }

    [Fact]
    public void RowsShowDepthStateAndColoursInAScrollWindow()
    {
        var s = new InspectorScene().WithHierarchy(100);
        s.Go();
        var settings = s.Desktop.SettingsData;
        settings.ShowDisabledObjects = true;
        // Selecting id 2 makes B's row the selected one, which shows as True in the fourth field
        // of the third expected row.
        s.Desktop.SelectedObject = new AltObject { id = 2 };
        // A chain Scene → A → B (disabled) → a 40-character name. The indentation grows 11 per
        // level: 2, 13, 24, 35. The long name widens its row from 280 to 330, and only the leaf
        // has no arrow.
        var elements = new List<AltObjectLight> { Light(-1, 0, "Scene"), Light(1, -1, "A"), Light(2, 1, "B", false), Light(3, 2, new string('x', 40)) };
        UiEvents.Instance.OnAllElementsChanged(elements);
        var rows = Rows(s);
        // Indentation, width, text alpha, selection, arrow, scene icon, object type glyph.
        Assert.Equal(new[] { "2 280 1 False True True False", "13 280 1 False True False True", "24 280 0.6 True True False True", "35 330 1 False False False True" },
            rows.Select(r => string.Join(" ", r.RectTransformPanel.offsetMin.x, r.LayoutElement.preferredWidth, r.Text.color.a, r.PanelImage.enabled,
                r.DropDownImage.gameObject.activeSelf, r.SceneIconImage.gameObject.activeSelf, r.ObjectTypeText.gameObject.activeSelf)));
        Assert.All(rows, r => Assert.Equal(Rgb(s.Desktop.ThemeData.TextColor), Rgb(r.Text.color)));
        // An expanded scene row turns its arrow to -90 degrees. After a collapse the arrow reads
        // 0.
        Assert.Equal(-90f, rows[0].DropDownImage.rectTransform.eulerAngles.z);

        // A search match is drawn in the highlight colour, its arrow too.
        rows[1].HierarchyElement.Matched = true;
        // SetSelected repaints the row and picks up the Matched flag set just before.
        // CustomFontColor true keeps the theme controller from painting over the red.
        rows[1].SetSelected(false);
        Assert.Equal((Color.red, Color.red, true), (Rgb(rows[1].Text.color), rows[1].DropDownImage.color, rows[1].Text.GetComponent<TextThemeController>().CustomFontColor));

        // Hidden disabled objects take their children along; collapsing at refresh folds the scene.
        settings.ShowDisabledObjects = false;
        // With disabled objects hidden, B goes and its child goes with it. A then has nothing
        // visible under it, so its arrow hides.
        UiEvents.Instance.OnAllElementsChanged(elements);
        Assert.Equal(new[] { "Scene", "A" }, Names(s));
        Assert.False(Row(s, "A").DropDownImage.gameObject.activeSelf);
        settings.CollapseHierarchyAtRefresh = true;
        UiEvents.Instance.OnAllElementsChanged(elements);
        Assert.Equal(new[] { "Scene" }, Names(s));
        Assert.Equal(0f, Rows(s)[0].DropDownImage.rectTransform.eulerAngles.z);

        // 5 rows fit and one more is drawn; scrolling and shorter lists reuse the same row objects.
        settings.CollapseHierarchyAtRefresh = false;
        // Fifty elements: the scene O0 and 49 children O1…O49 directly under it.
        elements = new List<AltObjectLight> { Light(-2, 0, "O0") };
        elements.AddRange(Enumerable.Range(1, 49).Select(i => Light(i, -2, "O" + i)));
        UiEvents.Instance.OnAllElementsChanged(elements);
        Assert.Equal(Enumerable.Range(0, 6).Select(i => "O" + i), Names(s));
        s.Bar.value = 0;
        EngineLoop.RunFrames(2);
        // Scrolling to the bottom shows indexes 44–49 (50 − 6 = 44). The first drawn row sits at y
        // = −44 × 20, so each row is placed 20 units below the one before by its list index. Two
        // frames let the scroll take effect.
        Assert.Equal(Enumerable.Range(44, 6).Select(i => "O" + i), Names(s));
        Assert.Equal((-44 * 20f, 6), (Rows(s)[0].transform.localPosition.y, s.Content.transform.childCount));
        // A three-item list reuses the pool. Content keeps six children, and the three unused ones
        // are inactive, so Rows no longer returns them.
        UiEvents.Instance.OnAllElementsChanged(elements.Take(3).ToList());
        Assert.Equal(new[] { "O0", "O1", "O2" }, Names(s));
        Assert.Equal(6, s.Content.transform.childCount);
    }

    /// <summary>
    /// In these four cases the unload buttons are enabled only for a regular scene while two scenes
    /// are loaded. Each direction maps to a pivot: TopLeft (0,1), TopRight (1,1), BottomLeft (0,0),
    /// BottomRight (1,0).
    /// </summary>
    [Theory]
    [InlineData(1, "MainScene", Direction.TopLeft, false, 0, 1)]
    [InlineData(2, "DontDestroyOnLoad", Direction.TopRight, false, 1, 1)]
    [InlineData(2, "UIToolkit Elements", Direction.BottomLeft, false, 0, 0)]
    [InlineData(2, "MainScene", Direction.BottomRight, true, 1, 0)]
    public void SceneMenuLocksUnloadingAndOpensAwayFromThePointer(int scenes, string name, Direction direction, bool enabled, float pivotX, float pivotY)
    {
        var s = new InspectorScene().WithHierarchy();
        s.Go();
        s.Desktop.SceneData.loadedScenesCount = scenes;
        UiEvents.Instance.OnShowHierarchyMenu(new Vector3(50, 60), name, direction);
        var menu = (RectTransform)s.Menu.Menu.transform;
        Assert.Equal((new Vector2(pivotX, pivotY), new Vector3(50, 60)), (menu.pivot, menu.position));
        foreach (var button in new[] { s.Menu.UnloadSceneButton, s.Menu.UnloadOtherSceneButton })
        {
            Assert.Equal(enabled, button.interactable);
            // A locked button fades its label to 0.6 alpha and sets CustomFontColor, so the theme
            // does not restore the full colour.
            Assert.Equal(enabled ? 1f : 0.6f, button.GetComponentInChildren<TMPro.TMP_Text>().color.a);
            Assert.Equal(!enabled, button.GetComponentInChildren<TextThemeController>().CustomFontColor);
        }
    }

    [Fact]
    public void ObjectFieldsFollowTheSelectionTextAndLicence()
    {
        var s = new InspectorScene().WithObjectInfo();
        s.Go();
        var info = s.Info;
        info.SetObjectInformation(new AltObject { id = 3, name = "Title" });
        info.Path.text = "//Title";
        info.AltId.text = "a3";
        // Setting the same id again keeps what was typed into Path and AltId. A different id
        // clears both, and null clears every input field in the panel.
        info.SetObjectInformation(new AltObject { id = 3, name = "Title" });
        Assert.Equal(new[] { "//Title", "a3" }, new[] { info.Path.text, info.AltId.text });
        info.SetObjectInformation(new AltObject { id = 4, name = "Other" });
        Assert.Equal(new[] { "Other", "", "" }, new[] { info.ObjectName.text, info.Path.text, info.AltId.text });
        info.SetObjectInformation(null);
        Assert.All(info.GetComponentsInChildren<TMPro.TMP_InputField>(), field => Assert.Equal("", field.text));

        // With no text found, the field shows a fixed message and becomes read-only.
        UiEvents.Instance.OnGetText(false, null);
        Assert.Equal(("No Text was found on this Object", false), (info.Text.text, info.Text.interactable));
        foreach (var licence in new[] { LicenseType.COMMUNITY, LicenseType.PRO })
        {
            UiEvents.Instance.OnSubscriptionStatusChanged(licence);
            bool free = licence == LicenseType.COMMUNITY;
            // Community shows both locked panels and makes Path read-only. Pro reverses all three.
            Assert.Equal((free, free, !free), (info.LockedPanel.activeSelf, info.LockedTextPanel.activeSelf, info.Path.interactable));
        }
    }

    /// <summary>
    /// Not recording registers nothing. A Unity text component without text, or Unreal's "TextBlock
    /// (Self)", records only the visual-element assert. A Unity Image with text also records
    /// "text=Hi".
    /// </summary>
    [Theory]
    [InlineData(false, GameEngine.UNITY, true, "UnityEngine.UI.Text", "")]
    [InlineData(true, GameEngine.UNITY, false, "UnityEngine.UI.Text", "Root/Leaf=42")]
    [InlineData(true, GameEngine.UNREAL, true, "TextBlock (Self)", "Root/Leaf=42")]
    [InlineData(true, GameEngine.UNITY, true, "UnityEngine.UI.Image", "text=Hi Root/Leaf=42")]
    public void RecorderRegistersAssertsOnlyWhileRecording(bool recording, GameEngine engine, bool hasText, string component, string expected)
    {
        var s = new InspectorScene().WithObjectInfo();
        var row = s.VisualRow();
        s.Go();
        row.Setup(new VisualElement { Name = "Leaf", Value = "42", Parent = new VisualElement { Name = "Root" } }, new ElementsChanged(), 20, 120, 200);
        if (recording)
        {
            s.Recorder.StartRecording();
        }
        // The engine, the component list and the text result all arrive before the clicks, because
        // the text field decides what to record from them.
        UiEvents.Instance.OnGameEngineReceived(engine);
        UiEvents.Instance.OnObjectComponentsChanged(new List<AltComponent> { new AltComponent { componentName = component } });
        UiEvents.Instance.OnGetText(hasText, "Hi");
        s.Info.Text.GetComponent<ObjectTextFieldController>().OnPointerClick(Left);
        row.Value.GetComponentInChildren<ClickableText>().OnPointerClick(Left);
        Assert.Equal(expected, string.Join(" ", s.Recorder.Commands.Select(Describe)));
    }
}
