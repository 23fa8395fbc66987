using UnityEngine;

/// <summary>
/// Has no state or behaviour of its own.
/// </summary>
public class RecordedStep : MonoBehaviour
{
    // Start is called before the first frame update
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
    }
}
