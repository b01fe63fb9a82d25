/*
 * Info popup that tweens its background and box into view when it starts; Hide, its only public
 * method, tweens both out.
 */
using UnityEngine;

namespace Game.UI
{
    public class VIP_InfoPopup : MonoBehaviour
    {
        public TweenVisibleBase background;
        public TweenVisibleBase box;

        protected void Awake()
        {
        }

        protected void Start()
        {
            Show();
        }

        protected void OnDestroy()
        {
        }

        public void Hide()
        {
            background.Hide();
            box.Hide();
        }

        protected void Show()
        {
            background.Show();
            box.Show();
        }
    }
}
