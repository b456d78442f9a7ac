/// <summary>
/// Runs the burst variant of the picture-mimicking game for two teams or a two-player coop, as a
/// step machine driven by DoNext and currentStep. Each turn loads burstCount triples, the team
/// mimics every picture on webcam in one chained run of countdown shots, and then guesses the
/// riddles one by one, scoring through CorrectIN or WrongIN. After every guess PicsOUT picks the
/// next riddle, the result screen, the end screen or, in coop after a wrong guess, the game-over
/// screen. Case 6 of DoNext shows an ad and hands the turn to the other team by jumping back to
/// step 2.
/// </summary>
public class TeamModi_Burst : Game
{
	[UnityEngine.SerializeField]
	public AnimationOrderClass[] buildTeamIN_AnimationOrders, buildTeamOUT_AnimationOrders, teamsTurn_AnimationOrders, teamsLookAwayIN_AnimationOrders,
	teamsLookAwayOUT_AnimationOrders, guideIN_AnimationOrders, guideOUT_AnimationOrders, mimicIN_AnimationOrders,
	mimicOUT_AnimationOrders, mimicAgainIN_AnimationOrders, mimicLastOUT_AnimationOrders, teamLookAgainIN_AnimationOrders,
	teamLookAgainOUT_AnimationOrders, showRiddleIN_AnimationOrders, correctIN_AnimationOrders, correctOUT_AnimationOrders,
	wrongIN_AnimationOrders, wrongOUT_AnimationOrders,
	resultScreenIN_AnimationOrders, resultScreenOUT_AnimationOrders,
	endIN_AnimationOrders;

  public UnityEngine.TextMesh loadingCountTm;

	private bool wasRight;
  /// <summary>
  /// Set by every wrong guess, but PicsOUT only acts on it in coop mode, where it ends the game.
  /// </summary>
  public bool twoPlayerGuessedWrong;

  /// <summary>
  /// Written to PPS.RevengeSceneOverwrite by both EndIN and TwoPlayerLoose before their scene
  /// loads.
  /// </summary>
  public int revengeScreneOverwrite = 5;
  public int twoPlayerTriumphScene = 8;
  public int burstGameOverScene = 8;

	[UnityEngine.SerializeField]
	public AnimationOrderClass[] showScoreWrong_AnimationOrders;

  public LocalizeThis twoPlayerLoka_Build, twoPlayerLoka_Explanation, twoPlayerLoka_Guess, twoPlayerLoka_Team;
  public uint twoPlayerLoka_BuildID, twoPlayerLoka_ExplanationID, twoPlayerLoka_GuessID, twoPlayerLoka_TeamID;
  public UnityEngine.TextMesh twoPlayerGameOverScore;

	/// <summary>
	/// Only set in Awake, from the PPS.IsBurstCoop flag.
	/// </summary>
	private bool isTwoPlayerCoop;
	public UnityEngine.GameObject twoPlayerScroreInactive;
	
	public UnityEngine.GameObject[] activateForCoopResultThingy;

	public UnityEngine.GameObject[] riddleObjectsToDisable, riddleObjectsToEnable;
  /// <summary>
  /// Pictures per team turn: sizes triple_burst, bounds burstNr and sets ROUNDS to twice its value.
  /// </summary>
  public int burstCount = 5;

	/// <summary>
	/// Index into triple_burst: counts shots while mimicking, is reset to 0 after the last shot,
	/// then counts guesses in the riddle phase.
	/// </summary>
	private int burstNr;

	/// <summary>
	/// Triples for the current turn, rebuilt by LoadBurstTriples on each TeamsTurn.
	/// </summary>
	private System.Collections.Generic.List<TripleClass> triple_burst;

	public UnityEngine.MeshFilter picToRiddle;

