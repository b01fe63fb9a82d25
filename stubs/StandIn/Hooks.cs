// Stand-in engine: the hooks by which the host's frame loop (StandIn.Host) reaches the engine's other
// parts (input, physics, services). Game code never calls these.
using System;

namespace StandIn
{
	public static class Hooks
	{
		/// <summary>Start of a frame, after Time advances and before Start/Update: input state steps here.</summary>
		public static event Action frameStart;
		/// <summary>After Start and before Update: physics queries settle and trigger callbacks are raised.</summary>
		public static event Action physics;
		/// <summary>End of a frame, after LateUpdate, end-of-frame coroutines and deferred destroys.</summary>
		public static event Action frameEnd;
		/// <summary>Host.Reset: every part clears its global state.</summary>
		public static event Action reset;

		public static void RaiseFrameStart () { if (frameStart != null) frameStart (); }
		public static void RaisePhysics () { if (physics != null) physics (); }
		public static void RaiseFrameEnd () { if (frameEnd != null) frameEnd (); }
		public static void RaiseReset () { if (reset != null) reset (); }
	}
}
