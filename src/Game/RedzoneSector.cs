/*
 * Represents one redzone sector. It tracks the tanks inside its 2D trigger and damages them while
 * Closed. It shows its state by hiding when Open and otherwise tinting renderer materials 0 and 1
 * with the closing or closed color. Redzone calls Initialize first, then drives SetState,
 * SetCountdownTime, PurgeEmptyTanks, DamageTanks and RefreshContainsLocalPlayer.
 * RedzoneSectorNeighbor stores the edges a sector shares with one neighbor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Game.TankComponents;
using Utilities;

namespace Game
{
    [Serializable]
    public class RedzoneSectorNeighbor
    {
        public RedzoneSector neighbor;
        public Line2D[] borderingEdges;
        
        /// <summary>
        /// Returns the point on any bordering edge that is nearest to point, compared by squared
        /// distance. With no edges it returns Vector2.zero.
        /// </summary>
        public Vector2 GetClosestPoint(Vector2 point)
        {
            Vector2 closestPoint = Vector2.zero;
            float minDist = float.MaxValue;

            for (int i = 0; i < borderingEdges.Length; i++)
            {
                Vector2 borderingPoint = borderingEdges[i].GetClosestPoint(point);
                float dist = Vector2.SqrMagnitude(point - borderingPoint);

                if (dist < minDist)
                {
                    closestPoint = borderingPoint;
                    minDist = dist;
                }
            }

            return closestPoint;
        }
    }

    public class RedzoneSector : MonoBehaviour
    {
        public SpawnPoint[] spawnPoints;
        public RedzoneSectorNeighbor[] neighbors;
        /// <summary>
        /// Key used for rank lookups in a center's playAreaSectorOrders.
        /// </summary>
        public byte index;
        public MeshRenderer meshRenderer;
        public Color closingColor;
        public Color closedColor;
        
        /// <summary>
        /// Cached in Initialize; it hides the inherited Component property.
        /// </summary>
        public new Transform transform { get; private set; }
        public bool containsLocalPlayer { get; private set; }
        public RedzoneSectorState state => _state;

        private TankCollectionTrigger _tankCollectionTrigger;
        private Tweening.TweenReference _flashingReference;
        /// <summary>
        /// Starts Closed, so an initial SetState(Closed) returns early and leaves the renderer
        /// colors untouched.
        /// </summary>
        private RedzoneSectorState _state = RedzoneSectorState.Closed;
        /// <summary>
        /// Per-renderer overrides for material 0 and material 1, so the shared materials are never
        /// modified.
        /// </summary>
        private MaterialPropertyBlock _centerPropertyBlock;
        private MaterialPropertyBlock _edgePropertyBlock;
        private int _flashValuePropertyId;
        private int _colorPropertyId;

        /// <summary>
        /// Trigger events only arrive while the object is active, that is, while the sector isn't
        /// Open.
        /// </summary>
        protected void OnTriggerEnter2D(Collider2D collider)
        {
            _tankCollectionTrigger.OnTriggerEnter2D(collider);
        }
        
        protected void OnTriggerExit2D(Collider2D collider)
        {
            _tankCollectionTrigger.OnTriggerExit2D(collider);
        }

        public void PurgeEmptyTanks()
        {
            _tankCollectionTrigger.PurgeEmptyTanks();
        }

        /// <summary>
        /// Only Closed sectors deal damage. Each tank is hit with TankPlayerReference.nullReference
        /// as the source.
        /// </summary>
        public void DamageTanks(int damageAmount)
        {
            if (_state != RedzoneSectorState.Closed)
                return;
            
            List<PlayerTank> tanks = _tankCollectionTrigger.tanks;

            for (int i = 0; i < tanks.Count; i++)
                tanks[i].Damage(TankPlayer.TankPlayerReference.nullReference, damageAmount, false);
        }

        /// <summary>
        /// Must run before any other call, because the trigger and property blocks are created
        /// here. Property ids are looked up only when a renderer exists.
        /// </summary>
        public void Initialize()
        {
            transform = GetComponent<Transform>();
            _tankCollectionTrigger = new TankCollectionTrigger();
            
            if (meshRenderer != null)
            {
                _centerPropertyBlock = new MaterialPropertyBlock();
                _edgePropertyBlock = new MaterialPropertyBlock();
                _flashValuePropertyId = Shader.PropertyToID("_FlashValue");
                _colorPropertyId = Shader.PropertyToID("_Color");
            }
        }

        public void SetState(RedzoneSectorState state)
        {
            // Stops any countdown flash even when the state is unchanged, so callers must call
            // SetCountdownTime after SetState, as Redzone does.
            if (_flashingReference.active)
                _flashingReference.Stop();
            
            if (_state == state)
                return;

            _state = state;

            // Open sectors are hidden and forget their tanks, so they neither deal damage nor
            // report the local player.
            if (state == RedzoneSectorState.Open)
            {
                _tankCollectionTrigger.Clear();
                gameObject.SetActive(false);
                return;
            }

            // On reactivation the tank list is cleared first; trigger enter events then refill it.
            if (!gameObject.activeSelf)
            {
                _tankCollectionTrigger.Clear();
                gameObject.SetActive(true);
            }
            
            if (meshRenderer == null)
                return;

            // Closing gets closingColor; Closed keeps closedColor.
            Color color = closedColor;

            if (_state == RedzoneSectorState.Closing)
                color = closingColor;

            if (_state == RedzoneSectorState.Closed)
                color = closedColor;

            meshRenderer.GetPropertyBlock(_centerPropertyBlock, 0);
            _centerPropertyBlock.SetColor(_colorPropertyId, color);
            meshRenderer.SetPropertyBlock(_centerPropertyBlock, 0);

            meshRenderer.GetPropertyBlock(_edgePropertyBlock, 1);
            _edgePropertyBlock.SetColor(_colorPropertyId, color);
            meshRenderer.SetPropertyBlock(_edgePropertyBlock, 1);
        }

        public void RefreshContainsLocalPlayer()
        {
            containsLocalPlayer = false;

            if (_state == RedzoneSectorState.Open)
                return;

            List<PlayerTank> tanks = _tankCollectionTrigger.tanks;
            
            for (int i = 0; i < tanks.Count; i++)
            {
                if (tanks[i].localOwner)
                {
                    containsLocalPlayer = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Flashes for time seconds with a quartic ease-in, replacing any flash already running.
        /// Does nothing without a renderer.
        /// </summary>
        public void SetCountdownTime(float time)
        {
            if (meshRenderer == null)
                return;
            
            if (_flashingReference.active)
                _flashingReference.Stop();
            
            _flashingReference = Tweening.instance.CustomAction(transform, time, AnimateFlashing, 0f, TweenEasing.Quartic.EaseIn)
                .SetCompletionHandler(FinishFlashing)
                .GetReference();
        }

        /// <summary>
        /// Turns the tween's time argument into a triangle wave with ten peaks per unit. For
        /// example, 0.13 becomes 1.3, whose fraction 0.3 gives 0.6, and 0.18 gives fraction 0.8,
        /// hence 0.4. The value blends closingColor toward closedColor and drives _FlashValue on
        /// material 0.
        /// </summary>
        private void AnimateFlashing(Transform transform, float time)
        {
            float value = time * 10f;
            value -= Mathf.Floor(value);

            if (value < 0.5f)
                value *= 2f;
            else
                value = (1f - value) * 2f;
            
            Color color = Color.Lerp(closingColor, closedColor, value);
            
            meshRenderer.GetPropertyBlock(_centerPropertyBlock, 0);
            _centerPropertyBlock.SetFloat(_flashValuePropertyId, value);
            _centerPropertyBlock.SetColor(_colorPropertyId, color);
            meshRenderer.SetPropertyBlock(_centerPropertyBlock, 0);
            
            meshRenderer.GetPropertyBlock(_edgePropertyBlock, 1);
            _edgePropertyBlock.SetColor(_colorPropertyId, color);
            meshRenderer.SetPropertyBlock(_edgePropertyBlock, 1);
        }

        /// <summary>
        /// Ends the flash with the sector shown in closedColor and the flash value back at 0.
        /// </summary>
        private void FinishFlashing()
        {
            meshRenderer.GetPropertyBlock(_centerPropertyBlock, 0);
            _centerPropertyBlock.SetFloat(_flashValuePropertyId, 0f);
            _centerPropertyBlock.SetColor(_colorPropertyId, closedColor);
            meshRenderer.SetPropertyBlock(_centerPropertyBlock, 0);
            
            meshRenderer.GetPropertyBlock(_edgePropertyBlock, 1);
            _edgePropertyBlock.SetColor(_colorPropertyId, closedColor);
            meshRenderer.SetPropertyBlock(_edgePropertyBlock, 1);
        }

        /// <summary>
        /// Draws every bordering edge as a line with a sphere at each end, for inspection in the
        /// editor.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            if (neighbors == null)
                return;
            
            Gizmos.color = Color.blue;
            
            for (int i = 0; i < neighbors.Length; i++)
            {
                for (int j = 0; j < neighbors[i].borderingEdges.Length; j++)
                {
                    Line2D borderingEdge = neighbors[i].borderingEdges[j];
                    Gizmos.DrawSphere(borderingEdge.point0, 0.5f);
                    Gizmos.DrawSphere(borderingEdge.point1, 0.5f);
                    Gizmos.DrawLine(borderingEdge.point0, borderingEdge.point1);
                }
            }
        }
    }
}
