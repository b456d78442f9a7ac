// The host's part of Unity: the Burst scene (5) and the Burst co-op end scene (8), with only the objects and inspector
// fields that TeamModi_Burst / Game / GuessPics / TriumphScreen reach on the Burst job's path; the menu's co-op button.
using System;
using System.Collections.Generic;
using UnityEngine;
using static Example.Build;

namespace Example
{
	public static partial class Scenes
	{
		/// <summary>The revenge scene that TeamModi_Burst stores (revengeScreneOverwrite) is the Burst scene itself.</summary>
		public const int BurstScene = 5;
		/// <summary>TeamModi_Burst's twoPlayerTriumphScene and burstGameOverScene.</summary>
		public const int BurstCoopEndScene = 8;

		static readonly bool burstRegistered = RegisterScene(BurstScene, Burst) && RegisterScene(BurstCoopEndScene, BurstCoopEnd)
			&& RegisterMenuExtra(BurstButtons);

		/// <summary>TeamModi_Burst plays co-op once when PPS b888rs is 1 and rewrites it to 2, which the share screen's
		/// revenge turns back into 1 (and its back-to-menu into 0). So the co-op button stores 1 and the plain button 0,
		/// or a team game after an unfinished co-op game would come back as co-op on revenge.</summary>
		static void BurstButtons(Transform menu)
		{
			InteractableElement burst = menu.Find("Burst").GetComponent<InteractableElement>();
			SetPPSFirst(burst, 0);

			InteractableElement coop = Button("BurstCoop", menu, 3.3f, 1.5f, 2.2f, 1.2f);
			Text("BurstCoopText", coop.transform, 0, 0, "Coop", 925, 2.2f);
			SetPPSFirst(coop, 1);
			Action<Interact_LoadLevel>(coop).loadSceneNr = BurstScene;
		}

		/// <summary>An Interact_SetPPS of the co-op setting that runs before the button's other scripts.</summary>
		static void SetPPSFirst(InteractableElement button, int value)
		{
			InteractableElement.InteractionBehaviour[] others = button.doAllThis ?? new InteractableElement.InteractionBehaviour[0];
			button.doAllThis = new InteractableElement.InteractionBehaviour[0];
			Interact_SetPPS set = Action<Interact_SetPPS>(button);
			set.ppsString = PPS.IsBurstCoop;
			set.ppsValue = value;
			List<InteractableElement.InteractionBehaviour> all = new List<InteractableElement.InteractionBehaviour>(button.doAllThis);
			all.AddRange(others);
			button.doAllThis = all.ToArray();
		}

