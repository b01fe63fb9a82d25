/*
 * Turns an object to face the camera, fully or about one locked local axis, whenever the manager
 * passes it a direction. Each instance owns a list node made in Awake, which is added to the
 * manager's list on enable and removed on disable.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Billboard
{
    public class Billboard : MonoBehaviour
    {
        public BillboardAxis axis;
        public Vector3 facingOffset;

        public bool useLocalPositionOffset;
        public float localPositionOffset;
        
        public Transform transform { get; protected set; }
        public LinkedListNode<Billboard> node { get; protected set; }
        public Vector3 position { get { return transform.position; } }
        protected Quaternion _rotationOffset;
        
        protected void Awake()
        {
            transform = GetComponent<Transform>();
            // Owning the node lets the manager insert and remove in constant time and check
            // node.List for membership.
            node = new LinkedListNode<Billboard>(this);
            // Computed once, so changing facingOffset after Awake has no effect.
            _rotationOffset = Quaternion.Euler(facingOffset);
        }
        
        protected void OnEnable()
        {
            // If no manager exists at enable time, the billboard is not registered.
            if (BillboardManager.instance != null)
            {
                BillboardManager.instance.AddBillboard(this);
            }
        }
        
        protected void OnDisable()
        {
            if (BillboardManager.instance != null)
            {
                BillboardManager.instance.RemoveBillboard(this);
            }
        }
        
        public void UpdateCameraDirection(Vector3 cameraDirection)
        {
            Vector3 upVector;
            Vector3 rightVector;
            
            // X keeps the right axis and Y the up axis; two cross products rebuild forward
            // perpendicular to the kept axis, and any other value faces the given direction.
            switch (axis)
            {
                case BillboardAxis.X:
                    rightVector = transform.right;
                    upVector = Vector3.Cross(cameraDirection, rightVector);
                    cameraDirection = Vector3.Cross(rightVector, upVector);
                    break;
                case BillboardAxis.Y:
                    upVector = transform.up;
                    rightVector = Vector3.Cross(upVector, cameraDirection);
                    cameraDirection = Vector3.Cross(rightVector, upVector);
                    break;
                default:
                    upVector = transform.up;
                    break;
            }
            
            transform.rotation = Quaternion.LookRotation(cameraDirection, upVector) * _rotationOffset;

            if (useLocalPositionOffset)
            {
                transform.localPosition = transform.forward * localPositionOffset;
            }
        }
    }
}
