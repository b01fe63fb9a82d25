/*
 * xUnit tests that drive the game's utility types through the StandIn host and check their
 * results: bit streams, localization, paths, touch input, pooled audio, a random active
 * collection, billboards and rotators, and an animation effect. Each test first calls Host.Reset
 * so that resources, objects and static state left by an earlier test do not leak into it. Time
 * advances only when a test calls Host.Frame or Host.Frames, so every time-based assertion is a
 * count of frames. The two small classes before the test class let a test fill Localization's
 * protected fields and supply items for the collection.
 */
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using Utilities.Animators;
using Utilities.Audio;
using Utilities.Input;
using Xunit;

/// <summary>A Localization asset a test fills in code (the fields are protected).</summary>
public class TestLocalization : Localization
{
	/// <summary>
	/// Assigns the protected fields directly, so a test can build the asset in code. Each term key
	/// is matched by index to each Language's terms: the test pairs key "PLAY" with terms[0] of
	/// every language.
	/// </summary>
	public void Set (LanguageCode[] languages, string[] termKeys, LanguageCode defaultLanguage)
	{
		_languages = languages;
		_termKeys = termKeys;
		_defaultLanguage = defaultLanguage;
	}
}

/// <summary>An item a scene would hold for RandomActiveMonoBehaviourCollection.</summary>
public class RandomActiveItem : MonoBehaviour, IRandomActiveObjectCollectionItem<RandomActiveItem>
{
	/// <summary>
	/// Read only by the validator lambda the test passes to the collection; false keeps an item
	/// from being activated.
	/// </summary>
	public bool allowed = true;
	/// <summary>
	/// Mirrors the OnActivated and OnDeactivated callbacks, so a test can count active items
	/// without asking the collection.
	/// </summary>
	public bool active;
	/// <summary>
	/// Required by the interface; the item itself never sets it.
	/// </summary>
	public LinkedListNode<RandomActiveItem> activeNode { get; set; }
	public void OnActivated () { active = true; }
	public void OnDeactivated () { active = false; }
}

public class UtilitiesTests
{
	/// <summary>
	/// Compares by distance with a 0.01 tolerance. Vector2 arguments convert implicitly to Vector3
	/// with z = 0, so the same helper checks 2D results.
	/// </summary>
	static void Near (Vector3 expected, Vector3 actual)
	{
		Assert.True ((expected - actual).magnitude < 0.01f, "expected " + expected + ", got " + actual);
	}

	/// <summary>
	/// Only the finger id, phase and position are set; every other Touch field keeps its default.
	/// </summary>
	static Touch Finger (int id, TouchPhase phase, float x, float y)
	{
		return new Touch { fingerId = id, phase = phase, position = new Vector2 (x, y) };
	}

	[Fact]
	public void BitStreamsReadBackEveryWidthAndKind ()
	{
		Host.Reset ();
		var writer = new BitWriter (128);
		writer.Write (true);
		// The width, 12, is wider than sbyte's 8 bits; ReadSByte(12) must still restore the sign.
		writer.Write ((sbyte)-5, 12);
		writer.Write ((byte)5, 3);
		// The signed 13-bit range is -4096..4095, so -1234 fits.
		writer.Write ((short)-1234, 13);
		writer.Write ((ushort)60000);
		// The signed 20-bit range is -524288..524287, so -123456 fits.
		writer.Write (-123456, 20);
		// 77 needs 7 bits as an unsigned value (0..127); the false flag is matched by ReadInt(7,
		// false).
		writer.Write (77, 7, false);
		writer.Write (4000000000u);
		writer.Write (-9876543210L);
		// 1234567890123 lies between 2^40 (1099511627776) and 2^41, so 41 is the smallest width
		// that holds it.
		writer.Write (1234567890123UL, 41);
		writer.Write (3.75f);
		// Quantized over a range of 10 in 12 bits, so the read is compared only to 2 decimal
		// places.
		writer.Write (-2.5f, 10f, 12);
		writer.Write ('x');
		// The string includes a non-ASCII character; the true flag is repeated on
		// ReadString(true).
		writer.Write ("héllo", true);
		writer.Write ("abc");
		// A quantized vector, checked with Near's 0.01 tolerance rather than exact equality.
		writer.Write (new Vector2 (3f, -4f), 8f, 10);

		var reader = new BitReader (writer.buffer);
		Assert.True (reader.ReadBool ());
		Assert.Equal (-5, reader.ReadSByte (12));
		Assert.Equal (5, reader.ReadByte (3));
		Assert.Equal (-1234, reader.ReadShort (13));
		Assert.Equal (60000, reader.ReadUShort ());
		Assert.Equal (-123456, reader.ReadInt (20));
		Assert.Equal (77, reader.ReadInt (7, false));
		Assert.Equal (4000000000u, reader.ReadUInt ());
		Assert.Equal (-9876543210L, reader.ReadLong ());
		Assert.Equal (1234567890123UL, reader.ReadULong (41));
		Assert.Equal (3.75f, reader.ReadFloat ());
		Assert.Equal (-2.5f, reader.ReadFloat (10f, 12), 2);
		Assert.Equal ('x', reader.ReadChar ());
		Assert.Equal ("héllo", reader.ReadString (true));
		Assert.Equal ("abc", reader.ReadString ());
		Near (new Vector2 (3f, -4f), reader.ReadVector2 (8f, 10));
		// Equal bit positions show that no read used a different number of bits than its write.
		Assert.Equal (writer.bitIndex, reader.bitIndex);
	}

