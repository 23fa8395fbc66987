using UnityEngine;

/// <summary>
/// Writes a message to the engine's log at the level of its LogType, with the stack trace when given.
/// </summary>
public static class LogsUtils
{
    public static void Log(LogType type, string message, string stackTrace = "")
    {
        string text = string.IsNullOrEmpty(stackTrace) ? message : message + "\n" + stackTrace;
        switch (type)
        {
            case LogType.Error:
            case LogType.Exception:
            case LogType.Assert:
                Debug.LogError(text);
                break;
            case LogType.Warning:
                Debug.LogWarning(text);
                break;
            default:
                Debug.Log(text);
                break;
        }
    }
}
