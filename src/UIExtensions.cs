using UnityEngine;
using UnityEngine.UI;

public static class UIExtensions
{
	//global static array of corners so that no memory is allocated when this method is called
	private static Vector3[] corners = new Vector3[4];

	public static Bounds TransformBoundsTo(this RectTransform source, Transform target)
	{
		var bounds = new Bounds();
		//if the source is not null
		if (source != null)
		{
			//get the 4 corners of the source
			source.GetWorldCorners(corners);

			// Starts inverted so the first corner sets both min and max.
			Vector3 vMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			Vector3 vMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);

			//get the matrix of the target
			var matrix = target.worldToLocalMatrix;

			//for each corner
			for (int j = 0; j < 4; j++)
			{
				//get the transformed position according to the target matrix
				Vector3 v = matrix.MultiplyPoint3x4(corners[j]);

				//update minimum and maximum
				vMin = Vector3.Min(v, vMin);
				vMax = Vector3.Max(v, vMax);
			}
			//create the bounds
			bounds = new Bounds(vMin, Vector3.zero);
			// Builds an axis-aligned box in the target's space even when the source is rotated
			// relative to it.
			bounds.Encapsulate(vMax);
		}
		//return the bounds
		return bounds;
	}

	public static float NormalizeScrollDistance(this ScrollRect scrollRect, int axis, float distance)
	{
		RectTransform viewport = scrollRect.viewport;
		RectTransform reference = viewport != null ? viewport : scrollRect.GetComponent<RectTransform>();

		var viewBounds = new Bounds(reference.rect.center, reference.rect.size);

		var content = scrollRect.content;
		var contentBounds = content != null ? content.TransformBoundsTo(reference) : new Bounds();

		// Axis 0 is horizontal and 1 is vertical, following Vector3 indexing.
		var contentSize = contentBounds.size[axis];

		var viewSize = viewBounds.size[axis];

		var availableSize = contentSize - viewSize;

		// Content exactly as large as the view has nothing to scroll; otherwise the clamp in
		// ScrollToCenter limits the effect of content smaller than the view.
		return availableSize == 0 ? 0 : distance/availableSize;
	}

	public static void ScrollToCenter(this ScrollRect scrollRect, RectTransform target)
	{
		//get the viewport
		var viewport = scrollRect.viewport != null ? scrollRect.viewport : scrollRect.GetComponent<RectTransform>();
		var viewRect = viewport.rect;

		var targetBounds = target.TransformBoundsTo(viewport);
		// Positive when the target sits below the viewport centre; e.g. centre 0 and target -300
		// gives 300.
		var distance = viewRect.center.y - targetBounds.center.y;
		// Normalised position 1 is the top, so scrolling down means subtracting.
		var position = scrollRect.verticalNormalizedPosition - scrollRect.NormalizeScrollDistance(1, distance);
		scrollRect.verticalNormalizedPosition = Mathf.Clamp(position, 0, 1);
	}
}
