/*
 * Runs the context menu for a scene in the hierarchy view. UiEvents.ShowHierarchyMenu opens it
 * through activateMenu, which stores the scene name, enables or greys out the unload actions and
 * places the menu at the pointer. The button handlers act on that stored name through UiEvents or
 * AltTesterDesktopController and then close the menu. Update also closes it on a left click
 * outside the menu or on any scroll.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MenuController : MonoBehaviour
{
    public GameObject Menu;
    public SceneData SceneData;
    public Button UnloadSceneButton;
    public Button UnloadOtherSceneButton;
    Color disableColor = new Color(0.55f, 0.55f, 0.55f);
    TextThemeController unloadSceneTextThemeController;
    TextThemeController unloadOtherScenesTextThemeController;
    TMP_Text unloadSceneText;
    TMP_Text unloadOtherScenesText;
    private RectTransform menuRectTransform;
    private string sceneName;
    protected void Start()
    {
        // Subscribing here means the menu cannot open before Start runs; the cached text and theme
        // components below are what activateMenu recolours.
        UiEvents.Instance.ShowHierarchyMenu += activateMenu;
        unloadSceneTextThemeController = UnloadSceneButton.GetComponentInChildren<TextThemeController>();
        unloadOtherScenesTextThemeController = UnloadOtherSceneButton.GetComponentInChildren<TextThemeController>();
        unloadSceneText = UnloadSceneButton.GetComponentInChildren<TMP_Text>();
        unloadOtherScenesText = UnloadOtherSceneButton.GetComponentInChildren<TMP_Text>();
        menuRectTransform = Menu.GetComponent<RectTransform>();
    }

    protected void OnDestroy()
    {
        UiEvents.Instance.ShowHierarchyMenu -= activateMenu;
    }
    protected void Update()
    {
        // Clicks inside the menu rectangle are left to the button handlers, which close the menu
        // themselves; a click elsewhere or any nonzero scroll delta closes it here.
        if ((Input.GetKeyDown(KeyCode.Mouse0) && !RectTransformUtility.RectangleContainsScreenPoint(menuRectTransform, Input.mousePosition)) || (Input.mouseScrollDelta != Vector2.zero))
        {
            Menu.SetActive(false);
        }
    }
    public void OnExpandAllChildrenInScene()
    {
        UiEvents.Instance.OnExpandChildrenInScene();
        Menu.SetActive(false);
    }

    public void OnCollapseAllChildrenInScene()
    {
        UiEvents.Instance.OnCollapseChildrenInScene();
        Menu.SetActive(false);
    }

    public void UnloadScene()
    {
        AltTesterDesktopController.Instance.OnUnloadScene(sceneName);
        Menu.SetActive(false);
    }

    public void UnloadOtherScenes()
    {
        AltTesterDesktopController.Instance.OnLoadScene(sceneName, true);
        Menu.SetActive(false);
    }

    private void activateMenu(Vector3 mousePos, string sceneName, Direction direction)
    {
        // Kept for UnloadScene and UnloadOtherScenes, which act on the scene the menu was last
        // opened for.
        this.sceneName = sceneName;
        Menu.SetActive(true);  
        // Unloading is blocked when only one scene is loaded, and for the DontDestroyOnLoad and
        // UIToolkit Elements entries. Both buttons become non-interactable, CustomFontColor is
        // set, and the text takes the theme text colour at 0.6 alpha.
        if (SceneData.loadedScenesCount == 1 || sceneName.Equals("DontDestroyOnLoad") || sceneName.Equals("UIToolkit Elements"))
        {
            UnloadSceneButton.interactable = false;
            UnloadOtherSceneButton.interactable = false;
            unloadSceneTextThemeController.CustomFontColor = true;
            unloadSceneText.color = new Color(AltTesterDesktopController.Instance.ThemeData.TextColor.r, AltTesterDesktopController.Instance.ThemeData.TextColor.g, AltTesterDesktopController.Instance.ThemeData.TextColor.b, 0.6f);
            unloadOtherScenesTextThemeController.CustomFontColor = true;
            unloadOtherScenesText.color = new Color(AltTesterDesktopController.Instance.ThemeData.TextColor.r, AltTesterDesktopController.Instance.ThemeData.TextColor.g, AltTesterDesktopController.Instance.ThemeData.TextColor.b, 0.6f);
        }
        else
        {
            // The three-argument Color gives the theme text colour at alpha 1, which undoes
            // dimming left from an earlier opening.
            UnloadSceneButton.interactable = true;
            UnloadOtherSceneButton.interactable = true;
            unloadSceneTextThemeController.CustomFontColor = false;
            unloadSceneText.color = new Color(AltTesterDesktopController.Instance.ThemeData.TextColor.r, AltTesterDesktopController.Instance.ThemeData.TextColor.g, AltTesterDesktopController.Instance.ThemeData.TextColor.b);
            unloadOtherScenesTextThemeController.CustomFontColor = false;
            unloadOtherScenesText.color = new Color(AltTesterDesktopController.Instance.ThemeData.TextColor.r, AltTesterDesktopController.Instance.ThemeData.TextColor.g, AltTesterDesktopController.Instance.ThemeData.TextColor.b);
        }
        RectTransform rectTransform = Menu.GetComponent<RectTransform>();
        // The direction picks which menu corner sits on the pointer: TopLeft uses pivot (0,1), so
        // the menu opens right and down from mousePos, while BottomRight (1,0) opens up and left.
        // Any other value keeps the previous pivot.
        switch (direction)
        {
            case Direction.TopLeft:
                rectTransform.pivot = new Vector2(0, 1);
                break;
            case Direction.TopRight:
                rectTransform.pivot = new Vector2(1, 1);
                break;
            case Direction.BottomLeft:
                rectTransform.pivot = new Vector2(0, 0);
                break;
            case Direction.BottomRight:
                rectTransform.pivot = new Vector2(1, 0);
                break;
        }
        rectTransform.position = mousePos;
        // Making the menu the last sibling draws it above the other children of its parent.
        rectTransform.SetAsLastSibling();
    }
}
