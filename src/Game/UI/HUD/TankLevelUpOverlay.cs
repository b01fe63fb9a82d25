/*
 * Plays a level-up presentation for the local player's tank on a dedicated overlay camera. When a
 * controller appears, the overlay camera copies the controller's follow camera, is limited to one
 * layer, and is parented to the controller's camera transform. The tank's level-up start and end
 * events then drive the overlay. On start it enables the camera and shows the background, title,
 * stars and health-bar animation for the step from the current level to the next, plus messages
 * only if max health rises or the weapon collection changes. On end it hides everything, and once
 * the background's hide tween completes it turns the camera off and clears the stars.
 */
using System.Collections.Generic;
using Game.TankComponents;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using Utilities.Audio;
using Utilities.Singletons;

namespace Game.UI.HUD
{
   public class TankLevelUpOverlay : UIBehaviour, ILocalizedObject
   {
      [Header("UI Settings")]
      public Camera overlayCamera;
      public TextMeshProUGUI titleText;
      public TankLevelUpOverlayStars stars;
      public TweenVisible background;
      public TweenVisible title;
      public TweenVisible healthIncreaseMessage;
      public TweenVisible weaponUpgradeMessage;
      public TankLevelUpOverlayHealthBar healthBar;
      public LocalizedString starTankString;

      [Header("Audio Settings")]
      public GlobalAudioSourceSettings startedAudioSource;

      /// <summary>
      /// Cached in Awake because this transform is reparented on each controller change.
      /// </summary>
      protected Transform _overlayCameraTransform;

      /// <summary>
      /// Reused scratch stats that the tank settings fill for the current and next level. The
      /// health bar keeps references to these same objects while it animates.
      /// </summary>
      protected Stats _currentLevelStats;
      protected Stats _nextLevelStats;

      protected PlayerTank _tank;

      protected override void Awake()
      {
         base.Awake();

         if (!Application.isPlaying)
         {
            return;
         }

         _overlayCameraTransform    = overlayCamera.transform;
         _currentLevelStats         = new Stats();
         _nextLevelStats            = new Stats();

         TankPlayerController.onControllerAdded += OnControllerAdded;
         TankPlayerController.onControllerRemoved += OnControllerRemoved;
      }

      protected override void Start()
      {
         base.Start();
         if (!Application.isPlaying)
         {
            return;
         }

         // Turned off at start, so the camera renders only during a level-up.
         overlayCamera.gameObject.SetActive(false);
      }

      protected override void OnDestroy()
      {
         base.OnDestroy();
         if (!Application.isPlaying)
         {
            return;
         }

         TankPlayerController.onControllerAdded -= OnControllerAdded;
         TankPlayerController.onControllerRemoved -= OnControllerRemoved;
      }

      public void LogTerms(Dictionary<string, string> terms)
      {
         starTankString.LogTerms(terms);
      }

      protected void OnControllerAdded(TankPlayerController controller)
      {
         controller.onTankAdded += OnControllerAddTank;
         controller.onTankRemoved += OnControllerRemoveTank;

         // Copy from main camera and set depth accordingly.
         float depth = overlayCamera.depth;
         // CopyFrom overwrites depth, so depth is saved and restored to keep the overlay's draw
         // order. Only layer 5 is rendered and only depth is cleared, so the overlay draws over
         // the main camera's image.
         overlayCamera.CopyFrom(controller.cameraFollowCamera);
         overlayCamera.cullingMask = (1 << 5);
         overlayCamera.clearFlags = CameraClearFlags.Depth;
         overlayCamera.depth = depth;

         // Attach to main camera GameObject so that it uses the same position.
         _overlayCameraTransform.parent = controller.cameraTransform;
         _overlayCameraTransform.localPosition = Vector3.zero;
         _overlayCameraTransform.localRotation = Quaternion.identity;
      }

      protected void OnControllerRemoved(TankPlayerController controller)
      {
         controller.onTankAdded -= OnControllerAddTank;
         controller.onTankRemoved -= OnControllerRemoveTank;

         // Detach from main camera GameObject.
         _overlayCameraTransform.parent = null;
      }

      protected void OnControllerAddTank(PlayerTank tank)
      {
         _tank = tank;

         tank.onLevelUpStarted += OnTankLevelUpStarted;
         tank.onLevelUpEnded += OnTankLevelUpEnded;
      }

      protected void OnControllerRemoveTank(PlayerTank tank)
      {
         _tank = null;

         tank.onLevelUpStarted -= OnTankLevelUpStarted;
         tank.onLevelUpEnded -= OnTankLevelUpEnded;
      }

      /// <summary>
      /// Reads the tank's level as the one being left, so stars and stats animate from level to
      /// level + 1.
      /// </summary>
      protected void OnTankLevelUpStarted()
      {
         overlayCamera.gameObject.SetActive(true);
         background.Show();
         title.Show();

         stars.LevelUp(_tank.level, _tank.level + 1);
         _tank.settings.SetStats(_currentLevelStats, _tank.level, _tank.upgradeLevel);
         _tank.settings.SetStats(_nextLevelStats, _tank.level + 1, _tank.upgradeLevel);
         healthBar.AnimateHealthIncrease(_currentLevelStats, _nextLevelStats, _tank.health);

         // The title shows the new level one-based as level + 2, e.g. leaving level 0 shows 2.
         titleText.text = string.Format(starTankString.text, _tank.level + 2);

         if (_nextLevelStats.maxHealth - _currentLevelStats.maxHealth > 0)
         {
            healthIncreaseMessage.Show();
         }

         Game.TankComponents.Settings.WeaponCollection oldWeaponCollection = _tank.settings.GetWeaponCollection(_tank.level, _tank.upgradeLevel);
         Game.TankComponents.Settings.WeaponCollection newWeaponCollection = _tank.settings.GetWeaponCollection(_tank.level + 1, _tank.upgradeLevel);
         // Any difference between the two levels' collections shows the weapon upgrade message.
         if (oldWeaponCollection != newWeaponCollection)
         {
            weaponUpgradeMessage.Show();
         }


         if (startedAudioSource != null)
         {
            startedAudioSource.Play();
         }
      }

      protected void OnTankLevelUpEnded()
      {
         // OnHideFinished runs only after the background's hide completes, so the camera stays on
         // until the fade-out ends.
         background.Hide(OnHideFinished);
         title.Hide();
         healthBar.Hide();

         if (healthIncreaseMessage.visible)
         {
            healthIncreaseMessage.Hide();
         }
         if (weaponUpgradeMessage.visible)
         {
            weaponUpgradeMessage.Hide();
         }
      }

      protected void OnHideFinished()
      {
         overlayCamera.gameObject.SetActive(false);
         stars.OnLevelUpFinished();
      }
   }
}
