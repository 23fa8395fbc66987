/*
 * Holds a name, a numeric suffix and an optional path. It prints as the name followed by the
 * suffix, and equality and hashing use only the name and the path.
 */
using System.Globalization;


public class VariableName
{
    public string Name;
    public int Increment;
    public string Path;

    public VariableName(string name, int increment, string path = null)
    {
        Name = name;
        Increment = increment;
        Path = path;
    }

    public override string ToString()
    {
        // A zero increment adds nothing, so ("speed", 0) prints "speed" and ("speed", 2) prints
        // "speed2"; invariant culture keeps the digits the same in every culture.
        return Name + (Increment == 0 ? "" : Increment.ToString(CultureInfo.InvariantCulture));
    }

    public override bool Equals(object obj)
    {
        // Increment is ignored, so ("speed", 1) and ("speed", 2) with equal paths are equal, which
        // matches GetHashCode. Two null paths also count as equal.
        return this.Name.Equals(((VariableName)obj).Name) && string.Equals(this.Path, ((VariableName)obj).Path);
    }

    public override int GetHashCode()
    {
        return (Name, Path).GetHashCode();
    }
}
