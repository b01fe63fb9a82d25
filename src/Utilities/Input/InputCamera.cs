/*
 * Marks a Camera as an input camera. It registers with InputManager.current in Start and
 * unregisters in OnDestroy, carrying the collision layers, catch-all flag and depth that manager
 * uses. CompareTo sorts cameras by descending depth, then by name.
 */
using System;
using UnityEngine;

namespace Utilities.Input
{
    [RequireComponent(typeof(Camera))]
    public class InputCamera : MonoBehaviour, IComparable        
    {
        public          LayerMask       collisionLayers     = 0;
        public          bool            catchAllInputs      = false;
        public          int             depth               = 0;
        
        public          InputSettings   settings            = null;
        
        public          Camera          attachedCamera      { get; protected set; }
        /// <summary>
        /// True only while this component is enabled and its GameObject is active in the hierarchy.
        /// </summary>
        public          bool            inputEnabled        { get { return enabled && gameObject.activeInHierarchy; } }
        
        protected void Start()
        {
            attachedCamera = GetComponent<Camera>();

            if (InputManager.current)
                InputManager.current.AddCamera(this);
        }
        
        protected void OnDestroy()
        {
            if (InputManager.current)
                InputManager.current.RemoveCamera(this);
        }
        
        /// <summary>
        /// Higher depth sorts first: depth 5 against depth 2 returns -1. A null or non-InputCamera
        /// argument also returns -1, and equal depths fall back to comparing object names.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null) return -1;
            
            InputCamera other = obj as InputCamera;
            if (other == null) return -1;
            if (this.depth > other.depth) return -1;
            if (this.depth < other.depth) return 1;
        
            return name.CompareTo(other.name);
        }
    }
}
