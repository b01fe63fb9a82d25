/*
 * Animates wheel and axle visuals from how the TankMovementTurnRadius transform on the same object
 * moved since the last frame. LateUpdate turns forward travel into wheel spin using the
 * circumference. It turns the combination of yaw change and travel into a steering angle using the
 * wheelbase, applies both to each wheel and axle, and stores the pose for the next frame.
 */
using System;
using UnityEngine;

namespace Game.TankComponents
{
    [Serializable]
    public class WheelManagerWheel
    {
        // -------------------- Editor Settings --------------------

        public Transform wheel;
        /// <summary>
        /// Scales the steering angle only, not the spin; for example, 0 keeps this wheel straight.
        /// </summary>
        public float wheelAngleMultiplier = 1.0f;

        public WheelManagerWheel()
        {
            wheelAngleMultiplier = 1.0f;
        }

        // -------------------- Methods --------------------

        // Update visuals.
        public void Update(Quaternion wheelRotation, float wheelAngle)
        {
            // Spin is applied first about the wheel's own x axis, then steering about z.
            wheel.localRotation = Quaternion.AngleAxis(wheelAngle * wheelAngleMultiplier, Vector3.forward) * wheelRotation;
        }

        public void OnDrawGizmos(float wheelDiameter)
        {
            if (wheel == null)
                return;

            Gizmos.matrix = wheel.localToWorldMatrix;
            // Draws the wheel diameter along local y.
            Gizmos.DrawLine(new Vector3(0.0f, -wheelDiameter * 0.5f, 0.0f), new Vector3(0.0f, wheelDiameter * 0.5f, 0.0f));
        }
    }

    [Serializable]
    public class WheelManagerAxle
    {
        // -------------------- Editor Settings --------------------

        public Transform axle;

        // -------------------- Methods --------------------

        // Update visuals.
        public void Update(Quaternion wheelRotation)
        {
            axle.localRotation = wheelRotation;
        }

        public void OnDrawGizmos(float wheelDiameter)
        {
            if (axle == null)
                return;

            Gizmos.matrix = axle.localToWorldMatrix;
            Gizmos.DrawLine(new Vector3(0.0f, -wheelDiameter * 0.5f, 0.0f), new Vector3(0.0f, wheelDiameter * 0.5f, 0.0f));
        }
    }

    public class WheelManager : MonoBehaviour
    {
        // -------------------- Editor Settings --------------------

        [Header("Rotation Settings")]
        public float wheelDiameter;

        [Space]
        [Header("Wheels")]
        public WheelManagerWheel[] wheels;
        public WheelManagerAxle[] axles;

        // -------------------- State --------------------

        protected TankMovementTurnRadius _movement;

        protected float _wheelCircumference;
        protected Vector3 _lastPosition;
        protected Quaternion _lastRotation;
        protected Quaternion _wheelRotation;

        // -------------------- Unity Methods --------------------

        protected void Awake()
		{
            _movement = GetComponent<TankMovementTurnRadius>();

            _wheelRotation = Quaternion.identity;

            _lastRotation = Quaternion.identity;
            // Computed once in Awake, so a later change to wheelDiameter does not change the spin
            // rate.
            _wheelCircumference = wheelDiameter * Mathf.PI;
        }
        
        protected void LateUpdate()
        {
            Transform movementTransform = _movement.transform;
            if (movementTransform == null)
                return;

            // Calculate rotation between last frame and current.
            Matrix4x4 localMatrix = Matrix4x4.TRS(_lastPosition, _lastRotation, Vector3.one).inverse;
            Vector3 localTranslation = localMatrix.MultiplyPoint(movementTransform.position);
            float rotationAngle = Quaternion.Angle(movementTransform.rotation, _lastRotation);

            // Compute wheel rotation.
            _wheelRotation *= Quaternion.AngleAxis((localTranslation.y / _wheelCircumference) * 360.0f, Vector3.right);

            // Compute wheel angle.
            float wheelAngle;
            // With no turn or no forward travel there is no radius to compute, so the wheels point
            // straight.
            if (!Mathf.Approximately(rotationAngle, 0.0f) && !Mathf.Approximately(localTranslation.y, 0.0f))
            {
                // Travel divided by the turn in radians gives the radius. For example, 2 units
                // with a 10° turn gives about 11.46. A wheelbase of 3 then gives atan(3/11.46),
                // which is about 14.7°.
                float steeringRadius = localTranslation.y / ((rotationAngle / 360.0f) * 2.0f * Mathf.PI);

                wheelAngle = Mathf.Atan((_movement.frontWheelPosition - _movement.backWheelPosition) / steeringRadius) * Mathf.Rad2Deg;
                // The sign flips when the new forward axis leans toward last frame's right side.
                wheelAngle *= (Vector2.Dot(_lastRotation * Vector3.right, movementTransform.up) > 0.0f) ? -1 : 1;
            }
            else
                wheelAngle = 0.0f;

            // Update individual wheel rotations.
            for (int i = 0; i < wheels.Length; i++)
                wheels[i].Update(_wheelRotation, wheelAngle);

            // Update axles.
            for (int i = 0; i < axles.Length; i++)
                axles[i].Update(_wheelRotation);

            _lastPosition = movementTransform.position;
            // The pose is stored after the wheels are updated, ready for the next frame's
            // difference.
            _lastRotation = movementTransform.rotation;
        }

        protected void OnDrawGizmos()
        {
            for (int i = 0; i < wheels.Length; i++)
                wheels[i].OnDrawGizmos(wheelDiameter);

            for (int i = 0; i < axles.Length; i++)
                axles[i].OnDrawGizmos(wheelDiameter);
        }
    }
}
