/*
 * Places a plate with name, health, shield, stars and buffs over each tank on the HUD canvas.
 * TankInfoManager takes a pooled TankInfo from its recycler whenever a tank is added, maps the
 * tank to it, and returns it to the pool when the tank is removed. In LateUpdate, once a
 * controller exists and a main camera is found, it walks the active pooled entries and calls
 * UpdateTankInfo with the controller's player. That call positions each plate from the viewport
 * and shows details only for a while after the tank moves or takes damage. Projectile hits on
 * teammates arm a timed teammate indicator on the hit tank's plate.
 */
using System.Collections.Generic;
using Game.TankComponents;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Utilities.Extensions;
using Utilities.Recycling;

namespace Game.UI.HUD
{
   /// <summary>
   /// One pooled plate per tank; OnActivate resets its state each time the recycler hands it out.
   /// </summary>
   public class TankInfo : RecycleableMonoBehaviour<TankInfo>
   {
      public TextMeshProUGUI nameText;
      public TextMeshProUGUI rankText;
      public TankInfoStars stars;
      public TankInfoBuffs buffs;
      public ProgressBar healthProgressBar;
      public ProgressBar shieldProgressBar;
      public TextMeshProUGUI teammateIndicator;
      public Graphic[] damageBackgrounds;
      public CanvasGroup fadeGroup;
      public GameObject info;
      public GameObject emoji;
      public Image emojiIcon;
      public Image teamIcon;
      public Image healthBarImage;
      public Image healthBarBackgroundImage;
      public Color healthBarTeammateColor;
      public Color healthBarTeammateBackgroundColor;
      public Color healthBarEnemyColor;
      public Color healthBarEnemyBackgroundColor;
      public float tankNameFadeDuration;
      public float damageEffectDuration;
      public float teammateIndicatorVisibleTime;

      protected Tank _tank;
      /// <summary>
      /// Setting a new tank also records its current position as the movement baseline, so a reused
      /// plate does not count the jump to the new tank as movement.
      /// </summary>
      public Tank tank
      {
         get
         {
            return _tank;
         }
         set
         {
            if (_tank == value)
            {
               return;
            }
            _tank = value;
            _tankPosition = (Vector2)_tank.transform.position;
         }
      }
      protected float _timeSinceTankMoved;
      protected float _timeSinceTankDamaged;
      protected Vector2 _tankPosition;

      protected int _maxTankHealth;
      protected int _tankHealth;
      protected int _maxTankShield;
      protected int _tankShield;

      protected int _rank;

      /// <summary>
      /// Hides the inherited transform with a copy cached in Awake.
      /// </summary>
      public new Transform transform { get; protected set; }

      /// <summary>
      /// Time.time until which the teammate indicator stays enabled; set by ShowTeammateIndicator.
      /// </summary>
      protected float _teammateIndicatorTime;

      protected void Awake()
      {
         transform = base.transform;
      }

      /// <summary>
      /// Clears the damage background alpha and starts both timers at their full durations, so no
      /// damage flash runs until the next hit. The -1 caches differ from any real count, so every
      /// bar and width is rewritten the first time details show.
      /// </summary>
      public override void OnActivate()
      {
         base.OnActivate();

         for (int i = 0; i < damageBackgrounds.Length; i++)
         {
            Color color = damageBackgrounds[i].color;
            color.a = 0.0f;
            damageBackgrounds[i].color = color;
         }
         _timeSinceTankMoved = tankNameFadeDuration;
         _timeSinceTankDamaged = damageEffectDuration;
         _maxTankHealth = -1;
         _tankHealth = -1;
         _maxTankShield = -1;
         _tankShield = -1;
         _rank = -1;
      }

