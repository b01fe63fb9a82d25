/*
 * Flashes a full-screen damage overlay and plays a sound each time the local player's tank is
 * damaged. Controller events subscribe to each added tank's damage event and remove the
 * subscription when the tank goes away. Each hit shows the overlay at full opacity and runs a
 * coroutine that fades it out over effectDuration. When the fade ends, the coroutine hides the
 * overlay again.
 */
using System.Collections;
using Game.TankComponents;
using UnityEngine;
using UnityEngine.EventSystems;
using Utilities.Audio;

namespace Game.UI.HUD
{
    public class TankDamageEffect : UIBehaviour
    {
        [Header("Effect Settings")]
        public CanvasGroup canvasGroup;
        public float effectDuration;

        [Header("Audio Settings")]
        public GlobalAudioSourceSettings damagedAudioSource;

        protected override void Awake()
        {
            base.Awake();

            if (!Application.isPlaying)
            {
                return;
            }

            TankPlayerController.onControllerAdded += OnControllerAdded;
            TankPlayerController.onControllerRemoved += OnControllerRemoved;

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

        protected void OnControllerAddTank(Game.TankComponents.PlayerTank tank)
        {
            // Starts each tank with a fully opaque canvas group, even though the overlay stays
            // hidden until the first hit.
            canvasGroup.alpha = 1.0f;
            tank.onDamaged += OnTankDamaged;
        }

        protected void OnControllerRemoveTank(Game.TankComponents.PlayerTank tank)
        {
            tank.onDamaged -= OnTankDamaged;
        }

        protected void OnTankDamaged()
        {
            if (damagedAudioSource != null)
            {
                damagedAudioSource.Play();
            }

            // The object is activated before the coroutine starts because Unity cannot start a
            // coroutine on an inactive GameObject.
            gameObject.SetActive(true);
            canvasGroup.alpha = 1.0f;

            // Stopping the running fade means a hit during a fade restarts from full opacity
            // instead of running two fades at once.
            StopAllCoroutines();
            StartCoroutine(AnimateEffect());
        }

        protected IEnumerator AnimateEffect()
        {
            float time = effectDuration;

            // Alpha falls linearly with remaining time: with effectDuration 0.5 at 60 frames per
            // second, it reaches zero after about 30 frames. A duration of zero or less skips the
            // loop and hides the overlay at once.
            while (time > 0.0f)
            {
                canvasGroup.alpha = time / effectDuration;
                time -= Time.deltaTime;
                yield return null;
            }

            canvasGroup.alpha = 0.0f;

            // Deactivating at the end leaves the overlay hidden until the next hit reactivates it.
            gameObject.SetActive(false);
        }
    }
}
