/*
 * Answers the controller queries that TankPlayerController makes, using InputManager's named
 * joysticks, buttons and axes. The cursor is confined while a tank exists and released when it
 * does not. Both the start and the end of an ad send a stop-idling request. Aim inputs are checked
 * in a fixed order: the controller joystick, then the aim joystick, then a screen-point axis,
 * which is off here because IsAimInputAxis returns false.
 */
using UnityEngine;
using Social;
using Utilities.Input;
using Game.Ads;

namespace Game
{
	public class TankPlayerControllerInput : TankPlayerController
	{
		protected override void Awake () 
		{
			base.Awake ();
			// Both events go to the same method; OnDestroy removes them so the static events stop
			// calling a destroyed controller.
			AdManager.onStartViewingAd += SendStopIdlingRequest;
			AdManager.onStopViewingAd += SendStopIdlingRequest;
		}
		protected override void OnDestroy ()
		{
			base.OnDestroy ();
			AdManager.onStartViewingAd -= SendStopIdlingRequest;
			AdManager.onStopViewingAd -= SendStopIdlingRequest;
		}
		protected void OnApplicationFocus (bool focus)
		{
			// On regaining focus, the cursor lock is set again to the same rule that OnTankAdded
			// and OnTankRemoved apply.
			if (focus)
				UnityEngine.Cursor.lockState = tank == null ? CursorLockMode.None : CursorLockMode.Confined;
		}
		protected void SendStopIdlingRequest ()
		{
			if (player != null)
				player.SendStopIdlingRequest ();
		}
		protected override void OnTankAdded ()
		{
			UnityEngine.Cursor.lockState = CursorLockMode.Confined;
			base.OnTankAdded ();
		}
		protected override void OnTankRemoved ()
		{
			UnityEngine.Cursor.lockState = CursorLockMode.None;
			base.OnTankRemoved ();
		}
		protected override bool IsMoveInput ()
		{
			// This is read through the indexer rather than TryGetValue, so moveJoystick must be
			// registered. UpdateMoveInput has the same requirement.
			return InputManager.current.joystickInputs [moveJoystick].input;
		}
		protected override bool IsAimInput ()
		{
			return IsAimInputJoystick () || IsAimInputAxis () || IsAimInputControllerJoystick ();
		}
		protected override bool IsFiringInput ()
		{
			ButtonInput firingButtonInput;
			// If fireButton is not registered at all, the method returns false before the
			// controller button is checked.
			if (!InputManager.current.buttonInputs.TryGetValue (fireButton, out firingButtonInput))
				return false;
			
			bool isFiring = firingButtonInput.inputState != ButtonInputState.NONE;
			if (!isFiring)
			{
				if (!InputManager.current.buttonInputs.TryGetValue (fireButtonController, out firingButtonInput))
					return false;
				isFiring = firingButtonInput.inputState != ButtonInputState.NONE;
			}

			JoystickInput aimAxisInput;
			// When aimAxis is registered as a joystick, firing off PC also needs enough aim
			// deflection. Example: with fireThreshold 0.5, an aim of (0.3, 0.3) has sqrMagnitude
			// 0.18, which is below 0.25, so the tank does not fire.
			if (InputManager.current.joystickInputs.TryGetValue (aimAxis, out aimAxisInput))
				isFiring &= aimAxisInput.axis.sqrMagnitude >= fireThreshold * fireThreshold || InputManager.inputPlatform == InputPlatform.PC;
			return isFiring;
		}
		protected override bool IsAbilityInput ()
		{
			ButtonInput abilityButton;
			if (!InputManager.current.buttonInputs.TryGetValue (this.abilityButton, out abilityButton))
				return false;
			// Only the PRESSED state counts here, whereas firing accepts any state other than
			// NONE.
			return abilityButton.inputState == ButtonInputState.PRESSED;
		}
		protected override bool IsLevelUpInput ()
		{
			ButtonInput levelUpButton;
			if (!InputManager.current.buttonInputs.TryGetValue (this.levelUpButton, out levelUpButton))
				return false;
			return levelUpButton.inputState == ButtonInputState.PRESSED;
		}
		protected virtual bool IsAimInputJoystick ()
		{
			JoystickInput aimInput;
			if (!InputManager.current.joystickInputs.TryGetValue (aimJoystick, out aimInput))
				return false;
			// Both the input flag and a non-zero axis are needed, so a held joystick resting at
			// the center does not count as aiming.
			return aimInput.input ? !Mathf.Approximately (aimInput.axis.sqrMagnitude, 0) : false;
		}
		protected virtual bool IsAimInputControllerJoystick ()
		{
			JoystickInput aimInput;
			if (!InputManager.current.joystickInputs.TryGetValue (aimJoystickController, out aimInput))
				return false;
			// The controller joystick only needs its input flag, with no check on the axis.
			return aimInput.input;
		}
		protected virtual bool IsAimInputAxis ()
		{
			return false;
		}
		protected override Vector2 UpdateMoveInput (Quaternion rotation)
		{
			JoystickInput moveInput = InputManager.current.joystickInputs [moveJoystick];
			return rotation * moveInput.axis;
		}
		protected override Vector2 UpdateAimInput (Quaternion rotation)
		{
			// The controller joystick is checked first, so it wins when more than one aim source
			// is active.
			if (IsAimInputControllerJoystick ())
				return UpdateAimInputJoystick (rotation, aimJoystickController);
			if (IsAimInputJoystick ())
				return UpdateAimInputJoystick (rotation, aimJoystick);
			if (IsAimInputAxis ())
				return UpdateAimInputAxis (rotation);
			return Vector2.zero;
		}
		protected Vector2 UpdateAimInputJoystick (Quaternion rotation, string joystickName)
		{
			Vector2 aimInput = InputManager.current.joystickInputs [joystickName].axis;
			// Non-unit input is normalized; for example, (0.3, 0.4) becomes (0.6, 0.8) before it
			// is rotated.
			if (!Mathf.Approximately (aimInput.sqrMagnitude, 1))
				aimInput = aimInput.normalized;
			return rotation * aimInput;
		}
		/// <summary>
		/// Casts a ray from the screen point into the z = 0 plane and returns the unit direction
		/// from the tank to where it hits. It returns zero when the ray does not reach the plane,
		/// and it needs tank to be set.
		/// </summary>
		protected Vector2 UpdateAimInputAxis (Quaternion rotation)
		{
			Ray ray = cameraFollowCamera.ScreenPointToRay (InputManager.current.axisInputs [aimAxis].axis);
			Plane plane = new Plane (Vector3.back, Vector3.zero);
			float distance;
			if (!plane.Raycast (ray, out distance))
				return Vector2.zero;
			return ((Vector2)ray.GetPoint (distance) - (Vector2)tank.transform.position).normalized;
		}
		[Header ("Control Settings")]
		public string moveJoystick;
		public string aimJoystick;
		public string aimJoystickController;
		public string aimAxis;
		public string fireButton;
		public string fireButtonController;
		public string abilityButton;
		public string levelUpButton;
		/// <summary>
		/// This is compared with the aim axis length in IsFiringInput, by comparing squares.
		/// </summary>
		public float fireThreshold;
	}
}
