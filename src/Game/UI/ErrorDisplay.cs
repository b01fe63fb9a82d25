/*
 * On start, waits three frames and then checks ClientErrorLogger for an error. If there is one, it
 * shows it in the error popup when the menu's selectedTab variable is missing or 0. It also
 * reports the error as an analytics event and clears it, so each error is handled only once.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Analytics;
using UIDesigner;

namespace Game.UI
{
	public class ErrorDisplay : MonoBehaviour
	{
		public ErrorPopup errorPopup;

		private string _menuVariables = "MenuVariables";
		private string _tabVariable = "selectedTab";

		protected IEnumerator Start()
		{
			// Yield for a few frames to ensure client error logger start has finished
			for (int i = 0; i < 3; i++)
			{
				// Yielding 0 resumes the coroutine on the next frame, so the loop spans three
				// frames.
				yield return 0;
			}

			IntVariable tabVariable = GlobalVariableCollection.variableCollections[_menuVariables].intVariables[_tabVariable];
			if (!string.IsNullOrEmpty(ClientErrorLogger.error))
			{
				if (tabVariable == null || tabVariable.value == 0)
				{
					errorPopup.Show("Disconnected From Server", ClientErrorLogger.error);
				}
				
				Analytics.CustomEvent("Server_Connection_Error", new System.Collections.Generic.Dictionary<string, object>()
				{
					{ "Error", ClientErrorLogger.error }
				});
				ClientErrorLogger.error = null;
			}
		}
	}
}
