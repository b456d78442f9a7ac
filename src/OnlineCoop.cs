/*
 * Runs one online co-op turn against a friend as a step machine. Each DoNext call reads
 * currentStep (0 to 7) and plays the next stage: load coop data, show the summary of our last
 * upload, guess the friend's riddle triple, mimic a picture with the webcam, upload it, and return
 * to the hub scene. InitGame must run first, since it allocates the per-team lists the later steps
 * index with teamsTurnX. riddleMode and interactable are shared between DoNext and the guess
 * callbacks, which is how a click during a riddle is told apart from a step advance. A guess
 * outcome is written to player prefs under the coop UID, so a resumed session replays it instead
 * of guessing again. CoopGameFinish ends the game from any step and picks the triumph or game-over
 * screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// Awake keeps this object alive across scene loads. In step 7 it carries itself and the curtain
/// into scene 9, then destroys both.
/// </summary>
public class OnlineCoop : Game {
    [SerializeField] public AnimationOrderClass[] loadingDataIN_AnimationOrders;
    [SerializeField] public AnimationOrderClass[] loadingDataOUT_AnimationOrders;
    /// <summary>
    /// Step 0 appends the clamped round number to this object's TextMesh text.
    /// </summary>
    public LocalizeThis roundVizualisationLoka;
	[SerializeField] public AnimationOrderClass[] teamTurnIN_AnimationOrders;
	[SerializeField] public AnimationOrderClass[] teamTurnOUT_AnimationOrders;
	[SerializeField] [Tooltip("AllowInteraction is scripted!")] public AnimationOrderClass[] inBetweenSummaryIN_AnimationOrders;
	[SerializeField] public AnimationOrderClass[] inBetweenSummaryOUT_AnimationOrders;
	[SerializeField] public AnimationOrderClass[] guideIN_AnimationOrders;
	[SerializeField] public AnimationOrderClass[] guideOUT_AnimationOrders;
    [SerializeField] [Tooltip("AllowInteraction is scripted!")] public AnimationOrderClass[] mimicIN_AnimationOrders;
	[SerializeField] public AnimationOrderClass clickToPhoto_AnimationOrders;
	[SerializeField] public AnimationOrderClass[] mimicOUT_AnimationOrders;
    public GameObject continueAfterMimicUpload;
    [SerializeField] [Tooltip("AllowInteraction is scripted!")] public AnimationOrderClass[] loadingTripleIN_AnimationOrders;
    [SerializeField] [Tooltip("AllowInteraction is scripted!")] public AnimationOrderClass[] loadingTripleOUT_AnimationOrders;
    [SerializeField] public AnimationOrderClass[] showRiddleIN_AnimationOrders;
    [SerializeField] public AnimationOrderClass[] showRiddleOUT_AnimationOrders;
	[SerializeField] public AnimationOrderClass[] correctIN_AnimationOrders;
	[SerializeField] public AnimationOrderClass[] wrongIN_AnimationOrders;
    public GameObject[] reenactmentObjectsToDisable;
    public GameObject[] reenactmentObjectsToEnable;
    public ColorFlacker[] colorFlackers;
	[SerializeField] public AnimationOrderClass[] endIN_AnimationOrders;

    /// <summary>
    /// Set by InitSummary when our last uploaded triple was guessed wrong. Step 3 reads it to end
    /// the game as lost.
    /// </summary>
    private bool coopGameGuessedSummaryWrong;
	/// <summary>
	/// True only when step 1 jumps straight to guessing, skipping the summary. Step 3 then loads
	/// the triple without the curtain close/open around it.
	/// </summary>
	private bool veryFirstGuessingRound;
	private int triplesToMimicInRow = 5;
	
	/// <summary>
	/// The current coop friend's id, read in step 1. It names the cached social picture file and is
	/// passed to the upload in step 6.
	/// </summary>
	string friendUid = string.Empty;

    //EMOTIONS
    int emotionNrChoosed = -1;
    
	/// <summary>
	/// Copied into ROUNDS by InitGame.
	/// </summary>
	public int rounds = 8;

	/// <summary>
	/// Runs once when the object is created. od must be found here, before DoNext starts, because
	/// step 0 immediately calls od.LoadCoopData. Interaction stays off until a step enables it.
	/// </summary>
	void Awake()
    {
		interactable = false;

        Debug.Log("Online-Coop:Awake");

        DontDestroyOnLoad(this.gameObject);
        od = GameObject.FindGameObjectWithTag("OnlineTag").GetComponent<OnlineData>();
        userDataScript = od.GetUserScript();
        OnlineData.LogSumAvg("PlayOnlineCoop", "started");
        StartCoroutine(DoNext());
	}

	/// <summary>
	/// Plays a full close followed by a full open, each awaited, so whatever changes between the
	/// two is hidden behind the curtain.
	/// </summary>
	IEnumerator DoCurtain() {
		yield return StartCoroutine(DoCurtainClose(false));
		yield return StartCoroutine(DoCurtainOpen(false));
	}
	/// <summary>
	/// Index 1 of initialCurtainDown_AnimationOrders is the opening clip. With setClosed the
	/// curtain is first snapped closed, so the opening always starts from a closed pose.
	/// </summary>
	IEnumerator DoCurtainOpen(bool setClosed) {
		if (setClosed) {
			SetCurtainClosed();
		}
		yield return StartCoroutine(DoAnimations(new AnimationOrderClass[] { initialCurtainDown_AnimationOrders[1] }));
	}
	/// <summary>
	/// Index 0 is the closing clip. With setOpen the curtain is first snapped to open.
	/// </summary>
	IEnumerator DoCurtainClose(bool setOpen) {
		if (setOpen) {
			SetCurtainOpen();
		}
		yield return StartCoroutine(DoAnimations(new AnimationOrderClass[] { initialCurtainDown_AnimationOrders[0] }));
	}
	/// <summary>
	/// Samples the first frame of the open clip and then disables it, so the curtain shows as closed
	/// without playing the animation.
	/// </summary>
	void SetCurtainClosed() {
		initialCurtainDown_AnimationOrders[1].animation.gameObject.SetActive(true);
		initialCurtainDown_AnimationOrders[1].animation[initialCurtainDown_AnimationOrders[1].clipToPlay.name].enabled = true;
		initialCurtainDown_AnimationOrders[1].animation[initialCurtainDown_AnimationOrders[1].clipToPlay.name].weight = 1;
		initialCurtainDown_AnimationOrders[1].animation[initialCurtainDown_AnimationOrders[1].clipToPlay.name].normalizedTime = 0;
		initialCurtainDown_AnimationOrders[1].animation.Sample();
		initialCurtainDown_AnimationOrders[1].animation[initialCurtainDown_AnimationOrders[1].clipToPlay.name].enabled = false;
	}
	/// <summary>
	/// Same as SetCurtainClosed, but samples the close clip at its start, so the curtain shows as open.
	/// </summary>
	void SetCurtainOpen() {
		initialCurtainDown_AnimationOrders[0].animation.gameObject.SetActive(true);
		initialCurtainDown_AnimationOrders[0].animation[initialCurtainDown_AnimationOrders[0].clipToPlay.name].enabled = true;
		initialCurtainDown_AnimationOrders[0].animation[initialCurtainDown_AnimationOrders[0].clipToPlay.name].weight = 1;
		initialCurtainDown_AnimationOrders[0].animation[initialCurtainDown_AnimationOrders[0].clipToPlay.name].normalizedTime = 0;
		initialCurtainDown_AnimationOrders[0].animation.Sample();
		initialCurtainDown_AnimationOrders[0].animation[initialCurtainDown_AnimationOrders[0].clipToPlay.name].enabled = false;
	}

	/// <summary>
	/// Resets the step machine to step 0, so coop data is reloaded and InitGame reallocates all
	/// team lists before anything else runs.
	/// </summary>
	public void RetryOnlineConnection() {
		currentStep = 0;
		StartCoroutine(DoNext());
	}

	public void NoOnlineTripleAvailable() {
		onlineTripleAvailable = false;
	}

	/// <summary>
	/// Sets up a single-team game in slot 0: teamCount is 1 and teamsTurnX is 0. It then waits for
	/// any coop upload still in progress, so later steps read settled OnlineData state.
	/// </summary>
	IEnumerator InitGame() {
        Debug.Log("OnlineCoop:InitGame");
		teamTriples = new List<TripleClass>[2];
		teamTriples[0] = new List<TripleClass> ();
		teamTriples[1] = new List<TripleClass> ();

		teamStats = new List<bool>[1];
		teamStats[0] = new List<bool>();

		teamCount = 1;
		teamsTurnX = 0;
		teamPoints = new int[2];
		recentRound = -1;

		ROUNDS = rounds;
		
		guessedPicIndex = -1;

		while (od.GetCoopTripleUploadState() == OnlineData.UploadState.uploading) {
			yield return null;
		}

		yield return null;
	}


	/// <summary>
	/// Requires at least one triple in teamTriples[teamsTurnX]. The last one added supplies its
	/// first texture as the picture to imitate.
	/// </summary>
	IEnumerator GuideIN() {
        Debug.Log("GuideIN (teamTripleCount: " + teamTriples[teamsTurnX].Count + ")");

        SetPictureToMimic(teamTriples[teamsTurnX][teamTriples[teamsTurnX].Count - 1].allTextures[0] as Texture2D);

        // Restarts the webcam texture if it was stopped, for example by step 7 of an earlier turn.
        if (wTex != null && !wTex.isPlaying)
        {
            //reset the movie
            wTex.Play();
        }

        yield return StartCoroutine(DoAnimations(guideIN_AnimationOrders));
	}
	IEnumerator GuideOUT() {
        //rotate it back!
        OnlineModeMirrorTryfix(ref webcamMeshRenderer);

        yield return StartCoroutine(DoAnimations(guideOUT_AnimationOrders));
	}

	/// <summary>
	/// Fixed order: the lens is shown and animated, the coroutine waits for the photo click, the
	/// lens is removed, then the shot is taken and finalised. Only after a frame end does the
	/// mimic-out animation play.
	/// </summary>
	IEnumerator MimicIN() {
		ActivateLense(true);
		yield return StartCoroutine(DoAnimations(mimicIN_AnimationOrders));
		yield return StartCoroutine(PlayLenseAnim());
		yield return StartCoroutine(WaitForInputToMakePhoto(clickToPhoto_AnimationOrders));
		DeactivateLense();
		yield return StartCoroutine(DoTakeImageStuff());
        WebcamshotFinished();
        yield return new WaitForEndOfFrame();
		yield return StartCoroutine(DoAnimations(mimicOUT_AnimationOrders));
	}

	/// <summary>
	/// Fills the riddle pictures and sets the friend's mimicked picture as the guess picture. It
	/// caches that picture as the friend's social picture, then sets riddleMode. While riddleMode
	/// is on, a DoNext call only re-enables interaction.
	/// </summary>
	IEnumerator ShowRiddleIN() {
        Debug.Log("ShowRiddleIN > SetRiddlePictures");
		SetRiddlePictures(triple);

        //always set for triple pos! (just in case our game the other way around first)
        SetOnlineStrangerModeGuessPic(triple.mimicedPic);

        SavePicAsSocialFriendPic();

        riddleMode = true;
		yield return StartCoroutine(DoAnimations(showRiddleIN_AnimationOrders));
	}

    /// <summary>
    /// Caches the friend's mimicked picture as a 128-scaled PNG named after friendUid in
    /// persistentDataPath. The stored path and a Unix-seconds timestamp go into player prefs. The
    /// cache is refreshed when no path is stored, the file is missing, or the timestamp is older
    /// than 259200 s. For example, a picture saved at 1000000 counts as too old from 1259201 on.
    /// </summary>
    void SavePicAsSocialFriendPic() {
        string ourPicFriend = PPS.GetString(PPS.FriendSocialPicPath + friendUid);
        bool picTooOld = false;
        if (PPS.HasKey(PPS.FriendSocialPicPath + friendUid))
        {
            int savedTime = PPS.GetInt(PPS.FriendSocialPicTime + friendUid);
            // The current Unix time in seconds minus the saved time. Only checked when a path key
            // exists; otherwise picTooOld stays false.
            if ((int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds - savedTime > 259200) //3 tage = 259200s
            {
                picTooOld = true;
            }
        }
        if (ourPicFriend == string.Empty || ourPicFriend.Length < 1 || !File.Exists(ourPicFriend) || picTooOld)
        {
            string toSavePath = string.Empty;

            toSavePath = Application.persistentDataPath;

            if (!Directory.Exists(toSavePath))
            {
                Directory.CreateDirectory(toSavePath);
            }
            toSavePath += "/" + friendUid + ".png";

            Texture2D tToSave = Instantiate(triple.mimicedPic);

            PicFunctions.Rescale(ref tToSave, 128);

            //set the new and overwrite
            PPS.SaveValue(PPS.FriendSocialPicPath + friendUid, toSavePath);
            PPS.SaveValue(PPS.FriendSocialPicTime + friendUid, (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds);

            // Prefs are updated even when the file is not rewritten. An existing, fresh file at
            // toSavePath is kept as is.
            if (!File.Exists(toSavePath) || picTooOld)
            {
                File.WriteAllBytes(toSavePath, tToSave.EncodeToPNG());
            }
        }
    }

    /// <summary>
    /// The riddle root is deactivated while the curtain is closed, so the swap is not visible.
    /// </summary>
    IEnumerator ShowRiddleOUT() {
		yield return StartCoroutine(DoCurtainClose(false));
		showRiddleOUT_AnimationOrders[0].animation.GetComponent<Transform>().root.gameObject.SetActive(false);
		yield return StartCoroutine(DoCurtainOpen(false));
	}

    /// <summary>
    /// Fires the correct-answer sequence without waiting for it, and logs the guess as correct with
    /// the chosen picture index.
    /// </summary>
    public override void PlayCorrect(int _guessedPicIndex)
    {
        StartCoroutine(CorrectIN(_guessedPicIndex));
        OnlineData.LogTripleEvent(true, triple.uid, triple.correctTexture, true, _guessedPicIndex);
    }

    /// <summary>
    /// Scores the guess, then stores a random value in 600..899 under CoopTripleId.
    /// ResumedAfterGuessing treats 550 or more as correct, so a restart after this point replays
    /// the win. The coroutine waits until riddleMode is cleared elsewhere. It then plays the
    /// incoming emotion animation before turning interaction back on.
    /// </summary>
    public override IEnumerator CorrectIN(int _guessedPicIndex)
    {
        Debug.Log("ONLINE COOP CorrectIN");
        guessedPicIndex = _guessedPicIndex;
        teamPoints[teamsTurnX]++;
        teamStats[teamsTurnX].Add(true);

        PPS.SaveValue(PPS.CoopTripleId + od.GetCurrentCoopUID(), UnityEngine.Random.Range(600, 900));
        PPS.SaveValue(PPS.CoopTripleGuessed + od.GetCurrentCoopUID(), guessedPicIndex);

        yield return StartCoroutine(DoAnimations(correctIN_AnimationOrders));
        while (riddleMode)
        {
            yield return null;
        }

        //set emotion
        if (sendEmotionPrefab != null)
        {
            sendEmotionPrefab.SetActive(true);
            foreach (Interact_Emotion emo in sendEmotionPrefab.GetComponentsInChildren<Interact_Emotion>())
            {
                // Every Interact_Emotion child is set to emoticon 2 with an empty string before
                // the incoming animation plays.
                emo.SetEmoticon(2, string.Empty);
            }
            Animation incomingAnim = sendEmotionPrefab.GetComponent<Animation>();
            incomingAnim.Play("SendEmotionIncoming");
            while (incomingAnim.isPlaying)
            {
                yield return null;
            }
        }
        //---

        Debug.Log("Set Interactable coded");
        interactable = true;
    }

    /// <summary>
    /// Counterpart of PlayCorrect: starts WrongIN and logs the guess as wrong.
    /// </summary>
    public override void PlayWrong(int _guessedPicIndex)
    {
        StartCoroutine(WrongIN(_guessedPicIndex));
        OnlineData.LogTripleEvent(true, triple.uid, triple.correctTexture, false, _guessedPicIndex);
    }

    /// <summary>
    /// Same flow as CorrectIN, with no point given. The stored value falls in 100..499, below the
    /// 550 threshold, so a resumed session replays a miss. The pause button is hidden first.
    /// </summary>
    public override IEnumerator WrongIN(int _guessedPicIndex)
    {
        Debug.Log("ONLINE COOP WrongIN");

		HidePauseButton(true);

        guessedPicIndex = _guessedPicIndex;
        teamStats[teamsTurnX].Add(false);

        PPS.SaveValue(PPS.CoopTripleId + od.GetCurrentCoopUID(), UnityEngine.Random.Range(100, 500));
        PPS.SaveValue(PPS.CoopTripleGuessed + od.GetCurrentCoopUID(), guessedPicIndex);

        yield return StartCoroutine(DoAnimations(wrongIN_AnimationOrders));
        while (riddleMode)
        {
            yield return null;
        }

        //set emotion
        if (sendEmotionPrefab != null)
        {
            sendEmotionPrefab.SetActive(true);
            foreach (Interact_Emotion emo in sendEmotionPrefab.GetComponentsInChildren<Interact_Emotion>())
            {
                emo.SetEmoticon(2, string.Empty);
            }
            Animation incomingAnim = sendEmotionPrefab.GetComponent<Animation>();
            incomingAnim.Play("SendEmotionIncoming");
            while (incomingAnim.isPlaying)
            {
                yield return null;
            }
        }
        //---

        Debug.Log("Set Interactable coded");
        interactable = true;
    }

    /// <summary>
    /// Ends the game. fromSummary means the result was already settled by the friend's upload, so
    /// only the revenge flag is cleared. Otherwise our final state is uploaded first. On upload
    /// failure the coroutine stops before the resume keys are deleted, and the pause button comes
    /// back. On success the resume keys are removed, the running-game list is updated, and the
    /// triumph or game-over screen loads.
    /// </summary>
    IEnumerator CoopGameFinish(bool gameOver, bool fromSummary)
    {

        // With no triple in the list, the current triple is added so the finish screens have one
        // to show.
        // After a resume the game can end before a triple is loaded; then none is added.
        if (teamTriples[teamsTurnX].Count == 0 && triple != null)
        {
            //if we cheated our way out - add triple
            teamTriples[teamsTurnX].Add(triple);
        }

        if (fromSummary)
        {
            PPS.SaveValue(PPS.CurrentCoopGameRevenge, 0);
        }
        else
        {

            //update once more with the last changes
            od.CoopGameFinished(guessedPicIndex, gameOver);

            StartCoroutine(ShowLoadingAnim(uploadingGameObject));

            while (od.GetCoopTripleUploadState() == OnlineData.UploadState.uploading)
            {
                yield return null;
            }

            if (od.GetCoopTripleUploadState() == OnlineData.UploadState.failed)
            {
                EnablePauseButton();
                HidePauseButton(false);
                yield break;
            }

            OnlineHub.doNotUpdateHubNextTime = true;
            //fulltutorial
            PPS.SaveValue(PPS.CurrentCoopGameRevenge, 1);
        }
        //delete saved disconnect stuff
        PPS.DeleteKey(PPS.CoopTripleId + od.GetCurrentCoopUID());
        PPS.DeleteKey(PPS.CoopTripleGuessed + od.GetCurrentCoopUID());

        yield return StartCoroutine(CloseCurtain());
        yield return StartCoroutine(SaveCoopPics());

        if (!gameOver)
        {
            StartCoroutine(LoadAndInitTriumphScreen());
        }
        else
        {
            StartCoroutine(LoadAndInitGameOverScreen(-1));
        }
    }

    /// <summary>
    /// Returns false when no guess outcome is stored for this coop UID. Otherwise it replays the
    /// stored outcome into teamStats and teamPoints and restores guessedPicIndex. Values below 550
    /// (written by WrongIN in 100..499) count as wrong. Others (600..899 from CorrectIN) count as
    /// correct and add a point.
    /// </summary>
    bool ResumedAfterGuessing() {
        if (!PPS.HasKey(PPS.CoopTripleId + od.GetCurrentCoopUID()))
        {
            return false;
        }
        Debug.Log("ResumedAfterGuessing: " + PPS.GetInt(PPS.CoopTripleId + od.GetCurrentCoopUID()));
        if (PPS.GetInt(PPS.CoopTripleId + od.GetCurrentCoopUID()) < 550)
        {
            teamStats[teamsTurnX].Add(false);
            guessedPicIndex = PPS.GetInt(PPS.CoopTripleGuessed + od.GetCurrentCoopUID());
        }
        else
        {
            teamPoints[teamsTurnX]++;
            teamStats[teamsTurnX].Add(true);
            guessedPicIndex = PPS.GetInt(PPS.CoopTripleGuessed + od.GetCurrentCoopUID());
        }

        return true;
    }

	IEnumerator EndIN() {
		yield return StartCoroutine(DoAnimations(endIN_AnimationOrders));
	}

	/// <summary>
	/// Polls every frame until triple exists and has slot picNr. The texture is then assigned
	/// exactly as in the direct path of AssignTextToTextureTriple.
	/// </summary>
	IEnumerator WaitForTripleToInitialise(UnityEngine.Object textureObj, int picNr) {
		while (triple == null || picNr >= triple.allTextures.Length) {
			yield return null;
		}
		triple.allTextures[picNr] = textureObj;
		TextExtractedAndAssigned();
		Debug.Log(Time.realtimeSinceStartup + " assigned triple in WaitForTripleToInitialise");
	}

    void DisableFlacker() {
        foreach(ColorFlacker cf in colorFlackers)
        {
            cf.enabled = false;
        }
    }

    void DisableObject()
    {
        foreach (GameObject go in reenactmentObjectsToDisable)
        {
            go.SetActive(false);
        }
    }

    void EnableObject()
    {
        foreach (GameObject go in reenactmentObjectsToEnable)
        {
            go.SetActive(true);
        }
    }

	/// <summary>
	/// The step machine. Each call runs the case for currentStep. A case either advances
	/// currentStep and waits for the next click, or advances it and calls DoNext itself, or ends
	/// the game through CoopGameFinish.
	/// </summary>
	public override IEnumerator DoNext() {
        //We click next when we are on guessing/ingame situation - but riddle is showing currently
        //Don't care about currentStep, just reactivate
        if (riddleMode)
        {
            interactable = true;
            yield break;
        }

        Debug.Log("DoNext currentStep " + currentStep);

        // Each call is keyed by its Time.time. If DontDoStepsTwice records that key in
        // abortedDoNext, this call stops here.
        float timeCalled = Time.time;
        int stepWas = currentStep;

        yield return StartCoroutine(DontDoStepsTwice(6, timeCalled));

        if (abortedDoNext.Contains(timeCalled))
        {
            // When this call is the only aborted one and the step moved on while it waited,
            // interaction has to be re-enabled here or the UI stays locked.
            if (abortedDoNext.Count == 1)
            {
                Debug.Log("abortedDoNext contains us " + timeCalled + " - do we need to call AllowInteraction again?");
                if (stepWas != currentStep)
                {
                    Interactable_CodeDependent();
                    Debug.Log("Yes we do!");
                }
            }
            abortedDoNext.Remove(timeCalled);
            yield break;
        }

        switch (currentStep)
        {
            case 0:
                od.LoadCoopData();
                yield return StartCoroutine(InitGame());

                TextMesh vizText = roundVizualisationLoka.GetComponent<TextMesh>();
                // The round is clamped into 1..limit. Round 0 shows as 1, and round 10 with a
                // limit of 8 shows as 8.
                vizText.text += " " + Mathf.Clamp(od.GetCurrentCoopRound(), 1, od.GetUserScript().GetOnlineCoopRoundLimit());

                currentStep++;
				//first loading
                if (od.GetCurrentCoopRound() <= 1)
                {
                    od.DeleteCodedCurtain();
                    yield return StartCoroutine(DoAnimations(loadingDataIN_AnimationOrders));
                }
                else
                {
                    //if we came from level loaded by hub
                    loadingDataOUT_AnimationOrders[0].animation.gameObject.SetActive(false);

                    yield return StartCoroutine(od.ShowGenericCurtainHor(true));
                    while(od.activeCodedCurtain != null)
                    {
                        yield return null;
                    }
                    yield return StartCoroutine(DoAnimations(teamTurnIN_AnimationOrders));
                    StartCoroutine(DoNext());
                }
                break;
            case 1:
                // Round 1 plays the loading-out and team-turn-in animations here, because step 0
                // did not.
                if (od.GetCurrentCoopRound() <= 1)
                {
                    yield return StartCoroutine(DoAnimations(loadingDataOUT_AnimationOrders));
                    yield return StartCoroutine(DoAnimations(teamTurnIN_AnimationOrders));
                }

                //give a little time to comprehend (and see each other emotions)
                yield return new WaitForSeconds(1f);

                yield return StartCoroutine(DoAnimations(teamTurnOUT_AnimationOrders));

				// The download indicator is shown only if an upload is still running, but it is
				// dismissed in either case.
				if (od.GetCoopTripleUploadState() == OnlineData.UploadState.uploading) {
					StartCoroutine(ShowLoadingAnim(downloadingGameObject));
				}

				while (od.GetCoopTripleUploadState() == OnlineData.UploadState.uploading) {
					yield return null;
				}

				StartCoroutine(DismissLoadingAnim(downloadingGameObject, false));

                friendUid = od.GetCurrentCoopFriendName();
				// Branching: a new game goes straight to mimicking (step 5). An our-triple id of
				// "-1" goes to guessing (step 3) with no summary. Otherwise the summary runs (step
				// 2). When a guess was already stored, a stored miss ends the game as lost and a
				// stored hit jumps to mimicking.
				if (od.IsGameNewCoopGame()) {
                    //we directly mimic in this case
                    currentStep = 5;
                    Debug.Log("new coop game");
                    
				} else if(od.GetOurCoopTripleID() == "-1") {
                    if (!ResumedAfterGuessing())
                    {
                        currentStep = 3;
                        veryFirstGuessingRound = true;
                        Debug.Log("very first coop guessing round");
                    }
                    else
                    {
                        if (!teamStats[teamsTurnX][teamStats[teamsTurnX].Count - 1])
                        {
                            Debug.Log("cheated - finish");
                            StartCoroutine(CoopGameFinish(true, false));
                            yield break;
                        }
                        else
                        {
                            Debug.Log("cheated - go on");
                            currentStep = 5;
                        }
                    }
				} else {
                    if (!ResumedAfterGuessing())
                    {
                        currentStep++;
                    }
                    else
                    {
                        if (!teamStats[teamsTurnX][teamStats[teamsTurnX].Count - 1])
                        {
                            Debug.Log("cheated - finish");
                            StartCoroutine(CoopGameFinish(true, false));
                            yield break;
                        }
                        else
                        {
                            Debug.Log("cheated - go on");
                            currentStep = 5;
                        }
                    }
				}

                // Runs the step chosen above. The finish branches return before this line.
                StartCoroutine(DoNext());
                break;
            case 2:
                // InitSummary itself sets currentStep to 3 and waits for the next click.
                yield return StartCoroutine(InitSummary());
                break;
            case 3:
                // The last round for the player who did not create the game ends as a win right
                // after a correct summary, with no new guess.
                if (od.GetCurrentCoopRound() >= userDataScript.GetOnlineCoopRoundLimit() && !od.DidWeCreatedThisCoopGame() && !coopGameGuessedSummaryWrong)
                {
                    //WE HAVE TO MIMIC NOW!
                    StartCoroutine(CoopGameFinish(false, true));
                    yield break;
                }
                if (coopGameGuessedSummaryWrong)
                {
                    StartCoroutine(CoopGameFinish(true, true));
                    yield break;
                }

                // Only after a summary: the curtain hides the summary root being disabled and the
                // friend's triple loading.
                if (!veryFirstGuessingRound)
                {
                    yield return StartCoroutine(DoCurtainClose(false));
                }

                guessedSummaryCorrectPic1.animation.gameObject.GetComponent<Transform>().root.gameObject.SetActive(false);

                yield return StartCoroutine(LoadCoopTriple());

                if (!veryFirstGuessingRound)
                {
                    yield return StartCoroutine(DoCurtainOpen(false));
                }

                // A loaded triple with uid 0 shows a localized popup before the riddle.
                if (triple.uid == 0)
                {
                    yield return StartCoroutine(od.ShowLocalizedPopup(368, 321, 227, 0, string.Empty, string.Empty, string.Empty));
                }
                emotionNrChoosed = -1;
                // Pictures stay unclickable during the riddle-in animation, so a guess cannot fire
                // before the riddle is fully shown.
                RiddlePicturesClickable(false);
                yield return StartCoroutine(ShowRiddleIN());
                currentStep++;
                RiddlePicturesClickable(true);

                break;
            // Reached by the click after a guess. A miss ends the game as lost and uploads. On the
            // last round, the non-creator wins before the riddle is hidden, and the creator wins
            // after it is hidden.
            case 4:
                //We have to mimic now!
                if (!teamStats[teamsTurnX][teamStats[teamsTurnX].Count - 1])
                {
                    StartCoroutine(CoopGameFinish(true, false));
                    yield break;
                }
                if (od.GetCurrentCoopRound() == od.GetUserScript().GetOnlineCoopRoundLimit() && !od.DidWeCreatedThisCoopGame())
                {
                    StartCoroutine(CoopGameFinish(false, false));
                    yield break;
                }

                yield return StartCoroutine(ShowRiddleOUT());
                DisableFlacker();
                DisableObject();
                EnableObject();

                if (od.GetCurrentCoopRound() == userDataScript.GetOnlineCoopRoundLimit() && od.DidWeCreatedThisCoopGame())
                {
                    StartCoroutine(CoopGameFinish(false, false));
                    yield break;
                }

                currentStep++;
                StartCoroutine(DoNext());
                break;
            case 5:
                // Gets the triple to mimic. Its correctTexture is stored, because step 6 restores
                // it before the social picture is saved and the triple uploaded.
                yield return StartCoroutine(GetTriple());

                originalCorrectTextureNr = triple.correctTexture;

                riddleMode = false;
                interactable = true;

                yield return StartCoroutine(InitWebcam(5f));
				// Holds this step for as long as webCamInitFailed is true.
				while (webCamInitFailed) {
					yield return null;
				}

                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();

                //call now - will be overwritten by tripleinit by internet behaviour: plus: web tex must be init'ed first [so wait frames above!]
                RotateWebcamUV();

                // The triple must be initialised, and its mimic picture extracted and checked,
                // before lenses, webcam and InitTriple run. GuideIN then needs it in teamTriples.
                while (!tripleInitialised)
                {
                    yield return null;
                }
                CheckExtraction_OnlyMimicPic();
                
                while (!extracted)
                {
					yield return null;
				}

				yield return StartCoroutine(CheckCorrectExtracted_OnlyMimic());
				InitLenses();

				yield return StartCoroutine(StartWebcam());
				InitTriple(triple);
                currentStep++;
                yield return StartCoroutine(GuideIN());
                break;
            // Plays the mimic sequence, asks for push permission, then uploads the triple with the
            // guess index and chosen emotion. If the upload fails, currentStep stays at 6 and the
            // resume keys are kept, so the next DoNext repeats this whole step.
            case 6:
                DisablePauseButton();
                ActivateLense(false);
                yield return StartCoroutine(GuideOUT());
                yield return StartCoroutine(PlayLenseAnim());
                yield return StartCoroutine(FirstLenseReady());
                HidePauseButton(true);
                yield return StartCoroutine(MimicIN());

                yield return StartCoroutine(od.AskForPush());

                //summary screen: execute for mimic: save as social pic
                triple.correctTexture = originalCorrectTextureNr;
                SavePicAsOurSocialPic();

                od.UploadCoopTriple(friendUid, ref triple, guessedPicIndex,emotionNrChoosed);

                StartCoroutine(ShowLoadingAnim(uploadingGameObject));
				while (od.GetCoopTripleUploadState() == OnlineData.UploadState.uploading) {
					yield return null;
				}
                
                if (od.GetCoopTripleUploadState() == OnlineData.UploadState.failed)
                {
                    EnablePauseButton();
                    HidePauseButton(false);

                    yield break;
                }

                //delete saved disconnect stuff
                PPS.DeleteKey(PPS.CoopTripleId + od.GetCurrentCoopUID());
                PPS.DeleteKey(PPS.CoopTripleGuessed + od.GetCurrentCoopUID());

                OnlineHub.doNotUpdateHubNextTime = true;
                currentStep++;
                // The continue prompt is placed at a fixed position, shown and animated, and
                // interaction is turned on so its click can reach step 7.
                continueAfterMimicUpload.GetComponent<Transform>().position = new Vector3(0, -3.2f, 0);
                continueAfterMimicUpload.SetActive(true);
                continueAfterMimicUpload.GetComponent<Animation>().Play();
                Interactable_CodeDependent();
				yield return StartCoroutine(DismissLoadingAnim(uploadingGameObject, false));
                break;
            // Leaves the game: the curtain closes, the webcam texture stops, the ad count is
            // reported, and this object and the curtain are kept across the load of scene 9. Once
            // the hub reports it is initialised, the curtain reopens, hub interaction is reset and
            // refreshed, and both objects are destroyed.
            case 7:
                yield return StartCoroutine(DoCurtainClose(false));

                if (wTex != null)
                {
                    //stop it (no sound needed?)
                    wTex.Stop();
                }

                //send ad report
                int newAdCount = UserProfile.GetPhpAds(UserProfile.phpAdCoopOnline, "Hallo", "Tazuki" + UnityEngine.Random.Range(0, 10), 5);
                // A non-positive result from GetPhpAds falls back to the fixed AdPlusCoopOnline
                // count.
                if (newAdCount > 0)
                {
                    od.AdCount(newAdCount);
                }
                else
                {
                    //do not switch to false - 10 - since we may come back a lot
                    od.AdCount(UserProfile.AdPlusCoopOnline);
                }

                yield return StartCoroutine(SaveCoopPics());

                mimicIN_AnimationOrders[0].animation.GetComponent<Transform>().root.gameObject.SetActive(false);
		
				DontDestroyOnLoad(initialCurtainDown_AnimationOrders[0].animation.gameObject);
				this.gameObject.name += "toDelete";
                // The AudioListener is turned off so it does not run beside the new scene's
                // listener. The object is unparented because DontDestroyOnLoad only keeps root
                // objects.
                GetComponent<AudioListener>().enabled = false;
				GetComponent<Transform>().parent = null;
				DontDestroyOnLoad(this.gameObject);

                UnityEngine.SceneManagement.SceneManager.LoadScene(9);
				yield return new WaitForEndOfFrame();
				yield return new WaitForEndOfFrame();
				yield return new WaitForEndOfFrame();
				
				//activate interaction in new scene, so you cannot stop teh wait time!
				while(!OnlineHub.hubIsInited) {
					yield return null;
				}

				yield return StartCoroutine(DoCurtainOpen(false));

                InteractableElement.EmptyRemoveExceptions();
                InteractableElement.SetInteraction(false);

                OnlineHub hub = FindObjectOfType<OnlineHub>();
                if (hub)
                {
                    hub.scrollableGames.GetComponent<ScrollableElement>().RemoveOutOfScreenStuff();
                    hub.avatarButton.Calc();
                }

                Destroy(this.gameObject, 0.1f);
				Destroy(initialCurtainDown_AnimationOrders[0].animation.gameObject);
				
				break;
		}
	}
	
	/// <summary>
	/// Routes downloaded image bytes to our or the friend's save coroutine. Both write into
	/// persistentDataPath.
	/// </summary>
	public void ByteTextureToSave(byte[] byteTexture, bool ourPic) {
        if (ourPic)
        {
            StartCoroutine(SaveOurCoopPic(GetCoopSavePicPath(), byteTexture));
        }
        else
        {
            StartCoroutine(SaveFriendsCoopPic(GetCoopSavePicPath(), byteTexture));
        }

        byteTexture = null;
	}

	public override void AssignTextToTextureTriple(UnityEngine.Object textureObj, int picNr) {
        Debug.Log("AssignTextToTextureTriple " + picNr);
		// A texture that arrives before its slot exists is assigned by the wait coroutine once the
		// slot exists.
		if (triple == null || picNr >= triple.allTextures.Length) {
			Debug.Log("Remove this since it cannot happen!? we check initialised always before! ");
			StartCoroutine(WaitForTripleToInitialise(textureObj, picNr));
			return;
		}
        else
        {
            triple.allTextures[picNr] = textureObj;
		    Debug.Log(Time.realtimeSinceStartup + " assigned triple in AssignTextToTextureTriple");
            TextExtractedAndAssigned();
        }
	}

	/// <summary>
	/// The triple is loaded by id and correct index with the given mimicked picture, then
	/// initialised. tripleInitialised and extraction are awaited by the caller.
	/// </summary>
	public IEnumerator SetTripleDataByDB(Texture2D mimicedPic, int tripleID, int correctPic) {
		yield return StartCoroutine(GetThisTriple(tripleID, correctPic, mimicedPic));
		InitTriple(triple);
	}

	public void PlayerPrefsAddLastGuessed(int id) {
	}

	private void ShowScoreUp() {
	}

	/// <summary>
	/// Both values are parsed with int.Parse, so a non-numeric string from OnlineData throws. Any
	/// difference between guessed and correct marks the summary as wrong.
	/// </summary>
	IEnumerator InitSummary() {
		int guessedPic = int.Parse(od.GetOurCoopTripleGuessed());
		int correctPic = int.Parse(od.GetOurCoopTripleCorrect());

		coopGameGuessedSummaryWrong = guessedPic == correctPic? false : true;

		yield return StartCoroutine(InitGuessedSummary("notSet", "notSet", "notSet", guessedPic, od.GetOurCoopPic(), correctPic, int.Parse(od.GetOurCoopTripleID())));
		int putCorrecPictureTo;
		// The displayed order is reshuffled. guessedPic becomes the guessed picture's new index,
		// and putCorrecPictureTo is where the correct picture goes.
		guessedPic = ShuffleCorrectTexture(guessedPic, out putCorrecPictureTo);
		
		if (od.GetCurrentCoopEmotion() > -1)
		{
			emotions = new List<GameObject>();
			// The emotion index is clamped to the prefab array. Emotion 7 with four prefabs uses
			// index 3.
			emotions.Add(Instantiate(receiveEmitionPrefab[Mathf.Clamp(od.GetCurrentCoopEmotion(), 0, receiveEmitionPrefab.Length - 1)]));
			yield return StartCoroutine(PlayGuessedSummary (putCorrecPictureTo, guessedPic, false, emotions));
		}
		else
		{
			yield return StartCoroutine(PlayGuessedSummary(putCorrecPictureTo, guessedPic, false, null));
		}
		
		
		if(coopGameGuessedSummaryWrong) {
			HidePauseButton(true);
		}
		// Ends with step 3 armed, riddleMode off and interaction on, so the next click runs the
		// guessing step.
		currentStep = 3;
		riddleMode = false;
		Interactable_CodeDependent();
	}

	/// <summary>
	/// Loads the friend's triple from OnlineData strings, which are parsed with int.Parse. It then
	/// waits for initialisation and for extraction of all its pictures.
	/// </summary>
	IEnumerator LoadCoopTriple() {
        yield return StartCoroutine(SetTripleDataByDB(od.GetFriendCoopPic(), int.Parse(od.GetFriendCoopTripleID()), int.Parse(od.GetFriendCoopTripleCorrect())));
        while (!tripleInitialised)
        {
            yield return null;
        }
        CheckExtraction();
        while (!extracted)
        {
            yield return null;
        }
	}

	/// <summary>
	/// Registers the current coop UID in the semicolon-separated RunningCoopGames pref, only when
	/// it is not already there. For example, "a1;" with id "b2" becomes "a1;b2;".
	/// </summary>
	IEnumerator SaveCoopPics() {
		string coopsPpsString = PPS.GetString(PPS.RunningCoopGames);
		List<string> coops;
		if(coopsPpsString == string.Empty) {
			coops = new List<string>();
		} else {
			coops = new List<string>(coopsPpsString.Split(';'));
		}

		
		string id = od.GetCurrentCoopUID();
		if(coops.Count == 0 || !coops.Contains(id)) {
			coopsPpsString += id + ";";
			PPS.SaveValue(PPS.RunningCoopGames, coopsPpsString);
		}
		
		yield return null;
	}

	string GetCoopSavePicPath() {
		return Application.persistentDataPath;
	}

    /// <summary>
    /// Writes our picture under a random name: a prefix of 0..98 followed by 10000..99998, so
    /// prefix 42 and 57311 give "/4257311.jpeg". If that file already exists, nothing is written
    /// and no path is stored. The key combines the coop UID and round.
    /// </summary>
    IEnumerator SaveOurCoopPic(string dataPath, byte[] convertedTexture)
    {
        string randomPrefix = UnityEngine.Random.Range(0, 99).ToString();

        if (!Directory.Exists(dataPath))
        {
            Directory.CreateDirectory(dataPath);
        }

        string coopPicPath = "/" + randomPrefix + UnityEngine.Random.Range(10000, 99999) + ".jpeg";
        if (!File.Exists(dataPath + coopPicPath))
        {
            File.WriteAllBytes(dataPath + coopPicPath, convertedTexture);
            PPS.SaveValue(PPS.CoopGameSavedPicPaths + od.GetCurrentCoopUID() + od.GetCurrentCoopRound(), dataPath + coopPicPath);
        }

        convertedTexture = null;

        yield return null;
    }

    /// <summary>
    /// Same as SaveOurCoopPic, except the pref key also includes the friend name, so the friend's
    /// picture for a round does not overwrite ours.
    /// </summary>
    IEnumerator SaveFriendsCoopPic(string dataPath, byte[] convertedTexture)
    {
        string randomPrefix = UnityEngine.Random.Range(0, 99).ToString();

        if (!Directory.Exists(dataPath))
        {
            Directory.CreateDirectory(dataPath);
        }

        string coopPicPath = "/" + randomPrefix + UnityEngine.Random.Range(10000, 99999) + ".jpeg";
        if (!File.Exists(dataPath + coopPicPath))
        {
            File.WriteAllBytes(dataPath + coopPicPath, convertedTexture);
            PPS.SaveValue(PPS.CoopGameSavedPicPaths + od.GetCurrentCoopUID() + od.GetCurrentCoopFriendName() + od.GetCurrentCoopRound(), dataPath + coopPicPath);
        }

        convertedTexture = null;

        yield return null;
    }

    /// <summary>
    /// Stores the emotion to send with the step 6 upload.
    /// </summary>
    public void SetEmotionChoosed(int nr) {
        emotionNrChoosed = nr;
    }

}
