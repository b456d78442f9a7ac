// The host's part of Unity for the online Coop mode with a friend: scene 11 with OnlineCoop (the friend's guess replayed on
// our photo, the three pictures to guess on the friend's photo, the webcam and the upload), the hub's coop rows
// (Interact_Online_Coop) and scene 12, the coop triumph / game over screen whose share screen offers the online revenge
// or ends and deletes the game; only the objects and inspector fields that OnlineCoop / Game / Interact_Online_Coop /
// TriumphScreen / ShareScreen reach.
using UnityEngine;
using static Example.Build;
using AOC = Game.AnimationOrderClass;
using IST = Interact_ScriptThing.InteractScriptThing;

namespace Example
{
	public static partial class Scenes
	{
		public const int CoopScene = 11;
		/// <summary>The coop's own triumph scene: an index above 9 is an online one for ShareScreen/exitPause (back to the hub).</summary>
		public const int CoopTriumphScene = 12;

		static readonly bool coopRegistered = RegisterScene(CoopScene, Coop) && RegisterScene(CoopTriumphScene, CoopTriumph);

		// ---------------- scene 9: a coop game's row in the hub (OnlineHub.coopChooseCoopGamePrefab) ----------------
		static GameObject CoopRowPrefab()
		{
			GameObject p = Engine.NewPrefab("CoopRow");
			Renderer(p);
			p.AddComponent<BoxCollider>().size = new Vector3(7f, 0.9f, 0.1f);
			InteractableElement ie = p.AddComponent<InteractableElement>();
			ie.buttonStateAnim = InteractableElement.DoOnButtonEnum.changeTextures;
			Interact_Online_Coop c = Action<Interact_Online_Coop>(ie);
			c.buttonName = Inactive(Text("CoopNick", p.transform, -1, 0.15f, "", 0).gameObject).GetComponent<TextMesh>();
			c.fbName = Inactive(Text("CoopFbName", p.transform, -1, -0.25f, "", 0).gameObject).GetComponent<TextMesh>();
			c.onlyNicknameAvailable = Inactive(Text("CoopOnlyNick", p.transform, -1, 0, "", 0).gameObject).GetComponent<TextMesh>();
			foreach (TextMesh tm in new[] { c.buttonName, c.fbName, c.onlyNicknameAvailable }) tm.gameObject.AddComponent<LocalizeThis>();
			c.currentRound = Text("CoopRound", p.transform, 1.5f, 0, "Round", 913, 1.5f);
			c.waitingText = Inactive(Text("CoopWaiting", p.transform, 3f, 0, "waiting", 0, 1f).gameObject);
			c.ourTurnText = Inactive(Text("CoopOurTurn", p.transform, 3f, 0, "your turn", 0, 1f).gameObject);
			c.newGameIndicator = Inactive(Text("CoopNew", p.transform, -3f, 0.3f, "new", 0, 1f).gameObject);
			c.stillWaitingWiggle = Anim(p, Clip("CoopWiggle", 0.3f));
			GameObject pic = Obj("CoopPic", p.transform, -3.2f, 0, -0.1f);
			p.AddComponent<SocialPicLoader>().friendSocialPic = Renderer(pic);
			return p;
		}

