/*
 * Writes a float into a TextMeshPro input field with at most two decimals; the "#.##" format turns
 * 1.256 into "1.26", 0.5 into ".5" and 0 into an empty string.
 */
using TMPro;
using UnityEngine;

public class InputFieldController : MonoBehaviour
{
    public TMP_InputField InputField;

    public void SetTextFromFloat(float value)
    {
        InputField.text = value.ToString("#.##");
    }
}
