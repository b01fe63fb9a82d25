// Stand-in engine: runs MonoBehaviour coroutines. A coroutine's first step runs inside StartCoroutine;
// it then resumes after Update (null, a number, WaitForSeconds, a finished Coroutine) or at the end of
// the frame (WaitForEndOfFrame); a yielded IEnumerator runs nested until it ends.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace StandIn
{
	internal static class Coroutines
	{
		static readonly List<Coroutine> s_running = new List<Coroutine> ();
		static bool s_inEndOfFrame;

		internal static void Clear () { s_running.Clear (); }

		internal static Coroutine Start (MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) return null;
			if (owner.m_destroyed || !owner.m_gameObject.activeInHierarchy || owner.m_gameObject.isAsset)
			{
				Debug.LogError ("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { owner = owner, root = routine };
			c.stack.Add (routine);
			s_running.Add (c);
			Step (c);
			return c;
		}

		internal static void Stop (Coroutine c) { if (c != null) Finish (c); }
		internal static void Stop (MonoBehaviour owner, IEnumerator routine)
		{
			foreach (var c in s_running.ToArray ())
				if (c.owner == (object)owner && c.root == routine) Finish (c);
		}
		internal static void StopAll (MonoBehaviour owner)
		{
			foreach (var c in s_running.ToArray ())
				if (c.owner == (object)owner) Finish (c);
		}
		static void Finish (Coroutine c) { c.done = true; s_running.Remove (c); }

		static void Step (Coroutine c)
		{
			while (!c.done)
			{
				var top = c.stack[c.stack.Count - 1];
				bool more;
				try { more = top.MoveNext (); }
				catch (Exception e) { Host.RecordException (e); Finish (c); return; }
				if (c.done) return;
				if (!more)
				{
					c.stack.RemoveAt (c.stack.Count - 1);
					if (c.stack.Count == 0) { Finish (c); return; }
					continue;
				}
				var y = top.Current;
				var nested = y as IEnumerator;
				if (nested != null) { c.stack.Add (nested); continue; }
				c.resumeFrame = Time.s_frame + 1;
				c.resumeTime = 0;
				c.waitingOn = null;
				if (y is WaitForSeconds) c.resumeTime = Time.s_time + ((WaitForSeconds)y).m_Seconds - 1e-5;
				else if (y is WaitForEndOfFrame) { c.endOfFrame = true; c.resumeFrame = s_inEndOfFrame ? Time.s_frame + 1 : Time.s_frame; }
				else if (y is Coroutine && !((Coroutine)y).done) c.waitingOn = (Coroutine)y;
				return;
			}
		}

		/// <summary>Resumes the coroutines due now: after Update (endOfFrame false) or at the end of the frame.</summary>
		internal static void Resume (bool endOfFrame)
		{
			s_inEndOfFrame = endOfFrame;
			foreach (var c in s_running.ToArray ())
			{
				if (c.done || c.endOfFrame != endOfFrame || Time.s_frame < c.resumeFrame) continue;
				if (c.waitingOn != null ? !c.waitingOn.done : Time.s_time < c.resumeTime) continue;
				if (UnityEngine.Object.IsNull (c.owner)) { Finish (c); continue; }
				c.endOfFrame = false;
				Step (c);
			}
			s_inEndOfFrame = false;
		}
	}
}
