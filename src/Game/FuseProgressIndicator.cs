/*
 * Shows trigger progress by moving the main texture offset of the object's mesh material between
 * an off and an on UV offset. Trigger sets the end offset at once when duration is zero or less,
 * or else runs a custom tween whose callback lerps from one offset to the other. Before starting
 * either direction it stops a running tween of the opposite direction, so only one direction
 * drives the material.
 */
namespace Game
{
    using static Tweening;
    using UnityEngine;
    using Utilities;
    using Utilities.Networking;

    public class FuseProgressIndicator : TriggerableStaticObjectProgressIndicator
    {
        public Vector2 offUVOffset = Vector2.zero;

        public Vector2 onUVOffset = new Vector2(-0.5f, 0);

        protected Transform _transform;

        protected MeshRenderer _renderer;

        protected TweenReference _switchOnReference;

        protected TweenReference _switchOffReference;

        #region Monobehaviour Methods

        protected void Awake()
        {
            this._transform = this.transform;
            // A missing MeshRenderer leaves _renderer null, and Trigger then returns without doing
            // anything.
            this._renderer = this.GetComponent<MeshRenderer>();
        }

        #endregion
        public override void Trigger(bool on, float duration)
        {
            if (this._renderer == null)
                return;

            if (on)
            {
                // kick off turn on animation and cancel the turn off animation if its running
                if (this._switchOffReference.active)
                    this._switchOffReference.Stop(false);

                // set uv directly if there is no animation
                if (duration <= 0)
                {
                    // Reading renderer.material gives this renderer its own material instance, so
                    // the offset change does not reach other objects sharing the asset.
                    this._renderer.material.mainTextureOffset = this.onUVOffset;
                }
                else
                {
                    // AnimateOn lerps from offUVOffset every frame, so the tween starts at the off
                    // end whatever the current offset is.
                    this._switchOnReference = Tweening.instance.
                        CustomAction(this._transform, duration, this.AnimateOn, 0, TweenEasing.Quadratic.EaseOut).
                        GetReference();
                }
            }
            else
            {
                // kick off turn off animation and cancel the turn on animation if its running
                if (this._switchOnReference.active)
                    this._switchOnReference.Stop(false);

                // set uv directly if there is no animation
                if (duration <= 0)
                {
                    this._renderer.material.mainTextureOffset = this.offUVOffset;
                }
                else
                {
                    this._switchOffReference = Tweening.instance.
                        CustomAction(this._transform, duration, this.AnimateOff, 0, TweenEasing.Quadratic.EaseOut).
                        GetReference();
                }
            }
        }


        protected void AnimateOn(Transform transform, float time)
        {
            // With the default offsets a tween value of 0.5 gives (-0.25, 0), halfway between (0,
            // 0) and (-0.5, 0); Vector2.Lerp clamps the value to the 0 to 1 range.
            this._renderer.material.mainTextureOffset = Vector2.Lerp(this.offUVOffset, this.onUVOffset, time);
        }
        protected void AnimateOff(Transform transform, float time)
        {
            this._renderer.material.mainTextureOffset = Vector2.Lerp(this.onUVOffset, this.offUVOffset, time);
        }
    }
}
