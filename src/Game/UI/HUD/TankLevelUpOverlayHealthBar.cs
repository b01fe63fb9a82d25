/*
 * Animates the health bar in the level-up overlay in stages. AnimateHealthIncrease stores both
 * levels' stats and the starting health fraction, then shows the bar. When the show tween
 * finishes, the bar is set to the current level and the background widens to the next level's max
 * health. On completion, the bar width and fill animate together, with the fill rising to full.
 */
using Game.TankComponents;
using UI;
using UnityEngine;
using Utilities.Singletons;

namespace Game.UI.HUD
{
   public class TankLevelUpOverlayHealthBar : TweenVisible
   {
      public ProgressBar progressBar;
      public RectTransform background;
      public float barPadding = 1.0f;

      protected float _defaultBackgroundWidth;
      protected Stats _currentLevelStats;
      protected Stats _nextLevelStats;
      protected float _startingHealthPercentage;

      protected override void Awake()
      {
         base.Awake();

         _defaultBackgroundWidth = background.sizeDelta.x;
      }

      public void AnimateHealthIncrease(Stats currentLevelStats, Stats nextLevelStats, int tankHealth)
      {
         _currentLevelStats = currentLevelStats;
         _nextLevelStats = nextLevelStats;
         // Health as a fraction of the current max, e.g. 75 of 150 gives 0.5; the fill animates
         // from there to 1.
         _startingHealthPercentage = tankHealth / (float)_currentLevelStats.maxHealth;
         Show();
      }

      protected override void OnTweenFinished()
      {
         base.OnTweenFinished();
         // Only a finished show starts the sequence; a finished hide does nothing more.
         if (_visible)
         {
            // Set the initial values.
            SetBackgroundWidth(_currentLevelStats.maxHealth / 100.0f, barPadding);
            progressBar.SetRelativeWidth(_currentLevelStats.maxHealth / 100.0f, barPadding);
            progressBar.SetProgress(_startingHealthPercentage);

            // Scale the background before we animate the health bar.
            Tweening.instance.CustomAction(transform, 0.3f, DoScaleBackground, 0.0f, TweenEasing.Quadratic.EaseIn, false).SetCompletionHandler(OnBackgroundScaled);
         }
      }

      public void SetBackgroundWidth(float value, float padding)
      {
         Vector2 sizeDelta = background.sizeDelta;
         // Width is the default width times the relative value minus padding, clamped to at least
         // 0.1, e.g. 200 × 1.5 − 1 = 299.
         background.sizeDelta = new Vector2(Mathf.Max(_defaultBackgroundWidth * value - padding, 0.1f), sizeDelta.y);
      }

      protected void OnBackgroundScaled()
      {
         // Animate the healthbar.
         Tweening.instance.CustomAction(transform, 0.3f, DoAnimateHealthIncrease, 0.0f, TweenEasing.Quadratic.EaseIn, false);
         // Animate the healthbar fill.
         Tweening.instance.CustomAction(transform, 0.4f, DoAnimateHealthFill, 0.0f, TweenEasing.Quadratic.EaseIn, false);
      }

      /// <summary>
      /// Interpolates max health between the two levels by the tween's time value, then sizes the
      /// background the same way as SetBackgroundWidth.
      /// </summary>
      protected void DoScaleBackground(Transform transform, float time)
      {
         SetBackgroundWidth(Mathf.Lerp(_currentLevelStats.maxHealth, _nextLevelStats.maxHealth, time) / 100.0f, barPadding);
      }

      protected void DoAnimateHealthIncrease(Transform transform, float time)
      {
         progressBar.SetRelativeWidth(Mathf.Lerp(_currentLevelStats.maxHealth, _nextLevelStats.maxHealth, time) / 100.0f, barPadding);
      }

      protected void DoAnimateHealthFill(Transform transform, float time)
      {
         progressBar.SetProgress(Mathf.Lerp(_startingHealthPercentage, 1.0f, time));
      }
   }
}
