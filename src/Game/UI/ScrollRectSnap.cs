using UnityEngine;
using UnityEngine.UI;

namespace Game.UI
{
	/// <summary>
	/// A scroll rect whose content children are picked by how near they sit to its centre.
	/// </summary>
	public class ScrollRectSnap : ScrollRect
	{
		/// <summary>The content child nearest the centre of this rect, or null without children.</summary>
		public Transform GetNearestTransformToCenter()
		{
			RectTransform rectTransform = (RectTransform)transform;
			Vector3 center = rectTransform.TransformPoint(rectTransform.rect.center);

			Transform nearest = null;
			float nearestDistance = float.MaxValue;
			for (int i = 0; i < content.childCount; i++)
			{
				Transform child = content.GetChild(i);
				float distance = (child.position - center).sqrMagnitude;
				if (distance < nearestDistance)
				{
					nearestDistance = distance;
					nearest = child;
				}
			}

			return nearest;
		}
	}
}