	[Fact]
	public void LocalizationPicksTheSystemLanguageAndSwitches ()
	{
		// The shipped asset: English, no terms, so texts show their default.
		Host.Reset ();
		// The shipped asset has English and no terms, so the LocalizedString falls back to its
		// defaultText.
		Host.systemLanguage = SystemLanguage.English;
		Assert.Equal (LanguageCode.EN, Localization.instance.currentLanguage);
		Assert.Equal ("Play", new LocalizedString { key = "PLAY", defaultText = "Play" }.text);

		Host.Reset ();
		// A Portuguese system language selects PT_BR from the test asset, as the "Jogar" result
		// shows.
		Host.systemLanguage = SystemLanguage.Portuguese;
		var localization = ScriptableObject.CreateInstance<TestLocalization> ();
		localization.Set (new[] { LanguageCode.EN, LanguageCode.PT_BR }, new[] { "PLAY" }, LanguageCode.EN);
		// Registered under "Localization" after the reset, this asset replaces the shipped one
		// that Localization.instance loads.
		Host.RegisterResource ("Localization", localization);
		foreach (var term in new[] { (LanguageCode.EN, "Play!"), (LanguageCode.PT_BR, "Jogar") })
		{
			var language = ScriptableObject.CreateInstance<Language> ();
			language.language = term.Item1;
			language.terms = new[] { term.Item2 };
			// Each language is registered at "Languages/" plus its enum name, for example
			// "Languages/PT_BR".
			Host.RegisterResource ("Languages/" + term.Item1, language);
		}

		var text = new LocalizedString { key = "PLAY", defaultText = "Play" };
		Assert.Equal ("Jogar", text.text);
		// A key missing from the asset's term keys falls back to the default text.
		Assert.Equal ("Quit", new LocalizedString { key = "QUIT", defaultText = "Quit" }.text);

		int changes = 0;
		// Counts onLanguageChanged events, so the test can show that only an actual switch raises
		// one.
		Localization.instance.onLanguageChanged += () => changes++;
		Localization.instance.currentLanguage = LanguageCode.EN;
		Assert.Equal (1, changes);
		// The same LocalizedString now returns the English term, so its text is not fixed at the
		// first read.
		Assert.Equal ("Play!", text.text);
		// French is not available: the default (English) stays and nothing changes.
		Localization.instance.currentLanguage = LanguageCode.FR;
		// Asking for an unavailable language raises no event.
		Assert.Equal (1, changes);
	}

