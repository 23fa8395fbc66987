using AltTester.AltTesterSDK.Driver;
using System;
using Newtonsoft.Json;

/// <summary>
/// This class is used to extend the structs of the sdk from alttester server and 
/// add custom equality methods to compare the structs based on different values.
/// </summary>
public static class StructEquatable
{
	/// <summary>
	/// Check if AltVector2 coordinates are equal.
	/// </summary>
	public static bool IsEqualTo(this AltVector2 vector1, AltVector2 vector2) {
		return vector1.x == vector2.x && vector1.y == vector2.y;
	}

	/// <summary>
	/// Check if AltColors are equal.
	/// </summary>
	public static bool IsEqualTo(this AltColor color1, AltColor color2)
	{
		return color1.a == color2.a &&
			   color1.r == color2.r &&
			   color1.g == color2.g &&
			   color1.b == color2.b;
	}

	/// <summary>
	/// Check if AltObjects are equal.
	/// </summary>
	public static bool IsEqualTo(this AltObject object1, AltObject object2)
	{
		// Only object2 is checked for null; a null object1 still reaches serialisation.
		if (object2 == null) return false;
		// Compares every serialised field, so any differing property, even one not shown in the
		// UI, makes the objects unequal.
		return JsonConvert.SerializeObject(object1) == JsonConvert.SerializeObject(object2);

	}

	/// <summary>
	/// Check if AltComponents are same by AssemblyName and ComponentName.
	/// </summary>
	public static bool IsEqualTo(this AltComponent comp1, AltComponent comp2)
	{
		// Other component fields are ignored, so two components of the same type from the same
		// assembly count as equal.
		return comp1.assemblyName == comp2.assemblyName && comp1.componentName == comp2.componentName;
	}

	/// <summary>
	/// Check if FieldElements objects are equal
	/// </summary>
	public static bool IsEqualTo(this FieldElement field1, FieldElement field2)
	{
		// Uses == on Value, which for reference types compares references, not contents.
		return field1 != null && field2 != null && field1.Name.Equals(field2.Name) && field1.Value == field2.Value && field1.Index == field2.Index && field1.Generation == field2.Generation && field1.ContentLoaded == field2.ContentLoaded;
	}
}
