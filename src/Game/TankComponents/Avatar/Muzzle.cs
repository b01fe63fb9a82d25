/*
 * Drives one gun muzzle's effects. CreateMuzzleFlash must run first to build its own ground flare
 * under the given parent. After that, Fire restarts the muzzle animation and flashes the flare at
 * this transform, and Reset stops both.
 */
using UnityEngine;

namespace Game.TankComponents.Avatar
{
	public class Muzzle : MonoBehaviour
	{
		[Header("Effects Settings")]
		public GroundFlare groundFlarePrefab;
		public Animation muzzleAnimation;

		public float projectileOffset;

		protected GroundFlare _groundFlare;

		public new Transform transform { get; protected set; }

		protected void Awake()
		{
			transform = GetComponent<Transform>();
		}
		
		public void CreateMuzzleFlash(Transform parent)
		{
			if (groundFlarePrefab != null)
			{
				_groundFlare = Instantiate(groundFlarePrefab);
				_groundFlare.transform.SetParent(parent);
			}
		}

		public void Reset()
		{
			if (_groundFlare != null)
			{
				_groundFlare.Reset();
			}

			if (muzzleAnimation != null)
			{
				muzzleAnimation.Stop();
				// Sampling after Stop applies the rewound clip's pose, so the muzzle does not stay
				// frozen mid-animation.
				muzzleAnimation.Sample();
			}
		}

		public void Fire()
		{
			if (muzzleAnimation != null)
			{
				muzzleAnimation.Stop();
				muzzleAnimation.Play();
			}

			if (_groundFlare != null)
			{
				_groundFlare.Flash(transform);
			}
		}
	}
}
