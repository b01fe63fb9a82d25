/*
 * A tutorial message group that is shown only when every listed condition holds. Each condition
 * maps to a static check on the local player's controller and tank, or on the move and fire flags
 * kept by Tutorial. Checks read live state on every evaluation, so nothing is cached.
 */
using Game.TankComponents;
using Game.TankComponents.Progression;
using UnityEngine;

namespace Game.UI.Tutorial.InGame
{
    [System.Serializable]
    public class TutorialMessageGroup : UI.Tutorial.TutorialMessageGroup
    {
        public TutorialMessageGroupConditions[] conditions;

        /// <summary>
        /// A value with no matching case evaluates to false, which blocks its group.
        /// </summary>
        public static bool EvaluateTutorialMessageGroupCondition(TutorialMessageGroupConditions condition)
        {
            switch (condition)
            {
                case TutorialMessageGroupConditions.PlayerDead:
                    return playerDead;
                case TutorialMessageGroupConditions.PlayerAlive:
                    return playerAlive;
                case TutorialMessageGroupConditions.PlayerLevel0:
                    return playerLevel0;
                case TutorialMessageGroupConditions.PlayerCantLevelUp:
                    return playerCantLevelUp;
                case TutorialMessageGroupConditions.PlayerSpectatingTeammate:
                    return playerSpectatingTeammate;
                case TutorialMessageGroupConditions.PlayerHasntMoved:
                    return !Tutorial.playerHasMoved;
                case TutorialMessageGroupConditions.PlayerHasntFired:
                    return !Tutorial.playerHasFired;
            }

            return false;
        }

        /// <summary>
        /// No controller counts as dead, and playerAlive is exactly the opposite.
        /// </summary>
        public static bool playerDead =>
            TankPlayerController.localPlayerController == null || TankPlayerController.localPlayerController.tank == null;
        public static bool playerAlive => TankPlayerController.localPlayerController != null && TankPlayerController.localPlayerController.tank != null;
        public static bool playerLevel0 => TankPlayerController.localPlayerController != null && TankPlayerController.localPlayerController.tank != null &&
                                           TankPlayerController.localPlayerController.tank.level == 0;

        /// <summary>
        /// With no controller or no tank this is true, so such groups can show while the player is
        /// dead.
        /// </summary>
        public static bool playerCantLevelUp => TankPlayerController.localPlayerController == null || TankPlayerController.localPlayerController.tank == null ||
                                                !TankPlayerController.localPlayerController.tank.canLevelUp;

        public static bool playerSpectatingTeammate
        {
            get
            {
                // No controller counts as spectating a teammate. A player with a tank, or one
                // watching something that is not a TankPlayer, does not count.
                if (TankPlayerController.localPlayerController == null) return true;
                if (TankPlayerController.localPlayerController.tank != null) return false;
                if (!(TankPlayerController.localPlayerController.player.currentSpectateTarget is Game.TankPlayer tankSpectateTarget)) return false;
                return tankSpectateTarget.team == TankPlayerController.localPlayerController.player.team;
            }
        }

        /// <summary>
        /// All conditions must hold. An empty array returns true, so such a group is never blocked
        /// here.
        /// </summary>
        public override bool conditionsMet
        {
            get
            {
                for (var i = 0; i < conditions.Length; i++)
                    if (!EvaluateTutorialMessageGroupCondition(conditions[i]))
                        return false;
                return true;
            }
        }
    }
}