	[Fact]
	public void PathsGivePositionsByDistanceAndTime ()
	{
		Host.Reset ();
		// After Initialize the path already has points 0 and 1; one more point gives segments of 3
		// and 4, so the length is 7.
		var line = new LinearPath ();
		line.Initialize ();
		line[0].SetPosition (Vector3.zero);
		line[1].SetPosition (new Vector3 (3f, 0f, 0f));
		line.AddPointAtEnd (new Vector3 (3f, 4f, 0f));
		Assert.Equal (7f, line.distance, 3);
		// Distance 5 runs the first 3 units along x, then 2 up the second segment, giving (3, 2).
		Near (new Vector3 (3f, 2f, 0f), line.PositionAtDistance (5f));
		// Time 0.5 is half of the 7 units, 3.5: the first segment is 3, then 0.5 up, giving (3,
		// 0.5).
		Near (new Vector3 (3f, 0.5f, 0f), line.PositionAtTime (0.5f));
		// Looped, the first point's incoming line closes the path and comes first.
		line.loop = true;
		// The closing segment from (3,4) back to (0,0) is 5 long, so 3 + 4 + 5 = 12.
		Assert.Equal (12f, line.distance, 3);
		// 2.5 is half of the closing segment: the midpoint of (0,0) and (3,4) is (1.5, 2), so that
		// segment comes first.
		Near (new Vector3 (1.5f, 2f, 0f), line.PositionAtDistance (2.5f));
		// With the closing segment first, the end of the path is the last point, (3,4).
		Near (new Vector3 (3f, 4f, 0f), line.PositionAtTime (1f));
		// Removing a point shortens the path at once.
		line.RemovePoint (2);
		// (0,0) and (3,0) remain, looped, so the length is 3 out and 3 back.
		Assert.Equal (6f, line.distance, 3);

		// Tangents +x at (0,0) and +y at (4,4): a quarter circle of radius 4 about (0,4).
		var arc = new ArcSplinePath ();
		arc.Initialize ();
		arc[0].SetPosition (Vector3.zero);
		arc[1].SetPosition (new Vector3 (4f, 4f, 0f));
		arc[0].SetTangent (Vector3.right, true, false);
		arc[1].SetTangent (Vector3.up, true, false);
		// A quarter circle of radius 4 has length 4 · π/2 = 2π.
		Assert.Equal (2f * Mathf.PI, arc.distance, 2);
		// Half the length is the 45° point: (4 sin 45°, 4 − 4 cos 45°), about (2.83, 1.17).
		Near (new Vector3 (4f * Mathf.Sin (Mathf.PI / 4f), 4f - 4f * Mathf.Cos (Mathf.PI / 4f), 0f), arc.PositionAtTime (0.5f));
		// Arc length 4 · π/6 is 30° at radius 4, so the point is (2, 4 − 4 cos 30°), about (2,
		// 0.54).
		Near (new Vector3 (4f * Mathf.Sin (Mathf.PI / 6f), 4f - 4f * Mathf.Cos (Mathf.PI / 6f), 0f), arc.PositionAtDistance (4f * Mathf.PI / 6f));
		arc.loop = true;
		// The closing piece from (4,4) back to (0,0) is at least the straight 4√2 ≈ 5.66, so the
		// total exceeds 2π + 4.
		Assert.True (arc.distance > 2f * Mathf.PI + 4f);
		// Point 0's stored distance is where the path reaches it; looped, that comes after the
		// closing piece.
		Near (Vector3.zero, arc.PositionAtDistance (arc[0].distance));
		Near (new Vector3 (4f, 4f, 0f), arc.PositionAtTime (1f));
	}

