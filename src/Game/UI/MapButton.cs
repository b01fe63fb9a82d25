/*
 * Toggles the map with the M key or a UI click, hiding it when its tween reports visible and
 * otherwise asking it to show, which Map ignores when the scene has no map.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.UI
{
    public class MapButton : MonoBehaviour
    {
        public Map map;

        protected void Update()
        {
            if (Input.GetKeyDown(KeyCode.M))
            {
                if (map.tweenVisible.visible)
                {
                    map.Hide();
                    return;
                }
                else
                {
                    map.Show();
                }
            }
        }

        public void OnClicked()
        {
            if (map.tweenVisible.visible)
            {
                map.Hide();
                return;
            }
            else
            {
                map.Show();
            }
        }
    }
}
