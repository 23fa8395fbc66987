/*
 * Applies the theme text color and a font size to every TextMeshProUGUI under this object on
 * start, on enable and on each theme-changed event. Each text keeps its own alpha. The size is the
 * FontSizeOptions value cast to int.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Component to update the Text to match theme
public class TextThemeController : MonoBehaviour
{
    public FontSizeOptions FontSize = FontSizeOptions.Regular;
	public bool CustomFontColor;
	ThemeData themeData;

	protected void Awake()
	{
		// Read only here, so later calls reuse this object.
		themeData = AltTesterDesktopController.Instance.ThemeData;
	}


	protected void Start()
	{
		ThemeChanged();
		UiEvents.Instance.ThemeChanged += ThemeChanged;
	}

	protected void OnDestroy()
	{
		UiEvents.Instance.ThemeChanged -= ThemeChanged;
	}

	protected void OnEnable()
	{
		ThemeChanged();
	}

	public void ThemeChanged()
	{
		var texts = gameObject.GetComponentsInChildren<TextMeshProUGUI>();
		foreach (var textComponent in texts)
		{
			if (!CustomFontColor)
			{
				textComponent.color = new Color(themeData.TextColor.r, themeData.TextColor.g, themeData.TextColor.b, textComponent.color.a);
			}
			textComponent.fontSize = (int)FontSize;
		}
	}
}
