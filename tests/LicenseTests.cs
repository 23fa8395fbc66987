/*
 * Checks the licence panel's path from a stored key through activation attempts, a re-check and
 * deactivation. It also feeds canned HTTP answers to SubscriptionController's private response
 * checkers, and a message to BatchModeController's private formatter, through reflection. Every
 * network answer the panel gets in the first test is a refusal. The licensed layout is therefore
 * entered by setting CurrentCapabilities and raising the activated event directly. Dispose clears
 * the engine, the static capabilities and the three stored preference keys, so the next test
 * starts unlicensed and without a stored key.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using Altom.AltTester.Server;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The licence panel (P1) with SubscriptionController, and how the licence service's answers map
/// to what the user reads. The licence stand-in refuses everything; the licensed layout is reached
/// from behind the gate.
/// </summary>
[Collection("Program")]
public class LicenseTests : IDisposable
{
    /// <summary>
    /// Stored as the licence key before the panel starts. After activation it is what LicenseText
    /// shows.
    /// </summary>
    const string KEY = "not-a-key";

    /// <summary>
    /// xUnit creates a new instance for each test and disposes it afterwards, so this cleanup runs
    /// after every test, whether it passed or failed.
    /// </summary>
    public void Dispose()
    {
        EngineLoop.Reset();
        // CurrentCapabilities is static. Without this reset, a licensed state set here would carry
        // into later tests.
        SubscriptionController.CurrentCapabilities = new LicenseCapabilities();
        foreach (var pref in new[] { SubscriptionController.LICENSEKEYPREF, SubscriptionController.PRODUCTIDPREF, "LicenseInstanceId" })
            PlayerPrefs.DeleteKey(pref);
    }

    /// <summary>
    /// Resets the engine, puts an AltTesterDesktopController in place and builds, under an inactive
    /// root, the objects at the given "A/B/C" paths, each with the component types that follow it.
    /// The caller wires what it needs, then activates the root.
    /// </summary>
    internal static GameObject Scene(params object[] pathsAndTypes)
    {
        // Resetting first keeps objects from earlier tests out of the name lookups that
        // GameObject.Find makes later.
        EngineLoop.Reset();
        // Created outside the inactive root, so this controller is live before any panel component
        // wakes up.
        new GameObject("AltTesterDesktop").AddComponent<AltTesterDesktopController>();
        var root = new GameObject("Scene");
        // Components added under an inactive root do not run Awake or OnEnable until the caller
        // activates it. This leaves time to set their fields.
        root.SetActive(false);
        var current = root;
        foreach (var item in pathsAndTypes)
        {
            // A non-string item is a single Type or a Type[] added to the object last reached by a
            // path, or to the root if no path came first. Anything else fails the (Type) cast.
            if (!(item is string path))
            {
                foreach (var type in item as Type[] ?? new[] { (Type)item })
                    current.AddComponent(type);
                continue;
            }
            // Each path is walked again from the root, reusing children with the same name.
            // "CanvasMainPanels/Header/InspectButton" and ".../RecordButton" therefore share one
            // CanvasMainPanels and one Header.
            current = root;
            foreach (var name in path.Split('/'))
            {
                var next = current.transform.Cast<Transform>().FirstOrDefault(child => child.name == name)?.gameObject;
                if (next == null)
                {
                    next = new GameObject(name);
                    next.transform.SetParent(current.transform);
                }
                current = next;
            }
        }
        return root;
    }

    /// <summary>
    /// GameObject.Find sees only active objects, so this works only after the root is active. A
    /// bare name like "ActivateErrorMessage" matches that name at any depth.
    /// </summary>
    static T Find<T>(string path) => GameObject.Find(path).GetComponent<T>();

    [Fact]
    public void LicencePanelChecksActivatesAndDeactivates()
    {
        const string HEADER = "CanvasMainPanels/Header/", PANEL = "SubscriptionInfoPanel/";
        // The Image comes before the ImageThemeColorController and the Button on each themed
        // header button.
        Type[] themedButton = { typeof(Image), typeof(ImageThemeColorController), typeof(Button) };
        // HEADER.TrimEnd('/') puts MainHeaderController on the Header object itself. The
        // SubscriptionPanelController on "Licence" is added last, after every object it looks up
        // exists.
        var root = Scene(HEADER + "ConnectionStatusButton", typeof(Button), HEADER + "InspectButton", themedButton,
            HEADER + "RecordButton", themedButton, HEADER + "RecordingInProgress", HEADER + "ConnectionTitle",
            HEADER + "SettingsButtonHolder/SettingsButton", typeof(Button), HEADER + "SettingsButtonHolder/LockedGameObject",
            HEADER + "RightButtons/ShowHelpPanelButton", typeof(Button), HEADER + "RightButtons/ProfileButton", themedButton,
            HEADER + "RightButtons/ProfileButton/Text (TMP)", typeof(TextMeshProUGUI), "Help", typeof(OverlayHelpController),
            "CanvasSettingsPanel/Panel", typeof(CanvasPanelController), "AltTesterDesktopPanels", typeof(AltTesterDesktopPanelsController),
            HEADER.TrimEnd('/'), typeof(MainHeaderController), "BlurPanel",
            PANEL + "CurrentPlanText", typeof(TextMeshProUGUI), PANEL + "LicenseText", typeof(TMP_InputField),
            PANEL + "AltTesterDesktopVersion/TextMeshPro - InputField", typeof(TMP_InputField),
            PANEL + "DeactivateButton", typeof(Button), PANEL + "DeactivateButton/Text", typeof(TextMeshProUGUI),
            PANEL + "SubscriptionInfoCloseButton", typeof(Button),
            PANEL + "ActivateLicenseKey", typeof(Button), PANEL + "ActivateLicenseKey/Text", typeof(TextMeshProUGUI),
            PANEL + "DeactivateErrorMessage", typeof(TextMeshProUGUI), PANEL + "ActivateErrorMessage", typeof(TextMeshProUGUI),
            PANEL + "SubscriptionDetails/ActivatedLicense", PANEL + "SubscriptionDetails/ActivateLicense",
            PANEL + "LicenseKeyInputField", typeof(TMP_InputField), PANEL + "ActivateLoadingCircle", PANEL + "DeactivateLoadingCircle",
            PANEL + "GetLicenseKeyText", typeof(TextMeshProUGUI), PANEL + "ActivatedText", typeof(TextMeshProUGUI),
            "Licence", typeof(SubscriptionPanelController));
        // The preferences are written before activation, so the start-up check reads this key.
        PlayerPrefs.SetString(SubscriptionController.LICENSEKEYPREF, KEY);
        PlayerPrefs.SetString(SubscriptionController.PRODUCTIDPREF, "1");
        PlayerPrefs.SetString("LicenseInstanceId", "this-machine");
        root.SetActive(true);
        var activateError = Find<TMP_Text>("ActivateErrorMessage");
        var infoMessage = Find<TMP_Text>("DeactivateErrorMessage");
        var plan = Find<TMP_Text>("CurrentPlanText");
        var keyField = Find<TMP_InputField>("LicenseKeyInputField");
        var activate = Find<Button>("ActivateLicenseKey");
        // Holding the references lets later assertions read activeSelf after one of them is
        // hidden, when GameObject.Find could no longer return it.
        GameObject activated = GameObject.Find("ActivatedLicense"), unlicensed = GameObject.Find("ActivateLicense");
        var blur = GameObject.Find("BlurPanel");

        // Start-up check of the stored key: refused, so the unlicensed layout stays.
        Assert.True(EngineLoop.RunUntil(() => !string.IsNullOrEmpty(activateError.text), 10));
        Assert.Equal(SubscriptionController.ERROR_ACTIVATE_INACTIVE_KEY, activateError.text);
        Assert.Equal("No current subscription", plan.text);
        Assert.True(blur.activeSelf && unlicensed.activeSelf);

        // A whitespace-only key is refused on the spot with its own message, before any request is
        // made.
        keyField.text = "  ";
        activate.onClick.Invoke();
        Assert.Equal("License key must not be empty", activateError.text);
        keyField.text = "another-key";
        activate.onClick.Invoke();
        // A newly typed key is refused the same way as the stored one.
        Assert.True(EngineLoop.RunUntil(() => activateError.text == SubscriptionController.ERROR_ACTIVATE_INACTIVE_KEY, 10));

        // The message is cleared first, so only the re-check's own answer can satisfy the wait.
        infoMessage.text = "";
        UiEvents.Instance.OnReCheckLicense();
        Assert.True(EngineLoop.RunUntil(() => infoMessage.text == SubscriptionController.ERROR_ACTIVATE_INACTIVE_KEY, 10));

        // Behind the gate: a Pro licence with 5 apps.
        SubscriptionController.CurrentCapabilities = new LicenseCapabilities(LicenseType.PRO, GameEngine.UNITY, 5, 5, 1, new string[0]);
        UiEvents.Instance.OnLicenseActivated(LicenseType.PRO);
        // The plan line combines the licence name from GetLicenseName with the app count from the
        // capabilities set above.
        Assert.Equal("Current subscription: AltTester® Pro\n(max. 5 apps / games)", plan.text);
        Assert.True(activated.activeSelf && !blur.activeSelf);
        // The field shows the stored KEY, not the "another-key" typed earlier.
        Assert.Equal(KEY, Find<TMP_InputField>("LicenseText").text);

        Find<Button>("DeactivateButton").onClick.Invoke();
        // Deactivation is refused. The message begins with the same sentence as NOT_DEACTIVATED.
        Assert.True(EngineLoop.RunUntil(() => infoMessage.text.StartsWith("The license key could not be deactivated."), 10));
        Assert.Equal(new[] { "Community", "Pro", "Enterprise" },
            new[] { LicenseType.COMMUNITY, LicenseType.PRO, LicenseType.ENTERPRISE }.Select(SubscriptionPanelController.GetLicenseName));
    }

    /// <summary>
    /// What any 212 body the checkers don't recognise turns into, as the "?" rows show.
    /// </summary>
    const string RETRIEVE = "Failed to retrieve license key.";
    const string NOT_DEACTIVATED = "The license key could not be deactivated. Check your account for more information regarding your subscription and activations.";

    /// <summary>
    /// 210 maps to no message and 211 to the inactive-key message. With 212 the body picks the
    /// message. Other codes map by status, and an unlisted one such as 404 falls through to the
    /// status name "NotFound". The same "customer account" body reads as an inactive key on
    /// activation but an invalid key on deactivation.
    /// </summary>
    [Theory]
    [InlineData("Activate", 210, "", "")]
    [InlineData("Activate", 211, "", SubscriptionController.ERROR_ACTIVATE_INACTIVE_KEY)]
    [InlineData("Activate", 212, "Cannot activate API Key. No API resources available.", SubscriptionController.ERROR_NO_MORE_AVAILABLE_SEATS)]
    [InlineData("Activate", 212, "A customer account does not exist for this API Key.", SubscriptionController.ERROR_ACTIVATE_INACTIVE_KEY)]
    [InlineData("Activate", 212, SubscriptionController.ERROR_HTTP_REQUEST_EXCEPTION, SubscriptionController.ERROR_HTTP_REQUEST_EXCEPTION)]
    [InlineData("Activate", 212, "Cannot activate API Key. No more seats available.", SubscriptionController.ERROR_NO_MORE_AVAILABLE_SEATS)]
    [InlineData("Activate", 212, "Failed to activate license.", SubscriptionController.ERROR_ACTIVATE_INACTIVE_KEY)]
    [InlineData("Activate", 212, "?", RETRIEVE)]
    [InlineData("Activate", 408, "", SubscriptionController.ERROR_WEBREQUEST_TIMEOUT)]
    [InlineData("Activate", 403, "", SubscriptionController.ERROR_REQUEST_FORBIDDEN)]
    [InlineData("Activate", 429, "", SubscriptionController.ERROR_TOO_MANY_REQUESTS)]
    [InlineData("Activate", 503, "", SubscriptionController.ERROR_SERVER_PROBLEM)]
    [InlineData("Deactivate", 210, "", "")]
    [InlineData("Deactivate", 211, "", SubscriptionController.ERROR_ACTIVATE_INACTIVE_KEY)]
    [InlineData("Deactivate", 212, "The API Key could not be deactivated.", NOT_DEACTIVATED)]
    [InlineData("Deactivate", 212, "A customer account does not exist for this API Key.", SubscriptionController.ERROR_CHECK_INVALID_KEY)]
    [InlineData("Deactivate", 212, SubscriptionController.ERROR_HTTP_REQUEST_EXCEPTION, SubscriptionController.ERROR_HTTP_REQUEST_EXCEPTION)]
    [InlineData("Deactivate", 212, "?", RETRIEVE)]
    [InlineData("Deactivate", 408, "", SubscriptionController.ERROR_WEBREQUEST_TIMEOUT)]
    [InlineData("Deactivate", 403, "", SubscriptionController.ERROR_REQUEST_FORBIDDEN)]
    [InlineData("Deactivate", 429, "", SubscriptionController.ERROR_TOO_MANY_REQUESTS)]
    [InlineData("Deactivate", 500, "", SubscriptionController.ERROR_SERVER_PROBLEM)]
    [InlineData("Status", 212, SubscriptionController.ERROR_HTTP_REQUEST_EXCEPTION, SubscriptionController.ERROR_HTTP_REQUEST_EXCEPTION)]
    [InlineData("Status", 212, "?", RETRIEVE)]
    [InlineData("Status", 408, "", SubscriptionController.ERROR_WEBREQUEST_TIMEOUT)]
    [InlineData("Status", 403, "", SubscriptionController.ERROR_REQUEST_FORBIDDEN)]
    [InlineData("Status", 429, "", SubscriptionController.ERROR_TOO_MANY_REQUESTS)]
    [InlineData("Status", 500, "", SubscriptionController.ERROR_SERVER_PROBLEM)]
    [InlineData("Status", 404, "", "NotFound")]
    public void LicenceAnswersMapToMessages(string request, int status, string body, string message)
    {
        // Created with new rather than as a component. The checkers below are called directly and
        // need no scene.
        var controller = new SubscriptionController();
        // Reaches non-public instance methods by name. For example, "Activate" calls
        // checkActivateResponse.
        object Call(string method, params object[] arguments) =>
            typeof(SubscriptionController).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(controller, arguments);
        // The response carries only the status code. The body is passed as a separate argument.
        var answer = Call("check" + request + "Response", new HttpResponseMessage((HttpStatusCode)status), body);
        // A (bool, string) answer carries its message as Item2. Any other answer is handed to
        // getErrorMessage to get the text.
        Assert.Equal(message, answer is ValueTuple<bool, string> statusAnswer ? statusAnswer.Item2 : Call("getErrorMessage", answer));
    }

    [Fact]
    public void NoSeatsRefusalIsPlainTextInBatchMode()
    {
        // GetUninitializedObject runs no constructor. The instance serves only to call the private
        // formatter.
        var batchMode = FormatterServices.GetUninitializedObject(typeof(BatchModeController));
        var message = typeof(BatchModeController).GetMethod("activationErrorMessage", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(batchMode, new object[] { SubscriptionController.ERROR_NO_MORE_AVAILABLE_SEATS });
        Assert.Equal(SubscriptionController.ERROR_NO_MORE_AVAILABLE_SEATS_BATCHMODE, message);
    }
}
