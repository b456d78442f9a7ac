// The host's part of Unity: the Versus scene (4), its two-player co-op variant (7) and the triumph scenes (2, 3 on a
// draw), with only the objects and inspector fields that TeamModi_Versus / Game / SessionClass / GuessPics /
// TriumphScreen reach on the Versus job's path.
using System;
using System.Collections.Generic;
using UnityEngine;
using static Example.Build;
using AOC = Game.AnimationOrderClass;

namespace Example
{
	public static partial class Scenes
	{
		/// <summary>The co-op variant is its own scene: the mode reads isTwoPlayer, an inspector field.</summary>
		public const int VersusCoopScene = 7;

		static readonly bool versusRegistered = RegisterScene(4, () => Versus(false)) && RegisterScene(VersusCoopScene, () => Versus(true))
			&& RegisterScene(2, () => Triumph(2)) && RegisterScene(3, () => Triumph(3))
			&& RegisterMenuExtra(VersusCoopButton);

		/// <summary>The menu's co-op button beside Versus: it loads the co-op variant's scene.</summary>
		static void VersusCoopButton(Transform menu)
		{
			InteractableElement b = Button("VersusCoop", menu, 3.3f, 3f, 2.2f, 1.2f);
			Text("VersusCoopText", b.transform, 0, 0, "Coop", 925, 2.2f);
			Action<Interact_LoadLevel>(b).loadSceneNr = VersusCoopScene;
		}

