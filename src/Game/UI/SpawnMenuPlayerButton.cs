/*
 * A Button that stands for one player in a spawn menu list. It shows that player through a
 * TankPlayer component on the same object and reports its slot index to the owning list when
 * clicked.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Game.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class SpawnMenuPlayerButton : Button
    {
        // data refs
        protected TankPlayer _player;
        protected SpawnMenuPlayerList _list;

        // State
        protected int _index;

        protected override void Awake()
        {
            base.Awake();

            // Button also runs in the editor; outside play mode the component lookup is skipped.
            if (Application.isPlaying == false)
            {
                return;
            }

            _player = GetComponent<TankPlayer>();
        }

        public void Initialize(SpawnMenuPlayerList list)
        {
            _list = list;
        }

        public void UpdatePlayer(Game.TankPlayer.TankPlayerReference player, int index, bool selected)
        {
            _index = index;

            // Clickable only when the player can be spectated and is not already the selected one.
            bool interactable = player.canBeSpectated == true && selected == false;

            if (this.interactable != interactable)
            {
                this.interactable = interactable;
            }

            _player.UpdatePlayer(player, false);
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            base.OnPointerClick(eventData);

            // Forwards the index stored by the last UpdatePlayer call, after the base Button click
            // handling has run.
            _list.OnPlayerButtonClicked(_index);
        }
    }
}
