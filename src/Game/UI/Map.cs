/*
 * Draws a minimap of the current scene. It picks MapSettings by the active scene's name and fits
 * the map texture to the image's aspect ratio. Every frame it places the player or spectate marker
 * plus control point and teammate markers by converting world positions into the image's local
 * space. Marker counts follow the static registries of Game.ObjectiveIndicator for control points
 * and teammates. The controller comes from TankPlayerController's static events, and Show, called
 * by MapButton, animates the map in through tweenVisible and then pulses the active marker.
 */
using Utilities.Extensions;

namespace Game.UI
{
    public class Map : UnityEngine.MonoBehaviour
    {
        /// <summary>Map UI element.</summary>
        public UnityEngine.UI.Image mapImage;
        /// <summary>Player indicator on the map.</summary>
        public UnityEngine.Transform playerIndicator;
        /// <summary>Player spectate indicator on the map. Could be used for other purposes.</summary>
        public UnityEngine.Transform spectateIndicator;
        /// <summary>Prefab for indicating control points.</summary>
        public MapIndicator controlPointIndicatorPrefab;
        /// <summary>Prefab for indicating teammates.</summary>
        public MapIndicator teammateIndicatorPrefab;
        /// <summary>Tween mechanism for the map.</summary>
        public TweenVisibleBase tweenVisible;

        /// <summary>Settings for this map.</summary>
        protected MapSettings _settings;
        /// <summary>Player controller attached to this map.</summary>
        protected TankPlayerController _controller;
        /// <summary>Cached transform of the map image.</summary>
        protected UnityEngine.RectTransform _imageTransform;
        /// <summary>Map area scale.</summary>
        protected UnityEngine.Vector2 _mapScale;
        /// <summary>Map area offset.</summary>
        protected UnityEngine.Vector2 _mapOffset;
        /// <summary>Control point indicators.</summary>
        protected System.Collections.Generic.List<MapIndicator> _controlPointIndicators;
        /// <summary>Teammate indicators.</summary>
        protected MapIndicator[] _teammateIndicators;

        /// <summary>
        /// Register events, create indicators, and set references.
        /// </summary>
        protected void Awake()
        {
            _controlPointIndicators = new System.Collections.Generic.List<MapIndicator>();
            // A fixed pool of four teammate markers, so at most four teammates are drawn; Update
            // hides unused slots.
            _teammateIndicators = new MapIndicator[4];
            for (int t = 0; t < _teammateIndicators.Length; ++t)
            {
                var indicator = UnityEngine.Object.Instantiate(teammateIndicatorPrefab);
                // Local scale is reset after parenting so markers appear at unit scale relative to
                // the map image.
                indicator.transform.SetParent(mapImage.transform);
                indicator.transform.localScale = UnityEngine.Vector3.one;
                _teammateIndicators[t] = indicator;
            }

            TankPlayerController.onControllerAdded += OnControllerAdded;
            TankPlayerController.onControllerRemoved += OnControllerRemoved;
        }

        protected void Start()
        {
            // Null when the scene has no settings; Update and Show then do nothing.
            _settings = MapSettings.GetMapSettingsForScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            if (_settings != null && _settings.mapImage != null)
            {
                
                _imageTransform = mapImage.GetComponent<UnityEngine.RectTransform>();

                // Scale mapImage so it tiles correctly.
                var mapShaderScale = new UnityEngine.Vector2(1.0f, 1.0f);
                var mapRect = _imageTransform.rect;
                // mapAspect compares the image rect's shape with the texture's: a rect of 800x400
                // and a square texture give 2, so the texture is sampled at half height (shader
                // scale y 0.5, offset y 0.25) and positions are stretched by _mapScale (1, 2) to
                // match.
                var imageAspect = (float)_settings.mapImage.width / (float)_settings.mapImage.height;
                var mapAspect = mapRect.width / (mapRect.height * imageAspect);
                if (mapAspect > 1.0f)
                {
                    mapShaderScale.y = 1.0f / mapAspect;
                    _mapScale = new UnityEngine.Vector2(1.0f, 1.0f * mapAspect);
                    _mapOffset = new UnityEngine.Vector2(0.0f, (1.0f - mapShaderScale.y) * 0.5f);
                }
                else
                {
                    // A taller rect, e.g. 400x800 with a square texture, gives 0.5: shader scale x
                    // 0.5, offset x 0.25, _mapScale (2, 1).
                    mapShaderScale.x = 1.0f * mapAspect;
                    _mapScale = new UnityEngine.Vector2(1.0f / mapAspect, 1.0f);
                    _mapOffset = new UnityEngine.Vector2((1.0f - mapShaderScale.x) * 0.5f, 0.0f);
                }
                
                // A new material per map carries the scaled and offset texture so the image
                // samples only the fitted region.
                var mat = new UnityEngine.Material(UnityEngine.Shader.Find("Unlit/Transparent"));
                mat.mainTexture = _settings.mapImage;
                mat.mainTextureScale = mapShaderScale;
                mat.mainTextureOffset = _mapOffset;
                mapImage.material = mat;
            }
        }

        protected void OnDestroy()
        {
            TankPlayerController.onControllerAdded -= OnControllerAdded;
            TankPlayerController.onControllerRemoved -= OnControllerRemoved;
        }