		// ---------------- scene 4 (7: co-op): Versus ----------------
		static void Versus(bool twoPlayer)
		{
			Camera cam = MainCamera();
			TextRenderer();

			GameObject root = cam.gameObject;	// the mode runs on the main camera: the pause menu reads Camera.main.GetComponent<Game>()
			root.AddComponent<AudioListener>();
			TeamModi_Versus game = root.AddComponent<TeamModi_Versus>();
			game.isTwoPlayer = twoPlayer;
			game.rounds = 2;
			Session(root.transform, "SessionEasyStart", 70, new[] {
				Round(new[] { CategoryClass.Difficulty.easy }),
				Round(new[] { CategoryClass.Difficulty.easy, CategoryClass.Difficulty.medium }),
				Round(new[] { CategoryClass.Difficulty.medium, CategoryClass.Difficulty.hard }) });
			Session(root.transform, "SessionThemes", 30, new[] {
				Round(null, new[] { CategoryClass.ThemeEnum.standard, CategoryClass.ThemeEnum.particular }),
				Round(null, null, new[] { CategoryClass.ChanceModifier.normal }, new[] { CategoryClass.TriplePack.release }) });

			// The stage: curtain, team building, whose turn, look away/again, result, end. Each a root of its own.
			GameObject curtain = Obj("Curtain", null, 0, 0, -2);
			Renderer(curtain);
			Anim(curtain, Clip("CurtainDown", 0.5f), Clip("RoundCurtainIn", 0.4f), Clip("RoundCurtainOut", 0.4f));
			game.initialCurtainDown_AnimationOrders = Orders(curtain, "CurtainDown");
			game.guessedEndCurtainIN_AnimationOrders = Orders(curtain, "RoundCurtainIn");
			game.guessedEndCurtainOUT_AnimationOrders = Orders(curtain, "RoundCurtainOut");

			GameObject teams = Obj("Teams", null, 0, 4);
			Anim(teams, Clip("TeamsIn", 0.5f), Clip("TeamsOut", 0.3f), Clip("TurnIn", 0.3f), Clip("TurnReady", 0.3f));
			LocalizeThis teamText = Text("TeamText", teams.transform, 0, 0, "Team Red", 910).GetComponent<LocalizeThis>();
			game.textTeamRed = new[] { teamText };
			game.textTeamBlue = new[] { LocaFile(911) };
			game.buildTeamIN_AnimationOrders = Orders(teams, "TeamsIn", true);
			game.buildTeamOUT_AnimationOrders = Orders(teams, "TeamsOut");
			game.teamsTurn_AnimationOrders = new[] { Order(teams, "TurnIn"), Order(teams, "TurnReady") };

			GameObject look = Obj("LookAway", null, 0, 2);
			Anim(look, Clip("LookAwayIn", 0.3f), Clip("LookAwayReady", 0.3f), Clip("LookAwayOut", 0.3f), Clip("LookAgainIn", 0.3f), Clip("LookAgainOut", 0.3f));
			game.teamsLookAwayIN_AnimationOrders = new[] { Order(look, "LookAwayIn"), Order(look, "LookAwayReady", true) };
			game.teamsLookAwayOUT_AnimationOrders = Orders(look, "LookAwayOut");
			game.teamLookAgainIN_AnimationOrders = Orders(look, "LookAgainIn", true);
			game.teamLookAgainOUT_AnimationOrders = Orders(look, "LookAgainOut");

			// Where the players tap to go on (a touch that hits no button runs the next step).
			Text("Continue", null, 0, 7, "Next", 919);

			// The picture to imitate.
			GameObject guide = Obj("Guide", null, 0, 1);
			Anim(guide, Clip("GuideIn", 0.3f), Clip("GuideOut", 0.3f));
			GameObject toMimic = Obj("PicToMimic", guide.transform);
			game.picToFaceItMr = Renderer(toMimic);
			Label(toMimic, "PicToMimicLabel");
			game.guideIN_AnimationOrders = Orders(guide, "GuideIn", true);
			game.guideOUT_AnimationOrders = Orders(guide, "GuideOut");

			// The webcam, the lens, the flash and the timers.
			Webcam(game, false);
			game.mimicIN_AnimationOrders = Orders(Lens(game, null), "LensIn");
			game.clickToPhoto_AnimationOrders = Order(TapToPhoto(), "TapPulse");
			Flash(game);
			Timers(game);

			// The three pictures to guess from, siblings under one parent; shown by their animation, hidden after each round.
			GameObject riddle = Inactive(Obj("Riddle", null, 0, -4));
			Anim(riddle, Clip("RiddleIn", 0.3f));
			game.showRiddleIN_AnimationOrders = Orders(riddle, "RiddleIn");
			game.picturesToChoose = new GameObject[3];
			for (int i = 0; i < 3; i++) game.picturesToChoose[i] = GuessPic(riddle.transform, "Pic" + (i + 1), -3f + 3f * i, cam);

			// Result and score: the score panel is two parents above the red score text.
			GameObject result = Obj("Result", null, 0, 3);
			Anim(result, Clip("CorrectIn", 0.6f), Clip("WrongIn", 0.6f), Clip("EndIn", 0.5f));
			game.correctIN_AnimationOrders = Orders(result, "CorrectIn");
			game.wrongIN_AnimationOrders = Orders(result, "WrongIn");
			game.endIN_AnimationOrders = Orders(result, "EndIn");
			GameObject scorePanel = Obj("ScorePanel", null, 0, 5.5f);
			Anim(scorePanel, Clip("ScoreRedRight", 0.6f), Clip("ScoreBlueRight", 0.6f), Clip("ScoreRedWrong", 0.6f), Clip("ScoreBlueWrong", 0.6f));
			GameObject scores = Obj("Scores", scorePanel.transform);
			game.scoreTeamRed = Text("ScoreRed", scores.transform, -2, 0, "0");
			game.scoreTeamBlue = Text("ScoreBlue", scores.transform, 2, 0, twoPlayer ? "" : "0");
			game.showScoreRight_AnimationOrders = new[] { Order(scorePanel, "ScoreRedRight", true), Order(scorePanel, "ScoreBlueRight", true) };
			game.showScoreWrong_AnimationOrders = new[] { Order(scorePanel, "ScoreRedWrong", true), Order(scorePanel, "ScoreBlueWrong", true) };
			game.reenactmentObjectsToDisable = new[] { riddle };
			game.reenactmentObjectsToEnable = new GameObject[0];
			game.colorFlackers = new ColorFlacker[0];

			TriumphCurtain(game);
			VersusExtras(game);	// the pause button and menu, music by animation events (Scenes.Extras.cs)
		}

