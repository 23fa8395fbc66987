/*
 * Header buttons either open the settings panel, looked up by object name, or report a user
 * disconnect.
 */
using UnityEngine;
using UnityEngine.UI;

public class ElementInfoHeaderView : MonoBehaviour
{
    public void OnSettingsButtonPressed()
    {
        GameObject.Find("CanvasSettingsPanel").GetComponentInChildren<CanvasPanelController>(true).Show();
    }

    public void OnDisconnectButtonPressed()
    {
        AltTesterDesktopController.Instance.OnDisconnect(ConnectionLostReason.UserDisconnect);
    }
}
