/*
 * Base for a store category. Subclasses supply the title, timing, visibility and their own Layout,
 * and they share a centred grid layout helper and a helper for registering localization terms.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game.UI
{
	public abstract class StoreListCategorySettings
	{
		// Fields
		public const float iPhoneXScale = 0.85f;

		// Properties
		public abstract string title { get; }
		public abstract bool timed { get; }
		public abstract TimeSpan timeRemaining { get; }
		public abstract bool shouldCreateEntry { get; }

		// Methods
		public abstract void Layout(RectTransform parent);

		/// <summary>
		/// Empty keys are ignored. A repeated key keeps its first text and only logs a warning when
		/// the new text differs.
		/// </summary>
		protected static void AddTermKey (Dictionary<string, string> terms, string key, string text) {
			if (string.IsNullOrEmpty (key)) {
				return;
			}

			if (terms.ContainsKey (key)) {
				if (terms [key] != text) {
					Debug.LogWarning ("Duplicate key on object : " + key);
				}
				return;
			}

			terms.Add (key, text);
		}

		/// <summary>
		/// Fills columns from top to bottom and centres the grid on the parent. For example, 5
		/// items in 2 rows give (5-1)/2+1 = 3 columns, and item 3 goes to column 1, row 1. rows
		/// must be above zero.
		/// </summary>
		protected void Layout(RectTransform parent, List<StoreListItem> items, Rect itemRect, int rows, int horizontalPadding) {
			var columns = (items.Count - 1) / rows + 1;

			parent.sizeDelta = new Vector2(itemRect.width * columns + horizontalPadding * 2, itemRect.height * rows);

			var startPosition = new Vector2(-(columns - 1) * itemRect.width * 0.5f, (rows - 1) * itemRect.height * 0.5f);

			for (int i = 0; i < items.Count; i++) {
				var item = items[i];

				var column = i / rows;
				var row = i - column * rows;

				item.transform.SetParent(parent, true);
				item.transform.localPosition = new Vector3(startPosition.x + (itemRect.width * column), startPosition.y - (itemRect.height * row));
				item.transform.localScale = Vector3.one;
			}
		}
	}
}
