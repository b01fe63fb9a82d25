using System.Collections.Generic;
using UnityEngine;
using Utilities.Recycling;
using Utilities.Singletons;

namespace Game
{
	/// <summary>
	/// Keeps one pool per effect prefab. An effect is asked for by the id of its prefab's pool and
	/// comes back active at the given pose. A missing prefab has id -1, which makes no effect.
	/// </summary>
	public class EffectsManager : SingletonMonoBehaviour<EffectsManager>
	{
		protected List<MonoBehaviourRecycler<Effect>> _recyclers = new List<MonoBehaviourRecycler<Effect>>();
		protected Dictionary<Effect, int> _effectIds = new Dictionary<Effect, int>();

		/// <summary>
		/// The pools belong to the scene's network world.
		/// </summary>
		public override bool dontDestroyOnLoad { get { return false; } }

		public int GetEffectId(Effect prefab)
		{
			int id;

			if (prefab == null)
			{
				return -1;
			}

			if (!_effectIds.TryGetValue(prefab, out id))
			{
				id = _recyclers.Count;
				_recyclers.Add(new MonoBehaviourRecycler<Effect>(prefab));
				_effectIds.Add(prefab, id);
			}

			return id;
		}

		public Effect CreateEffect(int id)
		{
			return id < 0 ? null : _recyclers[id].ActivateObject();
		}

		public Effect CreateEffect(int id, Vector3 position)
		{
			return id < 0 ? null : CreateEffect(id, position, _recyclers[id].prefab.transform.rotation);
		}

		public Effect CreateEffect(int id, Vector3 position, Quaternion rotation)
		{
			if (id < 0)
			{
				return null;
			}

			Effect effect = _recyclers[id].ActivateObject();
			effect.transform.position = position;
			effect.transform.rotation = rotation;
			return effect;
		}
	}
}