      public void UpdateTankInfo(Camera camera, RectTransform canvasTransform, Game.TankPlayer player)
      {
         Vector2 position = camera.WorldToViewportPoint(_tank.transform.position);
         // A tank more than 10% of the viewport beyond any edge deactivates the plate, and
         // everything else is skipped. The margin keeps plates of tanks just off-screen from
         // popping at the border.
         if (position.x > 1.1f
         || position.x < -0.1f
         || position.y > 1.1f
         || position.y < -0.1f)
         {
            gameObject.SetActive(false);
            return;
         }
         if (!gameObject.activeSelf)
         {
            gameObject.SetActive(true);
         }
         // Viewport coordinates run 0 to 1 across the camera; the extension maps them into the
         // canvas's local space.
         transform.localPosition = canvasTransform.NormalizedToLocalPosition(position);
         // A squared distance over 0.25 means the tank moved more than 0.5 units from the stored
         // position; lower health or shield also counts. Either one restarts the fade timer and
         // rebaselines the position, but not for invisible tanks, so their plates keep timing out.
         if (Vector2.SqrMagnitude(_tankPosition - (Vector2)_tank.transform.position) > 0.25f
         || _tank.health < _tankHealth
         || _tank.shield < _tankShield)
         {
            if (!_tank.invisible)
            {
               _timeSinceTankMoved = 0.0f;
               _tankPosition = (Vector2)_tank.transform.position;
            }
         }
         // An active emoji replaces the details entirely, and the fade timer does not advance
         // while it shows.
         if (_tank.currentEmoji != null)
         {
            info.SetActive(false);
            // Show the emote.
            emoji.SetActive(true);
            if (emojiIcon.sprite != _tank.currentEmoji.sprite)
            {
               emojiIcon.sprite = _tank.currentEmoji.sprite;
            }
         }
         else
         {
            if (emoji.activeSelf)
            {
               emoji.SetActive(false);
            }
            // Details stay visible until the fade timer passes tankNameFadeDuration, and the timer
            // only advances while they are visible.
            if (_timeSinceTankMoved > tankNameFadeDuration)
            {
               info.SetActive(false);
            }
            else
            {
               if (!info.activeSelf)
               {
                  info.SetActive(true);
               }
               _timeSinceTankMoved += Time.deltaTime;
               // Name
               string name = _tank.displayName;
               if (name != nameText.text)
               {
                  nameText.text = name;
               }
               // Name and healthbar colours
               Color nameColor;
               Color barColor;
               Color backgroundColor;
               // Colours are chosen against the controller's player each frame and assigned only
               // when they differ, so UI graphics are not dirtied without need.
               if (_tank.IsTeammate(player))
               {
                  nameColor = TankPlayerTeam.teammateColor;
                  barColor = healthBarTeammateColor;
                  backgroundColor = healthBarTeammateBackgroundColor;
               }
               else
               {
                  nameColor = TankPlayerTeam.enemyColor;
                  barColor = healthBarEnemyColor;
                  backgroundColor = healthBarEnemyBackgroundColor;
               }
               if (nameColor != nameText.color)
               {
                  nameText.color = nameColor;
               }
               if (barColor != healthBarImage.color)
               {
                  healthBarImage.color = barColor;
               }
               if (backgroundColor != healthBarBackgroundImage.color)
               {
                  healthBarBackgroundImage.color = backgroundColor;
               }
               // Team icon
               Sprite icon = _tank.icon;
               if (teamIcon.sprite != icon)
               {
                  teamIcon.sprite = icon;
               }
               // Max health.
               if (_maxTankHealth != _tank.stats.maxHealth)
               {
                  // The bar width scales with max health, e.g. 150 gives a relative width of 1.5.
                  // Clearing _tankHealth to -1 forces the health block below to rewrite the fill
                  // against the new maximum.
                  _maxTankHealth = _tank.stats.maxHealth;
                  _tankHealth = -1;
                  healthProgressBar.SetRelativeWidth(_maxTankHealth / 100.0f, 0.3f);
               }
               // Health.
               if (_tankHealth != _tank.health)
               {
                  // Tank was damaged.
                  if (_tank.health < _tankHealth)
                  {
                     // A drop from the cached value restarts the damage flash timer.
                     _timeSinceTankDamaged = 0.0f;
                  }
                  _tankHealth = _tank.health;
                  healthProgressBar.SetProgress(_tankHealth / (float)_tank.stats.maxHealth);
               }
               // Shield.
               if (_tankShield != _tank.shield)
               {
                  // Tank was damaged.
                  if (_tank.shield < _tankShield)
                  {
                     _timeSinceTankDamaged = 0.0f;
                  }
                  _tankShield = _tank.shield;
                  // The fill is shield over max shield. The shield bar itself is shown only while
                  // both values are positive.
                  shieldProgressBar.SetProgress(_tankShield / (float)_tank.maxShield);
               }
               // Show / hide shield bar.
               if (_tank.maxShield > 0 && _tank.shield > 0)
               {
                  if (!shieldProgressBar.gameObject.activeSelf)
                  {
                     shieldProgressBar.gameObject.SetActive(true);
                  }
                  // Max shield.
                  if (_maxTankShield != _tank.maxShield)
                  {
                     // Max shield width is applied only while the bar is shown. As with max
                     // health, clearing the shield cache makes the next frame rewrite the fill.
                     _maxTankShield = _tank.maxShield;
                     _tankShield = -1;
                     shieldProgressBar.SetRelativeWidth(_maxTankShield / 100.0f, 0.3f);
                  }
               }
               else if (shieldProgressBar.gameObject.activeSelf)
               {
                  shieldProgressBar.gameObject.SetActive(false);
               }
               // Rank.
               if (rankText.gameObject.activeSelf)
               {
                  rankText.gameObject.SetActive(false);
               }
               // Teammate indicator.
               if (_teammateIndicatorTime > Time.time)
               {
                  // The indicator stays on until the deadline set by ShowTeammateIndicator passes.
                  if (!teammateIndicator.enabled)
                  {
                     teammateIndicator.enabled = true;
                  }
               }
               else
               {
                  if (teammateIndicator.enabled)
                  {
                     teammateIndicator.enabled = false;
                  }
               }
               // Stars.
               stars.UpdateStars(_tank.stars);
               // Buffs.
               buffs.UpdateBuffs(_tank);
               // Damage effect.
               if (_timeSinceTankDamaged < damageEffectDuration)
               {
                  // Alpha fades linearly from 1 to 0 over damageEffectDuration, e.g. with 0.5 s,
                  // 0.25 s after a hit gives 0.5. The last pass clamps it to 0, and the timer only
                  // advances while details are visible.
                  _timeSinceTankDamaged += Time.deltaTime;
                  float alpha = Mathf.Clamp(1.0f - _timeSinceTankDamaged / damageEffectDuration, 0.0f, 1.0f);
                  for (int i = 0; i < damageBackgrounds.Length; i++)
                  {
                     Color color = damageBackgrounds[i].color;
                     color.a = alpha;
                     damageBackgrounds[i].color = color;
                  }
               }
            }
         }
      }

