// Stand-in engine: the registry of 2D colliders behind UnityEngine.Physics2D, and the trigger callbacks
// (OnTriggerEnter2D / OnTriggerExit2D) it raises each frame on StandIn.Hooks.physics.
using System.Collections.Generic;
using UnityEngine;

namespace StandIn
{
	internal static class World2D
	{
		static readonly List<Collider2D> s_colliders = new List<Collider2D> ();
		/// <summary>Pairs touching at the last step, keyed by their instance ids (lower first).</summary>
		static readonly Dictionary<long, KeyValuePair<Collider2D, Collider2D>> s_contacts = new Dictionary<long, KeyValuePair<Collider2D, Collider2D>> ();

		static World2D ()
		{
			Hooks.physics += Step;
			Hooks.reset += () => { s_colliders.Clear (); s_contacts.Clear (); Physics2D.ResetSettings (); };
		}

		internal static void Touch () { }

		internal static void Register (Collider2D c) { s_colliders.Add (c); }

		/// <summary>Enabled colliders on active scene objects (destroyed ones dropped).</summary>
		internal static List<Collider2D> Live ()
		{
			s_colliders.RemoveAll (c => c == null);
			return s_colliders.FindAll (c => c.isActiveAndEnabled);
		}

		/// <summary>False for a collider on an unsimulated body: it is out of the physics world.</summary>
		internal static bool Simulated (Collider2D c)
		{
			var rb = c.attachedRigidbody;
			return rb == null || rb.simulated;
		}

		static void Step ()
		{
			var live = Live ().FindAll (Simulated);
			var shapes = new Shape2D[live.Count];
			var bodies = new Rigidbody2D[live.Count];
			for (int i = 0; i < live.Count; i++) {
				shapes[i] = live[i].WorldShape ();
				bodies[i] = live[i].attachedRigidbody;
			}
			var now = new Dictionary<long, KeyValuePair<Collider2D, Collider2D>> ();
			var entered = new List<KeyValuePair<Collider2D, Collider2D>> ();
			for (int i = 0; i < live.Count; i++) {
				if (bodies[i] == null) continue;
				for (int j = 0; j < live.Count; j++) {
					if (j == i || (bodies[j] != null && j < i) || bodies[j] == bodies[i]) continue;
					Collider2D a = live[i], b = live[j];
					if (!a.isTrigger && !b.isTrigger) continue;
					if (!shapes[i].Overlaps (shapes[j])) continue;
					long key = Key (a, b);
					var pair = new KeyValuePair<Collider2D, Collider2D> (a, b);
					now[key] = pair;
					if (!s_contacts.ContainsKey (key)) entered.Add (pair);
				}
			}
			var exited = new List<KeyValuePair<Collider2D, Collider2D>> ();
			foreach (var kv in s_contacts)
				if (!now.ContainsKey (kv.Key)) exited.Add (kv.Value);
			s_contacts.Clear ();
			foreach (var kv in now) s_contacts[kv.Key] = kv.Value;
			foreach (var p in exited) Raise ("OnTriggerExit2D", p);
			foreach (var p in entered) Raise ("OnTriggerEnter2D", p);
		}

		static long Key (Collider2D a, Collider2D b)
		{
			long x = a.GetInstanceID (), y = b.GetInstanceID ();
			return x < y ? (x << 32) ^ (uint)y : (y << 32) ^ (uint)x;
		}

		/// <summary>Each side hears of the other (on the collider's GameObject and, if elsewhere, its body's),
		/// unless its object is gone or inactive.</summary>
		static void Raise (string message, KeyValuePair<Collider2D, Collider2D> pair)
		{
			Send (pair.Key, message, pair.Value);
			Send (pair.Value, message, pair.Key);
		}

		static void Send (Collider2D to, string message, Collider2D other)
		{
			var go = to.gameObject;
			if (Object.IsNull (go) || !go.activeInHierarchy) return;
			var rb = to.attachedRigidbody;
			Messages.Send (go, message, other);
			if (rb != null && rb.gameObject != go && rb.gameObject.activeInHierarchy)
				Messages.Send (rb.gameObject, message, other);
		}
	}
}
