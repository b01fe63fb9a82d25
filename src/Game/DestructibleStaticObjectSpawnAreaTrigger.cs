/*
 * Forwards 2D trigger enter and exit events from its own collider to the assigned destructible
 * object, whose tank tracker holds off the object's reset while tanks remain in the area.
 */
namespace Game
{
    using UnityEngine;

    [RequireComponent(typeof(Collider2D))]
    public class DestructibleStaticObjectSpawnAreaTrigger : MonoBehaviour
    {
        public DestructibleStaticObject staticObject;
        
        // 
        // METHODS
        // 
        
        #region Monobehaviour Methods
        
        protected void OnTriggerEnter2D(Collider2D collider)
        {
            this.staticObject.OnColliderEnterSpawnArea(collider);
        }
        
        protected void OnTriggerExit2D(Collider2D collider)
        {
            this.staticObject.OnColliderExitSpawnArea(collider);
        }
        
        #endregion
    }
}
