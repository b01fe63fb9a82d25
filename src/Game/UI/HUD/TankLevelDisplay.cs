/*
 * Shows the local player's tank level, resource progress toward the next level and a level-up
 * button. It subscribes to controller events in play mode, binds to the controller's tank, and
 * stays hidden while no tank is set. LateUpdate compares cached level and resources with the tank
 * and rewrites text only on change. The button calls the tank's LevelUp.
 */
using System.Collections.Generic;
using Game.TankComponents;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using Utilities.Audio;

namespace Game.UI.HUD
{
   public class TankLevelDisplay : UIBehaviour, ILocalizedObject
   {
      [Header("UI Settings")]
      public TextMeshProUGUI level;
      public TextMeshProUGUI progressText;
      public ProgressBar progressBar;
      public GameObject levelUpButton;

      [Header("Audio Settings")]
      public GlobalAudioSourceSettings levelUpActivatedAudioSource;

      [Header("Localization Settings")]
      public LocalizedString starString;
      public LocalizedString starsString;

      protected PlayerTank _tank;
      /// <summary>
      /// Caches for change detection. OnControllerAddTank sets both to -1, so the first LateUpdate
      /// after binding rewrites everything.
      /// </summary>
      protected int _level = 0;
      protected int _resources = 0;

      protected override void Awake()
      {
         base.Awake();
         if (!Application.isPlaying)
         {
            return;
         }

         TankPlayerController.onControllerAdded += OnControllerAdded;
         TankPlayerController.onControllerRemoved += OnControllerRemoved;

         // Hide until a controller gets registered.
         gameObject.SetActive(false);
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

      protected void LateUpdate()
      {
         if (_tank == null)
         {
            return;
         }

         if (_level != _tank.level)
         {
            _level = _tank.level;
            // Levels are shown one-based: level 0 uses the singular string with 1, and level 2
            // uses the plural string with 3. Clearing _resources forces the progress text and bar
            // to refresh at the new level.
            level.text = string.Format(_level > 0 ? starsString.text : starString.text, _level + 1);
            _resources = -1;
         }

         if (_resources != _tank.resources)
         {
            _resources = _tank.resources;
            int currentLevelResources = _tank.currentLevelResources;
            int netNextLevelResourceRequirement = _tank.netNextLevelResourceRequirement;
            // Below the requirement the text reads "current/required", e.g. "40/100"; at or above
            // it, only the raw total.
            if (currentLevelResources < netNextLevelResourceRequirement)
            {
               progressText.text = string.Concat(currentLevelResources, "/", netNextLevelResourceRequirement);
            }
            else
            {
               progressText.text = _resources.ToString();
            }

            // Update progress bar.
            progressBar.SetProgress(_tank.normalizedCurrentLevelResources);
         }

         bool canLevelUp = _tank.canLevelUp;
         // The bar hides once the tank can level up or needs no more resources. The level-up sound
         // plays whenever the bar's visibility flips, in either direction.
         bool showProgressBar = !canLevelUp && _tank.resourcesNeededForNextLevel > 0;

         if (progressBar.gameObject.activeSelf != showProgressBar)
         {
            // Show or hide the progress bar slider.
            progressBar.gameObject.SetActive(showProgressBar);

            if (levelUpActivatedAudioSource != null)
            {
               levelUpActivatedAudioSource.Play();
            }
         }
         if (levelUpButton.activeSelf != canLevelUp)
         {
            // Show or hide the "Level Up" button.
            levelUpButton.SetActive(canLevelUp);
         }
      }

      public void OnLevelUpButtonClicked()
      {
         _tank.LevelUp();
      }

      /// <summary>
      /// Feeds both star strings' terms into the localization term map.
      /// </summary>
      public void LogTerms(Dictionary<string, string> terms)
      {
         starString.LogTerms(terms);
         starsString.LogTerms(terms);
      }

      protected void OnControllerAdded(TankPlayerController controller)
      {
         controller.onTankAdded += OnControllerAddTank;
         controller.onTankRemoved += OnControllerRemoveTank;
      }

      protected void OnControllerRemoved(TankPlayerController controller)
      {
         controller.onTankAdded -= OnControllerAddTank;
         controller.onTankRemoved -= OnControllerRemoveTank;
      }

      /// <summary>
      /// Binding a tank shows the display; removing it clears the tank and hides the display.
      /// </summary>
      protected void OnControllerAddTank(PlayerTank tank)
      {
         _tank = tank;
         _resources = -1;
         _level = -1;
         gameObject.SetActive(true);
      }

      protected void OnControllerRemoveTank(PlayerTank tank)
      {
         _tank = null;
         gameObject.SetActive(false);
      }
   }
}
