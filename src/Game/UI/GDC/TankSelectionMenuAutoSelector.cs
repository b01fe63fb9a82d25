/*
 * An empty enable hook on an object that must also carry a TankSelectionMenu.
 */
using UnityEngine;

namespace Game.UI.GDC
{
    [RequireComponent(typeof(TankSelectionMenu))]
    public class TankSelectionMenuAutoSelector : MonoBehaviour
    {
        protected void OnEnable()
        {

        }
    }
}
