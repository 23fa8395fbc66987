/*
 * Handles clicks on links in a TextMeshPro text. It finds the link under the mouse and acts on the
 * link's ID by prefix: it copies text to the clipboard, shows an alert, opens a URL looked up in
 * ConnectionController.LinkDictionary after adding a tracker entry, opens a fixed contact page, or
 * otherwise opens the ID itself as a URL.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(TextMeshProUGUI))]
public class OpenHyperlinks : MonoBehaviour, IPointerClickHandler
{
    public TMP_Text Text;
    public AlertMessageController AlertMessageController;
    private const string contactUsURL = "https://vendor.example/contact-us/?utm_source=AD&utm_medium=error+message&utm_campaign=secure+websocket+upgrade&utm_content=hyperlink/";

    public void OnPointerClick(PointerEventData eventData)
    {
        // A result of -1 means no link is under the pointer, and the click is ignored.
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(Text, Input.mousePosition, null);
        if (linkIndex != -1)
        {
            TMP_LinkInfo linkInfo = Text.textInfo.linkInfo[linkIndex];

            var linkID = linkInfo.GetLinkID();
            // Prefixes are tested in order and every branch returns, so an ID that matches
            // several, such as "copy:link", takes the first. Replace removes every occurrence of
            // the prefix, not only the leading one: "copy:a copy:b" copies "a b".
            if (linkID.StartsWith("copy:"))
            {
                Debug.Log("Copying to clipboard: " + linkID.Replace("copy:", ""));
                GUIUtility.systemCopyBuffer = linkID.Replace("copy:", "");
                AlertMessageController.ShowTextCopiedAlert();
                return;
            }
            else if (linkID.StartsWith("alert:"))
            {
                // The text after "alert:" becomes the message passed to ShowAlert, together with
                // the value 2f.
                var errorMessage = linkID.Replace("alert:", "");
                AlertMessageController.ShowAlert(errorMessage, 2f);
                return;
            }
            else if (linkID.StartsWith("link"))
            {
                var link = ConnectionController.LinkDictionary[linkID];
                Tracker.Instance.AddTracker(TrackerCategory.YELLOWBANNER,
                                            new Details($"details={link}"));
                Application.OpenURL(link);
                return;
            }
            else if (linkID.StartsWith("contactus"))
            {
                Application.OpenURL(contactUsURL);
                return;
            }
            else if (linkID.Equals("https://vendor.example/my-account"))
            {
                Application.OpenURL("https://vendor.example/my-account");
                return;
            }

            // Any ID that none of the branches above handled is opened exactly as it is.
            Application.OpenURL(linkInfo.GetLinkID());
        }
    }
}
