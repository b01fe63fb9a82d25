/*
 * Forwards muzzle-flash creation and reset to each muzzle of the weapon.
 */
using UnityEngine;

namespace Game.TankComponents.Avatar
{
	public class Weapon : MonoBehaviour
	{
		[Header("Muzzle Settings")]
		public Muzzle[] muzzles;
		
		public void CreateMuzzleFlash(Transform parent)
		{
			for(int i = 0; i < muzzles.Length; ++i)
				muzzles[i].CreateMuzzleFlash(parent);
		}
		
		public void Reset()
		{
			for(int i = 0; i < muzzles.Length; ++i)
				muzzles[i].Reset();
		}
	}
}
