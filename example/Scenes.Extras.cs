// The host's part of Unity: what the menu and the running game offer around the modes, built into the scenes that
// exist: the pause button and menu of the Versus scene, music by animation events and its on/off switch, the secret
// options, the exhibition extras (idle reset, key combos), the credits and the rate-app prompt's buttons. Only the
// objects and inspector fields that the code reaches on these paths.
using System;
using System.Globalization;
using UnityEngine;
using static Example.Build;

namespace Example
{
	public static partial class Scenes
	{
		static readonly bool extrasRegistered = RegisterMenuExtra(MenuExtras);

		/// <summary>Setting of an exhibition build: seconds without input in a mode after which ExhibitionReset starts
		/// the app over (unset: the store build, where the reset is off).</summary>
		public const string ExhibitionResetSetting = "GAME_EXHIBITION_RESET";

		/// <summary>The playlist of the MusicObserver: 0 the menu, 1 a mode, 2 the answer (right clip or wrong clip),
		/// then 3 the mode's music again.</summary>
		public const int MenuMusic = 0, ModeMusic = 1, AnswerMusic = 2;

		static void MenuExtras(Transform menu)
		{
			BootAssets();

			// The menu's intro: a logo shine whose first clip starts the menu music.
			GameObject intro = Obj("MenuIntro", menu, 0, 6, 0.1f);
			intro.AddComponent<MusicChangeByAnimationEvent>();
			AnimationClip shine = Clip("ShineIn", 0.5f, MusicEvent("ChangeToMusicNr", MenuMusic, 0.1f));
			Anim(intro, shine, Clip("ShineIdle", 2f));
			PlayAnimationAfter after = intro.AddComponent<PlayAnimationAfter>();
			after.animationOrder = new[] { shine, intro.GetComponent<Animation>().GetClip("ShineIdle") };
			after.speeds = new[] { 1f, 1f };
			after.allowInteractionAfterwards = false;	// the curtain (InitialSceneAnimation) releases the menu

			Obj("SecretOptions", menu).AddComponent<SecretOptions>();

			// Exhibition keys: R R R starts the app over, V V lowers the volume a step, P P switches printing.
			ButtonComboForAmaze combos = Obj("ButtonCombos").AddComponent<ButtonComboForAmaze>();
			combos.button1 = KeyCode.R;
			combos.button2 = KeyCode.V;
			combos.button3 = KeyCode.P;
			combos.buttonCombo = new[] {
				Combo(ButtonComboForAmaze.FunctionForCombo.Restart_Application, 0, 0, 0),
				Combo(ButtonComboForAmaze.FunctionForCombo.ChangeSound, 1, 1),
				Combo(ButtonComboForAmaze.FunctionForCombo.SwitchPrinting, 2, 2) };

			ExhibitionReset reset = Obj("ExhibitionReset").AddComponent<ExhibitionReset>();
			string idle = Environment.GetEnvironmentVariable(ExhibitionResetSetting);
			reset.active = !string.IsNullOrEmpty(idle);
			if (reset.active) reset.resetAfterNoInput = float.Parse(idle, CultureInfo.InvariantCulture);
			reset.dontResetBeforeSceneNr = 2;	// not in the menu, only in the modes
			reset.levelToLoadForReset = 0;	// it destroys every object, the boot's too: the app starts over

			Credits(menu);
		}

		/// <summary>What the objects of the boot scene (made by Scenes.cs) hold for these jobs and that the boot builder
		/// leaves empty: the MusicObserver's playlist and on/off textures, the rate-app prompt's buttons. Set once.</summary>
		static void BootAssets()
		{
			MusicObserver music = UnityEngine.Object.FindObjectOfType<MusicObserver>();
			if (music != null && music.musicOffOn.Length == 0)
			{
				music.musicOffOn = new[] { Blank("MusicOff"), Blank("MusicOn") };
				music.soundOffOn = new[] { Blank("SoundOff"), Blank("SoundOn") };
				MusicObserver.PlayMusicClass[] list = {
					Track(new AudioClip { name = "MenuTheme", length = 30f }, null, true),
					Track(new AudioClip { name = "ModeTheme", length = 30f }, null, true),
					Track(new AudioClip { name = "RightJingle", length = 1f }, new AudioClip { name = "WrongJingle", length = 1f }, false),
					Track(new AudioClip { name = "ModeTheme", length = 30f }, null, true) };
				list[AnswerMusic].playNextAfterwards = true;
				list[ModeMusic].fadeInTime = 0.5f;
				music.musicPlaylistTeam1 = new System.Collections.Generic.List<MusicObserver.PlayMusicClass>(list);
				music.musicPlaylistTeam2 = new System.Collections.Generic.List<MusicObserver.PlayMusicClass>(list);
			}

			RateAppStuff rate = UnityEngine.Object.FindObjectOfType<RateAppStuff>();
			if (rate != null && rate.rateAppScreen != null && rate.rateAppScreen.transform.Find("RateYes") == null)
			{
				GameObject p = rate.rateAppScreen;
				RateButton(p, "RateYes", Interact_ScriptThing.InteractScriptThing.rateAppYes, -2.5f);
				RateButton(p, "RateLater", Interact_ScriptThing.InteractScriptThing.rateAppLater, 0);
				RateButton(p, "RateNo", Interact_ScriptThing.InteractScriptThing.rateAppNo, 2.5f);
			}
		}

