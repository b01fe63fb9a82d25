/*
 * Shows up to 64 teams as a vertical list of buttons, with the local player's team first, open
 * teams before full ones and empty slots last. Static team and controller events feed it: a team
 * list change copies the teams in, and Update refreshes every frame, re-sorting only when a
 * neighbouring pair is out of order. The selection is kept as an index that follows its team
 * through each sort, and changes are reported through onSelectedTeamChanged.
 */
using System;
using System.Collections.Generic;
using UI;
using UnityEngine;

namespace Game.UI.Deprecated {
	public class TeamSelectionList : MonoBehaviour, IComparer<TankPlayerTeam.TankPlayerTeamReference> {
		#region Public Properties
		public TankPlayerTeam.TankPlayerTeamReference selectedTeam {
			get {
				if (_selectedIndex < 0) return TankPlayerTeam.TankPlayerTeamReference.nullReference;
				return _teams[_selectedIndex];
			}
			set {
				// Teams not in the list and the team already selected are ignored, so no event
				// fires for them.
				int index = Array.IndexOf(_teams, value);
				if (index < 0) return;
				if (_selectedIndex == index) return;

				SetSelectedIndex(index);
			}
		}
		#endregion

		#region Public
		public Action<TankPlayerTeam.TankPlayerTeamReference> onSelectedTeamChanged;
		#endregion

		#region Editor Variables
		public TeamSelectionListElement elementPrefab;
		public RectTransform teamsListArea;
		public GameObject yourTeamIndicator;
		#endregion

		#region Protected Variables
		protected TankPlayerController _controller;
		protected TeamSelectionListElement[] _elements;
		protected TankPlayerTeam.TankPlayerTeamReference[] _teams;
		protected int _selectedIndex;
		#endregion

		#region Unity Overrides
		protected void Awake() {
			TankPlayerController.onControllerAdded += OnControllerAdded;
			TankPlayerController.onControllerRemoved += OnControllerRemoved;

			TankPlayerTeam.onTeamsListChanged += OnTeamsListChanged;

			// Fixed at 64 slots; teams beyond that are not shown.
			_teams = new TankPlayerTeam.TankPlayerTeamReference[64];

			for (int i = 0; i < _teams.Length; i++) {
				_teams[i] = TankPlayerTeam.TankPlayerTeamReference.nullReference;
			}

			_elements = LayoutHelper.LayoutElementsInParentVertical(elementPrefab, teamsListArea, _teams.Length);

			for (int i = 0; i < _elements.Length; i++) {
				_elements[i].Initialize(this);
			}

			_selectedIndex = -1;

			yourTeamIndicator.SetActive(false);
		}

		protected void OnDestroy() {
			// The events are static, so the handlers must be removed or they keep calling this
			// destroyed object.
			TankPlayerController.onControllerAdded -= OnControllerAdded;
			TankPlayerController.onControllerRemoved -= OnControllerRemoved;

			TankPlayerTeam.onTeamsListChanged -= OnTeamsListChanged;
		}

		protected void Update() {
			Refresh();
		}
		#endregion

		#region Public
		public void Refresh() {
			Refresh(false);
		}

		public void ClearSelectedTeam() {
			SetSelectedIndex(-1);
		}

		public bool TeamIsInList(TankPlayerTeam.TankPlayerTeamReference team) {
			return Array.IndexOf(_teams, team) >= 0;
		}
		#endregion

		#region IComparer
		public int Compare(TankPlayerTeam.TankPlayerTeamReference reference0, TankPlayerTeam.TankPlayerTeamReference reference1) {
			// Ordering: identical references are equal, empty slots go last, the player's team
			// goes first, then teams that are not full come before full ones.
			if (reference0 == reference1) return 0;

			if (reference0.isNullReference) return 1;
			if (reference1.isNullReference) return -1;

			TankPlayerTeam.TankPlayerTeamReference playerTeam = _controller.player.team;

			if (reference0 == playerTeam) return -1;
			if (reference1 == playerTeam) return 1;

			if (!reference0.full && reference1.full) return -1;
			if (reference0.full && !reference1.full) return 1;

			return 0;
		}
		#endregion

		#region Protected
		protected void OnControllerAdded(TankPlayerController controller) {
			_controller = controller;
		}

		protected void OnControllerRemoved(TankPlayerController controller) {
			_controller = null;
		}

		protected void OnTeamsListChanged() {
			TankPlayerTeam.TankPlayerTeamReference selectedTeam = this.selectedTeam;
			int teamsCount = TankPlayerTeam.teamsListCount;

			for (int i = 0; i < _teams.Length; i++) {
				// Copies only up to the slot count; the remaining slots become empty.
				if (i < teamsCount) _teams[i] = TankPlayerTeam.GetTeamsListItem(i);
				else _teams[i] = TankPlayerTeam.TankPlayerTeamReference.nullReference;
			}

			if (!selectedTeam.isNullReference) {
				_selectedIndex = Array.IndexOf(_teams, selectedTeam);
				// If the selected team has left the list, the selection is cleared and listeners
				// are told with a null reference.
				if (_selectedIndex < 0) SetSelectedIndex(_selectedIndex);
			}

			Refresh(false);
		}

		protected void Refresh(bool selectedTeamChanged) {
			// Compare and the elements read the controller's team, so nothing is done until a
			// controller has been added.
			if (_controller == null) return;

			bool needsSort = false;

			// One pass over adjacent pairs avoids sorting on frames where the order already holds.
			for (int i = 1; i < _teams.Length; i++) {
				if (Compare(_teams[i - 1], _teams[i]) > 0) {
					needsSort = true;
					break;
				}
			}

			if (needsSort) {
				TankPlayerTeam.TankPlayerTeamReference selectedTeam = this.selectedTeam;

				Array.Sort(_teams, this);

				if (!selectedTeam.isNullReference) {
					// Sorting moves teams, so the index is looked up again to keep the same team
					// selected.
					_selectedIndex = Array.IndexOf(_teams, selectedTeam);
				}
			}

			for (int i = 0; i < _elements.Length; i++) {
				_elements[i].RefreshTeam(_teams[i], _teams[i] == _controller.player.team, selectedTeamChanged);
			}

			bool yourTeamIndicatorActive = !_controller.player.team.isNullReference;

			if (yourTeamIndicator.activeSelf != yourTeamIndicatorActive) {
				yourTeamIndicator.SetActive(yourTeamIndicatorActive);
			}
		}

		protected void SetSelectedIndex(int selectedIndex) {
			_selectedIndex = selectedIndex;

			// Passing true makes each element redo its selected width and interactable state.
			Refresh(true);

			if (onSelectedTeamChanged != null) {
				onSelectedTeamChanged(selectedTeam);
			}
		}
		#endregion
	}
}
