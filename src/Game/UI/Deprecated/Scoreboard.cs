/*
 * Shows or hides this scoreboard panel as the local controller gains or loses a tank. Awake
 * subscribes to the static controller events, and each added controller then has its tank events
 * hooked. The latest controller's player is kept.
 */
using UnityEngine;
using UnityEngine.UI;

using Utilities.Extensions;

namespace Game.UI.Deprecated {
  [RequireComponent(typeof(RectTransform))]
  public class Scoreboard : UnityEngine.EventSystems.UIBehaviour {
    public ScoreboardPlayer scoreboardPlayerPrefab;

    protected ScoreboardPlayer[] _scoreboardPlayers;
    protected Game.TankPlayer _localPlayer;

    protected override void Awake() {
      base.Awake();

      TankPlayerController.onControllerAdded += OnControllerAdded;
      TankPlayerController.onControllerRemoved += OnControllerRemoved;
    }

    /// <summary>
    /// Deactivating here, after Awake has subscribed, keeps the scoreboard hidden until a
    /// tank-added event. OnDestroy still removes the static subscriptions while the object is
    /// inactive.
    /// </summary>
    protected override void Start() {
      base.Start();

      gameObject.SetActive(false);
    }

    protected override void OnDestroy() {
      base.OnDestroy();

      TankPlayerController.onControllerAdded -= OnControllerAdded;
      TankPlayerController.onControllerRemoved -= OnControllerRemoved;
    }

    protected void LateUpdate() {
    }

    protected void OnControllerAdded(TankPlayerController controller) {
      _localPlayer = controller.player;
      controller.onTankAdded += OnPlayerAddTank;
      controller.onTankRemoved += OnPlayerRemoveTank;
    }

    /// <summary>
    /// Unhooks the tank events from the controller being removed, so they no longer toggle this
    /// panel.
    /// </summary>
    protected void OnControllerRemoved(TankPlayerController controller) {
      _localPlayer = null;
      controller.onTankAdded -= OnPlayerAddTank;
      controller.onTankRemoved -= OnPlayerRemoveTank;
    }

    protected void OnPlayerAddTank(Game.TankComponents.PlayerTank tank) {
      gameObject.SetActive(true);
    }

    protected void OnPlayerRemoveTank(Game.TankComponents.PlayerTank tank) {
      gameObject.SetActive(false);
    }
  }
}
