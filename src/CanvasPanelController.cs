/*
 * Shows and hides a panel by toggling its active state and moving it: hiding parks it at local
 * position (5000, 5000), and showing puts it back at (0, 0), or at (0, -25) for the object named
 * "ConnectionPanel".
 */
using UnityEngine;

public class CanvasPanelController : MonoBehaviour
{
    public void Hide()
    {
        this.gameObject.SetActive(false);
        MoveAway();
    }

    public void MoveAway()
    {
        this.gameObject.transform.localPosition = new Vector2(5000, 5000);
        this.gameObject.SetActive(false);
    }

    public void Show()
    {
        if (this.gameObject.name == "ConnectionPanel")
        {
            this.gameObject.transform.localPosition = new Vector2(0, -25);
        }
        else
        {
            this.gameObject.transform.localPosition = new Vector2(0, 0);
        }
        this.gameObject.SetActive(true);
    }
}
