/*
 * Builds the ability's tank list from tanks whose colliders are inside this object's 2D trigger.
 * Trigger enter and exit events add to and remove from a raw touching list. UpdatePlayers
 * reconciles the inherited tanks list with that touching list and reports each tank added or
 * removed to the listener. Entries whose game object is inactive or whose tank is abandoned are
 * purged before a tank is added, before reconciling and before populating. Capacity for both lists
 * is 100.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
using Utilities;
using Utilities.Networking;

namespace Game.TankComponents
{
    [AddComponentMenu("Ability Player Providers/Collider")]
    public class TankAbilityPlayerProviderCollider : TankAbilityTankProvider
    {
        /// <summary>
        /// Raw tanks currently in the trigger, kept in the order they entered.
        /// </summary>
        protected FiniteList<Tank> _touchingTanks;
        /// <summary>
        /// Scratch set, rebuilt on each UpdatePlayers, holding the tanks seen in _touchingTanks so
        /// removals can be checked quickly.
        /// </summary>
        protected HashSet<Tank> _sortedTouchingTanks;
        
        protected override int _playerListSize { get { return 100; } }

        protected override void Awake()
        {
            base.Awake();
            
            _touchingTanks = new FiniteList<Tank>(_playerListSize);
            _sortedTouchingTanks = new HashSet<Tank>();
        }
        
        protected void OnTriggerEnter2D(Collider2D collider)
        {
            // Only colliders carrying a TankDamageReceiverCollision map to a tank; all other
            // colliders are ignored.
            Tank tank = GetTank(collider);
            if (tank != null)
            {
                // Purging first frees slots held by inactive or abandoned tanks before the new
                // entry is added.
                PurgeEmptyTanks();
                _touchingTanks.Add(tank);
            }
        }

        protected void OnTriggerExit2D(Collider2D collider)
        {
            Tank tank = GetTank(collider);
            if (tank != null)
            {
                _touchingTanks.Remove(tank);
            }
        }

        public override void Clear()
        {
            base.Clear();
            
            _touchingTanks.Clear();
        }

        public override void UpdatePlayers(ITankAbilityTankProviderUpdateListener listener)
        {
            // With no player the list is emptied, and the listener hears about each tank being
            // removed.
            if (_ability.player == null)
            {
                ClearPlayers(listener);
                return;
            }
            
            PurgeEmptyTanks();
            _sortedTouchingTanks.Clear();
            
            // Add any new tanks
            for (int i = 0; i < _touchingTanks.Count; ++i)
            {
                // A touching tank not yet in the tanks list is appended and reported as added.
                if (!_sortedTanks.Contains(_touchingTanks[i]))
                {
                    AddTank(_touchingTanks[i]);
                    if (listener != null)
                        listener.OnTankAddedToList(_touchingTanks[i]);
                }

                _sortedTouchingTanks.Add(_touchingTanks[i]);
            }
            
            // Remove any touching tanks we removed from the touching tanks list
            int emptySlots = 0;
            // Compacts tanks in place, keeping order. For tanks [A,B,C] where B has left: A stays
            // at 0, B counts one empty slot and is reported removed, C moves to index 1. The final
            // Truncate(1) then leaves [A,C].
            for (int i = 0; i < tanks.Count; ++i)
            {
                if (!_sortedTouchingTanks.Contains(tanks[i]))
                {
                    ++emptySlots;
                    _sortedTanks.Remove(tanks[i]);
                    if (listener != null)
                        listener.OnTankRemovedFromList(tanks[i]);
                }
                else
                {
                    tanks[i - emptySlots] = tanks[i];
                }
            }
            
            if (emptySlots > 0)
                tanks.Truncate(emptySlots);
        }

        /// <summary>
        /// Fills the list without notifying anyone; the base class reaches it through Initialize.
        /// </summary>
        protected override void PopulatePlayersList()
        {
            PurgeEmptyTanks();
            for (int i = 0; i < _touchingTanks.Count; ++i)
            {
                AddTank(_touchingTanks[i]);
            }
        }
        
        protected void PurgeEmptyTanks()
        {
            // Purge any empty tanks from the list
            int emptySlots = 0;
            for (int i = 0; i < _touchingTanks.Count; ++i)
            {
                // Uses the same in-place compaction as UpdatePlayers. An entry is dropped when its
                // game object is inactive or the tank is abandoned, since such tanks may never
                // raise a trigger exit.
                if (!_touchingTanks[i].gameObject.activeSelf || _touchingTanks[i].abandoned)
                {
                    ++emptySlots;
                }
                else
                {
                    _touchingTanks[i - emptySlots] = _touchingTanks[i];
                }
            }

            if (emptySlots > 0)
                _touchingTanks.Truncate(emptySlots);
        }
        
        protected Tank GetTank(Collider2D collider)
        {
            TankDamageReceiverCollision baseCollision = collider.GetComponent<TankDamageReceiverCollision>();
            // Returns the tank that owns the collision component, or null when the collider has
            // none.
            return baseCollision == null ? null : baseCollision.damageReceiver;
        }
    }
}
