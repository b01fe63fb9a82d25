/*
 * A switch-driven door that slides its door transform between its authored local position and the
 * same position with z set to zero, keeping a box collider on only while closed. Activation closes
 * a default-open door and opens a default-closed one, and deactivation does the reverse; when the
 * door is not animating, RefreshActiveState snaps it straight to the matching pose. On closing,
 * the server damages every tank found overlapping the door's box. A default-closed door flashes
 * highlight objects while its switch hub is inactive, applying the state locally and queueing a
 * DoorSetFlashingMessage so peers run the same countdown shortened by transit time.
 */
namespace Game
{
    using UnityEngine;
    using static Tweening;
    using Game.TankComponents;
    using Utilities;
    using Utilities.Networking;

    public class Door : StaticActivateableObject
    {
        [Header("Door Settings")]
        public bool defaultOpen = true;

        public Transform doorTransform;

        [Header("Animation Settings")]

        public float doorDuration;

        [Header("Flash Settings")]

        public GameObject[] flashHighlights;

        protected BoxCollider2D _collider;

        protected Vector3 _upDoorPosition;

        protected Vector3 _downDoorPosition;

        protected TweenReference _tweenReference;

        protected Collider2D[] _tankColliders;

        protected TweenReference _flashingReference;

        protected NetworkWorldIdMessageHandlerDelayed<DoorSetFlashingMessage> _setFlashingMessage;

        // 
        // PROPERTIES
        // 

        public override Bounds bounds
        {
            get
            {
                return this._collider.bounds;
            }
        }

        // 
        // METHODS
        // 

        #region Monobehaviour Methods

        protected override void Awake()
        {
            this._collider = this.GetComponent<BoxCollider2D>();

            this._upDoorPosition = this.doorTransform.localPosition;
            // Only z differs between the two poses, e.g. an authored local position (2, 1, -3)
            // gives (2, 1, 0) as the open pose.
            this._downDoorPosition = new Vector3(_upDoorPosition.x, this._upDoorPosition.y, 0);

            // The buffer is reused by every close check; OverlapBoxNonAlloc fills at most these 40
            // slots.
            this._tankColliders = new Collider2D[40];

            this.DeactivateFlashHighlights();
            
            // Highlights are hidden before base.Awake, and the flashing handler is built
            // afterwards, keyed by this object's id.
            base.Awake();
            this._setFlashingMessage = new NetworkWorldIdMessageHandlerDelayed<DoorSetFlashingMessage>(this.id, this.OnSetFlashingMessageReceived);

        }

        #endregion

        #region StaticActivateableObject Methods
        protected override void OnSwitchHubActiveChanged(bool active, TankPlayer.TankPlayerReference player)
        {
            base.OnSwitchHubActiveChanged(active, player); 
            // The base handling runs first, then the flashing state follows the hub's new active
            // flag.
            this.ChangeSwitchHubActive(active);
        }

        protected override void OnActivate(TankPlayer.TankPlayerReference player)
        {
            // defaultOpen flips what activation means: an active default-open door closes, an
            // active default-closed door opens.
            if (this.defaultOpen)
            {
                this.CloseDoor();
            }
            else
            {
                this.OpenDoor();
            }
        }

        protected override void OnDeactivate(TankPlayer.TankPlayerReference player)
        {
            if (this.defaultOpen)
            {
                this.OpenDoor();
            }
            else
            {
                this.CloseDoor();
            }
        }

        protected override void RefreshActiveState()
        {
            base.RefreshActiveState();

            // While a tween is moving the door the snap is skipped, so the running tween's end
            // position stands.
            if (this._tweenReference.active)
                return;

            // The result is up, that is closed with the collider on, when active for a
            // default-open door and when inactive for a default-closed one, matching OnActivate
            // and OnDeactivate.
            var moveUp = this.active;
            if (this.defaultOpen)
                moveUp = this.active;
            else
                moveUp = !this.active;

            this.doorTransform.localPosition = moveUp ? this._upDoorPosition : this._downDoorPosition;
            this._collider.enabled = moveUp;

        }
        #endregion
        #region Processing Methods
        protected void OpenDoor()
        {
            // If we are animating the door, stop the current animation 

            if (this._tweenReference.active)
            {
                // Stopping the running tween first keeps two tweens from driving the same
                // transform.
                this._tweenReference.Stop(false);
            }
            // Opening tweens to the z-zero pose with a quadratic ease; the collider stays enabled
            // until the completion handler turns it off, so the door blocks while it is still
            // moving.
            this._tweenReference = Tweening.instance.
                LocalPositionTo(this.doorTransform, this.doorDuration, this._downDoorPosition, 0, TweenEasing.Quadratic.EaseOut).
                SetCompletionHandler(OnCloseAnimationFinished).
                GetReference();
        }

