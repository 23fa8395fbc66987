using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

//Component to be used when the script linked slider object needs to be synchronized with the input and viceversa
//Slider write to input string
//Input write to slider
public class SetValueFromSlider : MonoBehaviour
{
    public TMP_InputField InputField;
    public Slider Slider;
    public float MinValue;
    public float MaxValue;
    public float CorrectValue;
    public bool IsFloat;

	/// <summary>
	/// Set the Input string value from the script linked object slider
	/// </summary>
	public void SetText(float value) {
        if (IsFloat)
        {
			//Round to a 2 decimal for float
			InputField.text = decimal.Round((decimal)value, 2, System.MidpointRounding.AwayFromZero).ToString();
        }
        else
        {
			InputField.text = ((int)value).ToString();
		}
		// Remembered so an unparsable entry in ChangeSliderPosition can fall back to the last good
		// value.
		CorrectValue = value;
    }
	/// <summary>
	/// Get the value from the input field and set on the slider
	/// </summary>
    public void ValueChanged(string value)
	{
		// Text that is not a number keeps the last accepted value and a decimal is rounded; the
		// result is limited to 0-255, not to MinValue/MaxValue.
		int pointerValue = float.TryParse(value, out float typedValue) ? (int)Math.Round(typedValue) : (int)CorrectValue;
		pointerValue = Mathf.Clamp(pointerValue, 0, 255);
		SetText(pointerValue);
	}

	/// <summary>
	/// Update the input string value based on the input parameter
	/// </summary>
	public void ChangeSliderPosition(string value)
	{

		float pointerValue;
		try
		{
			pointerValue = float.Parse(value);
		}
		catch (Exception)
		{
			// Any parse failure, including empty text, restores the last accepted value instead of
			// clearing the field.
			pointerValue = CorrectValue;
		}
		if (pointerValue < MinValue)
		{
			pointerValue = MinValue;
		}
		if (pointerValue > MaxValue)
		{
			pointerValue = MaxValue;
		}
		SetText(pointerValue);
		// The text is set first, so the slider ends up at the clamped value even if the typed
		// value was out of range.
		Slider.value = pointerValue;
    }
}