	private void Awake()
	{
		interactable = false;
		UnityEngine.Debug.Log("TeamModi_Burst:Awake");
		UnityEngine.Object.DontDestroyOnLoad(this.gameObject);
		// A flag of 1 is rewritten to 2, so coop is picked up only once; a later Awake that reads
		// 2 runs team mode.
		if (PPS.GetInt(PPS.IsBurstCoop) == 1)
		{
			PPS.SaveValue(PPS.IsBurstCoop, 2);
			isTwoPlayerCoop = true;
		}
		if (isTwoPlayerCoop)
		{
			OnlineData.LogSumAvg("PlayBurstCoop", "started");
      twoPlayerLoka_Build.ScriptLocalisation(twoPlayerLoka_BuildID, -1);
      twoPlayerLoka_Explanation.gameObject.SetActive(false);
      twoPlayerLoka_Team.ScriptLocalisation(twoPlayerLoka_TeamID, -1);
      twoPlayerLoka_Guess.ScriptLocalisation(twoPlayerLoka_GuessID, -1);
		}
		else
		{
			OnlineData.LogSumAvg("PlayBurstTeam", "started");
		}
		StartCoroutine(DoNext());
	}
	private System.Collections.IEnumerator InitGame()
	{
		UnityEngine.Debug.Log("TeamModi_Burst:InitGame");
		teamTriples = new System.Collections.Generic.List<TripleClass>[2];
		teamTriples[0] = new System.Collections.Generic.List<TripleClass>();
		teamTriples[1] = new System.Collections.Generic.List<TripleClass>();
		teamStats = new System.Collections.Generic.List<bool>[2];
		teamStats[0] = new System.Collections.Generic.List<bool>();
		teamStats[1] = new System.Collections.Generic.List<bool>();
		teamCount = 2;
		teamsTurnX = 0;
		teamPoints = new int[2];
		// recentRound starts at -1 and LoadBurstTriples adds one per loaded triple; PicsOUT
		// compares it with burstCount*2 - 1 to recognise the last turn.
		recentRound = -1;
		IsBurst();
		// One burst per team: burstCount 5 gives 10 rounds.
		ROUNDS = burstCount * 2;
		yield return StartCoroutine(DoAnimations(initialCurtainDown_AnimationOrders));
	}

	private System.Collections.IEnumerator BuildTeamsIN()
	{
		yield return StartCoroutine(DoAnimations(buildTeamIN_AnimationOrders));
	}

	private System.Collections.IEnumerator BuildTeamsOUT()
	{
		yield return StartCoroutine(DoAnimations(buildTeamOUT_AnimationOrders));
	}

	private System.Collections.IEnumerator TeamsTurn()
	{
		burstNr = 0;
		NextRound(false);
		yield return StartCoroutine(InitWebcam(5f));
		// Waits frame by frame for as long as webCamInitFailed stays set.
		while (webCamInitFailed)
		{
			yield return null;
		}
    // The pause button is off from the first turn animation until every triple has loaded.
    DisablePauseButton();
		loadingCountTm.text = "1/" + burstCount;
		// The two turn animation orders play separately around the loading, so
		// teamsTurn_AnimationOrders needs at least two entries.
		yield return StartCoroutine(DoAnimations(new AnimationOrderClass[] { teamsTurn_AnimationOrders[0] }));
		yield return StartCoroutine(LoadBurstTriples());
    EnablePauseButton();
		yield return StartCoroutine(DoAnimations(new AnimationOrderClass[] { teamsTurn_AnimationOrders[1] }));
	}
	private System.Collections.IEnumerator LoadBurstTriples()
	{
		triple_burst = new System.Collections.Generic.List<TripleClass>();
		for (int x = 0; x < burstCount; x++)
		{
			// One-based progress, e.g. 3/5 while the third triple loads.
			loadingCountTm.text = (x + 1) + "/" + burstCount;
			yield return StartCoroutine(GetTriple());
			// The shared triple field is only stored after extraction has finished, polled each
			// frame, and CheckCorrectExtracted has run.
			CheckExtraction();
			while (!extracted)
			{
				yield return null;
			}
			yield return StartCoroutine(CheckCorrectExtracted());
			triple_burst.Add(triple);
			recentRound++;
		}
	}

	private System.Collections.IEnumerator TeamLookAwayIN()
	{
		yield return StartCoroutine(DoAnimations(teamsLookAwayIN_AnimationOrders));
	}

