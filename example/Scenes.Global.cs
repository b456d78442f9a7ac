// The host's part of Unity for the online Global mode: scene 10 with OnlineModi (the webcam, the picture to imitate, the
// three pictures to guess from, the emotion and report buttons, the replay of a stranger's guess, the share screen, the
// loading overlay) and the hub's global button's curtain and wiggle; only the objects and inspector fields that
// OnlineModi / Game / Interact_Emotion / Interact_ScriptThing reach.
using UnityEngine;
using static Example.Build;
using AOC = Game.AnimationOrderClass;
using IST = Interact_ScriptThing.InteractScriptThing;

namespace Example
{
	public static partial class Scenes
	{
		public const int GlobalScene = 10;

		static readonly bool globalRegistered = RegisterScene(GlobalScene, Global) && InputAfterGame();

		/// <summary>The project's Script Execution Order: the input manager runs after the game's scripts. Game.Interact
		/// asks whether a touch hit a button that is still interactable, which only holds before the input manager
		/// presses that button (and locks all input) in the same frame; else a press of a button in the mode (the
		/// emotions) also runs the mode's next step.</summary>
		static bool InputAfterGame() { Engine.ExecutionOrder["InputManagerScript"] = 100; return true; }

		/// <summary>The hub's global button (Interact_Online_GlobalMode): the curtain it closes before scene 10 loads and the
		/// wiggle while our picture waits for a guess. Called by the hub's builder.</summary>
		static void GlobalButton(InteractableElement global)
		{
			Interact_Online_GlobalMode g = global.GetComponent<Interact_Online_GlobalMode>();
			GameObject curtain = Inactive(Obj("GlobalCurtain", null, 0, 0, -3));
			Renderer(curtain);
			g.startGameCloseCurtainClip = Clip("GlobalCurtainIn", 0.3f);
			g.startGameCloseCurtain = Anim(curtain, g.startGameCloseCurtainClip);
			g.stillWaitingWiggle = Anim(global.gameObject, Clip("GlobalWiggle", 0.3f));
			g.stateUpdatedAnim = g.stillWaitingWiggle;
			global.buttonInteractableOnlyOnce = false;
			g.switchInteractionAllowed = true;
		}

		/// <summary>The start of the online modes' scenes: the mode on the camera (kept through the load back to the hub; its
		/// AudioListener is switched off on the way), the text renderer, the session and the curtain (a root: it is kept
		/// through the load back to the hub): [0] closes, [1] opens; the triumph curtain and the pause menu. The ask-for-push popup (the hub's builder makes it)
		/// comes up after the photo: its press must not also run the mode's next step.</summary>
		static T OnlineMode<T>(string name, out Camera cam) where T : Game
		{
			cam = MainCamera();
			TextRenderer();
			OnlineData od = Object.FindObjectOfType<OnlineData>();
			if (od.aksForPushPopup != null)
				foreach (InteractableElement ie in od.aksForPushPopup.GetComponentsInChildren<InteractableElement>(true)) ie.allowUserToContinueIngame = false;

			GameObject root = cam.gameObject;
			root.AddComponent<AudioListener>();
			T game = root.AddComponent<T>();
			Session(root.transform, "Session" + name, 100, new[] {
				Round(new[] { CategoryClass.Difficulty.easy, CategoryClass.Difficulty.medium }),
				Round(new[] { CategoryClass.Difficulty.medium, CategoryClass.Difficulty.hard }) });
			GameObject curtain = Obj(name + "ModeCurtain", null, 0, 0, -2);
			Renderer(curtain);
			Anim(curtain, Clip("CurtainClose", 0.3f), Clip("CurtainOpen", 0.3f));
			game.initialCurtainDown_AnimationOrders = new[] { Order(curtain, "CurtainClose"), Order(curtain, "CurtainOpen") };
			TriumphCurtain(game);
			PauseMenu();
			return game;
		}

