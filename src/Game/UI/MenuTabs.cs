/*
 * Holds references and settings for the menu tabs, store, error popup, top bar and scene loading,
 * and has no behaviour of its own.
 */
using UnityEngine;
using UIDesigner;

namespace Game.UI
{
	public class MenuTabs : MonoBehaviour
	{
		// Fields
		public MenuTabButton[] buttons;
		public MenuTabButton centerTabButton;
		public MenuTab storeTab;
		public StoreList storeList;
		public ErrorPopup errorPopup;
		public GameObject topBar;
		public string gameSceneName;
		public string tutorialSceneName;
		public float gameLoadDelay;
		public GameObject settings;
	}
}
