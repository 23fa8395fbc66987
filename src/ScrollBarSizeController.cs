/*
 * Every frame, clamps the scrollbar handle size to 0.05–1, so the handle never drops below 5% of
 * the track.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollBarSizeController : MonoBehaviour
{
    [SerializeField]
    private Scrollbar scrollbar;

    protected void Awake()
    {
        scrollbar = GetComponent<Scrollbar>();
    }

    protected void Update()
    {
        ResizeScrollBar();
    }

	public void ResizeScrollBar()
	{
        scrollbar.size = Mathf.Clamp(scrollbar.size, 0.05f, 1);
	}
}
