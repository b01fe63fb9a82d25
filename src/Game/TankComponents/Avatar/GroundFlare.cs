/*
 * Shows a ground flash near a muzzle for duration seconds, keeping it at a fixed offset from its
 * parent, then hides it. Reset cancels any running flash and hides the flare at once.
 */
using System.Collections;
using UnityEngine;

namespace Game.TankComponents.Avatar
{
	public class GroundFlare : MonoBehaviour
	{
		public float duration;
		public Vector2 randomOffset;

		protected Vector3 _positionOffset;

		public new Transform transform { get; protected set; }

		protected void Awake()
		{
			transform = GetComponent<Transform>();
		}

		public void Reset()
		{
			StopAllCoroutines();
			gameObject.SetActive(false);
		}

		public void Flash(Transform muzzle)
		{
			var position = muzzle.position + muzzle.up * .2f;
			var offset = new Vector2(Random.Range(-randomOffset.x, randomOffset.x), Random.Range(-randomOffset.y, randomOffset.y));

			transform.position = new Vector3(position.x + offset.x, position.y + offset.y, -.05f);

			// This needs a parent, which Muzzle.CreateMuzzleFlash assigns; without one,
			// transform.parent is null and this line throws.
			_positionOffset = transform.position - transform.parent.position;

			StopAllCoroutines();
			gameObject.SetActive(true);

			// If an ancestor is inactive, SetActive(true) still leaves the flare hidden and
			// StartCoroutine would fail, so the flare is switched back off.
			if (!gameObject.activeInHierarchy)
			{
				gameObject.SetActive(false);
				return;
			}

			StartCoroutine(DoFlash());
		}

		protected IEnumerator DoFlash()
		{
			var targetTime = Time.time + duration;

			while (Time.time < targetTime)
			{
				transform.position = transform.parent.position + _positionOffset;
				yield return 0;
			}

			gameObject.SetActive(false);
		}
	}
}