		static SessionClass Session(Transform parent, string name, uint probability, SessionClass.Session[] rounds)
		{
			SessionClass s = Obj(name, parent).AddComponent<SessionClass>();
			s.sessionName = name;
			s.probability = probability;
			s.allRounds = rounds;
			return s;
		}

		/// <summary>One round's rules; an empty list means no restriction on that criterion.</summary>
		static SessionClass.Session Round(CategoryClass.Difficulty[] difficulties, CategoryClass.ThemeEnum[] themes = null,
			CategoryClass.ChanceModifier[] chances = null, CategoryClass.TriplePack[] packs = null)
		{
			return new SessionClass.Session
			{
				possibleDifficultiesThisRound = difficulties ?? new CategoryClass.Difficulty[0],
				themesAllowed = themes ?? new CategoryClass.ThemeEnum[0],
				possibleChances = chances ?? new CategoryClass.ChanceModifier[0],
				chooseOnlyFromThisUpdates = packs ?? new CategoryClass.TriplePack[0]
			};
		}

		static AOC Order(GameObject animated, string clip, bool canInteractAgain = false)
		{
			return new AOC { animation = animated.GetComponent<Animation>(), clipToPlay = animated.GetComponent<Animation>().GetClip(clip), canInteractAgain = canInteractAgain };
		}
		static AOC[] Orders(GameObject animated, string clip, bool canInteractAgain = false) { return new[] { Order(animated, clip, canInteractAgain) }; }

		/// <summary>The curtain that goes over to the triumph screen, or back from the pause menu's exit (kept through the load).</summary>
		static void TriumphCurtain(Game game)
		{
			GameObject change = Inactive(Obj("TriumphCurtain", null, 0, 0, -4));
			Renderer(change);
			Anim(change, Clip("curtain_in", 0.4f), Clip("curtain_out", 0.4f));
			game.triumphChangeCurtain = change;
		}

		/// <summary>An inspector entry of Localisation.LocalisationFilesNeeded (its constructor is private).</summary>
		static Localisation.LocalisationFilesNeeded LocaFile(uint id)
		{
			Localisation.LocalisationFilesNeeded f = (Localisation.LocalisationFilesNeeded)Activator.CreateInstance(typeof(Localisation.LocalisationFilesNeeded), true);
			f.id = id;
			return f;
		}

		static GameObject Aperture(Transform parent, string name)
		{
			GameObject a = Obj(name, parent);
			Renderer(a);
			Anim(a, Clip(name + "Open", 0.3f));
			return a;
		}