		// ---------------- scene 5: Burst ----------------
		static void Burst()
		{
			Camera cam = MainCamera();
			TextRenderer();

			GameObject root = cam.gameObject;	// the mode runs on the main camera, as the pause menu needs
			root.AddComponent<AudioListener>();
			TeamModi_Burst game = root.AddComponent<TeamModi_Burst>();
			Session(root.transform, "SessionBurst", 100, new[] {
				Round(new[] { CategoryClass.Difficulty.easy }),
				Round(new[] { CategoryClass.Difficulty.easy, CategoryClass.Difficulty.medium }),
				Round(null) });

			GameObject curtain = Obj("Curtain", null, 0, 0, -2);
			Renderer(curtain);
			Anim(curtain, Clip("CurtainDown", 0.5f));
			game.initialCurtainDown_AnimationOrders = Orders(curtain, "CurtainDown");

			// Team building, whose turn (and the triples loading between its two clips). The team's name belongs to the
			// explanation, which co-op hides; co-op's own turn text reads "Coop" in both turns.
			GameObject teams = Obj("Teams", null, 0, 4);
			Anim(teams, Clip("TeamsIn", 0.5f), Clip("TeamsOut", 0.3f), Clip("TurnIn", 0.3f), Clip("TurnReady", 0.3f));
			game.twoPlayerLoka_Build = Text("BuildText", teams.transform, 0, 1, "Burst", 901).GetComponent<LocalizeThis>();
			game.twoPlayerLoka_BuildID = 925;
			game.twoPlayerLoka_Explanation = Text("ExplanationText", teams.transform, 0, -1, "Next", 919).GetComponent<LocalizeThis>();
			game.textTeamRed = new[] { Text("TeamText", game.twoPlayerLoka_Explanation.transform, 0, 1, "Team Red", 910).GetComponent<LocalizeThis>() };
			game.textTeamBlue = new[] { LocaFile(911) };
			game.twoPlayerLoka_Team = Text("TurnText", teams.transform, 0, 0.5f, "Play", 907).GetComponent<LocalizeThis>();
			game.twoPlayerLoka_TeamID = 925;
			game.loadingCountTm = Text("LoadingCount", teams.transform, 0, -2, "");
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

			// The guide, then the five shots: the picture to imitate stays over the webcam for each countdown.
			GameObject guide = Obj("Guide", null, 0, 1);
			Anim(guide, Clip("GuideIn", 0.3f), Clip("GuideOut", 0.3f));
			game.guideIN_AnimationOrders = Orders(guide, "GuideIn", true);
			game.guideOUT_AnimationOrders = Orders(guide, "GuideOut");
			GameObject toMimic = Obj("PicToMimic", null, 2.5f, 3, -1);
			game.picToFaceItMr = Renderer(toMimic);
			Label(toMimic, "PicToMimicLabel");
			GameObject mimic = Obj("Mimic", null, 0, 1);
			Anim(mimic, Clip("MimicIn", 0.3f), Clip("MimicOut", 0.3f), Clip("MimicAgainIn", 0.3f), Clip("MimicLastOut", 0.3f));
			game.mimicIN_AnimationOrders = Orders(mimic, "MimicIn");
			game.mimicOUT_AnimationOrders = Orders(mimic, "MimicOut");
			game.mimicAgainIN_AnimationOrders = Orders(mimic, "MimicAgainIn");
			game.mimicLastOUT_AnimationOrders = Orders(mimic, "MimicLastOut");

			Webcam(game, false);

			// The "3 2 1" countdown before each shot, and the flash.
			foreach (GameObject t in Timers(game)) Anim(t, Clip("CountdownWobble", 0.2f));
			game.countdownSound3 = new AudioClip { name = "Countdown3", length = 0.2f };
			game.countdownSound2 = new AudioClip { name = "Countdown2", length = 0.2f };
			game.countdownSound1 = new AudioClip { name = "Countdown1", length = 0.2f };
			Flash(game);

			// The riddles: a team's photo above the three pictures to guess from (siblings under one parent).
			GameObject riddle = Inactive(Obj("Riddle", null, 0, -4));
			Anim(riddle, Clip("RiddleIn", 0.3f));
			game.showRiddleIN_AnimationOrders = Orders(riddle, "RiddleIn");
			GameObject riddlePhoto = Obj("PicToRiddle", riddle.transform, 0, 3.5f);
			riddlePhoto.AddComponent<MeshFilter>();
			Renderer(riddlePhoto);
			Label(riddlePhoto, "PicToRiddleLabel");
			game.picToRiddle = riddlePhoto.GetComponent<MeshFilter>();
			game.twoPlayerLoka_Guess = Text("GuessText", riddle.transform, 0, 2, "Next", 919).GetComponent<LocalizeThis>();
			game.twoPlayerLoka_GuessID = 912;
			game.picturesToChoose = new GameObject[3];
			for (int i = 0; i < 3; i++)
			{
				GameObject g = GuessPic(riddle.transform, "Pic" + (i + 1), -3f + 3f * i, cam);
				GuessPics gp = g.GetComponent<GuessPics>();
				gp.winThisPicBurstModeOut = Clip("WinOut", 0.2f);
				gp.looseThisBurstModeOut = Clip("LoseOut", 0.2f);
				gp.looseRightPicBurstModeOut = Clip("LoseRightOut", 0.2f);
				Anim(g, gp.winThisPicBurstModeOut, gp.looseThisBurstModeOut, gp.looseRightPicBurstModeOut);
				game.picturesToChoose[i] = g;
			}
			game.riddleObjectsToDisable = new[] { riddle };
			game.riddleObjectsToEnable = new GameObject[0];

			GameObject result = Obj("Result", null, 0, 3);
			Anim(result, Clip("CorrectIn", 0.4f), Clip("CorrectOut", 0.3f), Clip("WrongIn", 0.4f), Clip("WrongOut", 0.3f), Clip("EndIn", 0.5f));
			game.correctIN_AnimationOrders = Orders(result, "CorrectIn");
			game.correctOUT_AnimationOrders = Orders(result, "CorrectOut");
			game.wrongIN_AnimationOrders = Orders(result, "WrongIn");
			game.wrongOUT_AnimationOrders = Orders(result, "WrongOut");
			game.endIN_AnimationOrders = Orders(result, "EndIn");

			// Co-op: one shared score, shown when the first wrong guess ends the game.
			GameObject scorePanel = Obj("ScorePanel", null, 0, 5.5f);
			Anim(scorePanel, Clip("ScoreWrong", 0.4f));
			game.twoPlayerGameOverScore = Text("CoopScore", scorePanel.transform, 0, 0, "");
			game.showScoreWrong_AnimationOrders = Orders(scorePanel, "ScoreWrong");

			// The result screen after a team's five riddles: points, the five photos, a cross on each wrong one.
			GameObject resultScreen = Inactive(Obj("ResultScreen", null, 0, 0, -1));
			Anim(resultScreen, Clip("ResultIn", 0.4f), Clip("ResultOut", 0.3f));
			game.resultScreenIN_AnimationOrders = Orders(resultScreen, "ResultIn", true);
			game.resultScreenOUT_AnimationOrders = new[] { new Game.AnimationOrderClass { animation = resultScreen.GetComponent<Animation>(), clipToPlay = resultScreen.GetComponent<Animation>().GetClip("ResultOut"), disableAnimationRootGameObject = true } };
			GameObject teamScores = Obj("TeamScores", resultScreen.transform, 0, 6);
			game.pointsTeam1 = Text("PointsRed", teamScores.transform, -2, 0, "");
			game.pointsTeam2 = Text("PointsBlue", teamScores.transform, 2, 0, "");
			game.scoreTeamRed = game.pointsTeam1;
			game.scoreTeamBlue = game.pointsTeam2;
			game.twoPlayerScroreInactive = teamScores;
			GameObject coopResult = Inactive(Obj("CoopResult", resultScreen.transform, 0, 6));
			Text("CoopResultText", coopResult.transform, 0, 0, "Coop", 925);
			game.activateForCoopResultThingy = new[] { coopResult };
			game.notplayedRoundPic = Blank("NotPlayed");
			game.teamPics1 = new List<MeshRenderer>(); game.teamWrongPics1 = new List<MeshRenderer>();
			game.teamPics2 = new List<MeshRenderer>(); game.teamWrongPics2 = new List<MeshRenderer>();
			for (int i = 0; i < game.burstCount; i++)
			{
				ResultPhoto(resultScreen.transform, "Red", i, -2, game.teamPics1, game.teamWrongPics1);
				ResultPhoto(resultScreen.transform, "Blue", i, 2, game.teamPics2, game.teamWrongPics2);
			}
			game.allMeshRenderer = new MeshRenderer[0];

			TriumphCurtain(game);
			PauseMenu();
		}

