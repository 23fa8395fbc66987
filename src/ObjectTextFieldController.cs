/*
 * Turns a click on the object's text field into a recorded text assertion while recording is on.
 * Clicks are ignored when the selected element has no text or the connected engine is Unreal. The
 * engine value is stored from an event subscribed in Awake. For Unity, the assertion targets a
 * recognised text component when one exists, and otherwise a visual element text property.
 */
using Altom.AltTester.Server;
using AltTester.AltTesterSDK.Driver;
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using static UnityEngine.EventSystems.EventTrigger;

public class ObjectTextFieldController: MonoBehaviour, IPointerClickHandler
{
    public TMP_InputField TextInputField;
    GameEngine gameEngine;
    
    public void Awake()
    {
        UiEvents.Instance.GameEngineReceived += onGameEngineReceived;
    }

    public void OnDestroy()
    {
        UiEvents.Instance.GameEngineReceived -= onGameEngineReceived;
    }
    public void OnPointerClick(PointerEventData eventData)
    {
        if (!RecorderController.Instance.IsRecording)
        {
            return;
        }
        if (!ElementInfoController.Instance.HasText)
        {
            return;
        }
        if (gameEngine == GameEngine.UNREAL)
        {
            return;
        }

        registerAssertTextUnity();
    }

    private void registerAssertTextUnreal()
    {
        // Takes the first component whose name contains TextBlock, removes any " (Self)" suffix
        // from that name, and asserts its Text property against the field text.
        var text = TextInputField.text;       
        foreach (var component in ElementInfoController.Instance.ComponentControllers)
        {

            if (component.componentName.Contains("TextBlock"))
            {
                var moddedComponent = component;
                moddedComponent.componentName = moddedComponent.componentName.Replace(" (Self)", "");
                RecorderController.Instance.Register(new GetComponentProperty(new GetPropertyInfoCommandParams()
                {
                    AltComponent = moddedComponent,
                    PropertyPath = "Text",
                    Value = text
                }));
                break;


            }

        }
    }

    private void registerAssertTextUnity()
    {
        var text = TextInputField.text;
        AltComponent component = new AltComponent();
        bool textComponentFound = false;
        foreach (var c in ElementInfoController.Instance.ComponentControllers)
        {
            // Matches exact type names of the legacy and TextMeshPro text and input components.
            // The loop does not break, so the last match in ComponentControllers wins.
            if (c.componentName == "UnityEngine.UI.Text" || c.componentName == "UnityEngine.UI.InputField"|| c.componentName == "TMPro.TMP_Text" ||c.componentName== "TMPro.TMP_InputField" || c.componentName=="TMPro.TextMeshProUGUI")
            {
                component = c;
                textComponentFound = true;
            }
        }
        if (textComponentFound)
            RecorderController.Instance.Register(new GetComponentProperty(new GetPropertyInfoCommandParams()
            {
                AltComponent = component,
                PropertyPath = "text",
                Value = text
            }));
        else
        {
            // Without a matching component, the assertion falls back to a visual element property
            // named "text".
            RecorderController.Instance.Register(new GetVisualElementProperty("text",
                text));

        }
    }

    private void onGameEngineReceived(GameEngine gameEngine)
    {
        this.gameEngine = gameEngine;
    }
}
