/*
 * Rotates every registered billboard toward the main camera once per frame in LateUpdate, after
 * objects and the camera have moved. Billboards join and leave its list from their own enable and
 * disable.
 */
using System.Collections.Generic;
using Utilities.Singletons;
using UnityEngine;

namespace Billboard
{
    public class BillboardManager : SingletonMonoBehaviour<BillboardManager>
    {
        public override bool dontDestroyOnLoad { get { return false; } }

        protected LinkedList<Billboard> _billboards;
        protected Camera _camera;
        
        protected override void Awake()
        {
            base.Awake();
            _billboards = new LinkedList<Billboard>();
        }
        
        protected void LateUpdate()
        {
            if (_camera == null)
            {
                // Camera.main is cached and looked up again only when the cache is null; with no
                // camera the frame is skipped.
                _camera = Camera.main;
                if (_camera == null)
                {
                    return;
                }
            }
            
            var cameraPosition = _camera.cameraToWorldMatrix.MultiplyPoint(Vector3.zero);
            
            for (var node = _billboards.First; node != null; node = node.Next)
            {
                Vector3 cameraDirection;
                
                if (_camera.orthographic)
                {
                    // Orthographic views give every billboard the same direction; camera space
                    // looks down negative z, so forward here points back toward the camera.
                    cameraDirection = _camera.cameraToWorldMatrix.MultiplyVector(Vector3.forward);
                }
                else
                {
                    cameraDirection = (cameraPosition - node.Value.position);
                }
                
                node.Value.UpdateCameraDirection(cameraDirection);
            }
        }
        
        public void AddBillboard(Billboard billboard)
        {
            // A node already in a list is skipped, so enabling twice adds nothing.
            if (billboard.node.List == null)
            {
                _billboards.AddLast(billboard.node);
            }
        }
        
        public void RemoveBillboard(Billboard billboard)
        {
            if (billboard.node.List == _billboards)
            {
                _billboards.Remove(billboard.node);
            }
        }
    }
}
