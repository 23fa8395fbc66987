/*
 * Holds the UI colours. The constructor applies the dark palette. SetThemeColors rewrites the
 * eight theme colours for the chosen theme and leaves ErrorColor, WarningColor and BackgroundImage
 * unchanged, so those are the same in both themes.
 */
using System;
using UnityEngine;

/// <summary>
/// Colours of the current theme; SetThemeColors switches between the dark and the light palette.
/// </summary>
[Serializable]
public class ThemeData
{
    public Color AccentedColor;
    public Color InverseColor;
    public Color BackgroundColor;
    public Color ButtonColor;
    public Color ButtonColorWarning;
    public Color DisableColor;
    public Color DisableBackgroundColor;
    public Color TextColor;
    public Color ErrorColor = new Color(0.86f, 0.27f, 0.27f);
    public Color WarningColor = new Color(0.95f, 0.7f, 0.2f);
    public Sprite BackgroundImage;

    public ThemeData()
    {
        SetThemeColors(UITheme.Dark);
    }

    public void SetThemeColors(UITheme theme)
    {
        // Any value other than Dark gets the light palette.
        bool dark = theme == UITheme.Dark;
        AccentedColor = dark ? new Color(0.16f, 0.17f, 0.2f) : new Color(0.85f, 0.87f, 0.9f);
        InverseColor = dark ? Color.white : Color.black;
        BackgroundColor = dark ? new Color(0.11f, 0.12f, 0.14f) : new Color(0.96f, 0.96f, 0.97f);
        // Both button colours are the same in either theme.
        ButtonColor = new Color(0.2f, 0.45f, 0.9f);
        ButtonColorWarning = new Color(0.8f, 0.3f, 0.25f);
        DisableColor = dark ? new Color(0.35f, 0.35f, 0.38f) : new Color(0.7f, 0.7f, 0.72f);
        DisableBackgroundColor = dark ? new Color(0.2f, 0.2f, 0.22f) : new Color(0.88f, 0.88f, 0.9f);
        TextColor = dark ? new Color(0.92f, 0.92f, 0.94f) : new Color(0.1f, 0.1f, 0.12f);
    }
}
