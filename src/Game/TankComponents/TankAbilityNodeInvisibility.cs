/*
 * Sets the invisible flag on every tank in the ability's provider list while the ability is
 * active, and clears it again when the ability stops. Tanks reported through OnTankAdded while the
 * ability runs are made invisible, and tanks reported through OnTankRemoved are made visible
 * again. Every handler returns early unless this instance is the network server, so only the
 * server changes the flag.
 */
using UnityEngine;
using UnityEngine.Networking;
using Utilities;
using Utilities.Networking;

namespace Game.TankComponents
{
    [AddComponentMenu("Ability Nodes/Invisibility")]
    public class TankAbilityNodeInvisibility : TankAbilityNode
    {
        public override void OnUsed()
        {
            base.OnUsed();
            
            // Only the server writes the invisible flag; on other instances use has no effect from
            // this node.
            if (!NetworkTransportManager.instance.isServer)
                return;
                        
            for (int i = 0; i < _ability.tankProvider.tanks.Count; ++i)
            {
                SetTankInvisible(_ability.tankProvider.tanks[i]);
            }
        }

        public override void OnStopped()
        {
            base.OnStopped();
            
            if (!NetworkTransportManager.instance.isServer)
                return;
                        
            for (int i = 0; i < _ability.tankProvider.tanks.Count; ++i)
            {
                // Clears the flag on the tanks listed at stop time; tanks that already left the
                // list were cleared in OnTankRemoved.
                SetTankVisible(_ability.tankProvider.tanks[i]);
            }
        }
        
        public override void OnTankAdded(Tank tank)
        {
            base.OnTankAdded(tank);

            if (!NetworkTransportManager.instance.isServer)
                return;
            
            // A tank entering the list mid-use is hidden straight away instead of waiting for the
            // next use.
            SetTankInvisible(tank);
        }

        public override void OnTankRemoved(Tank tank)
        {
            base.OnTankRemoved(tank);

            if (!NetworkTransportManager.instance.isServer)
                return;

            // A tank leaving the list mid-use is shown again, so it does not stay invisible after
            // leaving the area.
            SetTankVisible(tank);
        }
        
        protected void SetTankInvisible(Tank tank)
        {
            tank.invisible = true;
        }
        
        protected void SetTankVisible(Tank tank)
        {
            tank.invisible = false;
        }
    }
}