        protected void Update()
        {
            // Nothing is drawn until a controller exists and the scene has a map texture, which
            // also means the fields set in Start are ready.
            if (_controller == null || _settings == null || _settings.mapImage == null)
            {
                return;
            }

            // With no tank, the controller's player position is shown through the spectate marker
            // instead.
            var isSpectating = _controller.tank == null;
            // Toggles only on mismatch: the player marker should be active exactly when not
            // spectating.
            if (isSpectating == playerIndicator.gameObject.activeSelf)
            {
                playerIndicator.gameObject.SetActive(!isSpectating);
            }
            // The spectate marker is kept as the inverse of the player marker.
            if (isSpectating != spectateIndicator.gameObject.activeSelf)
            {
                spectateIndicator.gameObject.SetActive(isSpectating);
            }

            if (isSpectating)
            {
                spectateIndicator.localPosition = ConvertWorldToMapPosition(_controller.player.position);
            }
            else
            {
                playerIndicator.localPosition = ConvertWorldToMapPosition(_controller.tank.transform.position);
                // Only the player marker copies the tank's rotation.
                playerIndicator.rotation = _controller.tank.transform.rotation;
            }

            // Update control point indicators.
            while (Game.ObjectiveIndicator<Game.ControlPointObjectiveIndicator>.indicators > _controlPointIndicators.Count)
            {
                // Add indicators.
                var indicator = UnityEngine.Object.Instantiate(controlPointIndicatorPrefab);
                // Same parenting and unit-scale setup as the teammate markers in Awake.
                indicator.transform.SetParent(mapImage.transform);
                indicator.transform.localScale = UnityEngine.Vector3.one;
                _controlPointIndicators.Add(indicator);
            }
            // Markers beyond the registry's current count are hidden rather than destroyed, so
            // they are reused if the count grows again; the rest follow their control point's
            // position and name each frame.
            for (int c = 0; c < _controlPointIndicators.Count; ++c)
            {
                if (c >= Game.ObjectiveIndicator<Game.ControlPointObjectiveIndicator>.indicators)
                {
                    if (_controlPointIndicators[c].gameObject.activeSelf)
                    {
                        _controlPointIndicators[c].gameObject.SetActive(false);
                    }
                    continue;
                }
                else if (!_controlPointIndicators[c].gameObject.activeSelf)
                {
                    _controlPointIndicators[c].gameObject.SetActive(true);
                }
                var controlPointIndicator = Game.ObjectiveIndicator<Game.ControlPointObjectiveIndicator>.GetIndicator(c);
                // Position comes from the registry entry at the same index, so marker c tracks
                // indicator c.
                _controlPointIndicators[c].transform.localPosition = ConvertWorldToMapPosition(controlPointIndicator.position);
                _controlPointIndicators[c].UpdateName(controlPointIndicator.displayName);
            }

            // Update teammate indicators.
            for (int t = 0; t < _teammateIndicators.Length; ++t)
            {
                // Same hide-or-update rule as control points, but capped by the four-slot pool.
                if (t >= Game.ObjectiveIndicator<Game.TankObjectiveIndicator>.indicators)
                {
                    if (_teammateIndicators[t].gameObject.activeSelf)
                    {
                        _teammateIndicators[t].gameObject.SetActive(false);
                    }
                    continue;
                }
                else if (!_teammateIndicators[t].gameObject.activeSelf)
                {
                    _teammateIndicators[t].gameObject.SetActive(true);
                }
                var teammateIndicator = Game.ObjectiveIndicator<Game.TankObjectiveIndicator>.GetIndicator(t);
                _teammateIndicators[t].transform.localPosition = ConvertWorldToMapPosition(teammateIndicator.position);
                _teammateIndicators[t].UpdateName(teammateIndicator.displayName);
            }
        }

        /// <summary>
        /// Show the map.
        /// </summary>
        public void Show()
        {
            // Without map settings or a texture the map is never shown.
            if (_settings == null || _settings.mapImage == null)
            {
                return;
            }

            // OnMapShown is passed as the callback to the show tween.
            tweenVisible.Show(OnMapShown);
        }

        /// <summary>
        /// Hide the map.
        /// </summary>
        public void Hide()
        {
            // Hides through the same tween component, with no callback.
            tweenVisible.Hide();
        }

        /// <summary>
        /// Convert a world position to a map image position.
        /// </summary>
        protected UnityEngine.Vector2 ConvertWorldToMapPosition(UnityEngine.Vector3 position)
        {
            // Convert world to map position.
            var normalized = _settings.mapArea.InverseNormalizePosition(position) - _mapOffset;
            // Convert map position to canvas position.
            return _imageTransform.NormalizedToLocalPosition(new UnityEngine.Vector2(normalized.x * _mapScale.x, normalized.y * _mapScale.y));
        }

        /// <summary>
        /// Controller for this map has been added.
        /// </summary>
        protected void OnControllerAdded(TankPlayerController controller)
        {
            // Replaces any earlier controller; the map follows the latest one added.
            _controller = controller;
        }

        /// <summary>
        /// Controller for this map as been removed.
        /// </summary>
        protected void OnControllerRemoved(TankPlayerController controller)
        {
            // Cleared on any removal event, which pauses Update until another controller is added.
            _controller = null;
        }

        /// <summary>
        /// Map has finished being shown. Play an animation or something.
        /// </summary>
        protected void OnMapShown()
        {
            // Play a scale tween on the active indicator when the map is shown.
            UnityEngine.Transform indicator;
            // Chooses the same marker Update shows: spectate when there is no tank, otherwise the
            // player.
            if (_controller.tank == null)
            {
                indicator = spectateIndicator;
            }
            else
            {
                indicator = playerIndicator;
            }

            // Pops the marker to three times its size, then tweens it back to unit scale over 0.2
            // seconds.
            indicator.localScale = new UnityEngine.Vector3(3.0f, 3.0f, 3.0f);
            Tweening.instance.ScaleTo(indicator, 0.2f, UnityEngine.Vector3.one, 0.0f, TweenEasing.Quadratic.EaseIn);
        }
    }
}
