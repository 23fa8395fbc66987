/*
 * Sets MouseOnScreenshot on the nearest ScreenshotViewController among its parents, to true when
 * the pointer enters this object and false when it leaves.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MouseOverThisObject : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private ScreenshotViewController screenshotViewController;
    protected void Start()
    {
        screenshotViewController = GetComponentInParent<ScreenshotViewController >();
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        screenshotViewController.MouseOnScreenshot = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        screenshotViewController.MouseOnScreenshot = false;
    }
}
