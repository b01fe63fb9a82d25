/*
 * Base class for components that decide which tanks an ability affects. It keeps an ordered tanks
 * list for iteration and a hash set mirroring it for fast membership tests. Subclasses set the
 * list capacity, fill the list in PopulatePlayersList, which Initialize calls, and reconcile it in
 * UpdatePlayers. Listener callbacks report each tank added or removed during reconciliation. Awake
 * must run before Initialize or UpdatePlayers, because it creates both collections and finds the
 * sibling TankAbility.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
using Utilities;
using Utilities.Networking;

namespace Game.TankComponents
{
    public abstract class TankAbilityTankProvider : MonoBehaviour
    {
        /// <summary>
        /// Tanks the ability nodes iterate over. Its capacity comes from _playerListSize.
        /// </summary>
        public FiniteList<Tank> tanks { get; protected set; }
        
        /// <summary>
        /// Set with the same members as tanks. AddTank, RemoveTank, Clear and ClearPlayers change
        /// both together; subclasses that compact tanks remove from this set themselves.
        /// </summary>
        protected HashSet<Tank> _sortedTanks;
        
        protected TankAbility _ability;

        /// <summary>
        /// Read in Awake, so overrides must return a constant that does not depend on other Awake
        /// work.
        /// </summary>
        protected abstract int _playerListSize { get; }

        protected virtual void Awake()
        {
            // Subclass Awake overrides call base.Awake first, so _playerListSize is read here
            // before any subclass setup.
            tanks = new FiniteList<Tank>(_playerListSize);
            _sortedTanks = new HashSet<Tank>();
            _ability = GetComponent<TankAbility>();
        }
        
        public void Initialize()
        {
            PopulatePlayersList();
        }

        public virtual void Clear()
        {
            tanks.Clear();
            _sortedTanks.Clear();
        }

        public abstract void UpdatePlayers(ITankAbilityTankProviderUpdateListener listener);
        /// <summary>
        /// Convenience overload that reconciles without notifications.
        /// </summary>
        public virtual void UpdatePlayers()
        {
            UpdatePlayers(null);
        }

        protected abstract void PopulatePlayersList();
        
        protected void AddTank(Tank tank)
        {
            tanks.Add(tank);
            _sortedTanks.Add(tank);
        }

        protected void RemoveTank(Tank tank)
        {
            tanks.Remove(tank);
            _sortedTanks.Remove(tank);
        }
        
        /// <summary>
        /// Reports every listed tank as removed before clearing, so listeners can undo per-tank
        /// effects. Does nothing when the list is already empty.
        /// </summary>
        protected void ClearPlayers(ITankAbilityTankProviderUpdateListener listener)
        {
            if (tanks.Count > 0)
            {
                if (listener != null)
                {
                    for (int i = 0; i < tanks.Count; ++i)
                    {
                        listener.OnTankRemovedFromList(tanks[i]);
                    }
                }
                
                tanks.Clear();
                _sortedTanks.Clear();
            }
        }
    }
}
