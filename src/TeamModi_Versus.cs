/*
 * Runs a local two-team (or co-op, when isTwoPlayer is set) picture-guessing mode as a step
 * machine in DoNext, where each call plays one step's animations and advances currentStep. Steps
 * 0–4 set up teams, start the webcam, show the picture to mimic, take the photo and reveal the
 * riddle pictures. PlayCorrect or PlayWrong then update teamPoints and teamStats. Step 5 decides
 * whether the game ends, and step 6 starts the next round by setting currentStep back to 2. Triple
 * data, webcam, lens and score labels live in the Game base class and are shared by all steps.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TeamModi_Versus : Game
{
    #region SerializeFields

    [SerializeField]
    public AnimationOrderClass[] buildTeamIN_AnimationOrders;

    [SerializeField]
    public AnimationOrderClass[] buildTeamOUT_AnimationOrders;

    /// <summary>
    /// Must hold at least two entries: TeamsTurn plays entry 0 before starting the webcam and entry
    /// 1 after the extraction check.
    /// </summary>
    [SerializeField]
    public AnimationOrderClass[] teamsTurn_AnimationOrders;

    /// <summary>
    /// Must hold at least two entries: entry 0 plays first, then the coroutine waits until the
    /// triple is initialised and extracted, and only then plays entry 1.
    /// </summary>
    [SerializeField]
    [Tooltip("AllowInteraction is scripted!")]
    public AnimationOrderClass[] teamsLookAwayIN_AnimationOrders;

    [SerializeField]
    public AnimationOrderClass[] teamsLookAwayOUT_AnimationOrders;

    [SerializeField]
    public AnimationOrderClass[] guideIN_AnimationOrders;

    [SerializeField]
    public AnimationOrderClass[] guideOUT_AnimationOrders;

    [Tooltip("AllowInteraction is scripted!")]
    [SerializeField]
    public AnimationOrderClass[] mimicIN_AnimationOrders;

    [SerializeField]
    public AnimationOrderClass clickToPhoto_AnimationOrders;

    [SerializeField]
    public AnimationOrderClass[] teamLookAgainIN_AnimationOrders;

    [SerializeField]
    [Tooltip("AllowInteraction is scripted!")]
    public AnimationOrderClass[] teamLookAgainOUT_AnimationOrders;

    [SerializeField]
    public AnimationOrderClass[] showRiddleIN_AnimationOrders;

    [SerializeField]
    public AnimationOrderClass[] correctIN_AnimationOrders;

    [SerializeField]
    public AnimationOrderClass[] wrongIN_AnimationOrders;

    /// <summary>
    /// In team mode, entry 0 is used for team 0 and entry 1 for team 1. Co-op mode uses only entry
    /// 0 for a correct guess but plays the whole wrong-guess array.
    /// </summary>
    [SerializeField]
    public AnimationOrderClass[] showScoreRight_AnimationOrders;

    [SerializeField]
    public AnimationOrderClass[] showScoreWrong_AnimationOrders;

    /// <summary>
    /// Turned off and on at the end of step 5, disable list first. An object listed in both arrays
    /// therefore ends up active.
    /// </summary>
    public GameObject[] reenactmentObjectsToDisable;
    public GameObject[] reenactmentObjectsToEnable;
    public ColorFlacker[] colorFlackers;

    [SerializeField]
    public AnimationOrderClass[] guessedEndCurtainIN_AnimationOrders;

    [SerializeField]
    public AnimationOrderClass[] guessedEndCurtainOUT_AnimationOrders;

    [SerializeField]
    public AnimationOrderClass[] endIN_AnimationOrders;

    [Tooltip("if true, we will play endIn anim after we guessed wrong")]
    public bool isTwoPlayer = false;
    #endregion

    #region Fields

    /// <summary>
    /// In team mode this is the score that can end the game. In co-op mode the game ends once
    /// recentRound + 2 reaches it; with 8, that is when recentRound is 6.
    /// </summary>
    public int rounds = 8;

    /// <summary>
    /// Set by every wrong guess in either mode, but only read in step 5 when isTwoPlayer is true,
    /// where it ends the co-op game through TwoPlayerLoose.
    /// </summary>
    private bool twoPlayerGuessedWrong = false;

    #endregion

    #region MonoBehaviour

    void Awake()
    {
        interactable = false;   //old, but should be there

        Debug.Log("TeamModi_Versus:Awake");

        DontDestroyOnLoad(gameObject);

        if (isTwoPlayer)
        {
            OnlineData.LogSumAvg("PlayLokalCoop", "started");
        }
        else
        {
            OnlineData.LogSumAvg("PlayLokalTeam", "started");
        }

        // Starts the step machine; InitGame runs from case 0 of DoNext.
        StartCoroutine(DoNext());
    }

    IEnumerator InitGame()
    {
        Debug.Log("TeamModi_Versus:InitGame");

        // Two teams are always set up here, each with its own list of triples and its own list of
        // correct/wrong results, indexed by teamsTurnX.
        teamTriples = new List<TripleClass>[2];
            teamTriples[0] = new List<TripleClass>();
            teamTriples[1] = new List<TripleClass>();
        teamStats = new List<bool>[2];
            teamStats[0] = new List<bool>();
            teamStats[1] = new List<bool>();
        teamCount = 2;
        teamsTurnX = 0;
        teamPoints = new int[teamCount];
        recentRound = -1;
        ROUNDS = rounds;

        // InitGame is the first thing case 0 of DoNext runs.
        yield return StartCoroutine(DoAnimations(initialCurtainDown_AnimationOrders));
    }

    IEnumerator BuildTeamsIN()
    {
        yield return StartCoroutine(DoAnimations(buildTeamIN_AnimationOrders));
    }

    IEnumerator BuildTeamsOUT()
    {
        yield return StartCoroutine(DoAnimations(buildTeamOUT_AnimationOrders));
    }

    IEnumerator TeamsTurn()
    {
        // Hides the grandparent of the red score label's object while a turn begins.
        scoreTeamRed.gameObject.GetComponent<Transform>().parent.parent.gameObject.SetActive(false);
        yield return StartCoroutine(DoAnimations(new AnimationOrderClass[] { teamsTurn_AnimationOrders[0] }));
        yield return StartCoroutine(InitWebcam(5f));

        // Frame waits surround CheckExtraction so it runs with the webcam started and before the
        // second turn animation.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        CheckExtraction();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        yield return StartCoroutine(DoAnimations(new AnimationOrderClass[] { teamsTurn_AnimationOrders[1] }));
    }

    IEnumerator TeamLookAwayIN()
    {
        CheckExtraction();

        Debug.Log("--> TeamLookAwayIN animation started " + Time.time);

        yield return StartCoroutine(DoAnimations(new AnimationOrderClass[] { teamsLookAwayIN_AnimationOrders[0] }));

        Debug.Log("--> TeamLookAwayIN animation finished " + Time.time);

        // Polls once per frame, first for tripleInitialised and then for extracted. The second
        // look-away animation therefore waits until the triple's textures are ready and
        // CheckCorrectExtracted has finished.
        while (!tripleInitialised)
        {
            yield return null;
        }
        CheckExtraction();
        while (!extracted)
        {
            yield return null;
        }
        yield return StartCoroutine(CheckCorrectExtracted());

        yield return StartCoroutine(DoAnimations(new AnimationOrderClass[] { teamsLookAwayIN_AnimationOrders[1] }));
    }

    IEnumerator TeamLookAwayOUT()
    {
        // Rotates the webcam UVs and starts the webcam before the look-away-out animations, then
        // initialises the current triple so the following guide step can read it.
        RotateWebcamUV();
        yield return StartCoroutine(StartWebcam());//before DoAnimations or camChecks might get broken

        InitTriple(triple);

        yield return StartCoroutine(DoAnimations(teamsLookAwayOUT_AnimationOrders));
    }

    IEnumerator GuideIN()
    {
        // Takes the newest triple of the team whose turn it is and shows its correct texture as
        // the picture to mimic. The as-cast gives null if that entry is not a Texture2D.
        SetPictureToMimic(teamTriples[teamsTurnX][teamTriples[teamsTurnX].Count - 1].allTextures[teamTriples[teamsTurnX][teamTriples[teamsTurnX].Count - 1].correctTexture] as Texture2D);
        if (wTex != null && !wTex.isPlaying)
        {
            wTex.Play();
        }
        yield return StartCoroutine(DoAnimations(guideIN_AnimationOrders));
    }

    IEnumerator GuideOUT()
    {
        yield return StartCoroutine(DoAnimations(guideOUT_AnimationOrders));
    }

    IEnumerator MimicIN()
    {
        ActivateLense(true);

        yield return StartCoroutine(DoAnimations(mimicIN_AnimationOrders));
        yield return StartCoroutine(PlayLenseAnim());

        // Waits for the photo input, removes the lens, then processes the image.
        // WebcamshotFinished is called only after that processing completes.
        yield return StartCoroutine(WaitForInputToMakePhoto(clickToPhoto_AnimationOrders));
        DeactivateLense();
        yield return StartCoroutine(DoTakeImageStuff());

        WebcamshotFinished();
        yield return new WaitForEndOfFrame();   // for new triple

        // Started without waiting, so MimicIN (and with it case 3 of DoNext) finishes while the
        // look-again animation may still be playing.
        StartCoroutine(TeamLookAgainIN());
    }

    IEnumerator TeamLookAgainIN()
    {
        yield return StartCoroutine(DoAnimations(teamLookAgainIN_AnimationOrders));
    }

    IEnumerator TeamLookAgainOUT()
    {
        yield return StartCoroutine(DoAnimations(teamLookAgainOUT_AnimationOrders));
    }

    IEnumerator ShowRiddleIN()
    {
        SetRiddlePictures(triple);
        // Once riddleMode is set, DoNext only re-enables interaction and returns, so the step
        // machine stays on step 5 while riddleMode holds.
        riddleMode = true;
        yield return StartCoroutine(DoAnimations(showRiddleIN_AnimationOrders));
    }

    public override void PlayCorrect(int _guessedPicIndex)
    {
        // The result is logged straight away; the score animation runs on its own coroutine.
        StartCoroutine(CorrectIN(_guessedPicIndex));

        OnlineData.LogTripleEvent(false, triple.uid, triple.correctTexture, true, _guessedPicIndex);
    }

    public override IEnumerator CorrectIN(int _guessedPicIndex)
    {
        // The labels are filled from teamPoints as they stand before this guess's point is added.
        // In co-op mode only the red label is used, showing the sum of both teams.
        if (!isTwoPlayer)
        {
            scoreTeamRed.text = "" + teamPoints[0];
            scoreTeamBlue.text = "" + teamPoints[1];
        }
        else
        {
            scoreTeamRed.text = "" + (teamPoints[0] + teamPoints[1]);
        }
        // Only the team in turn gains a point, and its stats list records one entry per guess:
        // true here, false in WrongIN.
        teamPoints[teamsTurnX]++;
        teamStats[teamsTurnX].Add(true);

        yield return StartCoroutine(DoAnimations(correctIN_AnimationOrders));

        if (!isTwoPlayer)
        {
            if (teamsTurnX == 0)
            {
                yield return StartCoroutine(DoAnimations(new AnimationOrderClass[] { showScoreRight_AnimationOrders[0] }));
            }
            else
            {
                yield return StartCoroutine(DoAnimations(new AnimationOrderClass[] { showScoreRight_AnimationOrders[1] }));
            }
        }
        else
        {
            yield return StartCoroutine(DoAnimations(new AnimationOrderClass[] { showScoreRight_AnimationOrders[0] }));
        }
    }

    public override void PlayWrong(int _guessedPicIndex)
    {
        StartCoroutine(WrongIN(_guessedPicIndex));

        OnlineData.LogTripleEvent(false, triple.uid, triple.correctTexture, false, _guessedPicIndex);
    }
    
    public override IEnumerator WrongIN(int _guessedPicIndex)
    {
        if (!isTwoPlayer)
        {
            scoreTeamRed.text = "" + teamPoints[0];
            scoreTeamBlue.text = "" + teamPoints[1];
        }
        else
        {
            scoreTeamRed.text = "" + (teamPoints[0] + teamPoints[1]);
        }
        // A wrong guess adds no point, only a false entry in the current team's stats.
        teamStats[teamsTurnX].Add(false);

        twoPlayerGuessedWrong = true;

        yield return StartCoroutine(DoAnimations(wrongIN_AnimationOrders));

        if (!isTwoPlayer)
        {
            if (teamsTurnX == 0)
            {
                yield return StartCoroutine(DoAnimations(new AnimationOrderClass[] { showScoreWrong_AnimationOrders[0] }));
            }
            else
            {
                yield return StartCoroutine(DoAnimations(new AnimationOrderClass[] { showScoreWrong_AnimationOrders[1] }));
            }
        }
        else
        {
            yield return StartCoroutine(DoAnimations(showScoreWrong_AnimationOrders));
        }
    }
    
    IEnumerator GuessedEndCurtainIN()
    {
        yield return StartCoroutine(DoAnimations(guessedEndCurtainIN_AnimationOrders));
    }

    IEnumerator GuessedEndCurtainOUT()
    {
        if (!isTwoPlayer)
        {
            // In team mode the count is only passed on while recentRound is at most 8. A positive
            // result from UserProfile.GetPhpAds is used; otherwise the fixed
            // UserProfile.AdPlusTeamVS value is used.
            if (recentRound <= 8)
            {
                int newAdCount = UserProfile.GetPhpAds(UserProfile.phpAdTeam, "Halasflo", "Tazuki" + UnityEngine.Random.Range(0, 10), 5);

                if (newAdCount > 0)
                {
                    od.AdCount(newAdCount);
                }
                else
                {
                    od.AdCount(UserProfile.AdPlusTeamVS);
                }
            }
        }
        else
        {

            int newAdCount = UserProfile.GetPhpAds(UserProfile.phpAdCoopLokal, "Halasflo", "Tadfszuki" + UnityEngine.Random.Range(0, 10), 5);

            if (newAdCount > 0)
            {
                od.AdCount(newAdCount);
            }
            else
            {
                od.AdCount(UserProfile.AdPlusCoopLokal);
            }
        }

        // Advances the round and switches teams before the closing animation, so the next turn
        // starts with the new team in place.
        NextRound(true);
        ChangeTeamStuff();
        yield return new WaitForEndOfFrame();
        yield return StartCoroutine(DoAnimations(guessedEndCurtainOUT_AnimationOrders));

    }

    IEnumerator EndIN()
    {
        yield return StartCoroutine(DoAnimations(endIN_AnimationOrders));
        // The triumph screen loads on its own coroutine, after the end animations.
        StartCoroutine(LoadAndInitTriumphScreen());//load triumphScreen
    }

    IEnumerator TwoPlayerLoose()
    {
        yield return StartCoroutine(DoAnimations(endIN_AnimationOrders));
        // The co-op loss reuses the end animations, then loads the game-over screen with -1.
        StartCoroutine(LoadAndInitGameOverScreen(-1));
    }

    void DisableFlacker() 
    {
        foreach (ColorFlacker cf in colorFlackers)
        {
            cf.enabled = false;
        }
    }

    void DisableObject()
    {
        foreach (var o in reenactmentObjectsToDisable)
        {
            o.SetActive(false);
        }
    }

    void EnableObject()
    {

        foreach (var o in reenactmentObjectsToEnable)
        {
            o.SetActive(true);
        }
    }

    #endregion

    #region Methods

    public override IEnumerator DoNext()
    {
        if (riddleMode)
        {
            interactable = true;
            yield break;
        }

        Debug.Log("DoNext currentStep " + currentStep);

        // The call's start time identifies this call in abortedDoNext. If the time is listed after
        // DontDoStepsTwice returns, this call stops. When it is the only aborted entry and
        // currentStep changed during the wait, Interactable_CodeDependent runs so interaction is
        // re-enabled.
        float timeCalled = Time.time;
        int stepWas = currentStep;
        yield return StartCoroutine(DontDoStepsTwice(6, timeCalled));
        if (abortedDoNext.Contains(timeCalled))
        {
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
                yield return StartCoroutine(InitGame());
                // currentStep is increased before GetTriple starts in the background, so the
                // triple loads while the build-teams animation plays.
                ++currentStep;
                StartCoroutine(GetTriple());
                yield return StartCoroutine(BuildTeamsIN());
                break;
            case 1:
                yield return StartCoroutine(BuildTeamsOUT());
                yield return StartCoroutine(TeamsTurn());
                // Each case increases currentStep before its last, awaited animation, so a DoNext
                // issued during that animation resolves to the next step.
                ++currentStep;
                yield return StartCoroutine(TeamLookAwayIN());
                break;
            case 2:
                InitLenses();
                yield return StartCoroutine(TeamLookAwayOUT());
                ++currentStep;
                yield return StartCoroutine(GuideIN());
                break;
            case 3:
                DisablePauseButton();
                ActivateLense(false);
                yield return StartCoroutine(GuideOUT());
                yield return StartCoroutine(PlayLenseAnim());
                yield return StartCoroutine(FirstLenseReady());
                ++currentStep;
                yield return StartCoroutine(MimicIN());
                break;
            case 4:
                yield return StartCoroutine(TeamLookAgainOUT());
                // The riddle pictures stay unclickable until they are fully shown and the step has
                // advanced to 5.
                RiddlePicturesClickable(false);
                yield return StartCoroutine(ShowRiddleIN());
                ++currentStep;
                RiddlePicturesClickable(true);
                break;
            case 5:
                if (isTwoPlayer && twoPlayerGuessedWrong)
                {
                    yield return StartCoroutine(TwoPlayerLoose());
                    yield break;
                }

                // Team-mode example with rounds = 8. When recentRound is even, 8:6 ends the game
                // but 8:8 continues. When recentRound is odd, the leader must have at least 8 and
                // the other team must not be exactly one behind, so 8:6 ends while 8:7 continues.
                int pointToPlay = rounds;

                if (!isTwoPlayer)
                {
                    if (recentRound % 2 == 0)
                    {
                        Debug.Log("even round count - check if somebody reached score of " + pointToPlay + " or more!");
                        if (teamPoints[0] != teamPoints[1])
                        {
                            if (teamPoints[0] >= pointToPlay || teamPoints[1] >= pointToPlay)
                            {
                                yield return StartCoroutine(EndIN());
                                yield break;
                            }
                        }

                        ++currentStep;
                        yield return StartCoroutine(GuessedEndCurtainIN());
                    }
                    else
                    {
                        if (teamPoints[0] >= pointToPlay || teamPoints[1] >= pointToPlay)
                        {
                            Debug.Log("one team has " + pointToPlay + " or more points " + teamPoints[0] + " to " + teamPoints[1]);
                            if (teamPoints[0] > teamPoints[1] && teamPoints[0] >= pointToPlay && teamPoints[1] != teamPoints[0] - 1)
                            {
                                yield return StartCoroutine(EndIN());
                                yield break;
                            }
                            else
                            {
                                if (teamPoints[1] > teamPoints[0] && teamPoints[1] >= pointToPlay && teamPoints[0] != teamPoints[1] - 1)
                                {
                                    yield return StartCoroutine(EndIN());
                                    yield break;
                                }

                                ++currentStep;
                                yield return StartCoroutine(GuessedEndCurtainIN());
                            }
                        }
                        else
                        {
                            ++currentStep;
                            yield return StartCoroutine(GuessedEndCurtainIN());
                        }
                    }
                }
                else
                {
                    Debug.Log("TWO PLAYER: recentRound = " + recentRound + " +2 >= " + pointToPlay + " ?");
                    if (recentRound + 2 >= pointToPlay)
                    {
                        yield return StartCoroutine(EndIN());
                        yield break;
                    }

                    ++currentStep;
                    yield return StartCoroutine(GuessedEndCurtainIN());
                }

                // Clears the finished triple's textures and resets the reenactment objects. DoNext
                // then runs again right away to play step 6.
                RemoveTexturesFromTriple();
                DisableFlacker();
                DisableObject();
                EnableObject();

                StartCoroutine(DoNext());
                break;
            case 6:
                yield return StartCoroutine(GuessedEndCurtainOUT());

                if (!isTwoPlayer)
                {
                    int newAdCount = UserProfile.GetPhpAds(UserProfile.phpAdTeam, "Mal3asflo", "Dadfszuki" + UnityEngine.Random.Range(0, 10), 5);

                    if (newAdCount > 0)
                    {
                        od.AdCount(newAdCount);
                    }
                    else
                    {
                        od.AdCount(UserProfile.AdPlusTeamVS);
                    }
                }
                else
                {
                    
                    int newAdCount = UserProfile.GetPhpAds(UserProfile.phpAdCoopLokal, "Halasflo", "Tadfszuki" + UnityEngine.Random.Range(0, 10), 5);

                    if (newAdCount > 0)
                    {
                        od.AdCount(newAdCount);
                    }
                    else
                    {
                        od.AdCount(UserProfile.AdPlusCoopLokal);
                    }
                }

                // Sets the in-game curtain flag and waits for od.WillShowAd. It then checks
                // OnlineData.premiumPopupActive two frames later and, if it was active, waits
                // until it clears before the flag is reset.
                OnlineData.UseIngameCurtain = true;
                yield return StartCoroutine(od.WillShowAd(false));

                yield return null; yield return null;
                var PremiumPopupWasActive = OnlineData.premiumPopupActive;
                yield return null; yield return null;

                if (PremiumPopupWasActive)
                {
                    while (OnlineData.premiumPopupActive)
                    {
                        yield return null;
                    }
                }

                OnlineData.UseIngameCurtain = false;

                // Loads the next triple in the background, plays the team's turn and sets
                // currentStep to 2. The following DoNext calls therefore repeat steps 2–5 for the
                // next round.
                StartCoroutine(GetTriple());

                yield return StartCoroutine(TeamsTurn());
                currentStep = 2;
                yield return StartCoroutine(TeamLookAwayIN());
                break;
        }
    }

    public override void AssignTextToTextureTriple(Object textureObj, int picNr)
    {
        Debug.Log("AssignTextToTextureTriple " + picNr);
        // If the triple is missing or too short for picNr, the texture is handed to
        // WaitForTripleToInitialise instead of being assigned.
        if (triple == null || picNr >= triple.allTextures.Length)
        {
            StartCoroutine(WaitForTripleToInitialise(textureObj, picNr));
        }
        else
        {
            triple.allTextures[picNr] = textureObj;
            TextExtractedAndAssigned();
            Debug.Log(Time.realtimeSinceStartup + " assigned triple in AssignTextToTextureTriple");
        }
    }

    #endregion
}
