using UnityEngine;

public class LoadingCircleController : MonoBehaviour
{
    private RectTransform rectComponent;
    private float rotateSpeed = 200f;

    // Start is called before the first frame update
    private void Start()
    {
        rectComponent = GetComponent<RectTransform>();
    }

    // Update is called once per frame
    private void Update()
    {
        // Turns 200 degrees per second about z, independent of frame rate, so one full turn takes
        // 1.8 s.
        rectComponent.Rotate(0f, 0f, rotateSpeed * Time.deltaTime);
    }
}
