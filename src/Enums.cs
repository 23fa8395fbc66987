/// <summary>
/// How Licensing.cs reads the licence middleware's answer to an activation or deactivation.
/// </summary>
public enum ResponseStatus
{
    SUCCESS,
    FAILED,
    ERROR_KEY,
    ERROR_ACTIVATE_INACTIVE_KEY,
    ERROR_NO_MORE_AVAILABLE_SEATS,
    ERROR_FAILED_DEACTIVATION,
    ERROR_STOP_SERVER,
    ERROR_STOP_RETRIEVING_KEY,
    ERROR_STOP_INVALID_KEY,
    ERROR_REQUEST_TIMEOUT,
    ERROR_TOO_MANY_REQUESTS,
    HTTP_REQUEST_EXCEPTION,
    HTTP_REQUEST_FORBIDDEN
}

/// <summary>
/// Sent lower-cased as the "action" field of a licence request.
/// </summary>
public enum LicenseRequestAction
{
    ACTIVATE,
    DEACTIVATE,
    STATUS
}

public enum ConnectionLostReason
{
    AltServerAborted,
    GameInBackground,
    Other,
    AltTesterDesktopDestroyed,
    UserDisconnect
}

/// <summary>
/// The corner of the scene menu that sits at the pointer.
/// </summary>
public enum Direction
{
    TopLeft,
    TopRight,
    BottomLeft,
    BottomRight
}

public enum UITheme
{
    Dark,
    Light
}

/// <summary>
/// Index into ImageThemeColorController's colour array, so the order must match it.
/// </summary>
public enum ImageColorOptions
{
    accent,
    inverse,
    background,
    button,
    buttonWarning,
    disable,
    disableBackground,
    text
}

/// <summary>
/// Each value is the point size used for the text.
/// </summary>
public enum FontSizeOptions
{
    Regular = 14
}

public enum ScreenAction
{
}
