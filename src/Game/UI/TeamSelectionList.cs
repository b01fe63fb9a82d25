/*
 * Scroll list of teams for the local player's controller. Each Update re-sorts the teams if they
 * are out of order and then refreshes the list. Each LateUpdate starts or stops viewing a team
 * depending on whether its element lies inside a padded visibility rect. The items are rebuilt
 * from TankPlayerTeam when the teams list changes. Create and join requests are latched until the
 * player's team changes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Game.UI
{
	public class TeamSelectionList : global::UI.ScrollList<TankPlayerTeam.TankPlayerTeamReference>, IComparer<TankPlayerTeam.TankPlayerTeamReference>
	{
		public RectTransform addTeamButton;
		public Vector2 visibilityPadding = new Vector2(750, 0);

		public TankPlayerController controller { get; protected set; }

		private bool _requestingJoinTeam;
		private bool _requestingAddTeam;

		/// <summary>
		/// Ids of the teams currently being viewed, so start and stop calls are sent only when an
		/// element's visibility changes.
		/// </summary>
		private HashSet<int> _visibleTeamIds;

		protected override void Awake()
		{
			base.Awake();

			TankPlayerController.onControllerAdded += OnControllerAdded;
			TankPlayerController.onControllerRemoved += OnControllerRemoved;
			TankPlayerTeam.onTeamsListChanged += OnTeamsListChanged;

			_items = new List<TankPlayerTeam.TankPlayerTeamReference>(64);
			_visibleTeamIds = new HashSet<int>();
		}

		protected void OnDestroy()
		{
			TankPlayerController.onControllerAdded -= OnControllerAdded;
			TankPlayerController.onControllerRemoved -= OnControllerRemoved;
			TankPlayerTeam.onTeamsListChanged -= OnTeamsListChanged;
		}

		protected void Update()
		{
			Refresh();
		}

		protected void LateUpdate()
		{
			UpdateVisibleTeams();
		}

		public override void Refresh()
		{
			if (controller == null)
			{
				return;
			}

			bool needsResort = false;
			// One pass over adjacent pairs decides whether to sort, so the sort runs only when
			// some pair is out of order. List.Sort is not stable, so teams that compare equal may
			// swap places when it runs.
			for (int i = 1; i < _items.Count; i++)
			{
				if (Compare(_items[i - 1], _items[i]) > 0)
				{
					needsResort = true;
					break;
				}
			}

			if (needsResort)
			{
				_items.Sort(this);
			}

			base.Refresh();
		}

		public override void UpdateElementPositions()
		{
			base.UpdateElementPositions();

			// The button is hidden while the player owns a team or while a create request is
			// pending.
			bool shouldShowCreateButton = !controller.player.ownsTeam && !_requestingAddTeam;
			if (addTeamButton.gameObject.activeSelf != shouldShowCreateButton)
			{
				addTeamButton.gameObject.SetActive(shouldShowCreateButton);
			}

			if (!shouldShowCreateButton)
			{
				return;
			}

			// Update add team button location

			Rect addTeamRect = addTeamButton.rect;
			// The button is placed just past the end of the content area and offset by half its
			// size. The area then grows by the button's size so the button can be scrolled into
			// view.
			Vector2 nextPosition = _scrollArea.sizeDelta;

			if (_scrollRect.vertical)
			{
				addTeamButton.anchoredPosition = nextPosition + new Vector2(0, addTeamRect.size.y * 0.5f);
				nextPosition.y += addTeamRect.size.y;
			}
			else
			{
				addTeamButton.anchoredPosition = nextPosition + new Vector2(addTeamRect.size.x * 0.5f, 0);
				nextPosition.x += addTeamRect.size.x;
			}

			_scrollArea.sizeDelta = nextPosition;
		}

		public void Show()
		{
			controller.player.StartViewingTeamsList();
		}

		public void Hide()
		{
			controller.player.StopViewingTeamsList();

			// Stop viewing teams that are heandled via LateUpdate when Hide is called
			for (int i = 0; i < _items.Count; i++)
			{
				if (_visibleTeamIds.Contains(_items[i].teamId))
				{
					controller.player.StopViewingTeam(_items[i]);
				}
			}
			_visibleTeamIds.Clear();
		}

		public void CreateTeam()
		{
			// Blocks repeat create requests until OnPlayerTeamChanged sees the player owning a team.
			if (_requestingAddTeam)
			{
				return;
			}
			_requestingAddTeam = true;
			addTeamButton.gameObject.SetActive(false);
			controller.player.CreateTeam();
		}

		public void JoinTeam(TankPlayerTeam.TankPlayerTeamReference team)
		{
			// Further joins are ignored until OnPlayerTeamChanged clears this latch.
			if (_requestingJoinTeam)
			{
				return;
			}
			_requestingJoinTeam = true;
			controller.player.JoinTeam(team);
		}

		/// <summary>
		/// Orders null references last, then the player's own team first, then teams that are not
		/// full before full ones; any other pair compares equal. With the player in team A, B full
		/// and C not full, the order is A, C, B.
		/// </summary>
		public int Compare(TankPlayerTeam.TankPlayerTeamReference reference0, TankPlayerTeam.TankPlayerTeamReference reference1)
		{
			if (reference0 == reference1)
			{
				return 0;
			}

			if (reference0.isNullReference)
			{
				return 1;
			}

			if (reference1.isNullReference)
			{
				return -1;
			}

			TankPlayerTeam.TankPlayerTeamReference playerTeam = controller.player.team;

			if (reference0 == playerTeam)
			{
				return -1;
			}

			if (reference1 == playerTeam)
			{
				return 1;
			}

			if (!reference0.full && reference1.full)
			{
				return -1;
			}

			if (reference0.full && !reference1.full)
			{
				return 1;
			}

			return 0;
		}

		protected void UpdateVisibleTeams()
		{
			LinkedListNode<global::UI.ScrollListElement<TankPlayerTeam.TankPlayerTeamReference>> node = _listElementRecycler.firstActiveNode;
			while (node != null)
			{
				// Setting size keeps the minimum corner, and moving the center back by the padding
				// makes the net effect a margin of visibilityPadding on every side. With padding
				// (750, 0) and a rect spanning x -500 to 500, x from -1250 to 1250 counts as
				// visible.
				Rect visibilityRect = _rectTransform.rect;
				visibilityRect.size += visibilityPadding * 2;
				// Some additional changes made to better handle scrolling
				visibilityRect.center -= visibilityPadding;

				// An element counts as visible when its pivot, converted into the list's local
				// space, lies inside the padded rect.
				bool visible = visibilityRect.Contains(_rectTransform.InverseTransformPoint(node.Value.transform.position));
				TankPlayerTeam.TankPlayerTeamReference reference = node.Value.item;

				if (visible)
				{
					if (!_visibleTeamIds.Contains(reference.teamId))
					{
						_visibleTeamIds.Add(reference.teamId);
						controller.player.StartViewingTeam(reference);
					}
				}
				else
				{
					if (_visibleTeamIds.Contains(reference.teamId))
					{
						_visibleTeamIds.Remove(reference.teamId);
						controller.player.StopViewingTeam(reference);
					}
				}

				node = node.Next;
			}
		}

		protected void OnControllerAdded(TankPlayerController controller)
		{
			this.controller = controller;
			this.controller.player.onTeamChanged += OnPlayerTeamChanged;
		}

		protected void OnControllerRemoved(TankPlayerController controller)
		{
			if (controller != this.controller)
			{
				return;
			}
			this.controller.player.onTeamChanged -= OnPlayerTeamChanged;
			this.controller = null;
		}

		protected void OnTeamsListChanged()
		{
			// Get new list
			_items.Clear();
			// The items are rebuilt in TankPlayerTeam's order, and the next Update re-sorts them
			// if needed.
			int teamsListCount = TankPlayerTeam.teamsListCount;
			for (int i = 0; i < teamsListCount; i++)
			{
				_items.Add(TankPlayerTeam.GetTeamsListItem(i));
			}
		}

		protected void OnPlayerTeamChanged()
		{
			// The create latch clears only once the player owns a team, while the join latch
			// clears on any team change.
			if (controller.player.ownsTeam)
			{
				_requestingAddTeam = false;
			}
			_requestingJoinTeam = false;
		}
	}
}