	private System.Collections.IEnumerator TeamLookAwayOUT()
	{
		// The webcam is rotated and started before the look-away animation plays, so it is running
		// when the guide appears.
		RotateWebcamUV();
		yield return StartCoroutine(StartWebcam());
		yield return StartCoroutine(DoAnimations(teamsLookAwayOUT_AnimationOrders));
	}

	private System.Collections.IEnumerator GuideIN()
	{
		// burstNr is 0 here after TeamsTurn, so the guide shows the first burst triple.
		InitTriple(triple_burst[burstNr]);
		yield return StartCoroutine(DoAnimations(guideIN_AnimationOrders));
	}

	private System.Collections.IEnumerator GuideOUT()
	{
		yield return StartCoroutine(DoAnimations(guideOUT_AnimationOrders));
	}

	private System.Collections.IEnumerator MimicIN()
	{
    DisablePauseButton();
		// The picture to mimic is the correct texture of the last entry in the current team's
		// triple list.
		SetPictureToMimic(teamTriples[teamsTurnX][teamTriples[teamsTurnX].Count - 1].allTextures[teamTriples[teamsTurnX][teamTriples[teamsTurnX].Count - 1].correctTexture] as UnityEngine.Texture2D);
		// The render queue is raised to 3030 for the countdown and capture, then set back to 3010.
		picToFaceItMr.sharedMaterial.renderQueue = 3030;
		if (wTex != null && !wTex.isPlaying)
		{
			wTex.Play();
		}
		yield return StartCoroutine(DoAnimations(mimicIN_AnimationOrders));
		yield return StartCoroutine(Countdown());// "123" countdown
		yield return StartCoroutine(DoTakeImageStuff());
		picToFaceItMr.sharedMaterial.renderQueue = 3010;
		// MimicOUT starts MimicAgainIN without waiting for it, so this coroutine, and step 3 of
		// DoNext, finish after the first shot while the remaining shots continue in their own
		// chain.
		yield return StartCoroutine(MimicOUT());
	}

	private System.Collections.IEnumerator MimicOUT()
	{
		burstNr++;
		// With burstCount 5, shots 1 to 4 chain into MimicAgainIN; after the fifth, burstNr
		// returns to 0 so the riddles start at the first triple.
		if (burstNr < burstCount)
		{
			yield return StartCoroutine(DoAnimations(mimicOUT_AnimationOrders));
			StartCoroutine(MimicAgainIN());
		}
		else
		{
			burstNr = 0;
			WebcamshotFinished();
			yield return StartCoroutine(DoAnimations(mimicLastOUT_AnimationOrders));
			RevertWebcamAfterBurst();
      EnablePauseButton();
			StartCoroutine(TeamLookAgainIN());
		}
	}

	private System.Collections.IEnumerator MimicAgainIN()
	{
		// Same sequence as MimicIN, but first loads triple_burst[burstNr] and uses the repeat
		// animation orders.
		InitTriple(triple_burst[burstNr]);
		SetPictureToMimic(teamTriples[teamsTurnX][teamTriples[teamsTurnX].Count - 1].allTextures[teamTriples[teamsTurnX][teamTriples[teamsTurnX].Count - 1].correctTexture] as UnityEngine.Texture2D);
		picToFaceItMr.sharedMaterial.renderQueue = 3030;
		if (wTex != null && !wTex.isPlaying)
		{
			wTex.Play();
		}
		yield return StartCoroutine(DoAnimations(mimicAgainIN_AnimationOrders));
		yield return StartCoroutine(Countdown());// "123" countdown
		yield return StartCoroutine(DoTakeImageStuff());
		picToFaceItMr.sharedMaterial.renderQueue = 3010;
		yield return StartCoroutine(MimicOUT());
	}

	private System.Collections.IEnumerator TeamLookAgainIN()
	{
		yield return StartCoroutine(DoAnimations(teamLookAgainIN_AnimationOrders));
	}

	private System.Collections.IEnumerator TeamLookAgainOUT()
	{
		yield return StartCoroutine(DoAnimations(teamLookAgainOUT_AnimationOrders));
	}

