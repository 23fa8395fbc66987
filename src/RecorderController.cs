/*
 * Holds the recording state and the recorded commands in order. The three RecorderCommand kinds
 * wrap the parameters of a text set, a component property read and a visual element property read.
 * StartRecording empties the list, and both start and stop tell the header, when one is set.
 */
using System.Collections.Generic;
using AltTester.AltTesterSDK.Driver;
using UnityEngine;

/// <summary>
/// Keeps the commands registered while recording, in order.
/// </summary>
public class RecorderController : MonoBehaviour
{
    public static RecorderController Instance;
    public MainHeaderController MainHeaderController;
    /// <summary>
    /// Readonly, so the list is cleared in place and never replaced; any holder of it sees the new
    /// recording.
    /// </summary>
    public readonly List<RecorderCommand> Commands = new List<RecorderCommand>();
    public bool IsRecording { get; private set; }

    protected void Awake()
    {
        Instance = this;
    }

    public void StartRecording()
    {
        Commands.Clear();
        IsRecording = true;
        MainHeaderController?.OnRecordingStarted(true);
    }

    public void StopRecording()
    {
        IsRecording = false;
        MainHeaderController?.OnRecordingStarted(false);
    }

    /// <summary>
    /// Adds the command whether or not IsRecording is set.
    /// </summary>
    public void Register(RecorderCommand command)
    {
        Commands.Add(command);
    }
}

public abstract class RecorderCommand
{
}

public class SetText : RecorderCommand
{
    public readonly SetTextParams Params;

    public SetText(SetTextParams setTextParams)
    {
        Params = setTextParams;
    }
}

public class GetComponentProperty : RecorderCommand
{
    public readonly GetPropertyInfoCommandParams Params;

    public GetComponentProperty(GetPropertyInfoCommandParams getPropertyParams)
    {
        Params = getPropertyParams;
    }
}

public class GetVisualElementProperty : RecorderCommand
{
    public readonly string Path;
    public readonly string Value;

    public GetVisualElementProperty(string path, string value)
    {
        Path = path;
        Value = value;
    }
}