	[Fact]
	public void TouchesDriveJoystickAndButtonThroughInputManager ()
	{
		Host.Reset ();
		var manager = new GameObject ("Input").AddComponent<InputManager> ();
		// Set on the manager's settings before the first frame reads them.
		manager.settings.allowedInputs = 6;
		var move = manager.joystickInputs["moveJoystick"];
		var fire = manager.buttonInputs["fireButton"];
		// Touch offsets below are given in joystick radii, so the expected axis values do not
		// depend on the radius itself.
		float radius = move.radius;

		// A joystick touch moves the joystick's center to where the finger began.
		HostInput.SetTouches (Finger (0, TouchPhase.Began, 300f, 300f));
		Host.Frame ();
		Assert.True (move.input);
		Near (new Vector2 (300f, 300f), move.center);
		Assert.Equal (ButtonInputState.NONE, fire.inputState);

		// Half a radius off center gives an axis of 0.5; the second finger, at x 1500, presses the
		// button instead.
		HostInput.SetTouches (Finger (0, TouchPhase.Moved, 300f + radius * 0.5f, 300f), Finger (1, TouchPhase.Began, 1500f, 300f));
		Host.Frame ();
		Near (new Vector2 (0.5f, 0f), move.axis);
		Assert.Equal (ButtonInputState.PRESSED, fire.inputState);

		// Three radii out still gives an axis of 1, so the axis is clamped to the unit length; the
		// stationary finger keeps the button HELD.
		HostInput.SetTouches (Finger (0, TouchPhase.Moved, 300f + radius * 3f, 300f), Finger (1, TouchPhase.Stationary, 1500f, 300f));
		Host.Frame ();
		Near (new Vector2 (1f, 0f), move.axis);
		Assert.Equal (ButtonInputState.HELD, fire.inputState);

		// Ended touches give RELEASED for one frame, and NONE on the frame after all touches are
		// gone.
		HostInput.SetTouches (Finger (0, TouchPhase.Ended, 300f, 300f), Finger (1, TouchPhase.Ended, 1500f, 300f));
		Host.Frame ();
		Assert.Equal (ButtonInputState.RELEASED, fire.inputState);

		HostInput.SetTouches ();
		Host.Frame ();
		Assert.Equal (ButtonInputState.NONE, fire.inputState);
		Assert.False (move.input);
		Assert.Equal (Vector2.zero, move.axis);
		// With no touch, the joystick goes back to its default center and a zero axis.
		Near (move.defaultCenter, move.center);

		// A finger over UI is rejected by its fingerId, not its place in Input.touches.
		new GameObject ("Events").AddComponent<UnityEngine.EventSystems.EventSystem> ();
		// Finger 7 is the only touch and so sits at index 0; rejecting it shows the UI check is
		// done by id.
		HostInput.SetPointerOverUI (7, true);
		HostInput.SetTouches (Finger (7, TouchPhase.Began, 300f, 300f));
		Host.Frame ();
		Assert.False (move.input);

		// A touch over a collider goes to the camera whose layers hold it, though another comes first.
		var first = new GameObject ("First", typeof (Camera)).AddComponent<InputCamera> ();
		first.depth = 1;
		// The first camera has the higher depth but sees only layer 8; the ball is on layer 9,
		// which only the second camera sees.
		first.collisionLayers = 1 << 8;
		var second = new GameObject ("Second", typeof (Camera)).AddComponent<InputCamera> ();
		second.collisionLayers = 1 << 9;
		var ball = new GameObject ("Ball").AddComponent<SphereCollider> ();
		ball.gameObject.layer = 9;
		// Placed at z 10, on the line through the screen center that the next touch at mid-screen
		// points along.
		ball.transform.position = new Vector3 (0f, 0f, 10f);
		// Ending finger 7 first clears its input before the new finger arrives.
		HostInput.SetTouches (Finger (7, TouchPhase.Ended, 300f, 300f));
		Host.Frame ();
		HostInput.SetTouches (Finger (8, TouchPhase.Began, Screen.width / 2f, Screen.height / 2f));
		Host.Frame ();
		// Exactly one input must belong to finger 8, and its camera is the one whose layers hold
		// the hit collider.
		Assert.Same (second, manager.inputs.Single (i => i.fingerId == 8).camera);
	}

	[Fact]
	public void GlobalAudioSourcePlaysPooledSources ()
	{
		Host.Reset ();
		var sound = new GlobalAudioSource
		{
			clip = new AudioClip { length = 0.5f },
			pitchRange = new FloatRange (0.8f, 1.2f),
			volumeRange = new FloatRange (0.25f, 0.5f),
		};
		// The second Play comes while the first source is still playing, so a second AudioSource
		// is added.
		sound.Play ();
		sound.Play ();
		// All sources sit on one holder object, found through the first AudioSource in the scene.
		var holder = Object.FindObjectsOfType<AudioSource> ()[0].gameObject;
		var sources = holder.GetComponents<AudioSource> ();
		Assert.Equal (2, sources.Length);
		Assert.All (sources, source =>
		{
			Assert.True (source.isPlaying);
			Assert.InRange (source.pitch, 0.8f, 1.2f);
			Assert.InRange (source.volume, 0.25f, 0.5f);
			// A spatialBlend of 0 plays the sound fully 2D.
			Assert.Equal (0f, source.spatialBlend);
		});

		// After 40 frames both 0.5 s clips have ended; the next Play reuses a finished source
		// instead of adding a third.
		Host.Frames (40);
		sound.Play ();
		sources = holder.GetComponents<AudioSource> ();
		Assert.Equal (2, sources.Length);
		Assert.Single (sources, source => source.isPlaying);
		// The source not reused is disabled and its clip cleared.
		Assert.Single (sources, source => !source.enabled && source.clip == null);
	}

