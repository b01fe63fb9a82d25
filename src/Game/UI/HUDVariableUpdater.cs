using UIDesigner;
using UnityEngine;

namespace Game.UI
{
    /// <summary>
    /// This class updates UIDesigner's HUD variable collections accordingly to the game states.
    /// </summary>
    public static class HUDVariableUpdater
    {
        private const string _hudVariablesName = "HUDVariables";
        private const string _usingEmojiIndexVariable = "usingEmojiIndex";
        private const string _tankSpawnedVariable = "tankSpawned";

        ///-------------------------------------------------------------------------------------------------

        private static GlobalVariableCollection _hudVariables;
        private static IntVariable _usingEmojiIndex;
        private static BoolVariable _tankSpawned;
        private static TankPlayerController _controller;

        ///-------------------------------------------------------------------------------------------------

        /// <summary>
        ///     Loads runtime HUD UIDesigner's variables.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Initialize()
        {
            _hudVariables = GlobalVariableCollection.variableCollections[_hudVariablesName] as GlobalVariableCollection;

            _usingEmojiIndex = _hudVariables.intVariables[_usingEmojiIndexVariable] as IntVariable;
            // The index acts as a one-shot command: the UI writes a slot number, and
            // OnUsingEmojiIndexChanged handles it and resets it.
            _usingEmojiIndex.AddValueChangeListener(OnUsingEmojiIndexChanged, false);

            // Starts out with whatever value the collection holds until a tank added or removed
            // event fires.
            _tankSpawned = _hudVariables.boolVariables[_tankSpawnedVariable];

            TankPlayerController.onControllerAdded += OnControllerAdded;
            TankPlayerController.onControllerRemoved += OnControllerRemoved;
        }

        ///-------------------------------------------------------------------------------------------------

        /// <summary>
        /// Handles a player controller added event.
        /// </summary>
        /// <param name="controller"> The controller. </param>
        private static void OnControllerAdded(TankPlayerController controller)
        {
            // Only one controller is tracked; a second add replaces it without unsubscribing from
            // the first.
            _controller = controller;
            _controller.onTankAdded += OnTankAdded;
            _controller.onTankRemoved += OnTankRemoved;
        }

        /// <summary>
        /// Handles a player controller removed event.
        /// </summary>
        /// <param name="controller"> The controller. </param>
        private static void OnControllerRemoved(TankPlayerController controller)
        {
            // Ignores the removal of any controller other than the tracked one, so that removing a
            // stale controller does not detach the current one.
            if (_controller == controller)
            {
                _controller.onTankAdded -= OnTankAdded;
                _controller.onTankRemoved -= OnTankRemoved;
                _controller = null;
            }
        }

        /// <summary>
        /// Handles a using emoji index changed event.
        /// </summary>
        private static void OnUsingEmojiIndexChanged()
        {
            // Negative values mean no request is pending, and the -1 written below also raises
            // this handler, so the guard stops a loop.
            if (_usingEmojiIndex.value < 0)
                return;

            // With no controller the request is dropped, but the index is still reset so that the
            // same slot can be chosen again later.
            if (_controller != null)
                _controller.player.UseEmoji(Game.TankComponents.Progression.SocialUserTankUpgradeProgressCollection.emojis.selectedEmojis[_usingEmojiIndex.value].settings);

            // Resetting to -1 means choosing the same slot again still counts as a change.
            _usingEmojiIndex.SetValue(-1);
        }

        /// <summary>
        /// Handles a tank added event.
        /// </summary>
        /// <param name="tank"> The tank. </param>
        private static void OnTankAdded(TankComponents.PlayerTank tank)
        {
            _tankSpawned.SetValue(true);
        }

        /// <summary>
        /// Handles a tank removed event.
        /// </summary>
        /// <param name="tank"> The tank. </param>
        private static void OnTankRemoved(TankComponents.PlayerTank tank)
        {
            _tankSpawned.SetValue(false);
        }
    }
}