		// ---------------- scene 10: Global ----------------
		static void Global()
		{
			Camera cam;
			OnlineModi game = OnlineMode<OnlineModi>("Global", out cam);
			GameObject root = cam.gameObject;

			// The start page: its out-clip hides it (the mode reads whether its root is still active).
			GameObject start = Obj("GlobalStart", null, 0, 3);
			Anim(start, Clip("StartIn", 0.3f), Clip("StartOut", 0.3f));
			Text("GlobalStartText", start.transform, 0, 0, "Global", 924);
			game.loadingDataIN_AnimationOrders = Orders(start, "StartIn", true);
			game.loadingDataOUT_AnimationOrders = Orders(start, "StartOut");
			game.loadingDataOUT_AnimationOrders[0].disableAnimationRootGameObject = true;

			// Where the player taps to go on (a touch that hits no button runs the next step).
			Text("Continue", null, 0, 7, "Next", 919);

			// The picture to imitate, the webcam, the lens, the flash and the timers, as in Versus.
			GameObject guide = Obj("Guide", null, 0, 1);
			Anim(guide, Clip("GuideIn", 0.3f), Clip("GuideOut", 0.3f));
			GameObject toMimic = Obj("PicToMimic", guide.transform);
			game.picToFaceItMr = Renderer(toMimic);
			Label(toMimic, "PicToMimicLabel");
			game.guideIN_AnimationOrders = Orders(guide, "GuideIn", true);
			game.guideOUT_AnimationOrders = Orders(guide, "GuideOut");

			Webcam(game, true);	// the stranger's photo shows here while guessing
			GameObject lens = Lens(game, "MimicOut");
			game.mimicIN_AnimationOrders = Orders(lens, "LensIn");
			game.mimicOUT_AnimationOrders = Orders(lens, "MimicOut");
			game.clickToPhoto_AnimationOrders = Order(TapToPhoto(), "TapPulse");
			Flash(game);
			Timers(game);

			// Keep the photo or take it again (OkOrRetake waits for one of them).
			GameObject okOrRetake = Inactive(Obj("OkOrRetake", null, 0, -5));
			Anim(okOrRetake, Clip("OkOrRetakeIn", 0.3f), Clip("OkOrRetakeOut", 0.3f));
			game.okOrRetakeObjectsIN_AnimationOrders = Orders(okOrRetake, "OkOrRetakeIn");
			game.okOrRetakeObjectsOUT_AnimationOrders = Orders(okOrRetake, "OkOrRetakeOut");
			game.okOrRetakeObjectsOUT_AnimationOrders[0].disableAnimationRootGameObject = true;
			CallButton("KeepPhoto", okOrRetake.transform, 2f, "OK", root, "ContinueAfterMadePicture");
			CallButton("Retake", okOrRetake.transform, -2f, "Retake", root, "RetakePicture");

			// Loading a stranger's triple, then the three pictures to guess from.
			GameObject loadingTriple = Obj("LoadingTriple", null, 0, -4);
			Anim(loadingTriple, Clip("LoadingTripleIn", 0.2f), Clip("LoadingTripleOut", 0.2f));
			game.loadingTripleIN_AnimationOrders = Orders(loadingTriple, "LoadingTripleIn");
			game.loadingTripleOUT_AnimationOrders = Orders(loadingTriple, "LoadingTripleOut");
			GameObject riddle = Inactive(Obj("Riddle", null, 0, -4));
			Anim(riddle, Clip("RiddleIn", 0.3f));
			game.showRiddleIN_AnimationOrders = Orders(riddle, "RiddleIn");
			game.picturesToChoose = new GameObject[3];
			for (int i = 0; i < 3; i++) game.picturesToChoose[i] = GuessPic(riddle.transform, "Pic" + (i + 1), -3f + 3f * i, cam);
			game.reenactmentObjectsToDisable = new[] { riddle };
			game.reenactmentObjectsToEnable = new GameObject[0];
			game.colorFlackers = new ColorFlacker[0];

			GameObject result = Obj("Result", null, 0, 5.5f);
			Anim(result, Clip("CorrectIn", 0.4f), Clip("CorrectOut", 0.2f), Clip("WrongIn", 0.4f), Clip("WrongOut", 0.2f));
			game.correctIN_AnimationOrders = Orders(result, "CorrectIn");
			game.correctOUT_AnimationOrders = Orders(result, "CorrectOut");
			game.wrongIN_AnimationOrders = Orders(result, "WrongIn");
			game.wrongOUT_AnimationOrders = Orders(result, "WrongOut");
			game.endIN_AnimationOrders = new AOC[0];

			// Report the stranger's photo: a popup with yes and no.
			InteractableElement reportButton = Button("Report", null, -3.5f, 7f, 1.5f, 1f);	// top left: the pause button is top right
			Text("ReportText", reportButton.transform, 0, 0, "Report");
			game.reportButton = reportButton.gameObject;
			GameObject reportPopup = Inactive(Obj("ReportPopup", null, 0, 0, -4));
			Renderer(reportPopup);
			reportPopup.AddComponent<ClipPose>();	// the out clip's end takes the popup away
			AnimationClip reportIn = Clip("ReportIn", 0.3f), reportOut = Clip("ReportOut", 0.3f, Event("Deactivate", 0.3f));
			Animation reportAnim = Anim(reportPopup, reportIn, reportOut);
			Text("ReportQuestion", reportPopup.transform, 0, 3.5f, "Report this photo?");
			Interact_ScriptThing ask = Action<Interact_ScriptThing>(reportButton);
			ask.buttonType = IST.globalReport;
			ask.popupAnimation = reportAnim;
			ask.playThisPopupClip = reportIn;
			ask.switchInteractionAllowed = true;
			reportButton.buttonInteractableOnlyOnce = false;
			// Yes and No run their actions on an object outside the popup: No's goes on after the out clip took the popup
			// (and its coroutines) away.
			GameObject reportActions = Obj("ReportActions");
			foreach (bool yes in new[] { true, false })
			{
				InteractableElement b = Button(yes ? "ReportYes" : "ReportNo", reportPopup.transform, yes ? -1.5f : 1.5f, 2f, 2f, 1f);
				Text(b.name + "Text", b.transform, 0, 0, yes ? "Yes" : "No");
				b.buttonInteractableOnlyOnce = false;
				Interact_ScriptThing s = reportActions.AddComponent<Interact_ScriptThing>();
				b.doAllThis = new[] { new InteractableElement.InteractionBehaviour { doThis = s, doSo = InteractableElement.HowWeDo.justRun } };
				s.buttonType = yes ? IST.globalReportYes : IST.globalReportNo;
				s.popupAnimation = reportAnim;
				s.playThisPopupClip = reportOut;
				b.allowUserToContinueIngame = false;	// the mode goes on by itself after the report
			}

			EmotionsAndReplay(game, cam, "GlobalSummary");

			// Loading while a photo goes up or comes down.
			GameObject downloading = Inactive(Obj("Downloading", null, 0, 0, -3.5f));
			Renderer(downloading);
			Anim(downloading, Clip("LoadingIn", 0.2f), Clip("LoadingOut", 0.2f));
			game.downloadingGameObject = downloading;

			// The level-up after a right guess that reaches the next level cap (a touch goes on at each stage).
			GameObject levelUp;
			game.rewardHolder = LevelUpScreen(out levelUp);
			game.levelUpIN_AnimationOrders = Orders(levelUp, "LevelUpIn", true);	// the riddle closes meanwhile (input off): a touch goes on
			game.rewardNewPicIN_AnimationOrders = Orders(levelUp, "RewardPicIn", true);
			game.rewardNewPicOUT_AnimationOrders = Orders(levelUp, "RewardPicOut");
			game.rewardNewShareIN_AnimationOrders = Orders(levelUp, "RewardShareIn", true);
			game.rewardNewShareOUT_AnimationOrders = Orders(levelUp, "RewardShareOut");
			game.levelUpOUT_AnimationOrders = Orders(levelUp, "LevelUpOut");
			game.levelUpOUT_AnimationOrders[0].disableAnimationRootGameObject = true;

			GlobalShareScreen(game);
		}

