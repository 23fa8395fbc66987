/*
 * Turns the app's flat list of scenes and objects into HierarchyElements that carry a depth. It
 * keeps their expansion and selection flags in step with UiEvents for refresh, expand toggle,
 * selection and the scene menu. Each handler that changes flags invokes ElementsChanged.
 * GetElements then hides rows under a collapsed ancestor, and Setup copies an element's flags onto
 * its ElementController row.
 */
using System.Collections.Generic;
using System.Linq;
using AltTester.AltTesterSDK.Driver;
using UnityEngine;

/// <summary>
/// The hierarchy list: turns the app's elements into HierarchyElements, keeps their expansion and
/// selection, and sets up the ElementController rows that ScrollController shows.
/// </summary>
public class HierarchyController : MonoBehaviour, IScrollableElements
{
    private const int ELEMENT_HEIGHT = 20;
    public GameObject ElementPrefab;
    public HierarchyData HierarchyData = new HierarchyData();
    public ElementsChanged ElementsChanged { get; } = new ElementsChanged();
    /// <summary>
    /// Parent-before-child order, as the app sends it. Each refresh builds a new list instead of
    /// editing this one.
    /// </summary>
    private List<HierarchyElement> elements = new List<HierarchyElement>();
    /// <summary>
    /// Set on right-click and read by the expand and collapse commands, which act on the scene of
    /// this name.
    /// </summary>
    private string menuSceneName;

    protected void Awake()
    {
        UiEvents.Instance.AllElementsChanged += onAllElementsChanged;
        UiEvents.Instance.ElementExpandToggle += onElementExpandToggle;
        UiEvents.Instance.SelectedElementChanged += onSelectedElementChanged;
        UiEvents.Instance.RightClickSceneInHierarchy += onRightClickSceneInHierarchy;
        UiEvents.Instance.ExpandChildrenInScene += expandChildrenInScene;
        UiEvents.Instance.CollapseChildrenInScene += collapseChildrenInScene;
    }

    protected void OnDestroy()
    {
        UiEvents.Instance.AllElementsChanged -= onAllElementsChanged;
        UiEvents.Instance.ElementExpandToggle -= onElementExpandToggle;
        UiEvents.Instance.SelectedElementChanged -= onSelectedElementChanged;
        UiEvents.Instance.RightClickSceneInHierarchy -= onRightClickSceneInHierarchy;
        UiEvents.Instance.ExpandChildrenInScene -= expandChildrenInScene;
        UiEvents.Instance.CollapseChildrenInScene -= collapseChildrenInScene;
    }

    /// <summary>
    /// Scenes have negative ids and come before their objects, each object after its parent.
    /// Disabled objects and their children are left out unless the settings show them; a refresh
    /// keeps each element's expansion unless the settings collapse the hierarchy.
    /// </summary>
    private void onAllElementsChanged(List<AltObjectLight> altObjects)
    {
        var settings = AltTesterDesktopController.Instance.SettingsData;
        // Last list's elements by id, so a surviving id keeps its expansion. Ids must be unique,
        // as ToDictionary throws on a repeated key.
        var previous = elements.ToDictionary(element => element.Id);
        // Kept elements by transformId, the value that children name in transformParentId.
        var shown = new Dictionary<int, HierarchyElement>();
        var selectedId = AltTesterDesktopController.Instance.SelectedObject?.id;
        elements = new List<HierarchyElement>();
        foreach (var altObject in altObjects)
        {
            bool isScene = altObject.id < 0;
            shown.TryGetValue(altObject.transformParentId, out var parent);
            // Scenes are always kept. Example: with ShowDisabledObjects off, a disabled object X
            // is skipped, and an enabled child of X then finds no parent in shown and is skipped
            // too.
            if (!isScene && (parent == null || !altObject.enabled && !settings.ShowDisabledObjects))
            {
                continue;
            }
            previous.TryGetValue(altObject.id, out var old);
            // Generation is depth: 0 for a scene, 1 for its root objects, 2 below those. Expanded
            // is true for a new id and the old value for a known one. CollapseHierarchyAtRefresh
            // makes it false for all.
            var element = new HierarchyElement
            {
                Id = altObject.id,
                Name = altObject.name,
                Enabled = altObject.enabled,
                IsScene = isScene,
                Generation = isScene ? 0 : parent.Generation + 1,
                Expanded = !settings.CollapseHierarchyAtRefresh && (old?.Expanded ?? true),
                Selected = altObject.id == selectedId
            };
            if (parent != null)
            {
                // A parent whose children were all skipped keeps HasChildren false, so Setup gives
                // it no arrow.
                parent.HasChildren = true;
            }
            // Scenes are stored too, which is how root objects find their scene as parent.
            shown[altObject.transformId] = element;
            elements.Add(element);
        }
        ElementsChanged.Invoke();
    }

