/*
 * Shows up to five level stars centred in the overlay and pops in those gained in the latest
 * level-up. Awake creates all five stars hidden. LevelUp shows stars 0 to currentLevel, centres
 * them by star width, and scales new ones from 3 back to 1. OnLevelUpFinished hides them all.
 */
using Game.TankComponents;
using UnityEngine;
using Utilities.Singletons;

namespace Game.UI.HUD
{
   public class TankLevelUpOverlayStars : MonoBehaviour
   {
      public RectTransform starPrefab;
      protected Transform[] _stars;

      protected void Awake()
      {
         var transform = base.transform;
         _stars = new Transform[5];
         for (int i = 0; i < _stars.Length; i++)
         {
            _stars[i] = Instantiate(starPrefab);
            _stars[i].SetParent(transform, false);
            _stars[i].gameObject.SetActive(false);
         }
      }

      public void LevelUp(int previousLevel, int currentLevel)
      {
         float increment = starPrefab.rect.width;
         // Centres the row: with a width of 40 and currentLevel 2, start is -40, and stars sit at
         // -40, 0 and 40.
         float start = -(starPrefab.rect.width * currentLevel) * 0.5f;
         for (int i = 0; i < _stars.Length; i++)
         {
            if (i > currentLevel)
            {
               _stars[i].gameObject.SetActive(false);
            }
            else
            {
               _stars[i].gameObject.SetActive(true);
               _stars[i].localPosition = new Vector3(start + (i * increment), 0.0f, 0.0f);
               // Only stars beyond previousLevel animate; earlier ones appear at their current
               // scale.
               if (i > previousLevel)
               {
                  // Animate.
                  _stars[i].localScale = new Vector3(3.0f, 3.0f, 3.0f);
                  Tweening.instance.ScaleTo(_stars[i], 0.3f, Vector3.one, 0.2f, TweenEasing.Quadratic.EaseIn, false, false);
               }
            }
         }
      }

      public void OnLevelUpFinished()
      {
         for (int i = 0; i < _stars.Length; i++)
         {
            _stars[i].gameObject.SetActive(false);
         }
      }
   }
}