	private System.Collections.IEnumerator ShowRiddleIN()
	{
		// Switches DoNext into its riddle-mode early exit.
		riddleMode = true;
		// Shows the team's shot taken from the team's triple list at index burstNr, next to the
		// choices of triple_burst[burstNr].
		SetRiddleWebcamTextureAfterBurst(ref teamTriples[teamsTurnX][burstNr].mimicedPic, picToRiddle.GetComponent<UnityEngine.MeshRenderer>());
		SetRiddlePictures(triple_burst[burstNr]);
		yield return StartCoroutine(DoAnimations(showRiddleIN_AnimationOrders));
		// Choices are re-enabled only after the show animation has finished.
		foreach (UnityEngine.GameObject tempObj in picturesToChoose)
		{
			tempObj.GetComponent<GuessPics>().ReEnable();
		}
	}

	public override void PlayCorrect(int _guessedPicIndex)
	{
		StartCoroutine(CorrectIN(_guessedPicIndex));
	}

	public override System.Collections.IEnumerator CorrectIN(int _guessedPicIndex)
	{
		// Points, burstNr and stats change before the animation, so PicsOUT sees the updated
		// values.
		teamPoints[teamsTurnX]++;
		burstNr++;
		teamStats[teamsTurnX].Add(true);
		wasRight = true;
		yield return StartCoroutine(DoAnimations(correctIN_AnimationOrders));
    int newAdCount = UserProfile.GetPhpAds(UserProfile.phpAdTeam, "GDlasflo", "Tazuki" + UnityEngine.Random.Range(0, 10), 5);
    // A result of zero or less from GetPhpAds falls back to an ad count of 10.
    if (newAdCount > 0)
    {
      od.AdCount(newAdCount);
    }
    else
    {
      od.AdCount(10);
    }
	}

	public override void PlayWrong(int _guessedPicIndex)
	{
		StartCoroutine(WrongIN(_guessedPicIndex));
	}

	public override System.Collections.IEnumerator WrongIN(int _guessedPicIndex)
	{
		burstNr++;
		teamStats[teamsTurnX].Add(false);
		wasRight = false;
		twoPlayerGuessedWrong = true;
		if (!isTwoPlayerCoop)
		{
			yield return StartCoroutine(DoAnimations(wrongIN_AnimationOrders));
		}
		else
		{
			// Coop shows the combined score of both slots, e.g. 3 + 4 shows 7.
			twoPlayerGameOverScore.text = "" + (teamPoints[0] + teamPoints[1]);
			yield return StartCoroutine(DoAnimations(wrongIN_AnimationOrders));
			  yield return StartCoroutine(DoAnimations(showScoreWrong_AnimationOrders));
		}
	}

	private System.Collections.IEnumerator PicsOUT()
	{
		UnityEngine.Debug.Log("burstNr " + burstNr + ", recentRound " + recentRound + " < burstCount " + burstCount);
		RiddlePicturesClickable(false);
		float waitFor = 0;
		foreach (UnityEngine.GameObject tempObj in picturesToChoose)
		{
			// Each picture's BurstModeOut returns its own duration; the longest is kept.
			float t = tempObj.GetComponent<GuessPics>().BurstModeOut();
			if (t > waitFor)
			{
				waitFor = t;
			}
		}
		float animationTime = UnityEngine.Time.realtimeSinceStartup;
		if (wasRight)
		{
			yield return StartCoroutine(DoAnimations(correctOUT_AnimationOrders));
		}
		else
		{
			yield return StartCoroutine(DoAnimations(wrongOUT_AnimationOrders));
		}
		// Only the part of that longest duration not covered by the correct or wrong animation is
		// waited out: a 2.0 s longest minus a 0.5 s animation waits 1.5 s more.
		animationTime = UnityEngine.Time.realtimeSinceStartup - animationTime;
		waitFor -= animationTime;
		if (waitFor > 0)
		{
			yield return new UnityEngine.WaitForSeconds(waitFor);
		}
		foreach (UnityEngine.GameObject tempObj in picturesToChoose)
		{
			tempObj.GetComponent<GuessPics>().Reset();
		}
		// In coop, a wrong guess ends the game at once.
		if (isTwoPlayerCoop && twoPlayerGuessedWrong)
		{
			yield return StartCoroutine(TwoPlayerLoose());
		}
		else
		{
      // burstNr counts guesses here, so while it is below burstCount the next riddle follows.
      if (burstNr < burstCount)
			{
				UnityEngine.Debug.Log("ShowRiddleIN");
				StartCoroutine(ShowRiddleIN());
			}
			else if (recentRound < burstCount*2 - 1)
			{
				// Counting only the increments in LoadBurstTriples, burstCount 5 leaves
				// recentRound at 4 after the first turn, below 9, and at 9 after the second, which
				// leads to EndIN.
				UnityEngine.Debug.Log("ResultScreenIN");
				// PicsOUT is reached from step 5, so this makes the next DoNext run case 6.
				currentStep++;
				StartCoroutine(ResultScreenIN());
			}
			else
			{
				UnityEngine.Debug.Log("EndIN");
				StartCoroutine(EndIN());
			}
    }
  }

