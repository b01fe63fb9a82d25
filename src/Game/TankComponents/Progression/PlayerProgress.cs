/*
 * Tracks a player's tier XP, tutorial step and VIP flag, loaded in full by RefreshProgress from a
 * string data map and membership list, then patched by single result handlers. RefreshProgress,
 * the upgrade handler and a first VIP purchase fire onRefreshed; the tutorial handlers change the
 * index silently.
 */
using BackendPlatform;
using BackendPlatform.ClientModels;
using System;
using System.Collections.Generic;

namespace Game.TankComponents.Progression
{
    public class PlayerProgress
    {
        private static readonly string[] _vipMembershipIds =
        {
            "22CB87DAABED3FC",
            "F8C8D8CAA0B9EB33"
        };

        public Action onRefreshed;

        public int tierXP { get; protected set; }

        public int tutorialIndex { get; protected set; }

        public bool vip { get; protected set; }

        public void RefreshProgress(Dictionary<string, string> playerData, List<PlayerMembership> memberships)
        {
            string strTierXP;
            // A missing XP key keeps the previous tierXP, whereas a missing TutorialIndex resets
            // to 0; Int32.Parse throws on non-numeric text before listeners are notified.
            if (playerData.TryGetValue("XP", out strTierXP))
            {
                this.tierXP = Int32.Parse(strTierXP);
            }

            string strTutorialIndex;
            if (playerData.TryGetValue("TutorialIndex", out strTutorialIndex))
            {
                this.tutorialIndex = Int32.Parse(strTutorialIndex);
            }
            else
            {
                this.tutorialIndex = 0;
            }

            // Cleared first so a membership no longer listed turns VIP off; the loop stops at the
            // first matching id.
            this.vip = false;
            for (int i =0; i < memberships.Count; ++i)
            {
                if (Array.IndexOf(_vipMembershipIds, memberships[i].membershipId) >= 0)
                {
                    this.vip = true;
                    break;
                }
            }

            this.onRefreshed?.Invoke();
        }

        public void OnTankUpgrade(UpgradeTankResult result)
        {
            this.tierXP = result.newXP;
            this.onRefreshed?.Invoke();
        }

        public void OnVIPPurchased()
        {
            // Returning early skips a redundant onRefreshed when already VIP.
            if (this.vip)
            {
                return;
            }

            this.vip = true;
            this.onRefreshed?.Invoke();
        }

        public void OnTutorialChestGiven(GiveTutorialChestResult result)
        {
            // No onRefreshed here, so listeners see the new index only after another refresh.
            this.tutorialIndex = result.tutorialIndex;
        }

        public void OnTutorialTankGranted(GrantTutorialTankResult result)
        {
            this.tutorialIndex = result.tutorialIndex;
        }
    }
}