		/// <summary>The level-up screen (Game.DoLevelUpViz, TriumphScreen's coop level-up): a root with our avatar (its
		/// SocialPicLoader), "AvatarPic" and "innerCircle" beside the reward picture; its clips: LevelUpIn (the default),
		/// LevelUpOut, RewardPicIn/Out, RewardShareIn/Out. Returns the reward picture's renderer.</summary>
		static MeshRenderer LevelUpScreen(out GameObject levelUp)
		{
			levelUp = Inactive(Obj("LevelUp", null, 0, 0, -4.5f));
			Renderer(levelUp);
			Anim(levelUp, Clip("LevelUpIn", 0.6f), Clip("LevelUpOut", 0.3f), Clip("RewardPicIn", 0.3f), Clip("RewardPicOut", 0.3f),
				Clip("RewardShareIn", 0.3f), Clip("RewardShareOut", 0.3f));
			Text("LevelUpText", levelUp.transform, 0, 4, "Level up");
			levelUp.AddComponent<SocialPicLoader>().friendSocialPic = Renderer(Obj("AvatarPic", levelUp.transform, 0, 1.5f));
			Renderer(Obj("innerCircle", levelUp.transform, 0, 1.5f, 0.1f));
			GameObject reward = Obj("RewardHolder", levelUp.transform, 0, -2);
			Label(reward, "RewardLabel");
			return Renderer(reward);
		}

