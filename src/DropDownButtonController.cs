/*
 * Toggles a collapsible section. Each press swaps the arrow sprite, shows or hides ObjectToReveal
 * and asks the nearest parent LayoutController to recompute the layout. When
 * OnEnabledToShowContent is set, enabling the component forces the section open.
 */
using UnityEngine;
using UnityEngine.UI;

public class DropDownButtonController : MonoBehaviour
{
    public GameObject ObjectToReveal;
    public Sprite DownArrow;
    public Sprite RightArrow;
    public Image DropDownImage;
    public bool IsShowing = false;
    public bool OnEnabledToShowContent = false;

    LayoutController layoutController;

    public void Start()
    {
        layoutController = transform.GetComponentInParent<LayoutController>();
        if (layoutController == null)
        {
            Debug.LogError("No layout controller found");
        }
    }

    /// <summary>
    /// On first activation this runs before Start, while layoutController is still unassigned, so
    /// it only sets the sprite, the visibility and the flag, with no layout refresh.
    /// </summary>
    protected void OnEnable()
    {
        if (OnEnabledToShowContent)
        {
            DropDownImage.sprite = DownArrow;
            ObjectToReveal.SetActive(true);
            IsShowing = true;
        }
    }

    public void DropDownPressed()
    {
        if (IsShowing)
        {
            DropDownImage.sprite = RightArrow;
            ObjectToReveal.SetActive(false);
        }
        else
        {
            DropDownImage.sprite = DownArrow;
            ObjectToReveal.SetActive(true);
        }

        IsShowing = !IsShowing;
        layoutController.UpdateLayout();
    }


}
