using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class Debouncer : MonoBehaviour
{
    /// <summary>
    /// One token is shared by all overloads and all callers, so any newer call cancels whichever
    /// call is still waiting.
    /// </summary>
    private static Guid latest;

    /// <summary>
    /// Must be run as a coroutine. Only the last call within 0.2 s fires. WaitForSeconds uses
    /// scaled time, so Time.timeScale stretches the delay.
    /// </summary>
    public static IEnumerator Debounce(UnityEvent actionToDebounce)
    {
        // Take the latest reference to the funciton
        Guid latestCopy = latest = Guid.NewGuid();

        // Wait 200ms
        yield return new WaitForSeconds(0.2f);

        if (latest == latestCopy)
        {
            // Make the function call
            actionToDebounce.Invoke();
        }
    }

    public static IEnumerator Debounce(Action actionToDebounce)
    {
        // Take the latest reference to the funciton
        Guid latestCopy = latest = Guid.NewGuid();

        // Wait 200ms
        yield return new WaitForSeconds(0.2f);

        if (latest == latestCopy)
        {
            // Make the function call
            actionToDebounce.Invoke();
        }
    }

    public static IEnumerator Debounce<T>(Action<T> actionToDebounce, T eventParam)
    {
        // Take the latest reference to the funciton
        Guid latestCopy = latest = Guid.NewGuid();

        // Wait 200ms
        yield return new WaitForSeconds(0.2f);

        if (latest == latestCopy)
        {
            // Make the function call
            actionToDebounce.Invoke(eventParam);
        }
    }
}
