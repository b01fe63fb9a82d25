// Stand-in for the engine's player executable (the host's part): creates the first scene's start object
// (Game.Main for a client, Game.ServerLoader for a dedicated server) and runs frames at real-time pace
// until Application.Quit or --frames N. It calls no game code beyond creating that object.
using System;
using System.Diagnostics;
using System.Threading;
using StandIn;
using UnityEngine;

static class Program
{
	static int Main (string[] args)
	{
		string mode = "client";
		int frames = -1;
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--frames" && i + 1 < args.Length) frames = int.Parse (args[++i]);
			else if (args[i] == "client" || args[i] == "server") mode = args[i];
			// A setting the game reads from the command line itself, e.g. a server's --server-port 7778.
			else if (args[i].StartsWith ("--") && i + 1 < args.Length) i++;
			else { Console.Error.WriteLine ("usage: Player [client|server] [--frames N] [--setting value]..."); return 2; }
		}
		bool client = mode == "client";
		string scene = client ? "Main" : "Server";
		string startClass = client ? "Game.Main" : "Game.ServerLoader";
		// The first scene holds the start object; it is built again whenever that scene is loaded.
		Host.sceneLoading = name =>
		{
			if (name != scene) return;
			var type = Type.GetType (startClass + ", Game");
			if (type == null) { Console.WriteLine ("start class " + startClass + " is not built yet"); return; }
			// Built inactive so its fields are set before Awake, as a scene load sets them.
			var go = new GameObject (type.Name);
			go.SetActive (false);
			var start = go.AddComponent (type);
			var field = type.GetField ("overlay");
			if (field != null)
			{
				// Main's loading overlay: a blank placeholder under the start object.
				var overlay = new GameObject ("Overlay");
				overlay.transform.SetParent (go.transform, false);
				field.SetValue (start, overlay);
			}
			go.SetActive (true);
		};
		UnityEngine.SceneManagement.SceneManager.sceneLoaded += (loaded, loadMode) => Console.WriteLine ("Scene loaded: " + loaded.name + " (" + loadMode + ")");
		// A dedicated server has no graphics device: the game code tells a server by that.
		if (!client) HostDevice.graphicsDeviceID = 0;
		Host.Start (scene, null);
		var clock = Stopwatch.StartNew ();
		double due = 0;
		for (int n = 0; (frames < 0 || n < frames) && !Host.quitRequested; n++)
		{
			Host.Frame ();
			due += Time.deltaTime;
			var wait = due - clock.Elapsed.TotalSeconds;
			if (wait > 0) Thread.Sleep (TimeSpan.FromSeconds (wait));
		}
		return 0;
	}
}