		static void ResultPhoto(Transform parent, string team, int i, float x, List<MeshRenderer> pics, List<MeshRenderer> wrongs)
		{
			GameObject p = Obj("Result" + team + (i + 1), parent, x, 4 - 2 * i);
			pics.Add(Renderer(p));
			Label(p, "Result" + team + (i + 1) + "Label");
			MeshRenderer cross = Renderer(Obj("Result" + team + (i + 1) + "Wrong", p.transform, 0, 0, -0.1f));
			cross.enabled = false;
			wrongs.Add(cross);
		}

		// ---------------- scene 8: the Burst co-op end (game over on a wrong guess; the triumph screen on a tie) ----------------
		static void BurstCoopEnd()
		{
			Triumph(BurstCoopEndScene);
			// Co-op shows both players' photos on the game over screen, and "Coop" where a team game names its winner.
			TriumphScreen tri = UnityEngine.Object.FindObjectOfType<TriumphScreen>();
			tri.textTeamRed[0].locadata.id = 925;
			tri.textTeamBlue = new[] { LocaFile(925) };
			tri.picGameOver.transform.localPosition = new Vector3(-2, 0, 0);
			tri.picGameOverCoop2 = Renderer(Obj("PicGameOverCoop2", tri.gameOverObject.transform, 2, 0));
		}
	}
}
