/*
 * Empty concrete subclass of SocialUserTankUpgradeProgressCollection.SceneListener that adds no
 * members of its own.
 */
using UnityEngine;

namespace Game.TankComponents.Progression
{
    public class SocialUserTankUpgradeProgressSceneListener : SocialUserTankUpgradeProgressCollection.SceneListener
    {
    }
}