		/// <summary>The online modes' emotions (sent after a guess: open, then pick one; the four received ones) and the
		/// replay of the other player's guess on our photo (its root hidden again when the next round starts).</summary>
		static void EmotionsAndReplay(Game game, Camera cam, string summaryName)
		{
			GameObject send = Inactive(Obj("SendEmotion", null, 0, -1.5f, -1));
			Anim(send, Clip("SendEmotionIncoming", 0.2f), Clip("SendEmotionOutgoing", 0.2f), Clip("SendEmotionIncomingOpen1", 0.2f),
				Clip("SendEmotionIncomingOpen2", 0.2f), Clip("SendEmotionOutgoingCloseAll", 0.2f));
			EmotionButton(send.transform, "OpenEmotions", -3f, Interact_Emotion.EmotionType.openAll, 0);
			for (int i = 0; i < 3; i++) EmotionButton(send.transform, "Emotion" + (i + 1), -1f + 1.5f * i, Interact_Emotion.EmotionType.chooseThis, i + 1);
			game.sendEmotionPrefab = send;
			game.receiveEmitionPrefab = new GameObject[4];
			for (int i = 0; i < 4; i++)
			{
				GameObject e = Engine.NewPrefab("ReceivedEmotion" + i);
				Renderer(e);
				Anim(e, Clip("ShowEmotionIncoming", 0.2f), Clip("ShowEmotionOutgoing", 0.2f));
				Text("ReceivedEmotionText", e.transform, 0, 0, "emotion " + i);
				game.receiveEmitionPrefab[i] = e;
			}

			GameObject summary = Inactive(Obj(summaryName, null, 0, 0));
			Anim(summary, Clip("CorrectTo1", 0.2f), Clip("CorrectTo2", 0.2f), Clip("CorrectTo3", 0.2f), Clip("HandTo1", 0.2f), Clip("HandTo2", 0.2f),
				Clip("HandTo3", 0.2f), Clip("ResultRight", 0.3f), Clip("ResultWrong", 0.3f));
			game.guessedSummaryCorrectPic1 = Order(summary, "CorrectTo1");
			game.guessedSummaryCorrectPic2 = Order(summary, "CorrectTo2");
			game.guessedSummaryCorrectPic3 = Order(summary, "CorrectTo3");
			game.handGuesturesPic1 = Orders(summary, "HandTo1");
			game.handGuesturesPic2 = Orders(summary, "HandTo2");
			game.handGuesturesPic3 = Orders(summary, "HandTo3");
			game.resultCorrect = Orders(summary, "ResultRight");
			game.resultWrong = Orders(summary, "ResultWrong");
			GameObject ourPhoto = Obj("OurPhoto", summary.transform, 0, 3);
			game.ourMimicedPicForResult = Renderer(ourPhoto);
			Label(ourPhoto, "OurPhotoLabel");
			Renderer(Inactive(Obj("SilhouetteFace", ourPhoto.transform)));
			game.ourMimicsTriplePics = new MeshRenderer[3];
			game.scriptPickedPicThingy = new GuessPics[3];
			for (int i = 0; i < 3; i++)
			{
				GameObject p = GuessPic(summary.transform, "ReplayPic" + (i + 1), -3f + 3f * i, cam);
				p.transform.localPosition = new Vector3(-3f + 3f * i, -2f, 0);
				p.GetComponent<GuessPics>().onlyForResult = true;
				game.ourMimicsTriplePics[i] = p.GetComponent<MeshRenderer>();
				game.scriptPickedPicThingy[i] = p.GetComponent<GuessPics>();
			}
		}

