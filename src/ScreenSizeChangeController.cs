using UnityEngine;

//it looks for the changes of screen size and notifies all framework(subscribers).
public class ScreenSizeChangeController : MonoBehaviour
{
    /// <summary>
    /// Starts at zero, so the first Update after load fires one notification as soon as the real
    /// screen size is read.
    /// </summary>
    private Vector2 resolution;

    protected void Update()
    {
        if (resolution.x != Screen.width || resolution.y != Screen.height)
        {
            resolution.x = Screen.width;
            resolution.y = Screen.height;
            //notify all subscibers from framework
            UiEvents.Instance.OnScreenSizeChanged();
        }
    }
}