		static MusicObserver.PlayMusicClass Track(AudioClip clip, AudioClip wrong, bool loop)
		{
			return new MusicObserver.PlayMusicClass { clip = clip, wrongClip = wrong, loop = loop };
		}

		static AnimationEvent MusicEvent(string function, int track, float time)
		{
			AnimationEvent e = Event(function, time);
			e.intParameter = track;
			return e;
		}

		static ButtonComboForAmaze.ButtonComboClass Combo(ButtonComboForAmaze.FunctionForCombo f, params int[] keys)
		{
			return new ButtonComboForAmaze.ButtonComboClass { comboToFullfill = keys, timeToFullfill = 3f, functionToExecute = f };
		}

		/// <summary>A button of the rate-app prompt: its answer, then the prompt closes (OnlineData waits for that).</summary>
		static void RateButton(GameObject prompt, string name, Interact_ScriptThing.InteractScriptThing answer, float x)
		{
			InteractableElement b = Button(name, prompt.transform, x, -1.5f, 2f, 1f);
			Text(name + "Text", b.transform, 0, 0, name.Substring(4));
			Action<Interact_ScriptThing>(b, InteractableElement.HowWeDo.waitForEnd).buttonType = answer;
			Action<Interact_DisableGameObjects>(b).toDisable = new[] { prompt };
		}

		/// <summary>The credits: a button that opens a panel whose list scrolls with a dragged finger.</summary>
		static void Credits(Transform menu)
		{
			GameObject panel = Inactive(Obj("CreditsPanel", menu, 0, 0, -3));
			Renderer(panel);
			AnimationClip inClip = Clip("CreditsIn", 0.5f), outClip = Clip("CreditsOut", 0.5f);
			Animation anim = Anim(panel, inClip, outClip);
			GameObject list = Obj("CreditsList", panel.transform, 0, 0);
			string[] lines = { "Credits", "Idea and design", "Code", "Art", "Music", "Thanks for playing" };
			for (int i = 0; i < lines.Length; i++) Text("CreditsLine" + (i + 1), list.transform, 0, 5 - 2.5f * i, lines[i]);
			TextMesh version = Text("CreditsVersion", list.transform, 0, 5 - 2.5f * lines.Length, "");
			TextMesh code = Text("CreditsCode", list.transform, 0, 4 - 2.5f * lines.Length, "");
			Inactive(version.gameObject);
			Inactive(code.gameObject);
			Credits credits = panel.AddComponent<Credits>();
			credits.scrollableRootElement = list.transform;
			credits.minY = 0;
			credits.maxY = 12;
			credits.scrollSpeed = 4;
			credits.anim = anim;
			credits.outroClip = outClip;
			credits.outroPosToLerp = 0;
			credits.outroLerpTime = 0.3f;

			InteractableElement open = Button("Credits", menu, 0, -6.5f, 2.5f, 1f);
			Text("CreditsText", open.transform, 0, 0, "Credits", 905);
			Interact_ScriptThing openCredits = Action<Interact_ScriptThing>(open, InteractableElement.HowWeDo.waitForEnd);
			openCredits.buttonType = Interact_ScriptThing.InteractScriptThing.openCredits;
			openCredits.inputWrong = version.gameObject;
			openCredits.inputCorrect = code.gameObject;
			Interact_SwitchGameObject sw = Action<Interact_SwitchGameObject>(open);
			sw.toEnable = panel;
			sw.disableThis = false;
			sw.switchInteractionAllowed = true;
			Interact_Animation show = Action<Interact_Animation>(open, InteractableElement.HowWeDo.waitForEnd);
			show.anim = anim;
			show.clipToPlay = inClip;
			open.buttonInteractableOnlyOnce = false;

			InteractableElement close = Button("CloseCredits", panel.transform, 3.5f, 7f, 1.2f, 1f);
			Text("CloseCreditsText", close.transform, 0, 0, "X");
			Interact_Animation hide = Action<Interact_Animation>(close, InteractableElement.HowWeDo.waitForEnd);
			hide.anim = anim;
			hide.clipToPlay = outClip;
			Interact_DisableGameObjects off = Action<Interact_DisableGameObjects>(close);
			off.toDisable = new[] { panel };
			off.switchInteractionAllowed = true;
		}

