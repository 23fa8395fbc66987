// The start: does the engine player's part and no more. It puts the first scene's object, a
// GameObject holding BatchModeController, in place, runs the engine loop until Application.Quit
// and exits with its code.
using UnityEngine;

public static class Program
{
    public static int Main()
    {
        new GameObject("BatchModeController").AddComponent<BatchModeController>();
        return EngineLoop.Run();
    }
}
