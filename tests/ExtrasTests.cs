/*
 * Drives the offline Versus match (scene 4) and the menu (scene 1) through the host's taps, key
 * commands and touches, then checks the game's static state and the files it writes. Game's
 * private fields interactable, waitForPhotoInput and currentStep are read by reflection on the
 * live Versus mode object, so each test knows when a tap will be taken and which step the match is
 * at. StartMatch opens a match, and Next waits for the mode to accept input before it taps
 * Continue, so no tap lands while the mode ignores it. Statics the tests change are put back in
 * Dispose before the base cleanup runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>Around the modes: the pause menu, music on/off, the secret options, the exhibition reset, the key combos and
/// the rate-app prompt, through the host's scenes (Scenes.Extras.cs).</summary>
public class ExtrasTests : TestEnv
{
	/// <summary>
	/// Looked up once on Game with non-public instance flags and read on whatever Versus mode
	/// object Mode() finds.
	/// </summary>
	static readonly FieldInfo interactableField = typeof(Game).GetField("interactable", BindingFlags.Instance | BindingFlags.NonPublic);
	static readonly FieldInfo photoField = typeof(Game).GetField("waitForPhotoInput", BindingFlags.Instance | BindingFlags.NonPublic);
	static readonly FieldInfo stepField = typeof(Game).GetField("currentStep", BindingFlags.Instance | BindingFlags.NonPublic);

	/// <summary>
	/// This is null in the menu or after an exit, so callers check it first. Step() reads without a
	/// null check and must only be called while a match is running.
	/// </summary>
	static TeamModi_Versus Mode() { return UnityEngine.Object.FindObjectOfType<TeamModi_Versus>(); }
	/// <summary>
	/// True while the mode takes a tap, either as its normal input or while it waits for the photo
	/// input. It is false when there is no mode at all.
	/// </summary>
	static bool Takes() { return Mode() != null && ((bool)interactableField.GetValue(Mode()) || (bool)photoField.GetValue(Mode())); }
	static int Step() { return (int)stepField.GetValue(Mode()); }

	/// <summary>
	/// A Continue tap sent while neither flag is set would be dropped, so the wait comes first. A
	/// timeout fails the test instead of tapping blindly.
	/// </summary>
	static void Next(Example.Host host)
	{
		Assert.True(Engine.RunUntil(Takes, 30f, 2), "the mode never took a tap");
		host.Tap("Continue");
	}

	/// <summary>
	/// Boots to the menu, opens Versus and waits for scene 4 with a mode present before the first
	/// tap.
	/// </summary>
	Example.Host StartMatch()
	{
		Example.Host host = Boot();
		host.Tap("Versus");
		Assert.True(Engine.RunUntil(() => SceneManagerIndex() == 4 && Mode() != null, 10f, 2));
		Next(host);	// the teams are built
		return host;
	}

	/// <summary>Looks at the picture, imitates it: the photo is taken.</summary>
	static void ToThePhoto(Example.Host host)
	{
		// These are four taps, each one only once the mode takes input. Step 5 is where the
		// pictures to guess are offered.
		for (int i = 0; i < 4; i++) Next(host);
		Assert.True(Engine.RunUntil(() => Step() == 5, 30f, 2), "the pictures to guess never came");
	}

	/// <summary>Clicks the secret options' GUI button whose text starts so, by touching its screen point.</summary>
	static void Click(Example.Host host, string text)
	{
		// First throws if no button of the last drawn frame starts with the text, which fails the
		// test.
		GUI.Drawn b = GUI.LastDrawn.First(d => d.kind == "button" && d.text.StartsWith(text));
		// GUI rects count y downward from the top, while touches count y upward from the bottom.
		// For example, a rect at y 100 with height 40 on a 1920-high screen is touched at y 1920 -
		// 120 = 1800.
		host.Touch(new Vector2(b.rect.x + b.rect.width / 2, Screen.height - (b.rect.y + b.rect.height / 2)));
	}

	/// <summary>
	/// Pause, video recording, webcam rotation, printing, volume and the exhibition setting are
	/// statics or process state. They outlive the test, so they are restored here, and setting the
	/// variable to null removes it.
	/// </summary>
	public override void Dispose()
	{
		Interact_ScriptThing.isPaused = false;
		Game.RecordVideo = false;
		Game.currentWebcamRotationUsed = 0;
		ButtonComboForAmaze.allowPrinting = true;
		AudioListener.volume = 1;
		Environment.SetEnvironmentVariable(Example.Scenes.ExhibitionResetSetting, null);
		base.Dispose();
	}

	[Fact]
	public void PauseHoldsTheMatchResumeGoesOnAndExitSavesThePhotosAndLoadsTheMenu()
	{
		Example.Host host = StartMatch();
		ToThePhoto(host);
		// Taps the right picture so that the guess is taken and the match can move on to the next
		// team.
		host.Tap(Mode().picturesToChoose.First(p => p.GetComponent<GuessPics>().IsCorrect()).name);
		Next(host);	// the next team's turn
		Assert.True(Engine.RunUntil(Takes, 30f, 2));
		// The step is recorded while the mode takes taps, so any later change of step can only
		// come from a tap that got through.
		int step = Step();

		host.Tap("PauseButton");
		Assert.True(Interact_ScriptThing.isPaused);
		Assert.NotNull(GameObject.Find("PauseMenu"));
		host.Tap("Continue");
		Engine.RunFor(1f, 2);
		Assert.Equal(step, Step());	// a tap beside the menu does not go on

		host.Tap("Resume");
		Assert.False(Interact_ScriptThing.isPaused);
		Assert.Null(GameObject.Find("PauseMenu"));
		Next(host);
		Assert.True(Engine.RunUntil(() => Step() != step, 10f, 2), "the match did not go on after resume");

		// After the resume, the pause button must be interactable again before the second pause,
		// or the tap would be lost.
		Assert.True(Engine.RunUntil(() => GameObject.Find("PauseButton").GetComponent<InteractableElement>().IsInteractable(), 10f, 2));
		host.Tap("PauseButton");
		Assert.True(Engine.RunUntil(() => Interact_ScriptThing.isPaused && GameObject.Find("Exit") != null, 5f, 2));
		Engine.RunFor(1f, 2);	// the pause menu is in and takes taps
		host.Tap("Exit");
		// The exit must land in the menu with no mode left and with input allowed again.
		Assert.True(Engine.RunUntil(() => SceneManagerIndex() == 1 && Mode() == null && GameObject.Find("Versus") != null && InteractableElement.IsInteractionAllowed(), 20f, 2), "no menu after exit");
		Assert.False(Interact_ScriptThing.isPaused);
		Assert.Single(Directory.GetFiles(dataPath, "Mimic_*.jpeg"));	// the one photo of the match
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TheMusicSwitchMutesAllSoundAndTheMuteOutlastsTheScene()
	{
		Example.Host host = StartMatch();
		Assert.Contains(UnityEngine.Object.FindObjectsOfType<AudioSource>(), a => a.clip != null && a.clip.name == "ModeTheme" && a.isPlaying);	// started by the curtain's event
		MusicObserver music = UnityEngine.Object.FindObjectOfType<MusicObserver>();
		host.Tap("PauseButton");
		Assert.True(Engine.RunUntil(() => Interact_ScriptThing.isPaused && GameObject.Find("Music") != null, 5f, 2));
		Engine.RunFor(1f, 2);	// the pause menu is in and takes taps
		host.Tap("Music");
		// Muting sets the global listener volume to 0, which silences every source and not just
		// the theme.
		Assert.Equal(0f, AudioListener.volume);
		Assert.True(music.IsMute());
		// Index 0 of musicOffOn is the muted icon, as this assertion requires.
		Assert.Same(music.musicOffOn[0], GameObject.Find("MusicIcon").GetComponent<MeshRenderer>().material.mainTexture);

		host.Tap("Exit");
		Assert.True(Engine.RunUntil(() => SceneManagerIndex() == 1 && GameObject.Find("Versus") != null && InteractableElement.IsInteractionAllowed(), 20f, 2));
		// AudioListener.volume is global, so the mute survives the load of the menu scene.
		Assert.Equal(0f, AudioListener.volume);

		host.Tap("Versus");
		Assert.True(Engine.RunUntil(() => SceneManagerIndex() == 4 && Mode() != null, 10f, 2));
		Assert.True(Engine.RunUntil(() => GameObject.Find("PauseButton").GetComponent<InteractableElement>().IsInteractable(), 10f, 2));
		host.Tap("PauseButton");
		Assert.True(Engine.RunUntil(() => Interact_ScriptThing.isPaused && GameObject.Find("Music") != null, 5f, 2));
		Engine.RunFor(1f, 2);
		// The pause menu of the new match shows the muted icon at once, from the same observer's
		// textures.
		Assert.Same(music.musicOffOn[0], GameObject.Find("MusicIcon").GetComponent<MeshRenderer>().material.mainTexture);
		host.Tap("Music");
		// A second press unmutes: the volume goes back to 1.
		Assert.Equal(1f, AudioListener.volume);
		Assert.False(music.IsMute());
	}

	[Fact]
	public void AnAnswerJingleChainsOnAlongThePlaylistButNotOnceANewerTrackStoppedIt()
	{
		Boot();
		MusicObserver music = UnityEngine.Object.FindObjectOfType<MusicObserver>();
		// the answer jingle chains to a second jingle that chains to the end theme: 2, 3, 4
		music.musicPlaylistTeam1[3] = new MusicObserver.PlayMusicClass { clip = new AudioClip { name = "SecondJingle", length = 1f }, loop = false, playNextAfterwards = true };
		// EndTheme is appended as the last entry, so the chain is answer jingle, then SecondJingle
		// at index 3, then EndTheme.
		music.musicPlaylistTeam1.Add(new MusicObserver.PlayMusicClass { clip = new AudioClip { name = "EndTheme", length = 30f } });
		// Both teams share one list object, so the chain is the same whichever team's playlist is
		// used.
		music.musicPlaylistTeam2 = music.musicPlaylistTeam1;
		// Last gives the newest source made for the answer track, so each call after PlayMusicNr
		// picks up the source just started.
		Func<AudioSource> last = () => UnityEngine.Object.FindObjectsOfType<AudioSource>().Last(a => a.name == "MusikNr" + Example.Scenes.AnswerMusic);
		// The menu track must have started first, so that the answer jingle replaces a playing
		// track.
		Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectsOfType<AudioSource>().Any(a => a.name == "MusikNr" + Example.Scenes.MenuMusic), 5f, 2));
		music.PlayMusicNr(Example.Scenes.AnswerMusic);
		AudioSource stopped = last();
		music.PlayMusicNr(Example.Scenes.AnswerMusic);	// another answer at once: the first jingle fades out and stops
		AudioSource jingle = last();
		Assert.True(Engine.RunUntil(() => !stopped.isPlaying, 5f, 2));
		Engine.RunFor(0.1f, 2);
		// The stopped source still holds the first jingle's clip, which shows it did not chain on
		// after being stopped.
		Assert.Equal("RightJingle", stopped.clip.name);
		Assert.True(Engine.RunUntil(() => jingle.clip.name == "SecondJingle", 5f, 2));
		// The surviving source moves through the chain: SecondJingle, then EndTheme.
		Assert.True(Engine.RunUntil(() => jingle.clip.name == "EndTheme", 5f, 2), "the chain did not go on to the next index");
		Assert.True(jingle.isPlaying);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TwentyOneQuickTapsOpenTheSecretOptionsWhoseAdMobShowsAnAdEachPressAndWhoseCameraRotationAndVideoTheNextMatchUses()
	{
		Example.Host host = Boot();
		float speed = Engine.Speed;
		// Engine.Speed is saved here and restored right after the taps, so the rest of the test
		// runs at the usual speed.
		Engine.Speed = 1;	// quick taps as a hand makes them, well within the gesture's 5 s
		host.Touch(new Vector2(100, 1500), 10);
		// Ten taps are not enough to open the options.
		Assert.DoesNotContain(GUI.LastDrawn, d => d.text == "Close");
		host.Touch(new Vector2(100, 1500), 41);	// whatever 5-s window they fall in, 21 of them share one
		Engine.Speed = speed;
		Assert.Contains(GUI.LastDrawn, d => d.text == "Close");

		Click(host, "AdMob");	// an interstitial loads, shows and closes
		Assert.Contains(GUI.LastDrawn, d => d.text == "AdMob OnAdClosed event received.");
		Click(host, "AdMob");	// and another one
		Assert.Contains(GUI.LastDrawn, d => d.text == "AdMob OnAdClosed event received.");
		Click(host, "Webcam");
		// Each click steps the rotation by one: -1 becomes 0, then 0 becomes 1, as the next label
		// shows.
		Click(host, "Rotate Camera: -1");
		Click(host, "Rotate Camera: 0");
		Assert.Contains(GUI.LastDrawn, d => d.text == "Rotate Camera: 1");
		Click(host, "Other");
		// Clicking the label switches the static flag, so RecordVideo reads true afterwards.
		Click(host, "RecordVideo = False");
		Assert.True(Game.RecordVideo);
		Click(host, "Close");
		// Once closed, the options draw nothing more.
		Assert.Empty(GUI.LastDrawn);

		host.Tap("Versus");
		Assert.True(Engine.RunUntil(() => SceneManagerIndex() == 4 && Mode() != null, 10f, 2));
		for (int i = 0; i < 3; i++) Next(host);
		Assert.True(Engine.RunUntil(() => Step() == 3, 30f, 2));
		// The next match picks up the rotation chosen in the options.
		Assert.Equal(1, Game.currentWebcamRotationUsed);
		Assert.Equal(new Vector2(1, 0), Mode().webcamMeshRenderer.GetComponent<MeshFilter>().mesh.uv[0]);	// the 90° layout
		Next(host);
		Next(host);	// the photo
		Assert.True(Engine.RunUntil(() => Step() == 5, 30f, 2));
		// Single asserts that exactly one video folder was made, and it must hold recorded jpg
		// frames.
		string video = Directory.GetDirectories(dataPath, VideoFunctions.VideoFolderPrefix + "*").Single();
		Assert.NotEmpty(Directory.GetFiles(video, "*.jpg"));
	}

	[Fact]
	public void AnExhibitionResetStartsTheAppOverAfterTheIdleTimeInAMatch()
	{
		// The variable is read at boot, so it is set before Boot(). Dispose removes it again.
		Environment.SetEnvironmentVariable(Example.Scenes.ExhibitionResetSetting, "6");
		Example.Host host = Boot();
		Engine.RunFor(8f, 2);
		Assert.Equal(1, SceneManagerIndex());	// never in the menu
		host.Tap("Versus");
		Assert.True(Engine.RunUntil(() => SceneManagerIndex() == 4 && Mode() != null, 10f, 2));
		Engine.RunFor(4f, 2);
		// The waits around this touch are 4 and 4, so each idle stretch stays shorter than the
		// setting.
		Next(host);	// a touch starts the idle time again
		Engine.RunFor(4f, 2);
		Assert.Equal(4, SceneManagerIndex());
		// With no more touches the reset fires and loads scene 0, then the app starts over into
		// the menu.
		Assert.True(Engine.RunUntil(() => SceneManagerIndex() == 0, 10f, 2), "no reset");
		Assert.True(Engine.RunUntil(() => SceneManagerIndex() == 1 && GameObject.Find("Versus") != null && UnityEngine.Object.FindObjectOfType<SplashScreen>() == null, 30f, 2), "no menu after the reset");
		Assert.Null(Mode());
		// The restart must not leave a second OnlineData behind.
		Assert.Single(UnityEngine.Object.FindObjectsOfType<OnlineData>());
		host.Tap("Versus");
		// The menu must still take taps after the reset.
		Assert.True(Engine.RunUntil(() => SceneManagerIndex() == 4 && Mode() != null, 10f, 2), "the menu takes no taps after the reset");
	}

	[Fact]
	public void KeyCombosStepTheVolumeSwitchPrintingAndRestartTheApp()
	{
		Example.Host host = Boot();
		host.Command("key V");
		// The volume step only happens on the second V.
		Assert.Equal(1f, AudioListener.volume);	// one key is not the combo
		host.Command("key V");
		// The second V lowers the volume one step, from 1 to 0.8, compared to three decimals.
		Assert.Equal(0.8f, AudioListener.volume, 3);
		host.Command("key P");
		host.Command("key P");
		Assert.False(ButtonComboForAmaze.allowPrinting);
		host.Command("key R");
		host.Command("key R");
		// Two R presses are not enough: the app stays in the menu until the third one.
		Assert.Equal(1, SceneManagerIndex());
		host.Command("key R");
		Assert.True(Engine.RunUntil(() => SceneManagerIndex() == 1 && GameObject.Find("Versus") != null && UnityEngine.Object.FindObjectOfType<SplashScreen>() == null, 30f, 2), "no restart");
		// After the restart there is still just one combo listener.
		Assert.Single(UnityEngine.Object.FindObjectsOfType<ButtonComboForAmaze>());
		Engine.RunFor(2f, 2);	// past the tracks' fades
		Assert.Single(UnityEngine.Object.FindObjectsOfType<AudioSource>(), a => a.isPlaying && a.name.StartsWith("MusikNr"));	// one menu theme
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TheRatePromptShowsOnTheNinthMenuAfterTheStartAndLaterCountsAgain()
	{
		Example.Host host = Boot();
		for (int i = 1; i <= 9; i++)
		{
			// Loads the menu nine times in a row. The prompt must be absent on loads one to eight
			// and present on the ninth.
			UnityEngine.SceneManagement.SceneManager.LoadScene(1);
			Engine.RunFor(1f, 2);
			Assert.Equal(i == 9, GameObject.Find("RateApp(Clone)") != null);
		}
		Assert.True(Engine.RunUntil(() => InteractableElement.IsInteractionAllowed(), 5f, 2));
		host.Tap("RateLater");
		Assert.True(Engine.RunUntil(() => GameObject.Find("RateApp(Clone)") == null && InteractableElement.IsInteractionAllowed(), 5f, 2));
		// After Later, the counter stored under the version key is back at 0, so the counting
		// starts over.
		Assert.Equal(0, PlayerPrefs.GetInt(RateAppStuff.rateAppPrefs + Application.version));
		host.Tap("Versus");
		// Once the prompt is gone, the menu must take taps again.
		Assert.True(Engine.RunUntil(() => SceneManagerIndex() == 4, 10f, 2), "the menu takes no taps after the prompt");
	}
}