	private System.Collections.IEnumerator ResultScreenIN()
	{
    DisablePauseButton();
		SetResultScreen();
		UnityEngine.Debug.Log("SetResultScreen finished");
		// Coop hides the two team scores and shows the coop result objects instead.
		if (isTwoPlayerCoop)
		{
			scoreTeamRed.gameObject.SetActive(false);
			scoreTeamBlue.gameObject.SetActive(false);
			
			foreach ( UnityEngine.GameObject g in activateForCoopResultThingy)
			{
				g.SetActive( true);
			}
			twoPlayerScroreInactive.SetActive(false);
		}
		yield return StartCoroutine(DoAnimations(resultScreenIN_AnimationOrders));
		// Interaction is enabled only once the animation has finished.
		interactable = true;
	}

	private System.Collections.IEnumerator ResultScreenOUT()
	{
		ChangeTeamStuff();
		yield return StartCoroutine(DoAnimations(resultScreenOUT_AnimationOrders));
    EnablePauseButton();
	}

	private System.Collections.IEnumerator EndIN()
  {
		yield return StartCoroutine(DoAnimations(endIN_AnimationOrders));
    // Only a tie overrides triumphSceneNr here: coop ties above 3 points per slot go to
    // twoPlayerTriumphScene, other ties to the draw scene; otherwise its current value is kept.
    if (teamPoints[0] == teamPoints[1])
    {
      if (isTwoPlayerCoop && teamPoints[0] > 3)
      {
        triumphSceneNr = twoPlayerTriumphScene;
      }
      else
      {
        triumphSceneNr = drawTriumphSceneNr;
      }
    }
    PPS.SaveValue(PPS.RevengeSceneOverwrite, revengeScreneOverwrite);
    StartCoroutine(LoadAndInitTriumphScreen());
	}