		// ---------------- scene 11: Coop ----------------
		static void Coop()
		{
			Camera cam;
			OnlineCoop game = OnlineMode<OnlineCoop>("Coop", out cam);
			game.triumphSceneNr = CoopTriumphScene;

			// The start page of a new game, then whose turn and the round.
			GameObject start = Obj("CoopStart", null, 0, 3);
			Anim(start, Clip("StartIn", 0.3f), Clip("StartOut", 0.3f));
			Text("CoopStartText", start.transform, 0, 0, "Coop", 925);
			game.loadingDataIN_AnimationOrders = Orders(start, "StartIn", true);
			game.loadingDataOUT_AnimationOrders = Orders(start, "StartOut");
			game.loadingDataOUT_AnimationOrders[0].disableAnimationRootGameObject = true;
			GameObject turn = Obj("CoopTurn", null, 0, 4.5f);
			Anim(turn, Clip("TurnIn", 0.3f), Clip("TurnOut", 0.3f));
			game.roundVizualisationLoka = Text("CoopRoundText", turn.transform, 0, 0, "Round", 913).GetComponent<LocalizeThis>();
			game.teamTurnIN_AnimationOrders = Orders(turn, "TurnIn");
			game.teamTurnOUT_AnimationOrders = Orders(turn, "TurnOut");

			// Where the player taps to go on (a touch that hits no button runs the next step).
			Text("Continue", null, 0, 7, "Next", 919);

			// The picture to imitate, the webcam (the friend's photo shows there while guessing), the lens, flash, timers.
			GameObject guide = Obj("Guide", null, 0, 1);
			Anim(guide, Clip("GuideIn", 0.3f), Clip("GuideOut", 0.3f));
			GameObject toMimic = Obj("PicToMimic", guide.transform);
			game.picToFaceItMr = Renderer(toMimic);
			Label(toMimic, "PicToMimicLabel");
			game.guideIN_AnimationOrders = Orders(guide, "GuideIn", true);
			game.guideOUT_AnimationOrders = Orders(guide, "GuideOut");

			Webcam(game, true);
			GameObject lens = Lens(game, "MimicOut");
			game.mimicIN_AnimationOrders = Orders(lens, "LensIn");
			game.mimicOUT_AnimationOrders = Orders(lens, "MimicOut");
			game.clickToPhoto_AnimationOrders = Order(TapToPhoto(), "TapPulse");
			Flash(game);
			Timers(game);

			// After the upload: tap to go back to the hub.
			GameObject goOn = Inactive(Obj("CoopUploaded", null, 0, -3.2f));
			Anim(goOn, Clip("CoopUploadedIn", 0.3f));
			Text("CoopUploadedText", goOn.transform, 0, 0, "Next", 919);
			game.continueAfterMimicUpload = goOn;

			// The three pictures to guess from (a root: hidden as a whole when the riddle goes out).
			GameObject loadingTriple = Obj("LoadingTriple", null, 0, -4);
			Anim(loadingTriple, Clip("LoadingTripleIn", 0.2f), Clip("LoadingTripleOut", 0.2f));
			game.loadingTripleIN_AnimationOrders = Orders(loadingTriple, "LoadingTripleIn");
			game.loadingTripleOUT_AnimationOrders = Orders(loadingTriple, "LoadingTripleOut");
			GameObject riddle = Inactive(Obj("Riddle", null, 0, -4));
			Anim(riddle, Clip("RiddleIn", 0.3f), Clip("RiddleOut", 0.2f));
			game.showRiddleIN_AnimationOrders = Orders(riddle, "RiddleIn");
			game.showRiddleOUT_AnimationOrders = Orders(riddle, "RiddleOut");
			game.picturesToChoose = new GameObject[3];
			for (int i = 0; i < 3; i++) game.picturesToChoose[i] = GuessPic(riddle.transform, "Pic" + (i + 1), -3f + 3f * i, cam);
			game.reenactmentObjectsToDisable = new[] { riddle };
			game.reenactmentObjectsToEnable = new GameObject[0];
			game.colorFlackers = new ColorFlacker[0];

			GameObject result = Obj("Result", null, 0, 5.5f);
			Anim(result, Clip("CorrectIn", 0.4f), Clip("WrongIn", 0.4f));
			game.correctIN_AnimationOrders = Orders(result, "CorrectIn");
			game.wrongIN_AnimationOrders = Orders(result, "WrongIn");
			game.endIN_AnimationOrders = new AOC[0];

			EmotionsAndReplay(game, cam, "CoopSummary");

			// Loading while our photo goes up or the game comes down. The download's is shown from the start: the mode
			// plays it out (and hides it) once the game is down, shown or not.
			foreach (string name in new[] { "Downloading", "Uploading" })
			{
				GameObject loading = Obj(name, null, 0, 0, -3.5f);
				if (name == "Uploading") loading.SetActive(false);
				Renderer(loading);
				Anim(loading, Clip("LoadingIn", 0.2f), Clip("LoadingOut", 0.2f));
				if (name == "Downloading") game.downloadingGameObject = loading; else game.uploadingGameObject = loading;
			}
		}

		// ---------------- scene 12: the coop's triumph / game over screen ----------------
		/// <summary>The triumph screen of scene 2; its share screen's revenge asks for (or starts) the online revenge and its
		/// menu button ends the game (deleted when the friend ended it) and goes back to the hub.</summary>
		static void CoopTriumph()
		{
			Triumph(2);
			ShareScreen ss = Object.FindObjectOfType<TriumphScreen>().shareScreen.GetComponent<ShareScreen>();
			ss.menuSceneToLoad = 9;
			ss.revengeSceneToLoad = CoopScene;
			CoopShareButton(ss, "Revenge", "CoopRevenge", IST.onlineRevenge);
			CoopShareButton(ss, "BackToMenu", "CoopEnd", IST.onlineNoRevengeBackToHub);

			// The level-up after a won game that reaches the next level cap (a touch goes on at each stage).
			TriumphScreen tri = Object.FindObjectOfType<TriumphScreen>();
			GameObject levelUp;
			tri.rewardHolder = LevelUpScreen(out levelUp);
			tri.levelUpIN_Animation = Order(levelUp, "LevelUpIn");
			tri.rewardNewPicIN_AnimationOrders = Orders(levelUp, "RewardPicIn");
			tri.rewardNewPicOUT_AnimationOrders = Orders(levelUp, "RewardPicOut");
			tri.rewardNewShareIN_AnimationOrders = Orders(levelUp, "RewardShareIn");
			tri.rewardNewShareOUT_AnimationOrders = Orders(levelUp, "RewardShareOut");
			tri.levelUpOUT_AnimationOrders = Orders(levelUp, "LevelUpOut");
			tri.levelUpOUT_AnimationOrders[0].disableAnimationRootGameObject = true;
		}

		static void CoopShareButton(ShareScreen ss, string was, string name, IST type)
		{
			Transform b = ss.transform.Find(was);
			b.name = name;
			b.GetComponent<Interact_ScriptThing>().buttonType = type;
		}
	}
}
