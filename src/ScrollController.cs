using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

//Toolkit script that loads on screen only the items that are visible and loads the the items when scrolled
//and deactivates the items that are not visible.
//Needs to be attached to a gameObject with Scrollrect component and ScollMask component
//Attach to the ScrollRect in the Hierarchy
public class ScrollController : MonoBehaviour
{
    public ScrollRect ScrollRect;
    public GameObject Content;
    private IScrollableElements scrollableElements;

    private Queue<GameObject> elementsQueue;
    private List<GameObject> visibleElements;
    private Mask mask;

    protected void Awake()
    {
        elementsQueue = new Queue<GameObject>();
        visibleElements = new List<GameObject>();
        scrollableElements = GetComponent<IScrollableElements>();
        scrollableElements.ElementsChanged.AddListener(elementsChanged);
    }

    //get the mask for this container and subscribe to elements and events
    public void Start()
    {
        mask = GetComponentInChildren<Mask>();
        ScrollRect.verticalScrollbar.onValueChanged.AddListener(scrollMoved);
        UiEvents.Instance.ScreenSizeChanged += screenSizeChanged;
    }

    protected void OnDestroy()
    {
        UiEvents.Instance.ScreenSizeChanged -= screenSizeChanged;
    }

    //When screen size changed update the content
    private void screenSizeChanged()
    {
        // Coroutines cannot start on an inactive object, so resizes while hidden are skipped.
        if (this.gameObject.activeInHierarchy) {
            StartCoroutine(updateScrollContent(ScrollRect.verticalScrollbar.value));
        }
    }

    //When de elements changed update the content
    private void elementsChanged()
    {
        showContent(ScrollRect.verticalScrollbar.value);
    }

    //Update the scroll content , wait the scroll content to be updated then update each view element
    private IEnumerator updateScrollContent(float scrollValue)
    {
        // Waits one frame so the layout and scrollbar have settled before the visible range is
        // computed.
        yield return null;
        showContent(scrollValue);
    }

    private void scrollMoved(float scrollValue)
    {
        StartCoroutine(updateScrollContent(scrollValue));
    }

    //Determine the need of setup elements or just deleting elements that are not visible
    private void showContent(float scrollValue)
    {
		// Every row is assumed to have the same height; positions and the visible range are all
		// derived from it.
		int height = scrollableElements.GetElementHeight();
		int count = scrollableElements.GetElements().Count();

		// One scrollbar step per element, so the handle snaps to whole rows.
		ScrollRect.verticalScrollbar.numberOfSteps = count;
		RectTransform container = (RectTransform)Content.transform;
		RectTransform panel = (RectTransform)ScrollRect.transform;

		container.sizeDelta = new Vector2(scrollableElements.GetElementMaxWidth(), count * height);

		int destinationIndex = 0;
		// When the content fits inside the panel there is nothing to scroll and the range always
		// starts at the first element.
		if (container.sizeDelta.y - panel.rect.height > 0)
		{
			// Scrollbar value 1 is the top, so it is inverted; e.g. content 1000, panel 400, value
			// 0.5, height 50 gives 300 / 50 = index 6.
			destinationIndex = (int)((Mathf.Lerp(0, container.sizeDelta.y - panel.rect.height, 1 - scrollValue)) / height);
			if (destinationIndex > 0)
			{
				// Starts one row earlier so a partly scrolled-off row at the top is still drawn.
				destinationIndex--;
			}
		}
		// Rounds up to cover a partial row at the bottom; with the extra row above, this gives one
		// more object than whole rows fit.
		int numberOfVisibleItems = Mathf.CeilToInt(panel.rect.height / height);
		// Capped to the last index; with an empty list this is -1, so the range is empty and no
		// objects are kept.
		int lastStart = Mathf.Min(destinationIndex + numberOfVisibleItems, count - 1);

		// Only a change in how many rows are visible recycles objects; otherwise the same objects
		// are moved and set up again.
		if (lastStart - destinationIndex + 1 != visibleElements.Count)
		{
			deleteElements();
			setElements(destinationIndex, lastStart);
		}
		else
		{
			setElements(destinationIndex, lastStart, true);
		}
	}

    //enqueue already instantiated elements
    //clear list so new elements can be set up
    private void deleteElements()
    {
        foreach (var element in visibleElements)
        {
            element.SetActive(false);
            // Deactivated objects are pooled here and reused before any new prefab is
            // instantiated.
            elementsQueue.Enqueue(element);
        }

        visibleElements.Clear();
    }

    //if the elements are not visible then enqueue
    //within the set boundaries (start-end) instantiate elements
    private void setElements(int indexStart, int indexEnd, bool useSameObjects = false)
    {
        int i = 0;
        foreach (var element in scrollableElements.GetElements())
        {
            if (i >= indexStart && i <= indexEnd)
            {
                GameObject instantiatedObject = null;
                if (useSameObjects) {
                    // Relies on visibleElements being in the same order and count as the range,
                    // which showContent checks before passing true.
                    instantiatedObject = visibleElements[i - indexStart];
                }
                else {
                    instantiatedObject = elementsQueue.Count > 0 ? elementsQueue.Dequeue() : Instantiate(scrollableElements.GetElementPrefab(element), Content.transform);
                    instantiatedObject.SetActive(true);
                    instantiatedObject.transform.SetAsLastSibling();
                    visibleElements.Add(instantiatedObject);
                }
                // Places each row by its index in the full list, not by its slot, so the content
                // height matches the scroll position.
                instantiatedObject.transform.localPosition = new Vector3(0, -i * scrollableElements.GetElementHeight());
                scrollableElements.Setup(element, instantiatedObject);
            }

            // Stops walking the enumeration once past the range.
            if (i > indexEnd)
            {
                return;
            }

            i++;
        }
    }
}
