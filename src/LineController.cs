/*
 * Holds the two text fields of one line: its number and its command.
 */
using Altom.AltTester.Server;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LineController : MonoBehaviour
{
    public TMP_Text LineNumber;
    public TMP_Text Command;
}
