/*
 * Lets the mouse wheel move a Scrollbar while the pointer is over a given viewport. Each frame
 * with a nonzero scroll delta inside the viewport's bounds, the bar's value shifts by the delta
 * times the ScrollRect's sensitivity, divided by the content height, and the bar is then selected.
 */
using UnityEngine;
using UnityEngine.UI;

public class ElementDetailsScrollBarController : MonoBehaviour
{
    public RectTransform ViewPort;
    private Scrollbar scrollbar;
    public ScrollRect ScrollRect;
    public RectTransform Content;

    // Start is called before the first frame update
    protected void Start()
    {
        scrollbar = GetComponent<Scrollbar>();
    }

    // Update is called once per frame
    protected void Update()
    {
        if (Input.mouseScrollDelta != Vector2.zero && insideViewPort(Input.mousePosition))
        {
            // For example, a delta of 1 with sensitivity 30 and content height 600 moves the value
            // by 0.05; a Scrollbar keeps its value within 0 to 1.
            scrollbar.value += Input.mouseScrollDelta.y * this.ScrollRect.scrollSensitivity / Content.sizeDelta.y;
            scrollbar.Select();
        }
    }

    private bool insideViewPort(Vector3 mousePosition)
    {
        Vector3[] corners = new Vector3[4];
        this.ViewPort.GetWorldCorners(corners);

        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right in that order, so
        // corners 0 and 2 bound x and corners 0 and 1 bound y; a point exactly on an edge counts
        // as outside.
        return mousePosition.x > corners[0].x &&
                mousePosition.x < corners[2].x &&
                mousePosition.y > corners[0].y &&
                mousePosition.y < corners[1].y;
    }
}
