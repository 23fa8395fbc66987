using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Base of the tree rows: the element shown, the event of its tree and the panel colour.
/// </summary>
public abstract class BaseTreeElementController : MonoBehaviour
{
    public VisualElement Element;
    public ElementsChanged ElementsChanged;
    public ImageThemeColorController PanelColor;

    /// <summary>
    /// Paints the row's texts and arrow in the current theme's colours.
    /// </summary>
    protected void MatchedElement(ImageThemeColorController dropDownImageController, List<TMP_Text> textElements)
    {
        var textColor = AltTesterDesktopController.Instance.ThemeData.TextColor;
        foreach (var text in textElements)
        {
            text.color = new Color(textColor.r, textColor.g, textColor.b, text.color.a);
        }
        dropDownImageController?.ThemeChanged();
    }

    public abstract void DropDownPressed();

    public abstract void PrimitivePressed();
}
