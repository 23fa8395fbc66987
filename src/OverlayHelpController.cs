/*
 * An overlay that records in isClosed whether it is open. ShowPanel and HidePanel update the flag,
 * screen-size checks are skipped while it is closed, and ChangeVisibilityOfOverlayPanel opens or
 * closes it.
 */
using UnityEngine;

public class OverlayHelpController : OverlayButtonController
{
    [SerializeField] private bool isClosed = true;

    public override void ShowObjectMinWidth()
    {
        // While the overlay is closed, a resize never opens it. While it is open, the base check
        // may hide it, which sets isClosed, and later resizes then leave it closed.
        if (isClosed)
        {
            return;
        }
        base.ShowObjectMinWidth();
    }

    public void ChangeVisibilityOfOverlayPanel(bool show)
    {
        if(ObjectToShowOrHide == null)
        {ObjectToShowOrHide = this.gameObject;}
        // The panel opens only when show is true and the panel is not already active, so calling
        // this with true on an open panel closes it.
        if (ObjectToShowOrHide.activeInHierarchy || !show)
        {
            HidePanel();
        }
        else
        {
            ShowPanel();
        }
    }

    public override void ShowPanel()
    {
        base.ShowPanel();
        isClosed = false;
    }

    public override void HidePanel()
    {
        base.HidePanel();
        isClosed = true;
    }
}
