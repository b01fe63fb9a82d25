/*
 * Holds a Tank settings reference on a GameObject and has no behaviour of its own.
 */
using UnityEngine;
using Game.TankComponents.Settings;

namespace Game.UI
{
    public class TankSelectionIcon : MonoBehaviour
    {
        public Tank settings;
    }
}
