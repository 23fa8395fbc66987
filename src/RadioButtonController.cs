/*
 * Makes the child Buttons act as a radio group. On each click, every button gets the accent colour
 * option and the clicked one gets the button option, through their ImageThemeColorController.
 * Start wires the listeners and selects the first button. When the first child's name contains
 * "Step", the selected button's text is stored as SelectedPlatform on the GettingStartedController
 * of the active object named "PanelGettingStarted".
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RadioButtonController : MonoBehaviour
{
    private GettingStartedController gettingStartedController;

    private void Start()
    {
        gettingStartedController = GameObject.Find("PanelGettingStarted").GetComponent<GettingStartedController>();

        var buttons = gameObject.GetComponentsInChildren<Button>();
        foreach (var button in buttons)
        {
            // Since C# 5 the foreach variable is new on each pass, so each lambda captures its own
            // button.
            button.onClick.AddListener(() => HighlightButton(button));
        }

        // buttons[0] is the first button in hierarchy order; if there are no child Buttons, this
        // index throws.
        HighlightButton(buttons[0]);
    }

    private void Update()
    {
    }

    public void HighlightButton(Button selectedButton)
    {
        // All buttons, the selected one included, are reset first, and the selected one is
        // recoloured afterwards, so this order must be kept.
        foreach (Button button in gameObject.GetComponentsInChildren<Button>())
        {
            var imageController = button.GetComponent<ImageThemeColorController>();
            imageController.ImageColorOption = ImageColorOptions.accent;
            imageController.ThemeChanged();
        }

        // Reads child 0, so the object needs at least one child transform.
        if (gameObject.transform.GetChild(0).gameObject.name.Contains("Step"))
            gettingStartedController.SelectedPlatform = selectedButton.gameObject.GetComponentInChildren<TMP_Text>().text;

        var selectedImageController = selectedButton.GetComponent<ImageThemeColorController>();
        selectedImageController.ImageColorOption = ImageColorOptions.button;
        selectedImageController.ThemeChanged();
    }
}
