/*
 * Shows a short text alert near the mouse pointer and hides it after a delay. ShowAlert sets the
 * text, shows the panel, sizes and places the container from the text length and pointer position,
 * then starts the hide coroutine.
 */
using System.Collections;
using TMPro;
using UnityEngine;


public class AlertMessageController : MonoBehaviour
{
    public CanvasPanelController AlertMessagePanel;
    public GameObject AlertMessageContainer;
    public TMP_Text AlertMessageText;
    public float DefaultDisplayTime = 1.0f;
    private RectTransform parentPanelRect;
    private RectTransform alertContainerRect;

    protected void Awake()
    {
        // The parent rect is the space the pointer is converted into, so the container must sit
        // directly under that parent.
        this.parentPanelRect = this.AlertMessageContainer.transform.parent.GetComponent<RectTransform>();
        this.alertContainerRect = this.AlertMessageContainer.GetComponent<RectTransform>();
        this.AlertMessagePanel.Hide();
    }

    public void ShowTextCopiedAlert()
    {
        ShowAlert("Copied!");
    }

    // Display alert message for a specified period of time
    // When displayTime is 0, alert message is displayed for DefaultDisplayTime seconds
    public void ShowAlert(string message, float displayTime = 0f)
    {
        this.AlertMessageText.text = message;
        this.AlertMessagePanel.Show();

        this.updateAlertMessagePosition();

        // An earlier alert's hide timer is stopped, so each alert gets its own display time.
        StopAllCoroutines();
        StartCoroutine(hideAlertAfterDelay(displayTime));
    }

    private IEnumerator hideAlertAfterDelay(float delay)
    {
        // Zero or a negative delay falls back to DefaultDisplayTime.
        yield return new WaitForSeconds(delay > 0 ? delay : DefaultDisplayTime);
        this.AlertMessagePanel.Hide();
    }

    private void updateAlertMessagePosition()
    {
        // Offsets scale with the screen: on 1920x1080 the alert sits 57.6 pixels right of and 21.6
        // pixels above the pointer.
        float offsetY = Screen.height * 0.02f;
        float offsetX = Screen.width * 0.03f;

        this.alertContainerRect.sizeDelta = this.getAlertSizeBasedOnTextLength(this.AlertMessageText.text);
        Vector2 localMousePosition;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(this.parentPanelRect, Input.mousePosition + new Vector3(offsetX, offsetY, 0f), null, out localMousePosition);
        this.alertContainerRect.localPosition = localMousePosition;
    }

    private Vector2 getAlertSizeBasedOnTextLength(string message)
    {
        int messageLength = message.Length;
        // Ten units per character, clamped to 50..250: "Copied!" (7 characters) gives 70 wide and
        // 20 high, and 40 characters give 250 wide and 40 high.
        float extraWidthToFitMessageCorrectly = Mathf.Clamp(messageLength * 10, 50, 250);

        if (messageLength <= 30)
        {
            return new Vector2(extraWidthToFitMessageCorrectly, 20.0f);
        }

        return new Vector2(extraWidthToFitMessageCorrectly, 40.0f);
    }
}
