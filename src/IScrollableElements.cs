using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A list that ScrollController shows a window of: it gives the elements, their prefab and row
/// size, and sets up a row for an element.
/// </summary>
public interface IScrollableElements
{
    ElementsChanged ElementsChanged { get; }
    int GetElementHeight();
    int GetElementMaxWidth();
    IEnumerable<object> GetElements();
    GameObject GetElementPrefab(object element);
    void Setup(object element, GameObject elementObject);
}