        protected void CloseDoor()
        {
            // If we are animating the door, stop the current animation 
            if (this._tweenReference.active)
            {
                this._tweenReference.Stop(false);
            }

            // Closing tweens back to the authored pose with a Back ease and has no completion
            // handler.
            this._tweenReference = Tweening.instance.
                LocalPositionTo(this.doorTransform, this.doorDuration, this._upDoorPosition, 0, TweenEasing.Back.EaseOut).
            GetReference();
            // The collider is enabled at once rather than when the tween ends, so the door blocks
            // from the start of the close.
            this._collider.enabled = true;

            // destroy tank if they're in the way
            if (NetworkTransportManager.instance.isServer)
            {
                // The box is the transform position plus the collider offset, sized by the
                // collider and rotated by the transform's z angle; results is how many of the
                // buffer's slots were filled.
                int results = Physics2D.OverlapBoxNonAlloc(((Vector2)this.transform.position) + _collider.offset, this._collider.size, this.transform.eulerAngles.z, this._tankColliders);
                for (int i = 0; i < results; i++)
                {
                    // Colliders that carry no TankDamageReceiverCollision return null and are
                    // skipped.
                    Tank tank = this.GetTank(this._tankColliders[i]);
                    if (tank != null)
                    {
                        // Each overlapping tank takes 1000 damage credited to the null player
                        // reference.
                        tank.Damage(TankPlayer.TankPlayerReference.nullReference, 1000);
                    }
                }
            }
        }

        protected void ChangeSwitchHubActive(bool active)
        {
            // Default-open doors never flash; a default-closed door flashes while its hub is
            // inactive and stops when it turns active.
            if (this.defaultOpen)
                return;

            bool flashing = !active;

            // The state is queued for peers and also applied here at once with zero elapsed time.
            var message = this._setFlashingMessage.QueueMessage();
            message.flashing = flashing;

            this.SetFlashing(flashing);
        }

        protected void OnCloseAnimationFinished()
        {
            this._collider.enabled = false;
        }

        protected void OnSetFlashingMessageReceived(DoorSetFlashingMessage message, float timeSinceMessageReceived)
        {
            this.SetFlashing(message.flashing, timeSinceMessageReceived);
        }

        protected void SetFlashing(bool flashing, float elapsedTime = 0)
        {
            if (flashing)
            {
                // Elapsed time shortens the flash so peers finish together, e.g. switchOffDelay 3
                // and a message 0.5 s late give a 2.5 s flash; at 3 s or later nothing starts and
                // the highlights are left as they are.
                if (elapsedTime < this.switchOffDelay)
                {
                    // The completion handler hides the highlights once the countdown tween ends.
                    this._flashingReference = Tweening.instance.
                        CustomAction(this.doorTransform, this.switchOffDelay - elapsedTime, this.AnimateFlashing, 0, TweenEasing.Quartic.EaseIn).
                        SetCompletionHandler(this.DeactivateFlashHighlights).
                        GetReference();
                }
                // If we are elapsed past the expected time, skip the flashing
                else
                {
                    return;
                }
            }
            else
            {
                //When switch is off:
                if (this._flashingReference.active)
                {
                    //If the object is currently flashing:
                    this._flashingReference.Stop(false);
                }
                // Turning flashing off always hides the highlights, whether or not a tween was
                // running.
                this.DeactivateFlashHighlights();
            }
        }

        protected void AnimateFlashing(Transform transform, float time)
        {
            // The highlights show when the tween's value divided by 0.05 rounds to an even number,
            // e.g. 0.12 gives 2.4, rounds to 2, shown; 0.17 gives 3.4, rounds to 3, hidden.
            bool flash = Mathf.RoundToInt(time / 0.05f) % 2 == 0;
            for (int i = 0; i < this.flashHighlights.Length; i++)
            {
                this.flashHighlights[i].gameObject.SetActive(flash);
            }
        }

        protected void DeactivateFlashHighlights()
        {
            for (int i = 0; i < this.flashHighlights.Length; i++)
            {
                this.flashHighlights[i].gameObject.SetActive(false);
            }
        }

        protected Tank GetTank(Collider2D collider)
        {
            // A tank is found through the TankDamageReceiverCollision on the hit collider's
            // object, whose damageReceiver is returned as the Tank.
            Game.TankComponents.TankDamageReceiverCollision damageReceiver = collider.GetComponent<Game.TankComponents.TankDamageReceiverCollision>();

            if (damageReceiver == null)
                return null;

            return damageReceiver.damageReceiver;
        }
        #endregion
    }
}