		/// <summary>The webcam quad (four vertices for the UV rotations) and its material; a labelled one names the photo it shows.</summary>
		static void Webcam(Game game, bool labelled)
		{
			GameObject webcam = Obj("Webcam", null, 0, 1);
			webcam.AddComponent<MeshFilter>().mesh = new Mesh { name = "Quad", vertices = new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, 0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0) } };
			game.webcamMeshRenderer = Renderer(webcam);
			if (labelled) Label(webcam, "WebcamLabel");
			game.webcamMaterial = new Material(Shader.Find("Unlit/Texture")) { name = "WebcamMat" };
			game.inviScripts = new MakeInvisible[0];
		}

		/// <summary>The lens: two apertures under one root that FirstLenseReady hides and the mimic animation shows again;
		/// its clips are LensIn and, where the mode plays one, <c>outClip</c>.</summary>
		static GameObject Lens(Game game, string outClip)
		{
			GameObject lens = Obj("Lens", null, 0, 1, -1);
			if (outClip == null) Anim(lens, Clip("LensIn", 0.2f));
			else Anim(lens, Clip("LensIn", 0.2f), Clip(outClip, 0.2f));
			game.firstAperture = Aperture(lens.transform, "FirstAperture");
			game.secondAperture = Aperture(lens.transform, "SecondAperture");
			return lens;
		}

		/// <summary>The "tap" that pulses while the mode waits for the photo (its clip is TapPulse).</summary>
		static GameObject TapToPhoto()
		{
			GameObject tapToPhoto = Inactive(Obj("TapToPhoto", null, 0, -5.5f));
			Text("TapToPhotoText", tapToPhoto.transform, 0, 0, "Tap");
			Anim(tapToPhoto, Clip("TapPulse", 0.5f));
			return tapToPhoto;
		}

		/// <summary>The flash (off until a photo is taken) and the sounds of a photo.</summary>
		static void Flash(Game game)
		{
			GameObject flash = Obj("Flash", null, 0, 0, -3);
			game.blitzMr = Renderer(flash);
			game.blitzMr.enabled = false;
			game.flashSound = new AudioClip { name = "Flash", length = 0.3f };
			game.turnAroundSound = new AudioClip { name = "TurnAround", length = 0.3f };
		}

		/// <summary>The three countdown timers over the webcam, each with its fill.</summary>
		static GameObject[] Timers(Game game)
		{
			GameObject[] timers = new GameObject[3];
			game.timerObjects = new Transform[3];
			game.timerFillObjects = new GameObject[3];
			for (int i = 0; i < 3; i++)
			{
				GameObject t = timers[i] = Obj("Timer" + (i + 1), null, -1.5f + 1.5f * i, 5);
				game.timerObjects[i] = t.transform;
				game.timerFillObjects[i] = Inactive(Obj("TimerFill" + (i + 1), t.transform));
			}
			return timers;
		}

		static GameObject GuessPic(Transform parent, string name, float x, Camera cam)
		{
			GameObject g = Obj(name, parent, x, 0);
			Renderer(g);
			g.AddComponent<BoxCollider>().size = new Vector3(2.5f, 2.5f, 0.1f);
			Label(g, name + "Label");
			GuessPics gp = g.AddComponent<GuessPics>();
			gp.camForCast = cam;
			gp.choosenClip = Clip("Chosen", 0.2f);
			gp.winThisPic = Clip("Win", 0.2f);
			gp.winThisPicIdle = Clip("WinIdle", 0.2f);
			gp.winThisNotPicked = Clip("WinNotPicked", 0.2f);
			gp.looseThisPic = Clip("Lose", 0.2f);
			gp.looseThisPicIdle = Clip("LoseIdle", 0.2f);
			gp.looseRightPic = Clip("LoseRight", 0.2f);
			gp.looseRightPicIdle = Clip("LoseRightIdle", 0.2f);
			gp.looseNotPicked = Clip("LoseNotPicked", 0.2f);
			Anim(g, gp.choosenClip, gp.winThisPic, gp.winThisPicIdle, gp.winThisNotPicked, gp.looseThisPic, gp.looseThisPicIdle, gp.looseRightPic, gp.looseRightPicIdle, gp.looseNotPicked);
			return g;
		}

		/// <summary>Renders text pictures (PicClass.isText); it belongs to the boot scene and survives loads, so it is made once.</summary>
		static void TextRenderer()
		{
			if (UnityEngine.Object.FindObjectOfType<TextToRenderTexture>() != null) return;
			GameObject g = Obj("TextToRenderTexture", null, 100, 0);
			TextToRenderTexture ttr = g.AddComponent<TextToRenderTexture>();
			GameObject c = Inactive(Obj("TextCamera", g.transform, 0, 0, -10));
			ttr.cam = c.AddComponent<Camera>();
			ttr.textMeshFile = LocaFile(0);
			Text("RenderedText", g.transform, 0, 0, "", 0, 4f);
		}

		// ---------------- scenes 2 and 3: the triumph screen (3: after a draw) and the game over screen ----------------
		static void Triumph(int index)
		{
			MainCamera().gameObject.AddComponent<AudioListener>();	// the share screen's revenge switches it off
			GameObject root = Obj(index == 3 ? "DrawScreen" : "TriumphScreen");
			TriumphScreen tri = root.AddComponent<TriumphScreen>();

			GameObject triumph = Inactive(Obj("Triumph", root.transform));
			tri.triumphObject = triumph;
			LocalizeThis winnerText = Text("WinnerTeam", triumph.transform, 0, 6, "Team Red", index == 3 ? 915u : 910u).GetComponent<LocalizeThis>();
			tri.textTeamRed = new[] { winnerText };
			tri.textTeamBlue = new[] { LocaFile(index == 3 ? 915u : 911u) };
			tri.winnerTextsObject = winnerText.gameObject;
			Text("WinnerWord", triumph.transform, 0, 5, "Winner", index == 3 ? 915u : 914u);
			tri.scoreText = Text("Score", triumph.transform, 0, 4, "");
			tri.picWinner = TriumphPic(triumph.transform, "PicWinner", -2, true);
			tri.picLooser = TriumphPic(triumph.transform, "PicLooser", 2, false);
			tri.anim = new[] { tri.picWinner.GetComponent<Animation>(), tri.picLooser.GetComponent<Animation>() };

			GameObject over = Inactive(Obj("GameOver", root.transform));
			tri.gameOverObject = over;
			Text("GameOverText", over.transform, 0, 6, "Game Over", 916);
			tri.scoreTwoPlayer = Text("ScoreTwoPlayer", over.transform, 0, 4, "");
			tri.picGameOver = Renderer(Obj("PicGameOver", over.transform, 0, 0));

			tri.allMeshRenderer = new MeshRenderer[0];
			tri.stopThoseForTriumph = new Animation[0];
			// The share screen opens on a tap here (Scenes.Share.cs); TriumphScreen reads whether it is shown.
			ShareScreenFor(tri);
		}

		static MeshRenderer TriumphPic(Transform parent, string name, float x, bool winner)
		{
			GameObject g = Obj(name, parent, x, 0);
			MeshRenderer mr = Renderer(g);
			TriumphPictures tp = g.AddComponent<TriumphPictures>();
			tp.isWinner = winner;
			tp.visualizePicChange = Renderer(Obj(name + "Cover", g.transform, 0, 0, -0.1f));
			AnimationClip show = Clip(name + "Show", 2f, Event("ChangePic", 1f));
			show.wrapMode = WrapMode.Loop;
			Anim(g, show);
			return mr;
		}

		// ---------------- what the players see ----------------
		/// <summary>Nothing is drawn here, so a text under a picture names the picture that its renderer shows
		/// ("picture 3": the same number is the same picture; a picture read from the art, "picture #3C1980", is named by
		/// its colour, the same on every phone), for `show` and the player at the keyboard.</summary>
		static void Label(GameObject picture, string name) { Text(name, picture.transform, 0, -1.5f, "").gameObject.AddComponent<PictureLabel>(); }

		public class PictureLabel : MonoBehaviour
		{
			static readonly Dictionary<Texture, int> numbers = new Dictionary<Texture, int>(ReferenceEqualityComparer.Instance);
			void LateUpdate()
			{
				MeshRenderer mr = transform.parent.GetComponent<MeshRenderer>();	// the gallery destroys a page's renderers first
				Material m = mr != null ? mr.sharedMaterial : null;
				Texture t = m != null ? m.mainTexture : null;
				int n = 0;
				if (t != null && !numbers.TryGetValue(t, out n)) numbers[t] = n = numbers.Count + 1;
				Texture2D art = t as Texture2D;
				Color32 c = art != null && art.width == 16 && art.height == 16 ? art.GetPixel(8, 8) : new Color32();
				GetComponent<TextMesh>().text = t == null ? "" : c.a == 255 ? string.Format("picture #{0:X2}{1:X2}{2:X2}", c.r, c.g, c.b) : "picture " + n;
			}
		}
	}
}
