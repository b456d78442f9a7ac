// The host's part of Unity: the Telephone scene (6), with only the objects and inspector fields that
// TeamModi_Telephone / Game / SessionClass / GuessPics reach on the Telephone job's path (the menu's Telephone button loads it).
using UnityEngine;
using static Example.Build;
using AOC = Game.AnimationOrderClass;

namespace Example
{
	public static partial class Scenes
	{
		public const int TelephoneScene = 6;

		static readonly bool telephoneRegistered = RegisterScene(TelephoneScene, Telephone);

		// ---------------- scene 6: Telephone ----------------
		static void Telephone()
		{
			Camera cam = MainCamera();
			TextRenderer();

			GameObject root = cam.gameObject;	// the mode runs on the main camera, as the pause menu needs
			root.AddComponent<AudioListener>();
			TeamModi_Telephone game = root.AddComponent<TeamModi_Telephone>();
			Session(root.transform, "SessionTelephone", 100, new[] { Round(new[] { CategoryClass.Difficulty.easy, CategoryClass.Difficulty.medium }) });

			GameObject curtain = Obj("Curtain", null, 0, 0, -2);
			Renderer(curtain);
			Anim(curtain, Clip("CurtainDown", 0.5f));
			game.initialCurtainDown_AnimationOrders = Orders(curtain, "CurtainDown");

			// The rules, shown once; the tap that hides them starts player 1's turn.
			GameObject tutorial = Obj("Tutorial", null, 0, 4);
			Text("TutorialText", tutorial.transform, 0, 0, "Telephone", 902);
			Anim(tutorial, Clip("TutorialIn", 0.4f), Clip("TutorialOut", 0.3f));
			game.tutorialIN_AnimationOrders = Orders(tutorial, "TutorialIn", true);
			game.tutorialOUT_AnimationOrders = new[] { new AOC { animation = tutorial.GetComponent<Animation>(), clipToPlay = tutorial.GetComponent<Animation>().GetClip("TutorialOut"), disableAnimationRootGameObject = true } };

			// Whose turn: the player's number.
			GameObject turn = Inactive(Obj("PlayersTurn", null, 0, 5.5f));
			Text("PlayerWord", turn.transform, -1, 0, "Player", 0, 2f);
			game.playersTurnNr = Text("PlayerNr", turn.transform, 1, 0, "");
			Anim(turn, Clip("TurnIn", 0.3f));
			game.playersTurn_AnimationOrders = Orders(turn, "TurnIn");

			// Where the players tap to go on (a touch that hits no button runs the next step).
			Text("Continue", null, 0, 7, "Next", 919);

			// The picture to imitate (the original, then the previous player's photo) and the last-player button
			// beside it; the guide is hidden after each look and shown again for the next player.
			GameObject guide = Obj("Guide", null, 0, 1);
			Anim(guide, Clip("GuideIn", 0.3f), Clip("GuideOut", 0.3f), Clip("GuideLastOut", 0.3f));
			GameObject toMimic = Obj("PicToMimic", guide.transform);
			game.picToFaceItMr = Renderer(toMimic);
			Label(toMimic, "PicToMimicLabel");
			game.guideIN_AnimationOrders = Orders(guide, "GuideIn", true);
			game.guideOUT_AnimationOrders = new[] { new AOC { animation = guide.GetComponent<Animation>(), clipToPlay = guide.GetComponent<Animation>().GetClip("GuideOut"), disableAnimationRootGameObject = true } };
			game.guideLastPlayerOUT_AnimationOrders = new[] { new AOC { animation = guide.GetComponent<Animation>(), clipToPlay = guide.GetComponent<Animation>().GetClip("GuideLastOut"), disableAnimationRootGameObject = true } };
			game.lastPlayerGameObject = LastPlayerButton(guide.transform, root);

			Webcam(game, false);
			GameObject lens = Lens(game, "LensOut");
			game.mimicIN_AnimationOrders = Orders(lens, "LensIn");
			game.mimicOUT_AnimationOrders = Orders(lens, "LensOut");

			// The three countdown numbers that plop in before the photo is taken by itself.
			GameObject[] timers = Timers(game);
			for (int i = 0; i < 3; i++)
			{
				Text("TimerNr" + (i + 1), timers[i].transform, 0, 0, "" + (3 - i), 0, 1f);
				Anim(timers[i], Clip("CountdownAppearance" + (i + 1), 0.3f + 0.2f * i));
				Inactive(timers[i]);
			}
			Flash(game);

			// Between two players: the next one takes the phone.
			GameObject next = Inactive(Obj("NextPlayer", null, 0, 3));
			Text("NextPlayerText", next.transform, 0, 0, "Next", 919);
			Anim(next, Clip("NextPlayerIn", 0.3f), Clip("NextPlayerOut", 0.3f));
			game.nextPlayerIN_AnimationOrders = Orders(next, "NextPlayerIn", true);
			game.nextPlayerOUT_AnimationOrders = new[] { new AOC { animation = next.GetComponent<Animation>(), clipToPlay = next.GetComponent<Animation>().GetClip("NextPlayerOut"), disableAnimationRootGameObject = true } };

			// The riddle: the last photo against the original three pictures.
			GameObject riddle = Inactive(Obj("Riddle", null, 0, -4));
			Anim(riddle, Clip("RiddleIn", 0.3f));
			game.showRiddleIN_AnimationOrders = Orders(riddle, "RiddleIn");
			GameObject lastPhoto = Obj("LastPhoto", riddle.transform, 0, 5);
			game.picToRiddle = Renderer(lastPhoto);
			Label(lastPhoto, "LastPhotoLabel");
			game.picturesToChoose = new GameObject[3];
			for (int i = 0; i < 3; i++)
			{
				game.picturesToChoose[i] = GuessPic(riddle.transform, "Pic" + (i + 1), -3f + 3f * i, cam);
				GuessPics gp = game.picturesToChoose[i].GetComponent<GuessPics>();
				gp.telephoneGame_CorrectOut = Clip("TelephoneCorrectOut", 0.3f);
				gp.telephoneGame_WrongClickedOut = Clip("TelephoneWrongClickedOut", 0.3f);
				gp.telephoneGame_WrongThisRightOut = Clip("TelephoneWrongThisRightOut", 0.3f);
				Anim(gp.gameObject, gp.telephoneGame_CorrectOut, gp.telephoneGame_WrongClickedOut, gp.telephoneGame_WrongThisRightOut);
			}

			// Right or wrong, each its own verdict that its clips show; the end animation gives the tap back, which ends the slideshow.
			GameObject right = Inactive(Obj("ResultRight", null, 0, 6)), wrong = Inactive(Obj("ResultWrong", null, 0, 6));
			Text("ResultRightText", right.transform, 0, 0, "Right!");
			Text("ResultWrongText", wrong.transform, 0, 0, "Wrong!");
			Anim(right, Clip("CorrectIn", 0.6f), Clip("EndCorrectIn", 0.5f));
			Anim(wrong, Clip("WrongIn", 0.6f), Clip("EndWrongIn", 0.5f));
			game.correctIN_AnimationOrders = Orders(right, "CorrectIn");
			game.wrongIN_AnimationOrders = Orders(wrong, "WrongIn");
			game.endCorrectIN_AnimationOrders = Orders(right, "EndCorrectIn", true);
			game.endWrongIN_AnimationOrders = Orders(wrong, "EndWrongIn", true);

			// The slideshow: one picture a photo, in, small, out.
			GameObject slide = Engine.NewPrefab("SlidePic");
			Renderer(slide);
			Label(slide, "SlidePicLabel");
			game.triumphIncomingClip = Clip("SlideIn", 0.5f);
			game.triumphSmallPicClip = Clip("SlideSmall", 0.4f);
			game.triumphOutgoingClip = Clip("SlideOut", 0.4f);
			Anim(slide, game.triumphIncomingClip, game.triumphSmallPicClip, game.triumphOutgoingClip);
			game.triumphPicPrefab = slide;

			// The curtain that covers the way back to the menu (kept through the load).
			GameObject change = Inactive(Obj("LastCurtain", null, 0, 0, -4));
			Renderer(change);
			game.lastCurtainIN = Clip("curtain_in", 0.4f);
			game.lastCurtainOUT = Clip("curtain_out", 0.4f);
			Anim(change, game.lastCurtainIN, game.lastCurtainOUT);
			game.triumphChangeCurtain = change;
			PauseMenu();
		}

		/// <summary>The last-player button (from the fourth player on): it calls LastPlayerAtTelephoneGame on the mode. Its appear
		/// animation's event lets the buttons take touches (the scene is entered with input locked by the menu's button) and the
		/// press releases input again for the way back to the menu.</summary>
		static GameObject LastPlayerButton(Transform guide, GameObject mode)
		{
			InteractableElement b = Button("LastPlayer", guide, 2.5f, -7f, 2.5f, 1.2f);
			b.allowUserToContinueIngame = false;	// the mode takes no tap between this press and the riddle
			Text("LastPlayerText", b.transform, 0, 0, "Last player", 0, 2.5f);
			Interact_CallFunction call = Action<Interact_CallFunction>(b);
			call.whereToCall = mode;
			call.whatToCall = "LastPlayerAtTelephoneGame";
			call.switchInteractionAllowed = true;
			Animation a = Anim(b.gameObject, Clip("LastPlayerIn", 0.3f, Event("AnimationEvent_AllowInteraction", 0.3f)));
			a.playAutomatically = true;
			return Inactive(b.gameObject);
		}
	}
}
