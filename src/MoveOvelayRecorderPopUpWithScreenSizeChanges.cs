/*
 * Keeps this pop-up 50 units below the Transform target and fixes its height at 50. The layout is
 * applied at Start and again on each screen-size change reported by UiEvents.
 */
using UnityEngine;

public class MoveOvelayRecorderPopUpWithScreenSizeChanges: MonoBehaviour
{
    public RectTransform Transform;
    public RectTransform PopUpTransform;

    protected void Start()
    {
        UiEvents.Instance.ScreenSizeChanged += movePanel;
        // Overwrites any value set in the inspector with this object's own RectTransform.
        PopUpTransform = (RectTransform)gameObject.transform;
        movePanel();
    }

    protected void OnDestroy()
    {
        UiEvents.Instance.ScreenSizeChanged -= movePanel;
    }

    private void movePanel()
    {
        var newPosition = gameObject.transform.position;
        newPosition.y = Transform.position.y - 50f;
        gameObject.transform.position = newPosition;
		
        var newSize = PopUpTransform.sizeDelta;
        newSize.y = 50f;
        PopUpTransform.sizeDelta = newSize;
    }
}
