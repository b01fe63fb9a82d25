// Backend and start-up jobs that build before the Game group does: device settings. The rest of the area's
// tests are in BackendTests.Game.cs.
using System.Collections.Generic;
using Game;
using StandIn;
using UnityEngine;
using Xunit;

public partial class BackendTests
{
	[Fact]
	public void UserSettingsPersistAndTakeEffect ()
	{
		Host.Reset ();
		var changes = new List<string> ();
		UserSettings.onMusicChanged += on => changes.Add ("music " + on);
		UserSettings.music = false;
		UserSettings.music = false;
		UserSettings.sound = false;
		UserSettings.highFPS = true;
		UserSettings.showJoysticks = false;
		Assert.Equal (new[] { "music False" }, changes);
		Assert.Equal (0, PlayerPrefs.GetInt ("Music", 1));
		Assert.Equal (0f, AudioListener.volume);
		Assert.Equal (60, Application.targetFrameRate);
		Assert.False (UserSettings.showJoysticks);
		UserSettings.onMusicChanged = null;

		// A new start applies the stored settings before the first scene.
		AudioListener.volume = 1f;
		Application.targetFrameRate = -1;
		Host.Start ("Main", () => { });
		Assert.Equal (0f, AudioListener.volume);
		Assert.Equal (60, Application.targetFrameRate);
	}
}
