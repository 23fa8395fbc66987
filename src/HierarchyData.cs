using System;

/// <summary>
/// Layout data shared by the hierarchy rows.
/// </summary>
[Serializable]
public class HierarchyData
{
    public float ScrollWidth = 300f;
}

/// <summary>
/// One row of the hierarchy: a scene or an object of the connected app.
/// </summary>
public class HierarchyElement
{
    public int Id;
    public string Name;
    public bool Enabled = true;
    public bool Selected;
    public bool Matched;
    public bool IsScene;
    public bool IsUiToolkit;
    public bool Expanded = true;
    public bool HasChildren;
    public int Generation;
}

/// <summary>
/// Holds how many scenes the connected app has loaded.
/// </summary>
[Serializable]
public class SceneData
{
    public int loadedScenesCount;
}

public class FieldElement
{
    public string Name;
    public object Value;
    public int Index;
    public int Generation;
    public bool ContentLoaded;
}

/// <summary>
/// An element of a visual element tree; its path is built from its parents' names.
/// </summary>
public class VisualElement
{
    public string Name;
    public string Value;
    public bool isSelected;
    public VisualElement Parent;

    public string GetPath()
    {
        return Parent == null ? Name : Parent.GetPath() + "/" + Name;
    }
}