	// ===== UPDATE OBJ =====
	public override System.Collections.IEnumerator DoNext()
	{
		// While riddleMode is set, a call only re-enables interaction and never advances
		// currentStep.
		if (riddleMode)
		{
			interactable = true;
			yield break;
		}
		UnityEngine.Debug.Log("DoNext currentStep " + currentStep);
		// Each case runs its stages and moves currentStep on for the next call; case 5 leaves the
		// step change to PicsOUT, and case 6 jumps back to 2 for the next team's turn.
		switch (currentStep)
		{
			case 0:
				yield return StartCoroutine(InitGame());
        yield return StartCoroutine(BuildTeamsIN());
        currentStep+= 1;
        break;
      case 1:
        yield return StartCoroutine(BuildTeamsOUT());
        yield return StartCoroutine(TeamsTurn());
        yield return StartCoroutine(TeamLookAwayIN());
        currentStep+= 1;
        break;
      case 2:
        yield return StartCoroutine(TeamLookAwayOUT());
        yield return StartCoroutine(GuideIN());
        currentStep+= 1;
        break;
      case 3:
        DisablePauseButton();
        yield return StartCoroutine(GuideOUT());
        yield return StartCoroutine(MimicIN());
        currentStep+= 1;
        break;
      case 4:
        yield return StartCoroutine(TeamLookAgainOUT());
        RiddlePicturesClickable(false);
        yield return StartCoroutine(ShowRiddleIN());
        currentStep++;
        // Pictures become clickable only after the riddle is shown and the step is 5.
        RiddlePicturesClickable(true);
        break;
      case 5:
        RiddlePicturesClickable(false);
        yield return StartCoroutine(PicsOUT());
        break;
      case 6:
        // A result of zero or less falls back to UserProfile.AdPlusBurst.
        int newAdCount = UserProfile.GetPhpAds(UserProfile.phpAdBurstLokal, "Mal3asflo", "Dadfszuki" + UnityEngine.Random.Range(0, 10), 5);
        if (newAdCount > 0)
        {
          od.AdCount(newAdCount);
        }
        else
        {
          od.AdCount(UserProfile.AdPlusBurst);
        }
        OnlineData.UseIngameCurtain = true;
        yield return StartCoroutine(od.WillShowAd(false));
        // wait a moment to make sure curtain came clean
        yield return null;
        yield return null;
        bool premiumPopupWasActive = OnlineData.premiumPopupActive;
        yield return null;
        yield return null;
        if (premiumPopupWasActive)
        {
          while (OnlineData.premiumPopupActive)
          {
            yield return null;
          }
        }
        // Clears the curtain flag and swaps the riddle layout back before the next team's turn.
        OnlineData.UseIngameCurtain = false;
        foreach (UnityEngine.GameObject obj in riddleObjectsToDisable)
        {
          obj.SetActive(false);
        }
        foreach (UnityEngine.GameObject obj in riddleObjectsToEnable)
        {
          obj.SetActive(true);
        }
        yield return StartCoroutine(ResultScreenOUT());
        yield return StartCoroutine(TeamsTurn());
        yield return StartCoroutine(TeamLookAwayIN());
        // Skips init and team building: the next call resumes at TeamLookAwayOUT.
        currentStep = 2;
        break;
		}
	}
	// ===== PICTURE HANDLING ====
	public override UnityEngine.Texture2D GetCamshot()
	{
		UnityEngine.Color32[] data = wTex.GetPixels32();
		// Sized from the webcam material's main texture, which must match the pixel count from
		// wTex, since SetPixels32 needs width × height entries.
		UnityEngine.Texture2D snap = new UnityEngine.Texture2D(webcamMeshRenderer.sharedMaterial.mainTexture.width, webcamMeshRenderer.sharedMaterial.mainTexture.height, UnityEngine.TextureFormat.RGB24, false);
		snap.SetPixels32(data);
		snap.Apply();
		return snap;
	}
	public override void AssignTextToTextureTriple(UnityEngine.Object textureObj, int picNr)
	{
		UnityEngine.Debug.Log ("AssignTextToTextureTriple " + picNr);
		// With no triple yet, or picNr beyond its texture array, the assignment is deferred to
		// WaitForTripleToInitialise.
		if (triple == null || picNr >= triple.allTextures.Length)
		{
			StartCoroutine(WaitForTripleToInitialise(textureObj, picNr));
		}
		else
		{
			triple.allTextures[picNr] = textureObj;
			TextExtractedAndAssigned();
			UnityEngine.Debug.Log (UnityEngine.Time.realtimeSinceStartup + " assigned triple in AssignTextToTextureTriple");
		}
	}
	private System.Collections.IEnumerator TwoPlayerLoose()
	{
		yield return StartCoroutine(DoAnimations(endIN_AnimationOrders));
    PPS.SaveValue(PPS.RevengeSceneOverwrite, revengeScreneOverwrite);
    // Same end animation and revenge-scene setting as EndIN, but loads burstGameOverScene instead
    // of the triumph screen.
    StartCoroutine(LoadAndInitGameOverScreen(burstGameOverScene));
	}
}