    private void onElementExpandToggle(int elementId)
    {
        // An unknown id is ignored and nothing is redrawn.
        var element = elements.FirstOrDefault(e => e.Id == elementId);
        if (element != null)
        {
            element.Expanded = !element.Expanded;
            ElementsChanged.Invoke();
        }
    }

    private void onSelectedElementChanged(AltObject altObject, bool someBool)
    {
        foreach (var element in elements)
        {
            element.Selected = altObject != null && element.Id == altObject.id;
        }
        ElementsChanged.Invoke();
    }

    /// <summary>
    /// Opens the scene menu at the pointer, towards the middle of the screen.
    /// </summary>
    private void onRightClickSceneInHierarchy(int id, string sceneName)
    {
        menuSceneName = sceneName;
        // Input.mousePosition counts y from the bottom. Example: on 1920x1080, a click at (1500,
        // 300) has y below 540 and x above 960, giving BottomRight.
        Vector3 position = Input.mousePosition;
        bool bottom = position.y < Screen.height / 2f;
        bool right = position.x > Screen.width / 2f;
        var direction = bottom ? (right ? Direction.BottomRight : Direction.BottomLeft) : (right ? Direction.TopRight : Direction.TopLeft);
        UiEvents.Instance.OnShowHierarchyMenu(position, sceneName, direction);
    }

    private void expandChildrenInScene()
    {
        setExpandedInMenuScene(true);
    }

    private void collapseChildrenInScene()
    {
        setExpandedInMenuScene(false);
    }

    /// <summary>
    /// The scene row itself stays expanded, so its root objects stay in view.
    /// </summary>
    private void setExpandedInMenuScene(bool expanded)
    {
        // inScene is reset at every scene row, so only the object rows between the menu's scene
        // and the next scene change. The |= turns the matching scene on and leaves other scenes
        // alone.
        bool inScene = false;
        foreach (var element in elements)
        {
            if (element.IsScene)
            {
                inScene = element.Name == menuSceneName;
                element.Expanded |= inScene;
            }
            else if (inScene)
            {
                element.Expanded = expanded;
            }
        }
        ElementsChanged.Invoke();
    }

    public int GetElementHeight()
    {
        return ELEMENT_HEIGHT;
    }

    public int GetElementMaxWidth()
    {
        return (int)HierarchyData.ScrollWidth;
    }

    /// <summary>
    /// The elements in view: those whose parents are all expanded.
    /// </summary>
    public IEnumerable<object> GetElements()
    {
        // Depth of the nearest collapsed ancestor so far; int.MaxValue means none.
        int collapsedGeneration = int.MaxValue;
        foreach (var element in elements)
        {
            // Example: scene (0, expanded), then A (1, collapsed), then A's child (2) is hidden.
            // Sibling B (1) is shown and resets the mark from its own Expanded.
            if (element.Generation > collapsedGeneration)
            {
                continue;
            }
            collapsedGeneration = element.Expanded ? int.MaxValue : element.Generation;
            yield return element;
        }
    }

    public GameObject GetElementPrefab(object element)
    {
        return ElementPrefab;
    }

    public void Setup(object element, GameObject elementObject)
    {
        // The cast holds for what GetElements yields; any other type throws InvalidCastException.
        var hierarchyElement = (HierarchyElement)element;
        var row = elementObject.GetComponent<ElementController>();
        row.HierarchyElement = hierarchyElement;
        row.HierarchyData = HierarchyData;
        row.ThemeData = AltTesterDesktopController.Instance.ThemeData;
        row.SettingsData = AltTesterDesktopController.Instance.SettingsData;
        row.IsScene = hierarchyElement.IsScene;
        row.IsExpandable = hierarchyElement.HasChildren;
        row.IsExpanded = hierarchyElement.Expanded;
        // The arrow image shows only for elements that have children.
        row.DropDownImage.gameObject.SetActive(hierarchyElement.HasChildren);
        row.Setup();
    }
}
