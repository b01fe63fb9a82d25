using Game.Emojis;
using Game.TankComponents.Progression;
using UIDesigner;
using UnityEngine;

namespace Game.UI
{
    /// <summary>
    /// This class updates UIDesigner's cosmetics variable collections accordingly to cosmetics configurations and changes.
    /// </summary>
    public static class CosmeticsVariableUpdater
    {
        /// <summary>
        /// Must match the name of the global variable collection defined in UIDesigner; the lookup
        /// in Initialize depends on it.
        /// </summary>
        private const string _cosmeticsVariablesName = "CosmeticsVariables";
        private const string _emojisListVariable = "emojis";
        private const string _selectedEmojisListVariable = "selectedEmojis";
        private const string _iconVariable = "icon";
        private const string _ownedVariable = "owned";
        private const string _existsVariable = "exists";

        ///-------------------------------------------------------------------------------------------------

        private static GlobalVariableCollection _cosmeticsVariables;

        ///-------------------------------------------------------------------------------------------------

        /// <summary>
        ///     Loads runtime cosmetics UIDesigner's variables.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Initialize()
        {
            // Runs before the first scene loads, so the collection must already be registered at
            // that point or the cast leaves this field null.
            _cosmeticsVariables = GlobalVariableCollection.variableCollections[_cosmeticsVariablesName] as GlobalVariableCollection;

            // Handlers are subscribed before the first refresh so that changes made after startup
            // also reach the UI.
            SocialUserTankUpgradeProgressCollection.emojis.onRefreshed += RefreshEmojis;
            SocialUserTankUpgradeProgressCollection.emojis.onSelectedRefreshed += RefreshSelectedEmojis;

            // Fills both lists once now, because the refresh events only fire on later changes.
            RefreshEmojis();
            RefreshSelectedEmojis();
        }

        ///-------------------------------------------------------------------------------------------------

        /// <summary>
        /// Refreshes the emojis list variable, accordingly to list configurations.
        /// </summary>
        private static void RefreshEmojis()
        {
            _cosmeticsVariables.UpdateList(_emojisListVariable, SocialUserTankUpgradeProgressCollection.emojis.emojis, InitializeEmoji);
        }

        /// <summary>
        /// Refreshes the selected emojis list variable, accordingly to selected list.
        /// </summary>
        private static void RefreshSelectedEmojis()
        {
            _cosmeticsVariables.UpdateList(_selectedEmojisListVariable, SocialUserTankUpgradeProgressCollection.emojis.selectedEmojis, InitializeSelectedEmoji);
        }

        ///-------------------------------------------------------------------------------------------------

        /// <summary>
        /// Initializes emojis list variables.
        /// </summary>
        /// <param name="emoji"> The current emoji. </param>
        /// <param name="customObject"> The custom object containing the variables to be initializes. </param>
        private static void InitializeEmoji(Emoji emoji, CustomObject customObject)
        {
            // Every entry in the full list is shown with its icon whether or not it is owned; the
            // owned flag lets the UI tell them apart.
            customObject.Set(_iconVariable, emoji.settings.sprite);
            customObject.Set(_ownedVariable, emoji.owned);
        }

        /// <summary>
        /// Initializes selected emojis list variables.
        /// </summary>
        /// <param name="emoji"> The current emoji. </param>
        /// <param name="customObject"> The custom object containing the variables to be initializes. </param>
        private static void InitializeSelectedEmoji(Emoji emoji, CustomObject customObject)
        {
            // A selected slot can be empty, so it is reported as nonexistent with no icon, keeping
            // the slot count fixed.
            if (emoji == null)
            {
                // The cast to Sprite picks the Sprite overload of Set so the icon value is cleared
                // rather than left ambiguous.
                customObject.Set(_iconVariable, null as Sprite);
                customObject.Set(_existsVariable, false);
            }
            else
            {
                customObject.Set(_iconVariable, emoji.settings.sprite);
                customObject.Set(_existsVariable, true);
            }
        }
    }
}
