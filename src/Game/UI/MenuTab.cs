/*
 * Keeps one tab of a group visible. Each tab is handed the selected tab, shows itself if it is
 * that tab and hides otherwise. SnapShow and SnapHide are the instant counterparts that subclasses
 * may override separately from Show and Hide.
 */
using UnityEngine;

namespace Game.UI
{
	public class MenuTab : MonoBehaviour
	{
		public bool shown { get; protected set; }

		public void OnTabSelected(MenuTab tab)
		{
			if (tab == this)
			{
				// The shown flag stops Show or Hide from running twice when the same tab is
				// selected again.
				if (!shown)
				{
					shown = true;
					Show();
				}
			}
			else
			{
				if (shown)
				{
					shown = false;
					Hide();
				}
			}
		}

		public void OnTabSnapped(MenuTab selectedTab)
		{
			if (selectedTab == this)
			{
				if (!shown)
				{
					shown = true;
					SnapShow();
				}
			}
			else
			{
				if (shown)
				{
					shown = false;
					SnapHide();
				}
			}
		}

		protected void Awake()
		{
			// shown is still false at this point, so a tab starts inactive until it is selected.
			gameObject.SetActive(shown);
		}

		protected virtual void Show()
		{
			gameObject.SetActive(true);
		}

		protected virtual void Hide()
		{
			gameObject.SetActive(false);
		}

		protected virtual void SnapShow()
		{
			gameObject.SetActive(true);
		}

		protected virtual void SnapHide()
		{
			gameObject.SetActive(false);
		}
	}
}
