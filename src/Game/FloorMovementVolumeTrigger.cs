/*
 * Keeps a list of floor movement receivers whose colliders are inside a volume, built from 2D
 * trigger enter and exit events that its owner forwards, and pushes one movement vector to each on
 * request. PurgeBadReceivers drops entries whose GameObjects are no longer active in the
 * hierarchy, so calling it before UpdateMovement keeps inactive receivers from being moved.
 */
namespace Game
{
    using System.Collections.Generic;
    using UnityEngine;

    public class FloorMovementVolumeTrigger
    {
        protected List<FloorMovementReceiverCollision> _receivers;

        /// <summary>
        /// initial list capacity
        /// </summary>
        public FloorMovementVolumeTrigger()
        {
            this._receivers = new List<FloorMovementReceiverCollision>(15);
        }

        /// <summary>
        /// add receiver
        /// </summary>
        /// <param name="collider"></param>
        public void OnTriggerEnter2D(Collider2D collider)
        {
            FloorMovementReceiverCollision receiver = collider.GetComponent<FloorMovementReceiverCollision>();
            // Colliders without a receiver component are ignored, and the Contains check keeps a
            // second collider on the same object from adding its receiver twice.
            if (receiver != null && !this._receivers.Contains(receiver)) this._receivers.Add(receiver);
        }

        /// <summary>
        /// removes receiver
        /// </summary>
        /// <param name="collider"></param>
        public void OnTriggerExit2D(Collider2D collider)
        {
            FloorMovementReceiverCollision receiver = collider.GetComponent<FloorMovementReceiverCollision>();
            // List.Remove drops only the first match and does nothing when the receiver is not
            // listed.
            if (receiver != null) this._receivers.Remove(receiver);
        }

        /// <summary>
        /// purge collider that are not in the hierarchy anymore
        /// </summary>
        public void PurgeBadReceivers()
        {
            var numberRemoved = 0;
            // Compacts in one pass by shifting each kept item left by the count removed so far,
            // e.g. [A, x, B, y, C] with x and y inactive becomes [A, B, C, y, C] before the last
            // two slots are cut.
            for (int i = 0; i < this._receivers.Count; i++)
            {
                if (!this._receivers[i].gameObject.activeInHierarchy)
                {
                    numberRemoved++;
                    continue;
                }
                this._receivers[i - numberRemoved] = this._receivers[i];
            }
            // clean up invalids
            if (numberRemoved > 0)
            {
                // Cutting the tail once keeps the purge linear instead of removing items one at a
                // time.
                this._receivers.RemoveRange(this._receivers.Count - numberRemoved, numberRemoved);
            }
        }

        /// <summary>
        /// update those objects
        /// </summary>
        /// <param name="movement"></param>
        public void UpdateMovement(Vector2 movement)
        {
            // Every listed receiver gets the same vector, including inactive ones unless
            // PurgeBadReceivers ran first.
            for (int i = 0; i < this._receivers.Count; i++)
                this._receivers[i].AddFloorMovement(movement);
        }
    }
}