	[Fact]
	public void RandomActiveCollectionKeepsValidItemsActive ()
	{
		Host.Reset ();
		var items = Enumerable.Range (0, 6).Select (i => new GameObject ("Item" + i).AddComponent<RandomActiveItem> ()).ToArray ();
		// Only four of the six items pass the validator.
		items[0].allowed = items[1].allowed = false;
		var collection = new RandomActiveMonoBehaviourCollection<RandomActiveItem> (item => item.allowed);
		collection.targetActiveObjectCount = 3;
		// Setting the target activates three items, none of them rejected ones.
		Assert.Equal (3, items.Count (item => item.active));
		Assert.False (items[0].active || items[1].active);

		collection.DeactivateObject (items.First (item => item.active));
		// Deactivating one makes the collection activate another valid item to keep the count at
		// three.
		Assert.Equal (3, items.Count (item => item.active));

		// More than the validator lets through: the valid ones are active and it stops there.
		collection.targetActiveObjectCount = 6;
		Assert.Equal (4, items.Count (item => item.active));
		// The collection found all six items, though they were created before it and never passed
		// to it.
		Assert.Equal (6, collection.totalObjects);
	}

	[Fact]
	public void BillboardsAndRotatorsTurnAsFramesRun ()
	{
		Host.Reset ();
		// The camera stands 10 units along +x from the board at the origin.
		new GameObject ("Camera").AddComponent<Camera> ().transform.position = new Vector3 (10f, 0f, 0f);
		var board = new GameObject ("Board").AddComponent<global::Billboard.Billboard> ();
		var xBoard = new GameObject ("XBoard").AddComponent<global::Billboard.Billboard> ();
		xBoard.axis = global::Billboard.BillboardAxis.X;
		// The X-locked board stands 5 behind the camera on z, so facing the camera would need a
		// turn about x alone.
		xBoard.transform.position = new Vector3 (10f, 0f, -5f);
		var spinner = new GameObject ("Spinner").AddComponent<Rotator> ();
		spinner.rotationSpeed = new Vector3 (0f, 90f, 0f);
		var turner = new GameObject ("Turner").AddComponent<RotateOverTime> ();
		turner.rotationRate = new Vector3 (0f, 0f, 45f);

		Host.Frames (30);
		// The board's forward points from it toward the camera, along +x.
		Near (Vector3.right, board.transform.forward);
		// 30 frames give 45° at 90°/s, so each frame is 1/60 s; 45°/s in the same time gives
		// 22.5°.
		Assert.Equal (45f, spinner.transform.eulerAngles.y, 1);
		Assert.Equal (22.5f, turner.transform.eulerAngles.z, 1);
		// An X-locked board stays upright on every frame.
		Near (Vector3.up, xBoard.transform.up);
		Host.Frame ();
		// Still upright after a further frame, so the lock holds from frame to frame, not only
		// once.
		Near (Vector3.up, xBoard.transform.up);
	}

	[Fact]
	public void PlayedAnimationEffectTurnsOffAfterItsClip ()
	{
		Host.Reset ();
		var effectObject = new GameObject ("Effect");
		var animation = effectObject.AddComponent<Animation> ();
		animation.clip = new AnimationClip { name = "Flash", length = 0.25f };
		var effect = effectObject.AddComponent<AnimationEffect> ();
		effect.animation = animation;
		// The object is inactive right after the effect is added, before any Play.
		Assert.False (effectObject.activeSelf);

		effect.Play ();
		// 5 frames (about 0.08 s) are within the 0.25 s clip, so the object is on.
		Host.Frames (5);
		Assert.True (effectObject.activeSelf);
		// 25 frames in all (about 0.42 s) pass the clip's end, so the effect has turned its object
		// off.
		Host.Frames (20);
		Assert.False (effectObject.activeSelf);
	}
}
