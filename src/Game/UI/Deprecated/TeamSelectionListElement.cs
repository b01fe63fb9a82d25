/*
 * One button in the team list that shows a team's name and player count, widens and disables
 * itself when selected, and switches between friendly and enemy sprites. The name, count and
 * friendly flag are cached, so texts and sprites are only rewritten when they change.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using Text = UnityEngine.UI.Text;

namespace Game.UI.Deprecated {
	public class TeamSelectionListElement : Button {
		#region Editor Variables
		public Text teamName;
		public Text teamPlayers;
		public Sprite selectedSprite;
		public Sprite nullSprite;
		public Sprite friendlyTeamSprite;
		public Sprite friendlyTeamSpritePressed;
		public Sprite enemyTeamSprite;
		public Sprite enemyTeamSpritePressed;
		#endregion

		#region Protected Variables
		protected RectTransform _rectTransform;
		protected TeamSelectionList _list;
		protected TankPlayerTeam.TankPlayerTeamReference _team;
		protected Vector2 _defaultSizeDelta;
		protected string _teamName;
		protected int _teamPlayers;
		protected bool _friendlyTeam;
		#endregion

		#region Unity Overrides
		protected override void Awake() {
			// Does nothing outside play mode, such as in the editor.
			if (!Application.isPlaying) return;
			_rectTransform = GetComponent<RectTransform>();
			SetTeam(TankPlayerTeam.TankPlayerTeamReference.nullReference);
		}
		#endregion

		#region Public
		public void Initialize(TeamSelectionList list) {
			_list = list;

			// Needs _rectTransform from Awake, so it must be called after Awake has run.
			_defaultSizeDelta = _rectTransform.sizeDelta;
		}

		public void RefreshTeam(TankPlayerTeam.TankPlayerTeamReference team, bool friendlyTeam, bool selectedTeamChanged) {
			if (_team != team) SetTeam(team);

			if (_team.isNullReference) {
				// Empty slots only reset their width when the selection has changed.
				if (selectedTeamChanged) _rectTransform.sizeDelta = _defaultSizeDelta;
				return;
			}

			if (_teamName != _team.name) {
				_teamName = team.name;
				teamName.text = _teamName;
			}
			if (_team.playerCount != _teamPlayers) {
				_teamPlayers = _team.playerCount;
				// Shown against a fixed four-player capacity, for example 3/4.
				teamPlayers.text = _teamPlayers + "/4";
			}

			if (selectedTeamChanged) {
				bool selected = _list.selectedTeam == team;

				// The selected button is widened by 80 and made non-interactable, so it shows the
				// disabled sprite, which SetTeam sets to selectedSprite for real teams.
				interactable = !selected;

				if (selected) {
					_rectTransform.sizeDelta = _defaultSizeDelta + new Vector2(80, 0);
				} else {
					_rectTransform.sizeDelta = _defaultSizeDelta;
				}
			}

			if (_friendlyTeam != friendlyTeam) {
				_friendlyTeam = friendlyTeam;
				SpriteState spriteState = this.spriteState;

				if (_friendlyTeam) {
					spriteState.pressedSprite = friendlyTeamSpritePressed;
					spriteState.highlightedSprite = friendlyTeamSprite;
					image.sprite = friendlyTeamSprite;
				}
				else {
					spriteState.pressedSprite = enemyTeamSpritePressed;
					spriteState.highlightedSprite = enemyTeamSprite;
					image.sprite = enemyTeamSprite;
				}

				this.spriteState = spriteState;
			}
		}

		public override void OnPointerClick(PointerEventData eventData) {
			base.OnPointerClick(eventData);

			if (!_team.isNullReference) {
				// Setting the list's selection refreshes every element again with the selection
				// flag set.
				_list.selectedTeam = _team;
			}
		}
		#endregion

		#region Protected
		protected void SetTeam(TankPlayerTeam.TankPlayerTeamReference team) {
			_team = team;

			// Clearing the caches forces the next RefreshTeam to rewrite the texts; a false
			// friendly flag matches the enemy sprites set below.
			_teamName = null;
			_teamPlayers = -1;
			_friendlyTeam = false;

			bool isNotNullRef = !_team.isNullReference;

			SpriteState spriteState = this.spriteState;
			spriteState.disabledSprite = isNotNullRef ? selectedSprite : nullSprite;
			spriteState.pressedSprite = enemyTeamSpritePressed;
			spriteState.highlightedSprite = enemyTeamSprite;
			image.sprite = enemyTeamSprite;
			this.spriteState = spriteState;
			// For an empty slot the && stops before _list is read, which matters when this runs
			// from Awake before Initialize.
			interactable = isNotNullRef && _list.selectedTeam != team;

			teamName.gameObject.SetActive(isNotNullRef);
			teamPlayers.gameObject.SetActive(isNotNullRef);
		}
		#endregion
	}
}
