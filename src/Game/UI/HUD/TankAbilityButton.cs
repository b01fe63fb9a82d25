/*
 * Drives the on-screen ability button for the local player's tank. Static controller events
 * subscribe the button to each controller's tank add and remove events, and those set or clear the
 * tank and show or hide the button. While a tank is set, Update mirrors the tank's ability icon,
 * charge fill, percentage text and readiness each frame, writing only values that changed. A click
 * calls the tank's UseAbility.
 */
using Game.TankComponents;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utilities.Audio;

namespace Game.UI.HUD
{
   public class TankAbilityButton : Button
   {
      public Image abilityIconImage;
      public Image chargeLevelImage;
      public TextMeshProUGUI chargeLevelText;

      public GlobalAudioSourceSettings readyAudioSource;
      public GlobalAudioSourceSettings usedAudioSource;

      protected PlayerTank _tank;
      protected bool _abilityIconActivated;
      /// <summary>
      /// Starts at -1, outside the normalized range, so the first Update always writes the fill and
      /// text.
      /// </summary>
      protected float _normalizedAbilityResources = -1.0f;

      /// <summary>
      /// Edit-mode instances skip subscribing, so only play-mode buttons receive controller events;
      /// OnDestroy unsubscribes under the same guard.
      /// </summary>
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

      protected void Update()
      {
         if (!Application.isPlaying)
         {
            return;
         }

         if (_tank == null)
         {
            return;
         }

         // Set the appropriate ability icon.
         if (abilityIconImage.sprite != _tank.abilityIcon)
         {
            abilityIconImage.sprite = _tank.abilityIcon;
         }

         // Set the ability charge level.
         if (chargeLevelImage != null)
         {
            // While the ability runs, the fill shows the time remaining. Otherwise it shows stored
            // resources, and the text shows them floored as a percentage, e.g. 0.456 gives "45%".
            // The cached value stops the string being rebuilt when resources have not moved.
            if (_tank.usingAbility)
            {
               chargeLevelImage.fillAmount = _tank.normalizedAbilityTimeRemaining;
            }
            else if (!Mathf.Approximately(_normalizedAbilityResources, _tank.normalizedAbilityResources))
            {
               _normalizedAbilityResources = _tank.normalizedAbilityResources;
               chargeLevelImage.fillAmount = _tank.normalizedAbilityResources;
               chargeLevelText.text = string.Concat(Mathf.FloorToInt(_tank.normalizedAbilityResources * 100.0f), "%");
            }
         }

         // Update if the ability button is interactable or not, and the charge level image.
         bool abilityReady = _tank.canUseAbility;
         // Runs only when readiness flips, in either direction. The charge image is hidden while
         // the ability is ready, and the ready sound plays on each flip.
         if (interactable != abilityReady)
         {
            interactable = abilityReady;
            if (chargeLevelImage != null)
            {
               chargeLevelImage.gameObject.SetActive(!abilityReady);
            }

            if (readyAudioSource != null)
            {
               readyAudioSource.Play();
            }
         }

         // The icon shows while the ability is ready or running; otherwise the percentage text
         // takes its place.
         bool show = _tank.usingAbility || abilityReady;
         if (show != _abilityIconActivated)
         {
            _abilityIconActivated = show;
            abilityIconImage.gameObject.SetActive(_abilityIconActivated);
            chargeLevelText.gameObject.SetActive(!_abilityIconActivated);
         }
      }

      /// <summary>
      /// Base click handling runs first; with no tank bound the click does nothing more.
      /// </summary>
      public override void OnPointerClick(PointerEventData eventData)
      {
         base.OnPointerClick(eventData);
         if (_tank != null)
         {
            _tank.UseAbility();

            if (usedAudioSource != null)
            {
               usedAudioSource.Play();
            }
         }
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
      /// Only the latest tank is kept, so a later add replaces the earlier one.
      /// </summary>
      protected void OnControllerAddTank(PlayerTank tank)
      {
         _tank = tank;
         gameObject.SetActive(true);
      }

      protected void OnControllerRemoveTank(PlayerTank tank)
      {
         _tank = null;
         gameObject.SetActive(false);
      }
   }
}
