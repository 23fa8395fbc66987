/*
 * Shows or hides its own GameObject based on the screen's proportions. It checks once in Start and
 * again on every UiEvents ScreenSizeChanged; it subscribes in Awake and unsubscribes in OnDestroy.
 * Subclasses can override ShowPanel, HidePanel and ShowObjectMinWidth to change the behaviour.
 */
using UnityEngine;

public class OverlayButtonController : MonoBehaviour
{
    private int minWidth = 1000;
    protected GameObject ObjectToShowOrHide;

    protected void Awake()
    {
        ObjectToShowOrHide = this.gameObject;
        // Removing this handler in OnDestroy keeps UiEvents from calling into a destroyed object.
        UiEvents.Instance.ScreenSizeChanged += ShowObjectMinWidth;
    }

    protected void OnDestroy()
    {
        UiEvents.Instance.ScreenSizeChanged -= ShowObjectMinWidth;
    }
    protected void Start()
    {
        ShowObjectMinWidth();
    }

    public virtual void ShowPanel()
    {
        if (ObjectToShowOrHide == null)
        {ObjectToShowOrHide = this.gameObject;}
        ObjectToShowOrHide.SetActive(true);
    }

    public virtual void HidePanel()
    {
        if(ObjectToShowOrHide == null)
        {ObjectToShowOrHide = this.gameObject;}
        ObjectToShowOrHide.SetActive(false);
    }

    public virtual void ShowObjectMinWidth()
    {
         // The object is hidden when width < 1000·height/width, which is the same as width² <
         // 1000·height. At 1920×1080 the threshold is 562.5, so the object shows; at 800×1000 the
         // threshold is 1250, so it hides.
         var computedMinWidth = minWidth * ((float)Screen.height / Screen.width);
        if(Screen.width < computedMinWidth)
        {
            HidePanel();
        }else
        {
            ShowPanel();
        }
    }
}