      /// <summary>
      /// Restarts the window on each call, so repeated hits extend it rather than stack.
      /// </summary>
      public void ShowTeammateIndicator()
      {
         _teammateIndicatorTime = Time.time + teammateIndicatorVisibleTime;
      }
   }

   /// <summary>
   /// Needs a RectTransform because plate positions are computed in this object's canvas space and
   /// plates are parented to it.
   /// </summary>
   [RequireComponent(typeof(RectTransform))]
   public class TankInfoManager : MonoBehaviour
   {
      public TankInfo tankInfoPrefab;
      protected TankPlayerController _controller;
      protected MonoBehaviourRecycler<TankInfo> _tankInfoRecycler;
      /// <summary>
      /// Maps each live tank to its plate so removal and teammate hits can find it. Dictionary.Add
      /// throws if a tank is added twice without being removed.
      /// </summary>
      protected Dictionary<Tank, TankInfo> _activeInfo;
      protected RectTransform _canvasTransform;
      protected Camera _camera;

      protected void Awake()
      {
         _tankInfoRecycler = new MonoBehaviourRecycler<TankInfo>(tankInfoPrefab);
         _activeInfo = new Dictionary<Tank, TankInfo>();
         _canvasTransform = GetComponent<RectTransform>();
         Tank.onTankAdded += OnTankAdded;
         Tank.onTankRemoved += OnTankRemoved;
         TankPlayerController.onControllerAdded += OnControllerAdded;
         TankPlayerController.onControllerRemoved += OnControllerRemoved;
      }

      protected void OnDestroy()
      {
         Tank.onTankAdded -= OnTankAdded;
         Tank.onTankRemoved -= OnTankRemoved;
         TankPlayerController.onControllerAdded -= OnControllerAdded;
         TankPlayerController.onControllerRemoved -= OnControllerRemoved;
      }

      /// <summary>
      /// Runs after all Update calls, so plates follow tank positions from the same frame.
      /// Camera.main is looked up lazily and cached once found.
      /// </summary>
      protected void LateUpdate()
      {
         if (_controller == null)
         {
            return;
         }
         if (_camera == null)
         {
            _camera = Camera.main;
         }
         if (_camera == null
         || _canvasTransform == null)
         {
            return;
         }
         // Walks the recycler's active entries directly rather than the dictionary, advancing
         // through Next until null.
         var wanderer = _tankInfoRecycler.firstActiveNode;
         while (wanderer != null)
         {
            wanderer.Value.UpdateTankInfo(Camera.main, _canvasTransform, _controller.player);
            wanderer = wanderer.Next;
         }
      }

      protected void OnControllerAdded(TankPlayerController controller)
      {
         _controller = controller;
         _controller.onProjectileHitTeammateTank += OnProjectileHitTeammateTank;
      }

      protected void OnControllerRemoved(TankPlayerController controller)
      {
         // Unsubscribes through the stored controller; any other controller argument is ignored.
         if (controller != _controller)
         {
            return;
         }
         _controller.onProjectileHitTeammateTank -= OnProjectileHitTeammateTank;
         _controller = null;
      }

      protected void OnTankAdded(Tank tank)
      {
         // A plate taken from the pool is bound, reparented under the canvas and rescaled before
         // being mapped.
         TankInfo info = _tankInfoRecycler.ActivateObject();
         info.tank = tank;
         info.transform.SetParent(_canvasTransform);
         // We do this to account for the inconsistencies between the various monitor setups. Like 4-by-3 and w/e 19:23 nvidia drivers etc.
         info.transform.localScale = Vector3.one;
         _activeInfo.Add(tank, info);
      }

      protected void OnTankRemoved(Tank tank)
      {
         // Tanks that never got a plate are ignored; otherwise the plate goes back to the pool.
         if (!_activeInfo.ContainsKey(tank))
         {
            return;
         }
         TankInfo info = _activeInfo[tank];
         _activeInfo.Remove(tank);
         _tankInfoRecycler.DeactivateObject(info);
      }

      /// <summary>
      /// Hits on tanks with no plate are ignored.
      /// </summary>
      protected void OnProjectileHitTeammateTank(Tank tank)
      {
         TankInfo info;
         if (!_activeInfo.TryGetValue(tank, out info))
         {
            return;
         }
         info.ShowTeammateIndicator();
      }
   }
}
