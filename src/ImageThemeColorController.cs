/*
 * Gives a UI Image a color taken from the current theme, picked by ImageColorOption, and swaps
 * sprites whose names start with "border" for the theme's background image. The color is reapplied
 * on start, on enable and whenever the theme-changed event fires.
 */
using UnityEngine;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

// Script to change color of the image
public class ImageThemeColorController : MonoBehaviour
{
	public ImageColorOptions ImageColorOption;
	public bool CustomImageColor;
	private ThemeData themeData;
	private Image image;

	protected void Awake()
	{
		image = gameObject.GetComponent<Image>();
		// Transparent until the first ThemeChanged call, so no unthemed color shows.
		image.color = Color.clear;
	}

	protected void Start()
	{
		themeData = AltTesterDesktopController.Instance.ThemeData;
		UiEvents.Instance.ThemeChanged += ThemeChanged;
		ThemeChanged();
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
		if (image == null) {
			return;
		}
		themeData = AltTesterDesktopController.Instance.ThemeData;
		// Order must match ImageColorOptions' integer values; option 2 selects BackgroundColor.
		var colors = new Color[]
		{
			themeData.AccentedColor,
			themeData.InverseColor,
			themeData.BackgroundColor,
			themeData.ButtonColor,
			themeData.ButtonColorWarning,
			themeData.DisableColor,
			themeData.DisableBackgroundColor,
			themeData.TextColor
		};

		// Runs even with CustomImageColor set, which only skips the color change.
		if (image.sprite != null && image.sprite.name.StartsWith("border"))
		{
			image.sprite = themeData.BackgroundImage;
		}

        if (!CustomImageColor)
        {
            image.color = colors[(int)ImageColorOption];
        }
	}
}
