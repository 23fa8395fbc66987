/*
 * Shows a static message on the quit screen, opens a link in that message when it is clicked, and
 * exits the application from the quit button. QUIT_APPLICATION_TEXT is read only once, in Start,
 * so it must be set before this component starts.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class QuitApplicationController : MonoBehaviour, IPointerClickHandler
{
    public static readonly string MULTIPLE_DESKTOP_OPEN_DETECTED = "Another instance of AltTester® Desktop is already running. \r\nOnly one instance is allowed to run at the same time on the same machine.";
    public static readonly string UNSUPPORTED_DESKTOP_VERSION = "Unsupported AltTester® Desktop version. \r\nPlease update the application to the latest version. \n<u><b><link=\"https://vendor.example/downloads/\">Click here to update.</link></b></u>";
    public static readonly string NO_INTERNET_CONNECTION = "No internet connection. \r\nPlease check your internet connection and try again.";
    public TMP_Text QuitApplicationText;

    public static string QUIT_APPLICATION_TEXT;

    public void Awake()
    {
        // Looks up the text by object name, replacing any reference set in the inspector; an
        // object named QuitApplicationText must exist in the scene.
        QuitApplicationText = GameObject.Find("QuitApplicationText").GetComponent<TMP_Text>();
    }

    public void Start()
    {
        QuitApplicationText.text = QUIT_APPLICATION_TEXT;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // A null camera suits screen-space overlay canvases; -1 means no link lies under the
        // pointer.
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(QuitApplicationText, Input.mousePosition, null);
        if (linkIndex != -1)
        {
            TMP_LinkInfo linkInfo = QuitApplicationText.textInfo.linkInfo[linkIndex];
            // The link ID is the value given in the link tag, so the message text decides which
            // URL opens.
            Application.OpenURL(linkInfo.GetLinkID()); // was clicked
        }
    }

    public void OnQuitButtonPressed()
    {
        Application.Quit();
    }


}