		// ---------------- the mode scenes: music (Versus), pause ----------------
		/// <summary>Called by the Versus scene's builder with its mode (on the main camera).</summary>
		static void VersusExtras(TeamModi_Versus game)
		{
			// Music: the first curtain starts the mode's music, the answer's animation plays the right or the wrong clip.
			game.initialCurtainDown_AnimationOrders[0].animation.gameObject.AddComponent<MusicChangeByAnimationEvent>();
			game.initialCurtainDown_AnimationOrders[0].clipToPlay.AddEvent(MusicEvent("ChangeToMusicNr", ModeMusic, 0.1f));
			Animation result = game.correctIN_AnimationOrders[0].animation;
			result.gameObject.AddComponent<MusicChangeByAnimationEvent>();
			game.correctIN_AnimationOrders[0].clipToPlay.AddEvent(MusicEvent("ChangeToWrongRightMusicNr", AnswerMusic, 0.1f));
			game.wrongIN_AnimationOrders[0].clipToPlay.AddEvent(MusicEvent("ChangeToWrongRightMusicNr", AnswerMusic, 0.1f));
			PauseMenu();
		}

		/// <summary>The pause button of a mode scene (its mode on the main camera: the pause menu reads Camera.main.GetComponent&lt;Game&gt;()):
		/// a root of its own (tag Pause: the mode fades it), the pause menu under it.</summary>
		static void PauseMenu()
		{
			InteractableElement pause = Button("PauseButton", null, 3.8f, 7.3f, 1f, 1f);
			pause.gameObject.tag = "Pause";
			// It fades in with the scene, and its clip's event releases the input that the menu's load button locked.
			Anim(pause.gameObject, Clip("PauseIn", 0.3f, Event("AnimationEvent_AllowInteraction", 0.3f))).playAutomatically = true;
			pause.buttonStateSounds = new[] { new AudioClip { name = "Press", length = 0.1f }, new AudioClip { name = "Cancel", length = 0.1f }, new AudioClip { name = "Click", length = 0.2f } };
			Action<Interact_ScriptThing>(pause, InteractableElement.HowWeDo.waitForEnd).buttonType = Interact_ScriptThing.InteractScriptThing.openPause;
			GameObject menu = Inactive(Obj("PauseMenu", pause.transform, -3.8f, -7.3f, -4));
			Renderer(menu);
			Text("PauseText", menu.transform, 0, 3, "Pause");
			Interact_SwitchGameObject show = Action<Interact_SwitchGameObject>(pause);
			show.toEnable = menu;
			show.disableThis = false;
			show.switchInteractionAllowed = true;

			InteractableElement resume = Button("Resume", menu.transform, 0, 1, 3f, 1f);
			Text("ResumeText", resume.transform, 0, 0, "Resume");
			resume.buttonInteractableOnlyOnce = false;
			Action<Interact_ScriptThing>(resume, InteractableElement.HowWeDo.waitForEnd).buttonType = Interact_ScriptThing.InteractScriptThing.closePause;
			Interact_DisableGameObjects hide = Action<Interact_DisableGameObjects>(resume);
			hide.toDisable = new[] { menu };
			hide.switchInteractionAllowed = true;

			// Music on/off: its icon shows the MusicObserver's on or off texture.
			// (The icon before the text: changeAudio looks at the renderers in order, and a text's has no material here.)
			InteractableElement music = Button("Music", menu.transform, 0, -0.5f, 3f, 1f);
			MusicObserver observer = UnityEngine.Object.FindObjectOfType<MusicObserver>();
			if (observer != null && observer.musicOffOn.Length > 1) Renderer(Obj("MusicIcon", music.transform, 1.2f, 0), observer.musicOffOn[1]);
			Text("MusicText", music.transform, 0, 0, "Music");
			music.buttonInteractableOnlyOnce = false;
			Interact_ScriptThing audio = Action<Interact_ScriptThing>(music);
			audio.buttonType = Interact_ScriptThing.InteractScriptThing.changeAudio;
			audio.switchInteractionAllowed = true;

			InteractableElement exit = Button("Exit", menu.transform, 0, -2f, 3f, 1f);
			Text("ExitText", exit.transform, 0, 0, "Exit");
			Action<Interact_ScriptThing>(exit).buttonType = Interact_ScriptThing.InteractScriptThing.exitPause;
		}
	}
}
