/*
 * Passes every pointer click on this object to PrimitivePressed on the BaseTreeElementController
 * that Awake finds on this object or its nearest ancestor.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ClickableText : MonoBehaviour, IPointerClickHandler
{
    BaseTreeElementController baseTreeElementController;

    public void Awake()
    {
        baseTreeElementController = GetComponentInParent<BaseTreeElementController>();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        baseTreeElementController.PrimitivePressed();
    }
}