		/// <summary>The share screen after the replay: a layout with our photo, share, and go on.</summary>
		static void GlobalShareScreen(OnlineModi game)
		{
			GameObject root = Inactive(Obj("GlobalShare", null, 0, 0, -5));
			game.shareScreenIn = Clip("triumph_screen_GlobalShare_in", 0.3f);
			Anim(root, game.shareScreenIn, Clip("triumph_screen_GlobalShare_out", 0.3f));
			game.shareScreen = root;
			GameObject holder = Obj("ShareScreen", root.transform);
			ShareScreen ss = holder.AddComponent<ShareScreen>();
			ss.shareScreenOut = Clip("ShareOut", 0.3f);
			GameObject shareRoot = Engine.NewPrefab("ShareRoot");
			Anim(shareRoot, Clip("ShareRootIn", 0.3f));
			ss.shareRootElementPrefab = shareRoot;
			ss.sharePrefabList = new[] { ShareLayout("GlobalLayout", new Vector2(0, 1), 4.5f) };
			GameObject save = Engine.NewPrefab("SavePicAnimation");
			Renderer(save);
			ss.savePicAnimationPrefab = save;
			DarkenerAndCamera(ss, holder.transform);
			ShareButton(root.transform, "GlobalShareButton", -2.4f, -5.5f, "Share", 917, IST.globalSummaryShare, true);
			ShareButton(root.transform, "GlobalGoOn", 2.4f, -5.5f, "Next", 919, IST.globalSummaryContinue, true);
		}

		static void CallButton(string name, Transform parent, float x, string text, GameObject target, string function)
		{
			InteractableElement b = Button(name, parent, x, 0, 2.5f, 1f);
			Text(name + "Text", b.transform, 0, 0, text);
			Interact_CallFunction c = Action<Interact_CallFunction>(b);
			c.whereToCall = target;
			c.whatToCall = function;
			c.switchInteractionAllowed = true;
			b.buttonInteractableOnlyOnce = false;
			b.allowUserToContinueIngame = false;	// the mode goes on by itself after the choice
		}

		static void EmotionButton(Transform parent, string name, float x, Interact_Emotion.EmotionType type, int nr)
		{
			InteractableElement b = Button(name, parent, x, 0, 1.2f, 1f);
			Text(name + "Text", b.transform, 0, 0, type == Interact_Emotion.EmotionType.openAll ? "+" : "emotion " + nr);
			b.buttonInteractableOnlyOnce = false;
			Interact_Emotion e = Action<Interact_Emotion>(b);
			e.emotionType = type;
			e.emotionNr = nr;
			e.switchInteractionAllowed = true;
			// The panel shows up inactive in between; its button's own in-clip lets the input take the buttons again.
			if (type == Interact_Emotion.EmotionType.openAll)
				Anim(b.gameObject, Clip("OpenEmotionsIn", 0.2f, Event("AnimationEvent_AllowInteraction", 0.2f))).playAutomatically = true;
		}
	}
}
