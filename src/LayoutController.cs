/*
 * Rebuilds this object's layout immediately when UpdateLayout is called, and declares
 * ElementsChanged, a UnityEvent type with no parameters.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ElementsChanged : UnityEvent
{
}

public class LayoutController : MonoBehaviour
{
    private RectTransform objectRectTransform;

    // Start is called before the first frame update
    public void Start()
    {
        objectRectTransform = GetComponent<RectTransform>();
    }

    public void UpdateLayout()
    {
        // The RectTransform is cached in Start, so this must be called after Start has run.
        LayoutRebuilder.ForceRebuildLayoutImmediate(objectRectTransform);
    }
}
