/*
 * Runs one session of a single-player online picture mode as a step machine in DoNext, keyed by
 * currentStep. Step 0 resets the game and picks a step from the user's saved global state. Step 3
 * loads the user's own triple and readies the webcam, step 4 shows the guide, and step 5 takes the
 * photo with an OK-or-retake loop, uploads it and then fetches a stranger's triple. Steps 2 and 6
 * show that triple as a riddle and handle each guess, step 7 plays the result summary, and step 8
 * shows the share screen before going back to step 3. Some steps start DoNext again themselves;
 * others set currentStep and return, and the next step runs only when DoNext is called again from
 * outside. The coroutines share currentStep, riddleMode, interactable, animationIsPlaying,
 * curtainOpenState and teamStats, so the order in which these are set decides which step runs
 * next.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Facebook.Unity;

/// <summary>
/// Game subclass that keeps living across scene loads (see Awake) and returns to the hub scene
/// itself when the mode ends or fails.
/// </summary>
public class OnlineModi : Game
{
    static public bool ReEnactGlobalPicsInRow = false;
    static public bool PlayGlobalContinous = false;
    /// <summary>
    /// Error codes that CheckError compares against; a match is only logged.
    /// </summary>
    public static readonly string[] MM_ERRORS = { "ee_098", "ee_099", "ee_100", "ee_101", "ee_102" };
    /// <summary>
    /// Each AnimationOrderClass array below is handed whole to DoAnimations, which the coroutines
    /// await before moving on, so every IN/OUT pair brackets one screen of the flow.
    /// </summary>
    [Space(20)]
    [SerializeField]
    public AnimationOrderClass[] loadingDataIN_AnimationOrders;
    [SerializeField]
    public AnimationOrderClass[] loadingDataOUT_AnimationOrders;
    [Tooltip("AllowInteraction is scripted!")]
    [SerializeField]
    public AnimationOrderClass[] inBetweenSummaryIN_AnimationOrders;
    [SerializeField]
    public AnimationOrderClass[] inBetweenSummaryOUT_AnimationOrders;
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
    public AnimationOrderClass[] mimicOUT_AnimationOrders;
    [SerializeField]
    [Tooltip("AllowInteraction is scripted!")]
    public AnimationOrderClass[] loadingTripleIN_AnimationOrders;
    [Tooltip("AllowInteraction is scripted!")]
    [SerializeField]
    public AnimationOrderClass[] loadingTripleOUT_AnimationOrders;
    [SerializeField]
    public AnimationOrderClass[] showRiddleIN_AnimationOrders;
    [SerializeField]
    public AnimationOrderClass[] showRiddleOUT_AnimationOrders;
    [SerializeField]
    public AnimationOrderClass[] correctIN_AnimationOrders;
    [SerializeField]
    public AnimationOrderClass[] correctOUT_AnimationOrders;
    [SerializeField]
    public AnimationOrderClass[] wrongIN_AnimationOrders;
    [SerializeField]
    public AnimationOrderClass[] wrongOUT_AnimationOrders;
    [SerializeField]
    public AnimationOrderClass[] okOrRetakeObjectsIN_AnimationOrders;
    [SerializeField]
    public AnimationOrderClass[] okOrRetakeObjectsOUT_AnimationOrders;
    /// <summary>
    /// After every guess in step 6, the colour flackers are disabled, this list is deactivated and
    /// the next list is activated, in that order.
    /// </summary>
    public GameObject[] reenactmentObjectsToDisable;
    public GameObject[] reenactmentObjectsToEnable;
    public ColorFlacker[] colorFlackers;
    [SerializeField]
    public AnimationOrderClass[] endIN_AnimationOrders;

    /// <summary>
    /// Set true when GetNewStrangerTriple starts and cleared only at the end of a load that
    /// succeeds; step 2 keeps its loading animation up while it is true.
    /// </summary>
    bool tripleToGuessStillLoading = false; //whether we're currently fetching new triple, for loading icon spread

    /// <summary>
    /// When set, step 0 always goes to step 3, and after the upload in step 5 the flow returns to
    /// step 0 with the curtain opened instead of moving on to guessing.
    /// </summary>
    public bool OnlyUploadTriples = false;

    /// <summary>
    /// Set by GetNewStrangerTriple when no stranger triple could be loaded; each caller clears it
    /// before the call and reads it afterwards.
    /// </summary>
    bool strangerTripleLoadError = false;

    /// <summary>
    /// OkOrRetake waits on waitForRetakeChoice each frame; RetakePicture and
    /// ContinueAfterMadePicture clear it and set retakeOrNot to pick the branch.
    /// </summary>
    private bool waitForRetakeChoice = true;
    private bool retakeOrNot = true;

    public GameObject shareScreen;
    public AnimationClip shareScreenIn;
    /// <summary>
    /// Slot that ShuffleCorrectTexture chose for the correct picture in the summary;
    /// GetMimicForShare reads the material at this index.
    /// </summary>
    int mimicedPicForGlobalShare = 0;

    /// <summary>
    /// How many stranger triples are guessed before the results are checked. The default of 3 is
    /// replaced in Awake by a positive server value, and step 0 lowers it by the guesses already
    /// made, never below 1.
    /// </summary>
    int triplesToMimicInRow = 3;
    /// <summary>
    /// Snapshot of the summary hierarchy's activeSelf flags, taken once by SaveSummaryObjectStates
    /// and restored by ResetSummaryObjects before each later summary.
    /// </summary>
    List<SummaryObjectState> summaryGosActiveState = null;

    /// <summary>
    /// Pairs a Transform with the activeSelf value it had when the snapshot was taken.
    /// </summary>
    class SummaryObjectState
    {
        public Transform t = null;
        public bool state = false;
        public SummaryObjectState(Transform _t, bool _state)
        {
            this.t = _t;
            this.state = _state;
        }
    }

    /// <summary>
    /// Written only by the four curtain methods below; IsCurtainClosed reads this flag rather than
    /// the animation itself.
    /// </summary>
    bool curtainOpenState = true;//means open but DO NOT USE for curtain-only-closing, because global mode uses that as well, aka don't kill it

    /// <summary>
    /// Copied into ROUNDS by InitGame.
    /// </summary>
    public int rounds = 8;

    /// <summary>
    /// Closes the curtain and then opens it, waiting for each animation to finish.
    /// </summary>
    IEnumerator DoCurtain()
    {
        yield return StartCoroutine(DoCurtainClose(false));
        yield return StartCoroutine(DoCurtainOpen(false));
    }
    /// <summary>
    /// Plays element 1 of initialCurtainDown_AnimationOrders. With setClosed it first snaps the
    /// curtain to its closed pose so the animation starts from there. animationIsPlaying stays true
    /// until the animation ends, and steps 4 and 6 wait on that flag.
    /// </summary>
    IEnumerator DoCurtainOpen(bool setClosed)
    {
        animationIsPlaying = true;
        if (setClosed)
        {
            SetCurtainClosed();
        }
        yield return StartCoroutine(DoAnimations(new AnimationOrderClass[] { initialCurtainDown_AnimationOrders[1] }));

        curtainOpenState = true;
        animationIsPlaying = false;
    }
    /// <summary>
    /// Same as DoCurtainOpen, but uses element 0 and, with setOpen, snaps the curtain to its open
    /// pose first.
    /// </summary>
    IEnumerator DoCurtainClose(bool setOpen)
    {
        animationIsPlaying = true;
        if (setOpen)
        {
            SetCurtainOpen();
        }
        yield return StartCoroutine(DoAnimations(new AnimationOrderClass[] { initialCurtainDown_AnimationOrders[0] }));

        curtainOpenState = false;
        animationIsPlaying = false;
    }

    bool IsCurtainClosed()
    {
        return !curtainOpenState;
    }

    /// <summary>
    /// Jumps the opening clip to its first frame and samples it, so the curtain shows closed at
    /// once without playing.
    /// </summary>
    void SetCurtainClosed()
    {
        initialCurtainDown_AnimationOrders[1].animation.gameObject.SetActive(true);
        initialCurtainDown_AnimationOrders[1].animation[initialCurtainDown_AnimationOrders[1].clipToPlay.name].enabled = true;
        initialCurtainDown_AnimationOrders[1].animation[initialCurtainDown_AnimationOrders[1].clipToPlay.name].weight = 1;
        initialCurtainDown_AnimationOrders[1].animation[initialCurtainDown_AnimationOrders[1].clipToPlay.name].normalizedTime = 0;
        initialCurtainDown_AnimationOrders[1].animation.Sample();
        // Disabling the state after Sample leaves the sampled pose on screen without letting the
        // clip go on being evaluated.
        initialCurtainDown_AnimationOrders[1].animation[initialCurtainDown_AnimationOrders[1].clipToPlay.name].enabled = false;

        curtainOpenState = false;
    }
    /// <summary>
    /// Jumps the closing clip to its first frame, so the curtain shows open at once without
    /// playing.
    /// </summary>
    void SetCurtainOpen()
    {
        initialCurtainDown_AnimationOrders[0].animation.gameObject.SetActive(true);
        initialCurtainDown_AnimationOrders[0].animation[initialCurtainDown_AnimationOrders[0].clipToPlay.name].enabled = true;
        initialCurtainDown_AnimationOrders[0].animation[initialCurtainDown_AnimationOrders[0].clipToPlay.name].weight = 1;
        initialCurtainDown_AnimationOrders[0].animation[initialCurtainDown_AnimationOrders[0].clipToPlay.name].normalizedTime = 0;
        initialCurtainDown_AnimationOrders[0].animation.Sample();
        initialCurtainDown_AnimationOrders[0].animation[initialCurtainDown_AnimationOrders[0].clipToPlay.name].enabled = false;

        curtainOpenState = true;
    }

    /// <summary>
    /// Marks the object as not interactable, keeps it alive across scene loads, finds the
    /// OnlineData component by tag and the UserProfile, applies a positive server value for
    /// triplesToMimicInRow, logs the start, and then starts the step machine.
    /// </summary>
    void Awake()
    {
        interactable = false;
        Debug.Log("GLOBAL MODE :Awake");
        DontDestroyOnLoad(gameObject);
        od = GameObject.FindGameObjectWithTag("OnlineTag").GetComponent<OnlineData>();
        userDataScript = FindObjectOfType<UserProfile>();

        if (UserProfile.phpGlobalTripleInRow > 0)
        {
            triplesToMimicInRow = UserProfile.phpGlobalTripleInRow;
        }

        OnlineData.LogSumAvg("PlayGlobal", "started");

        StartCoroutine(DoNext());
    }

    /// <summary>
    /// Sends the step machine back to step 0, which runs InitGame again and chooses the next step
    /// from the global state.
    /// </summary>
    public void RetryOnlineConnection()
    {
        currentStep = 0;
        StartCoroutine(DoNext());
    }
    public void NoOnlineTripleAvailable() //old PHP method
    {
        onlineTripleAvailable = false;
    }

    /// <summary>
    /// Sets up the one-team bookkeeping the base game expects: one list of triples, one list of
    /// guess results, one points slot, team 0 on turn, recentRound -1 and ROUNDS taken from rounds.
    /// </summary>
    void InitGame()
    {
        Debug.Log("Global Modi:InitGame");
        teamTriples = new List<TripleClass>[1];
        for (int i = 0; i < teamTriples.Length; i++)
        {
            teamTriples[i] = new List<TripleClass>();
        }
        teamStats = new List<bool>[1];
        for (int i = 0; i < teamStats.Length; i++)
        {
            teamStats[i] = new List<bool>();
        }
        teamCount = 1;
        teamsTurnX = 0;
        teamPoints = new int[teamCount];

        recentRound = -1;
        ROUNDS = rounds;
    }

    /// <summary>
    /// Plays the end animation set and returns when it finishes.
    /// </summary>
    IEnumerator EndIN()
    {
        yield return StartCoroutine(DoAnimations(endIN_AnimationOrders));
    }

    /// <summary>
    /// Waits for the triple to be ready, then stores the texture in its slot and counts it as
    /// extracted.
    /// </summary>
    IEnumerator WaitForTripleToInitialise(UnityEngine.Object textureObj, int picNr)
    {
        // Polls once per frame, with no time limit, until the triple exists and has a slot for
        // picNr.
        while (triple == null || picNr >= triple.allTextures.Length)
        {
            yield return null;
        }
        triple.allTextures[picNr] = textureObj;
        TextExtractedAndAssigned();
        Debug.Log(Time.realtimeSinceStartup + " assigned triple in WaitForTripleToInitialise");
    }

    /// <summary>
    /// Loads the given stranger triple by number, correct index and other person's picture, then
    /// initialises the current triple. A null argument resets the application instead.
    /// </summary>
    IEnumerator SetTripleDataByDB(OnlineData.StrangerTripleClass currentStrangerTriple)
    {
        Debug.Log("SetTripleDataByDB");
        // A null triple resets the application and stops here.
        if (currentStrangerTriple == null)
        {//error?
            od.ResetApplicationTo();
            yield break;
        }
        yield return StartCoroutine(GetThisTriple(currentStrangerTriple.currentStrangerTripleNr, currentStrangerTriple.currentStrangerTripleCorrect, currentStrangerTriple.otherPeoplesPic));
        InitTriple(triple);
    }

    /// <summary>
    /// Turns off every colour flacker; step 6 calls it after each guess.
    /// </summary>
    void DisableFlacker()
    {
        foreach (ColorFlacker flacker in colorFlackers)
        {
            flacker.enabled = false;
        }
    }
    void DisableObject()
    {
        foreach (GameObject g in reenactmentObjectsToDisable)
        {
            g.SetActive(false);
        }
    }
    void EnableObject()
    {
        foreach (GameObject g in reenactmentObjectsToEnable)
        {
            g.SetActive(true);
        }
    }


    /// <summary>
    /// Keeps the ids of the last 100 guessed triples as one string in which each id ends with ';'.
    /// The count is the number of split parts minus one, because the trailing ';' leaves an empty
    /// last part: "5;9;" splits into "5", "9" and "" and counts 2. Under 100 the id is appended. At
    /// 100 the text up to and including the first ';' is cut off and the new id appended, so the
    /// oldest id is dropped and the count stays 100. With no saved key the list starts as "id;".
    /// </summary>
    public void PlayerPrefsAddLastGuessed(int id)
    {
        if (PPS.HasKey(PPS.LastGuessedOnlineTriples))
        {
            string listString = PPS.GetString(PPS.LastGuessedOnlineTriples);
            int triplesWeHave = listString.Split(';').Length - 1;
            if (triplesWeHave < 100)
            {
                Debug.Log("LastGuessedTriples triplesWeHave < 100: " + listString);
                PPS.SaveValue(PPS.LastGuessedOnlineTriples, listString + id + ';');
            }
            else
            {
                listString = listString.Substring(listString.IndexOf(';') + 1);
                Debug.Log("LastGuessedTriples triplesWeHave was 100: " + listString);
                PPS.SaveValue(PPS.LastGuessedOnlineTriples, listString + id + ';');
            }
        }
        else
        {
            Debug.Log("LastGuessedTriples first PlayerPrefs initialisation");
            PPS.SaveValue(PPS.LastGuessedOnlineTriples, id + ";");
        }
    }

    /// <summary>
    /// Starts the webcam and waits three frames before RotateWebcamUV. It then waits for the triple
    /// to initialise and for the mimic picture alone to be extracted, and finally checks that
    /// extraction. loadingTimer first holds the real time elapsed up to the extraction wait, then
    /// adds each frame's time while it waits.
    /// </summary>
    IEnumerator MimicInit()
    {
        float loadingTimer = Time.realtimeSinceStartup;

        yield return StartCoroutine(InitWebcam(5.0f));

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        RotateWebcamUV();

        while (!tripleInitialised)
        {
            yield return null;
        }

        CheckExtraction_OnlyMimicPic();

        loadingTimer = Time.realtimeSinceStartup - loadingTimer;
        while (!extracted)
        {
            loadingTimer += Time.deltaTime;
            yield return null;
        }
        yield return StartCoroutine(CheckCorrectExtracted_OnlyMimic());
    }
    /// <summary>
    /// Shows texture 0 of the triple as the picture to copy and restarts the webcam texture if it
    /// exists and has stopped.
    /// </summary>
    IEnumerator GuideIN()
    {
        SetPictureToMimic(triple.allTextures[0] as Texture2D);
        if (wTex != null && !wTex.isPlaying)
        {
            wTex.Play();
        }
        yield return StartCoroutine(DoAnimations(guideIN_AnimationOrders));
    }
    /// <summary>
    /// Passes the webcam renderer by reference to the mirror correction before the guide leaves the
    /// screen.
    /// </summary>
    IEnumerator GuideOUT()
    {
        OnlineModeMirrorTryfix(ref this.webcamMeshRenderer);
        yield return StartCoroutine(DoAnimations(guideOUT_AnimationOrders));
    }
    /// <summary>
    /// Photo sequence: lens on, mimic animations, lens animation, wait for the tap, lens off,
    /// capture, finish the shot, wait one frame, then let the user accept or retake.
    /// </summary>
    IEnumerator MimicIN()
    {
        ActivateLense(true);
        yield return StartCoroutine(DoAnimations(mimicIN_AnimationOrders));
        yield return StartCoroutine(PlayLenseAnim());
        yield return StartCoroutine(WaitForInputToMakePhoto(clickToPhoto_AnimationOrders));
        DeactivateLense();
        yield return StartCoroutine(DoTakeImageStuff());
        WebcamshotFinished();
        yield return new WaitForEndOfFrame();

        yield return StartCoroutine(OkOrRetake());
    }    
    /// <summary>
    /// Loops until the user accepts the photo. Each pass shows the OK/retake buttons, turns general
    /// interaction off, waits for a choice and hides the buttons again. A retake counts an ad with
    /// the value 7, reverts the camera and runs the whole photo sequence again, and the buttons
    /// then come back. When the IN animation set is null, the choice is skipped and the first photo
    /// is kept.
    /// </summary>
    IEnumerator OkOrRetake()
    {
        Debug.Log("Retake Or Not");
        if (this.okOrRetakeObjectsIN_AnimationOrders == null)
        {
            yield break;
        }

        // Starting as true makes the loop run at least once; only ContinueAfterMadePicture sets it
        // false, which ends the loop.
        retakeOrNot = true;
        while (retakeOrNot)
        {
            yield return StartCoroutine(DoAnimations(this.okOrRetakeObjectsIN_AnimationOrders));
            InteractableElement.SetInteraction(false);
            waitForRetakeChoice = true;
            while (waitForRetakeChoice)
            {
                yield return null;
            }
            yield return StartCoroutine(DoAnimations(this.okOrRetakeObjectsOUT_AnimationOrders));
            InteractableElement.SetInteraction(true);
            if (retakeOrNot)
            {
                Debug.Log("Do Retake!");
                GameObject.FindGameObjectWithTag("OnlineTag").GetComponent<OnlineData>().AdCount(7);
                yield return StartCoroutine(RevertCamForGlobalRetake());
                ActivateLense(true);
                yield return StartCoroutine(DoAnimations(mimicIN_AnimationOrders));
                yield return StartCoroutine(PlayLenseAnim());
                yield return StartCoroutine(WaitForInputToMakePhoto(clickToPhoto_AnimationOrders));
                DeactivateLense();
                yield return StartCoroutine(DoTakeImageStuff());
                WebcamshotFinished();
            }
            yield return null;
            EnablePauseButton();
        }
    }
    /// <summary>
    /// Button callback: ends the wait in OkOrRetake and asks for another photo.
    /// </summary>
    public void RetakePicture()
    {
        Debug.Log("RetakePicture");
        waitForRetakeChoice = false;
        retakeOrNot = true;
    }
    /// <summary>
    /// Button callback: ends the wait in OkOrRetake and keeps the current photo.
    /// </summary>
    public void ContinueAfterMadePicture()
    {
        Debug.Log("ContinueAfterMadePicture");
        waitForRetakeChoice = false;
        retakeOrNot = false;
    }


    /// <summary>
    /// Uses a stranger triple left over from an earlier request when OnlineData still has one;
    /// otherwise it asks OnlineData to load more. If there is still no triple, it sets
    /// strangerTripleLoadError and returns at once. Otherwise it waits until the triple is
    /// initialised and extracted and then clears tripleToGuessStillLoading.
    /// </summary>
    IEnumerator GetNewStrangerTriple()
    {
        tripleToGuessStillLoading = true;

        if (od.GetTripleCountWeHaveToGuess() > 0)
        {//we have triples from same getTripleRequest earlier
            yield return StartCoroutine(SetTripleDataByDB(od.GetGlobalStrangerTriple()));
        }
        else
        {//we have to load new triples
            Debug.Log("We have to load new triples");
            yield return StartCoroutine(od.LoadGlobalTriple(this, 0));
            if (od.GetGlobalStrangerTriple() != null)
            {
                strangerTripleLoadError = false;
                yield return StartCoroutine(SetTripleDataByDB(od.GetGlobalStrangerTriple()));
            }
            else
            {
                Debug.LogWarning("###### ERROR when trying to get seperate new stranger triples in GlobalMode!");
                strangerTripleLoadError = true;
                yield break;
            }
        }

        while (!tripleInitialised)
        {
            yield return null;
        }
        CheckExtraction();//extraction should be real quick now
        while (!extracted)
        {
            yield return null;
        }
        tripleToGuessStillLoading = false;
    }
    /// <summary>
    /// Puts the triple's pictures and the stranger's mimic on the riddle screen and sets
    /// riddleMode, which makes DoNext return early until it is cleared. It then plays the riddle
    /// animations and shows the report button.
    /// </summary>
    IEnumerator ShowRiddleIN()
    {
        Debug.Log("ShowRiddleIN > SetRiddlePictures");
        SetRiddlePictures(triple);
        SetOnlineStrangerModeGuessPic(triple.mimicedPic);
        riddleMode = true;
        yield return StartCoroutine(DoAnimations(showRiddleIN_AnimationOrders));
        SetReportButton(true);
    }
    /// <summary>
    /// Looks only at the last result in the current team's teamStats list, so at least one guess
    /// must already be recorded.
    /// </summary>
    IEnumerator DoGuessedTripleOut()
    {
        if (teamStats[teamsTurnX][teamStats[teamsTurnX].Count - 1])
        {//user had the right picture
            yield return StartCoroutine(DoAnimations(correctOUT_AnimationOrders));
        }
        else
        {//user did wrong guess
            yield return StartCoroutine(DoAnimations(wrongOUT_AnimationOrders));
        }
    }
    /// <summary>
    /// Starts the correct-guess sequence and logs the event at once, before any of the animations
    /// have played.
    /// </summary>
    override public void PlayCorrect(int _guessedPicIndex)
    {
        StartCoroutine(CorrectIN(_guessedPicIndex));
        OnlineData.LogTripleEvent(online: true, tripleId: triple.uid, correctPic: triple.correctTexture, correct: true, guessed: _guessedPicIndex);
    }
    /// <summary>
    /// Counts an ad with the positive value from GetPhpAds, or with the default round value when it
    /// returns 0 or less. It then adds a point, records true in teamStats, pushes the guess to
    /// OnlineData and sets the pending XP. After the animations and an optional level-up, it waits
    /// until riddleMode is cleared elsewhere, plays the incoming emoticon panel if there is one,
    /// and finally sets interactable.
    /// </summary>
    public override IEnumerator CorrectIN(int _guessedPicIndex)
    {
        Debug.Log("ONLINE CorrectIN, guessed nr " + _guessedPicIndex);
        SetReportButton(false);
        int newAdCount = UserProfile.GetPhpAds(UserProfile.phpAdGlobal, "Hallo", "Tazuki" + UnityEngine.Random.Range(0, 10), 5);
        if (newAdCount > 0)
        {
            od.AdCount(newAdCount);//every time we get triple, count ads
        }
        else
        {
            od.AdCount(UserProfile.AdPlusGlobalRound);//every time we get triple, count ads
        }
        guessedPicIndex = _guessedPicIndex;
        teamPoints[teamsTurnX]++; //always one player so, ugh..add point(client side)
        teamStats[teamsTurnX].Add(true);//color summary screen red or green
        // Taken before the guess is pushed; the emoticon buttons below are set up with this
        // triple's uid and archive flag.
        OnlineData.StrangerTripleClass guessedTriple = od.GetGlobalStrangerTriple();
        od.PushGlobalGuessedTriple(true, guessedPicIndex);

        od.GetUserScript().SetFutureXpIncreasement(UserProfile.xpGlobalGuessed);

        yield return StartCoroutine(DoAnimations(correctIN_AnimationOrders));
        if (od.GetUserScript().GlobalGuessedXP())
        {//user either reached goal of mimic rounds + achieved personal xp boost and this is guessed now
            yield return StartCoroutine(DoLevelUpViz());
        }
        while (riddleMode)
        {
            yield return null;
        }
        if (sendEmotionPrefab != null)
        {
            sendEmotionPrefab.SetActive(true);
            Interact_Emotion[] emos = sendEmotionPrefab.GetComponentsInChildren<Interact_Emotion>();
            foreach (Interact_Emotion emo in emos)
            {
                emo.SetEmoticon(1, guessedTriple.currentStrangerTripleUID, guessedTriple.usedArchive);
            }
            Animation incomingAnim = sendEmotionPrefab.GetComponent<Animation>();
            incomingAnim.Play("SendEmotionIncoming");
            while (incomingAnim.isPlaying)
            {
                yield return null;
            }
        }

        Debug.Log("Set Interactable coded");
        interactable = true;
    }


    override public void PlayWrong(int _guessedPicIndex)
    {
        StartCoroutine(WrongIN(_guessedPicIndex));
        OnlineData.LogTripleEvent(online: true, tripleId: triple.uid, correctPic: triple.correctTexture, correct: false, guessed: _guessedPicIndex);
    }
    /// <summary>
    /// Same flow as CorrectIN, with these differences: the default ad count is always used, no
    /// point is added, false is recorded, the pending XP is 0 and there is no level-up check.
    /// </summary>
    public override IEnumerator WrongIN(int _guessedPicIndex)
    {
        Debug.Log("ONLINE WrongIN, guessed nr " + _guessedPicIndex);
        SetReportButton(false);
        od.AdCount(UserProfile.AdPlusGlobalRound);//every time we get triple, count ads
        guessedPicIndex = _guessedPicIndex;
        teamStats[teamsTurnX].Add(false);//color summary screen red or green
        OnlineData.StrangerTripleClass guessedTriple = od.GetGlobalStrangerTriple();
        od.PushGlobalGuessedTriple(false, guessedPicIndex);

        od.GetUserScript().SetFutureXpIncreasement(0);

        yield return StartCoroutine(DoAnimations(wrongIN_AnimationOrders));

        while (riddleMode)
        {
            yield return null;
        }
        if (sendEmotionPrefab != null)
        {
            sendEmotionPrefab.SetActive(true);
            Interact_Emotion[] emos = sendEmotionPrefab.GetComponentsInChildren<Interact_Emotion>();
            foreach (Interact_Emotion emo in emos)
            {
                emo.SetEmoticon(1, guessedTriple.currentStrangerTripleUID, guessedTriple.usedArchive);
            }
            Animation incomingAnim = sendEmotionPrefab.GetComponent<Animation>();
            incomingAnim.Play("SendEmotionIncoming");
            while (incomingAnim.isPlaying)
            {
                yield return null;
            }
        }

        Debug.Log("Set Interactable coded");
        interactable = true;
    }

    /// <summary>
    /// A reported triple counts as a wrong guess in teamStats, so it counts toward the guesses in a
    /// row too. Nothing is pushed to OnlineData. The method clears riddleMode so the following
    /// DoNext is not stopped by the riddle check.
    /// </summary>
    public void ContinueAfterReport()
    {
        guessedPicIndex = 0;
        //do the stuff from wrong in.
        teamStats[teamsTurnX].Add(false);//color summary screen red or green
        od.GetUserScript().SetFutureXpIncreasement(0);
        riddleMode = false;

        Debug.Log("Set Interactable coded");
        interactable = true;
        StartCoroutine(DoNext());
    }


    /// <summary>
    /// Entry point of the step machine. While a riddle is on screen, a call only makes the mode
    /// interactable and returns, so the current step is kept.
    /// </summary>
    override public IEnumerator DoNext()
    {
        if (riddleMode)
        {
            interactable = true;
            yield break;
        }

        Debug.Log("DoNext currentStep " + currentStep);

        // The call time identifies this call in abortedDoNext, which DontDoStepsTwice fills when
        // it cancels an overlapping call.
        float timeCalled = Time.time;
        int stepWas = currentStep; //this is just to see if the step changed in the deprecated scripted stuff below and the interactable needs to be updated
        yield return StartCoroutine(DontDoStepsTwice(6, timeCalled));
        if (abortedDoNext.Contains(timeCalled))
        {//we're inside that am-I-already-done-hereLoop, so abort now
            if (abortedDoNext.Count == 1)
            {//this means we've aborted the last step if the queue, so this is 100% the one setting active = true prematurely - check if we need to reset it
                Debug.Log("abortedDoNext contains us " + timeCalled + " - do we need to call AllowInteraction again?");
                if (stepWas != currentStep)
                {
                    Interactable_CodeDependent();
                    Debug.Log("Yes we do!");
                }
            }
            abortedDoNext.Remove(timeCalled); //otherwise we're blocked forever :/
            yield break; //abort this DoNext()
        }

        // Steps 0, 2, 4 and 7 end with break and do not start DoNext themselves, so the next step
        // waits for an outside call; steps 3, 5, 6 and 8 start it directly. Step 1 is never set
        // here.
        switch (currentStep)
        {
            case 0:
                InitGame();
                SetReportButton(false);
                Debug.Log("Current Global State: " + od.GetUserScript().globalGameState);
                // Maps the saved global state to the first step: no state or a seen result leads
                // to loading our own triple (3), an uploaded mimic or some guesses lead to
                // guessing (2), and all guesses made leads to the summary (7).
                switch (od.GetUserScript().globalGameState)
                {
                    case UserProfile.GlobalStateEnum.notSet:
                        currentStep = 3; //skip guessing, mimicing, load sum screen
                        break;
                    case UserProfile.GlobalStateEnum.mimicUploaded:
                    case UserProfile.GlobalStateEnum.guessedSome:
                        currentStep = 2; //triple to guess
                        // The clamp keeps the subtraction from going below zero. With 3 in a row
                        // and 2 already guessed, 1 is left; with 5 already guessed the clamp gives
                        // 3, the result is 0, and the next line raises it to 1.
                        triplesToMimicInRow -= Mathf.Clamp(od.GetUserScript().globalGameGuessedPics, 0, triplesToMimicInRow);
                        if (triplesToMimicInRow <= 0)
                        {
                            triplesToMimicInRow = 1;//set to one so we aren't getting any errors, let's rather play as often as we can
                        }
                        Debug.Log("triplesToMimicInRow = " + triplesToMimicInRow + ", since we already guessed: " + od.GetUserScript().globalGameGuessedPics);

                        strangerTripleLoadError = false;
                        // On a load error the state is set back to notSet, and DoNext is restarted
                        // straight away at step 3 so the user mimics instead.
                        yield return StartCoroutine(GetNewStrangerTriple());
                        if (strangerTripleLoadError)
                        {
                            od.GetUserScript().globalGameState = UserProfile.GlobalStateEnum.notSet; //try to set back to original state
                            strangerTripleLoadError = false;
                            currentStep = 3; //load sum screen when error and do this exact method again instantly
                            StartCoroutine(DoNext());
                            yield break;
                        }

                        if (triple != null && triple.uid == 0)
                        {//no error, but tried everything? or php has no other user
                         //show popup that no triple was found
                            yield return StartCoroutine(od.ShowLocalizedPopup(368, 321, 227));
                        }

                        break;
                    case UserProfile.GlobalStateEnum.seenResult:
                        currentStep = 3; //load sum screen
                        break;
                    case UserProfile.GlobalStateEnum.guessedAll:
                        currentStep = 7; //load summary data
                        break;
                }

                if (OnlyUploadTriples)
                {
                    currentStep = 3;//because in this scipt we set it to 2 when we're guessing aka give us a triple, but this needs to stay 3
                }

                // The loading screen stays up; step 2, 3 or 7 hides it when it runs.
                yield return StartCoroutine(DoAnimations(loadingDataIN_AnimationOrders));
                break;
            case 2:
                // Sends away an emoticon panel that is still showing from the last guess.
                if (sendEmotionPrefab != null && sendEmotionPrefab.activeSelf)
                {
                    Animation incomingAnim = sendEmotionPrefab.GetComponent<Animation>();
                    incomingAnim.Play("SendEmotionOutgoing");
                }
                if (loadingDataOUT_AnimationOrders[0].animation.GetComponent<Transform>().root.gameObject.activeSelf)
                {
                    yield return StartCoroutine(DoAnimations(loadingDataOUT_AnimationOrders));
                }

                // A result screen that is still visible is hidden behind a closed curtain, and the
                // curtain is opened again afterwards.
                if (guessedSummaryCorrectPic1.animation.gameObject.activeInHierarchy)
                { //this is in case the result screen was active and we proceed by clicking the report button - without this, the animation is gonna look stupid
                    Debug.Log("Step 2, activeInHierarchy");
                    yield return StartCoroutine(DoCurtainClose(false));
                    guessedSummaryCorrectPic1.animation.gameObject.GetComponent<Transform>().root.gameObject.SetActive(false);
                    yield return StartCoroutine(DoCurtainOpen(false));
                }

                if (IsCurtainClosed())
                {
                    Debug.Log("Step 2, IsCurtainClosed = true");
                    yield return StartCoroutine(DoCurtainOpen(false));
                }

                // The loading-triple animation stays on screen while GetNewStrangerTriple is still
                // working.
                yield return StartCoroutine(DoAnimations(loadingTripleIN_AnimationOrders));
                while (tripleToGuessStillLoading)
                {
                    yield return null;
                }
                yield return StartCoroutine(DoAnimations(loadingTripleOUT_AnimationOrders));
                RiddlePicturesClickable(false);
                yield return StartCoroutine(ShowRiddleIN());
                // The step is set to 6 before the pictures become clickable, so the DoNext that
                // follows a guess handles that guess.
                currentStep = 6; //guess triple
                RiddlePicturesClickable(true);
                break;
            case 3:
                bool checkedForAd = false;
                // When the loading screen is showing, the ad check runs alongside the out
                // animation. The step waits for a premium popup to close if one was open two
                // frames later, and otherwise for the out animation to end.
                if (loadingDataOUT_AnimationOrders[0].animation.GetComponent<Transform>().root.gameObject.activeSelf)
                {
                    checkedForAd = true;
                    StartCoroutine(CheckForGlobalAd());
                    yield return new WaitForEndOfFrame();
                    yield return new WaitForEndOfFrame();
                    bool premiumPopupWasActive = OnlineData.premiumPopupActive;
                    StartCoroutine(DoAnimations(loadingDataOUT_AnimationOrders));
                    if (premiumPopupWasActive)
                    {
                        while (OnlineData.premiumPopupActive)
                        {
                            yield return null;
                        }
                    }
                    else
                    {
                        while (loadingDataOUT_AnimationOrders[0].animation.isPlaying)
                        {//we don't care about the getTriple stuff. but we've to wait for out animation!
                            yield return null;
                        }
                    }
                }

                // Coming from a result screen instead, the curtain closes and the ad check runs.
                // The curtain is opened here only if a premium popup appeared, and the step then
                // waits for it to close; otherwise it stays closed and step 4 opens it.
                if (guessedSummaryCorrectPic1.animation.GetComponent<Transform>().root.gameObject.activeSelf && !checkedForAd)
                { //this is in case the result screen was active and we proceed by clicking the report button - without this, the animation is gonna look stupid
                    yield return StartCoroutine(DoCurtainClose(false));
                    HidePauseButton(true);

                    StartCoroutine(CheckForGlobalAd());
                    yield return new WaitForEndOfFrame();
                    yield return new WaitForEndOfFrame();
                    bool premiumPopupWasActive = OnlineData.premiumPopupActive;
                    guessedSummaryCorrectPic1.animation.GetComponent<Transform>().root.gameObject.SetActive(false);
                    if (premiumPopupWasActive)
                    {
                        yield return StartCoroutine(DoCurtainOpen(false));
                    }
                    if (premiumPopupWasActive)
                    {
                        while (OnlineData.premiumPopupActive)
                        {
                            yield return null;
                        }
                    }
                    HidePauseButton(false);
                }

                // The step moves to 4 before our own triple is loaded and the webcam is prepared,
                // and DoNext is then restarted at once.
                currentStep++; //4
                yield return StartCoroutine(GetTriple());

                // Kept because step 5 writes this value back into triple.correctTexture once the
                // photo has been taken.
                originalCorrectTextureNr = triple.correctTexture;

                yield return StartCoroutine(MimicInit());
                riddleMode = false;
                StartCoroutine(DoNext());
                yield break;

            case 4:
                // Waits for any curtain animation to finish, then opens the curtain if it is
                // closed; the share screen is hidden in both cases.
                while (animationIsPlaying)
                {
                    yield return null;
                }

                if (IsCurtainClosed())
                {
                    shareScreen.SetActive(false);
                    yield return StartCoroutine(DoCurtainOpen(false));
                }
                else
                {
                    shareScreen.SetActive(false);
                }

                // Lenses, webcam and triple are set up before the guide; the step then stops on
                // the guide screen until DoNext is called again.
                InitLenses();
                yield return StartCoroutine(StartWebcam());
                InitTriple(triple);

                if (downloadingGameObject.activeSelf)
                {
                    StartCoroutine(DismissLoadingAnim(downloadingGameObject));
                }
                currentStep++;
                SetReportButton(false);
                yield return StartCoroutine(GuideIN());
                break;
            // Runs the whole mimic turn: guide out, lens, photo with the retake choice, push
            // prompt, then the upload behind a closed curtain.
            case 5:
                SetReportButton(false);
                DisablePauseButton();
                ActivateLense(false);
                yield return StartCoroutine(GuideOUT());
                yield return StartCoroutine(PlayLenseAnim());
                yield return StartCoroutine(FirstLenseReady());
                yield return StartCoroutine(MimicIN());

                currentStep = 2;
                triple.correctTexture = originalCorrectTextureNr;

                yield return StartCoroutine(od.AskForPush());

                yield return StartCoroutine(DoCurtainClose(false));
                SavePicAsOurSocialPic();
                // The upload runs in the background; its progress is read back through
                // GetGlobalTripleUploadState below.
                od.UploadGlobalTriple(ref triple);
                yield return StartCoroutine(DoAnimations(mimicOUT_AnimationOrders));

                // The loading animation only appears when the upload is still running after the
                // out-animation. The wait below then blocks until the upload leaves the uploading
                // state.
                if (od.GetGlobalTripleUploadState() == OnlineData.UploadState.uploading)
                {
                    yield return StartCoroutine(ShowLoadingAnim(downloadingGameObject));
                }

                while (od.GetGlobalTripleUploadState() == OnlineData.UploadState.uploading)
                {
                    yield return null;
                }

                // The captured mimic texture is destroyed only after the upload has left the
                // uploading state.
                if (triple != null)
                {
                    Destroy(triple.mimicedPic);
                }

                StartCoroutine(DismissLoadingAnim(downloadingGameObject));
                wTex.Stop();

                // In upload-only mode the curtain opens and the flow returns to step 0. Otherwise
                // a stranger triple is fetched, with one retry a frame later when the first
                // attempt fails.
                if (OnlyUploadTriples)
                {
                    yield return StartCoroutine(DoCurtainOpen(false));
                    currentStep = 0;
                }
                else
                {
                    currentStep = 2;
                    strangerTripleLoadError = false;
                    yield return StartCoroutine(GetNewStrangerTriple());
                    if (strangerTripleLoadError)
                    {
                        yield return new WaitForEndOfFrame();
                        strangerTripleLoadError = false;
                        yield return StartCoroutine(GetNewStrangerTriple());
                        // A second failure ends the mode: a curtain covers the screen while the
                        // hub scene (index 9) loads, and this object destroys itself afterwards.
                        if (strangerTripleLoadError)
                        {
                            strangerTripleLoadError = false;

                            yield return StartCoroutine(od.ShowGenericCurtainHor(false));

                            GetComponent<AudioListener>().enabled = false;
                            // The parent is cleared first because DontDestroyOnLoad only works on
                            // root objects; this object must survive the scene load long enough to
                            // finish the hand-over.
                            GetComponent<Transform>().parent = null;
                            DontDestroyOnLoad(gameObject);
                            SceneManager.LoadScene(9);

                            //give unity a few frames to sort through
                            yield return new WaitForEndOfFrame();
                            yield return new WaitForEndOfFrame();
                            yield return new WaitForEndOfFrame();

                            // Polls every frame until the hub reports that it is initialised, then
                            // lifts the curtain, resets interaction, refreshes the hub's game list
                            // and avatar button, and destroys this object.
                            while (OnlineHub.hubIsInited == false)
                            {
                                yield return null;
                            }

                            yield return StartCoroutine(od.ShowGenericCurtainHor(true));
                            InteractableElement.EmptyRemoveExceptions();
                            InteractableElement.SetInteraction(false);

                            OnlineHub hub = FindObjectOfType<OnlineHub>();
                            if (hub)
                            {
                                hub.scrollableGames.GetComponent<ScrollableElement>().RemoveOutOfScreenStuff();
                                hub.avatarButton.Calc();
                            }

                            Destroy(gameObject);
                            yield break;
                        }
                        if (triple != null && triple.uid == 0)
                        {//no error, but tried everything? or php has no other user
                         //show popup that no triple was found
                            yield return StartCoroutine(od.ShowLocalizedPopup(368, 321, 227));
                        }
                    }
                    else if (triple != null && triple.uid == 0)
                    {//no error, but tried everything? or php has no other user
                     //show popup that no triple was found
                        yield return StartCoroutine(od.ShowLocalizedPopup(368, 321, 227));
                    }
                }
                StartCoroutine(DoNext());
                yield break;
            case 6:
                // The remainder picks the branch. With 3 in a row, counts of 1 and 2 load another
                // stranger triple, and a count of 3 gives 0, which uploads the results and checks
                // our picture. teamStats is cleared in step 8, so the counting starts again from
                // zero.
                if (teamStats[teamsTurnX].Count % triplesToMimicInRow != 0)
                {
                    yield return StartCoroutine(DoGuessedTripleOut());
                    DisableFlacker();
                    DisableObject();
                    EnableObject();

                    yield return new WaitForEndOfFrame();

                    strangerTripleLoadError = false;
                    yield return StartCoroutine(GetNewStrangerTriple());
                    // Any load failure here returns to the hub right away, with no retry, in the
                    // same way as step 5.
                    if (strangerTripleLoadError)
                    {
                        strangerTripleLoadError = false;

                        yield return StartCoroutine(od.ShowGenericCurtainHor(false));

                        GetComponent<AudioListener>().enabled = false;
                        GetComponent<Transform>().parent = null;
                        DontDestroyOnLoad(gameObject);
                        SceneManager.LoadScene(9);

                        //give unity a few frames to sort through
                        yield return new WaitForEndOfFrame();
                        yield return new WaitForEndOfFrame();
                        yield return new WaitForEndOfFrame();

                        while (OnlineHub.hubIsInited == false)
                        {
                            yield return null;
                        }

                        yield return StartCoroutine(od.ShowGenericCurtainHor(true));
                        InteractableElement.EmptyRemoveExceptions();
                        InteractableElement.SetInteraction(false);

                        OnlineHub hub = FindObjectOfType<OnlineHub>();
                        if (hub)
                        {
                            hub.scrollableGames.GetComponent<ScrollableElement>().RemoveOutOfScreenStuff();
                            hub.avatarButton.Calc();
                        }

                        Destroy(gameObject);
                        yield break;
                    }
                    if (triple != null && triple.uid == 0)
                    {//no error, but tried everything? or php has no other user
                     //show popup that no triple was found
                        yield return StartCoroutine(od.ShowLocalizedPopup(368, 321, 227));
                    }

                    currentStep = 2; //load new triple to guess
                }
                else
                {
                    // With enough guesses, the results are uploaded and the curtain is closed
                    // without waiting for it. The step then waits for the server's reply about our
                    // picture and for the curtain animation to finish.
                    yield return StartCoroutine(od.UploadGlobalGuessedTripleResults(0));//progress, no picture to push notify just yet
                    yield return StartCoroutine(DoGuessedTripleOut());
                    DisableFlacker();
                    DisableObject();
                    EnableObject();

                    StartCoroutine(DoCurtainClose(false));
                    yield return new WaitForEndOfFrame();

                    //at that point check if we're done with the sequence of #mimicInRow
                    yield return StartCoroutine(od.CheckGlobalTripleOurPicState(0));//only returns when response arrived
                    while (animationIsPlaying)//if curtain close is slow...
                    {
                        yield return null;
                    }

                    StartCoroutine(DismissLoadingAnim(downloadingGameObject));
                    Debug.Log("Guessed enough, global pic state: " + od.GetUserScript().globalGameLatestResult);
                    // -1 means nobody has guessed our picture yet, so the mode goes back to the
                    // hub. The curtain object is kept alive across the scene load so it can be
                    // opened over the hub, and is destroyed afterwards along with this object.
                    if (od.GetUserScript().globalGameLatestResult == -1)
                    {
                        Debug.Log("Pic not guessed yet, go back to hub");
                        //back to the hub
                        if (wTex != null)
                        {
                            wTex.Stop();
                        }

                        mimicIN_AnimationOrders[0].animation.GetComponent<Transform>().root.gameObject.SetActive(false);
                        DontDestroyOnLoad(initialCurtainDown_AnimationOrders[0].animation.gameObject);

                        gameObject.name += "toDelete";
                        GetComponent<AudioListener>().enabled = false;
                        GetComponent<Transform>().parent = null;
                        DontDestroyOnLoad(gameObject);
                        SceneManager.LoadScene(9);

                        //give unity a few frames to sort through
                        yield return new WaitForEndOfFrame();
                        yield return new WaitForEndOfFrame();
                        yield return new WaitForEndOfFrame();

                        while (OnlineHub.hubIsInited == false)
                        {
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

                        Destroy(initialCurtainDown_AnimationOrders[0].animation.gameObject);
                        Destroy(gameObject);
                        yield break;
                    }

                    // Our picture has a result: the curtain opens without being awaited, and the
                    // summary (step 7) starts at once.
                    StartCoroutine(DoCurtainOpen(false));

                    currentStep = 7;
                }
                StartCoroutine(DoNext());
                yield break;

            case 7:
                // Marks the result as seen before the summary plays; InitSummary then sets step 8.
                HidePauseButton(true);
                if (loadingDataOUT_AnimationOrders[0].animation.GetComponent<Transform>().root.gameObject.activeSelf)
                {
                    yield return StartCoroutine(DoAnimations(loadingDataOUT_AnimationOrders));
                }
                od.GetUserScript().globalGameState = UserProfile.GlobalStateEnum.seenResult;
                yield return StartCoroutine(InitSummary());
                yield break;
            case 8:
                // The step is set to 3 first, so the DoNext at the end of this step loads our next
                // triple.
                currentStep = 3; //overwrite DoNext(), load triples next

                if (this.emotions != null)
                {
                    foreach (GameObject g in this.emotions)
                    {
                        g.GetComponent<Animation>().Play("ShowEmotionOutgoing");
                        // Each received emoticon plays its outgoing animation and is destroyed two
                        // seconds later.
                        Destroy(g, 2);
                    }
                }
                this.emotions = new List<GameObject>();

                ShareScreenPhotoConnection.wiggleFirstTime = true;
                this.shareScreen.SetActive(true);
                this.shareScreen.GetComponentInChildren<ShareScreen>().RemoveOldGlobal();
                Animation shareScreenAnim = this.shareScreen.GetComponent<Animation>();
                shareScreenAnim.Play(this.shareScreenIn.name);
                while (shareScreenAnim.isPlaying)
                {
                    yield return null;
                }

                this.shareScreen.GetComponentInChildren<ShareScreen>().InitGlobal();

                InteractableElement.SetInteraction(false);
                summaryContinue = false;
                // Waits for summaryContinue, which is set outside this method, before the share
                // screen is animated out.
                while (!summaryContinue)
                {
                    yield return null;
                }

                this.shareScreen.GetComponentInChildren<ShareScreen>().RemoveLatestGlobal();
                Animation shareOut = this.shareScreen.GetComponent<Animation>();
                shareOut.Play("triumph_screen_GlobalShare_out");
                while (shareOut.isPlaying)
                {
                    yield return null;
                }

                InteractableElement.SetInteraction(true); //should allow pausebutton after summary ended...
                // A fresh teamStats list restarts the guesses-in-row count used in step 6.
                teamStats = new List<bool>[1];
                for (int i = 0; i < teamStats.Length; i++)
                {
                    teamStats[i] = new List<bool>();
                }
                HidePauseButton(false);
                StartCoroutine(DoNext());
                yield break;
        }
    }

    /// <summary>
    /// Saves the given image bytes through SaveOurPic on a coroutine, so this method returns before
    /// the save has finished.
    /// </summary>
    public void ByteTextureToSave(byte[] byteTexture)
    {
        StartCoroutine(SaveOurPic(byteTexture));
        byteTexture = null;
    }

    public override void AssignTextToTextureTriple(UnityEngine.Object textureObj, int picNr)
    {
        Debug.Log("AssignTextToTextureTriple " + picNr);
        // The triple may not exist yet, or may be too short for picNr. In that case the wait
        // coroutine assigns the texture.
        if (triple == null || picNr >= triple.allTextures.Length)
        {//yep, it can happen that this method is called before Triple O'Clock has initialised
            Debug.Log("Remove this since it cannot happen!? we check initialised always before! ");
            StartCoroutine(WaitForTripleToInitialise(textureObj, picNr));
        }
        else
        {
            triple.allTextures[picNr] = textureObj;
            Debug.Log(Time.realtimeSinceStartup + " assigned triple in AssignTextToTextureTriple");
            TextExtractedAndAssigned();
        }
    }

    /// <summary>
    /// Plays the result of our own uploaded picture. Without a saved global picture it jumps back
    /// to step 3. Otherwise it counts an ad, reads the latest result and resets it to -1, builds
    /// the summary from the saved picture keys, and places the correct picture with
    /// ShuffleCorrectTexture. It then plays the summary with any received emoticons and sets step 8
    /// for the continue button.
    /// </summary>
    IEnumerator InitSummary()
    {
        if (!PPS.HasKey(PPS.GlobalPic))
        {//this means we just registered, so just ignore this, because we just won a match and so on... (we're been able to do this somehow)
            currentStep = 3;
            StartCoroutine(DoNext());
            HidePauseButton(false);
            yield break; //sth went wrong
        }

        int newAdCount = UserProfile.GetPhpAds(UserProfile.phpAdGlobal, "Hallo", "Tazuki" + UnityEngine.Random.Range(0, 10), 5);
        if (newAdCount > 0)
        {
            od.AdCount(newAdCount);//every time we get triple, count ads
        }
        else
        {
            od.AdCount(UserProfile.AdPlusGlobalRound);//every time we get triple, count ads
        }

        StartCoroutine(ShowLoadingAnim(downloadingGameObject));
        // The snapshot is restored before the summary is built. On the first summary it is still
        // empty, so nothing changes; it is saved after that first build and restored at every
        // later one.
        ResetSummaryObjects(guessedSummaryCorrectPic1.animation.gameObject);
        HidePauseButton(true);

        int guessedPic = userDataScript.globalGameLatestResult;
        od.GetUserScript().globalGameLatestResult = -1;

        yield return StartCoroutine(InitGuessedSummary(PPS.GlobalPic, PPS.GlobalTripleCorrect, PPS.GlobalTripleId, guessedPic, null, -1, 1000)); //triple not needed
        SaveSummaryObjectStates(guessedSummaryCorrectPic1.animation.gameObject);

        int putCorrecPictureTo;
        // ShuffleCorrectTexture returns the adjusted guessed index and reports where the correct
        // picture went; that slot is kept for sharing.
        guessedPic = ShuffleCorrectTexture(guessedPic, out putCorrecPictureTo);
        mimicedPicForGlobalShare = putCorrecPictureTo;

        StartCoroutine(DismissLoadingAnim(downloadingGameObject));

        List<int> receivedEmotionNr = userDataScript.GetGlobalReceivedEmotion();

        if (receivedEmotionNr.Count > 0)
        {
            emotions = new List<GameObject>();
            foreach (int i in receivedEmotionNr)
            {
                // Emoticon numbers are clamped to the prefab array: with 4 prefabs, 7 gives 3 and
                // -1 gives 0.
                emotions.Add(Instantiate(receiveEmitionPrefab[Mathf.Clamp(i, 0, receiveEmitionPrefab.Length - 1)]));
            }
            yield return StartCoroutine(PlayGuessedSummary(putCorrecPictureTo, guessedPic, true, emotions));
        }
        else
        {
            yield return StartCoroutine(PlayGuessedSummary(putCorrecPictureTo, guessedPic, true, null));
        }
        HidePauseButton(false);
        // Existing comment explains riddleMode; step 8 is set here so the next DoNext shows the
        // share screen.
        riddleMode = false;//otherwise when clicks back button during cam curtain closing unity crashes if riddleMode is still true
        currentStep = 8; //continue pressed
        Interactable_CodeDependent();
    }

    /// <summary>
    /// Tells OnlineData to use the in-game curtain for the ad check, and keeps that setting for two
    /// more frames after WillShowAd returns before clearing it.
    /// </summary>
    IEnumerator CheckForGlobalAd()
    {
        OnlineData.UseIngameCurtain = true;
        yield return StartCoroutine(GameObject.FindGameObjectWithTag("OnlineTag").GetComponent<OnlineData>().WillShowAd(false));
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        OnlineData.UseIngameCurtain = false;
    }



    /// <summary>
    /// Texture on the result renderer's shared material, cast to Texture2D; the result is null if
    /// it is a different texture type.
    /// </summary>
    public Texture2D GetMimicedPicForShare()
    {
        return ourMimicedPicForResult.sharedMaterial.mainTexture as Texture2D;
    }

    /// <summary>
    /// Reads the mimic picture from the slot recorded in InitSummary.
    /// </summary>
    public Texture2D GetMimicForShare()
    {
        return ourMimicsTriplePics[mimicedPicForGlobalShare].material.mainTexture as Texture2D;
    }

    /// <summary>
    /// Takes the snapshot only once; later calls return as long as a non-empty snapshot exists.
    /// Inactive children are included.
    /// </summary>
    void SaveSummaryObjectStates(GameObject g)
    {
        if (this.summaryGosActiveState != null && this.summaryGosActiveState.Count > 0)
        {//saved earlier
            return;
        }
        Transform[] ts = g.GetComponentsInChildren<Transform>(true);
        this.summaryGosActiveState = new List<SummaryObjectState>();
        foreach (Transform t in ts)
        {
            this.summaryGosActiveState.Add(new SummaryObjectState(t, t.gameObject.activeSelf));
        }
    }
    /// <summary>
    /// For each child, including inactive ones, it looks up the matching snapshot entry and
    /// restores that flag; children missing from the snapshot stay as they are.
    /// </summary>
    void ResetSummaryObjects(GameObject g)
    {
        if (this.summaryGosActiveState == null || this.summaryGosActiveState.Count < 1)
        {//if instance replaces this gameObject (in offline mode), active state is still shared...whatever currently
            return;
        }
        Transform[] ts = g.GetComponentsInChildren<Transform>(true);
        foreach (Transform t in ts)
        {
            foreach (SummaryObjectState sos in this.summaryGosActiveState)
            {
                if (sos.t == t)
                {
                    t.gameObject.SetActive(sos.state);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Writes the image to a gallery slot clamped to 0–3, using a temporary PicFunctions component.
    /// After the write it reads the gallery counter and stores the triple's uid and correct index
    /// under keys ending in that counter. It then saves the path numbers and removes the component.
    /// </summary>
    IEnumerator SaveOurPic(byte[] bytes)
    {
        int saveTo = PicFunctions.WhereToSave();
        saveTo = Mathf.Clamp(saveTo, 0, 3);

        PicFunctions instance = gameObject.AddComponent<PicFunctions>();
        instance.SetupCurrentPathNrs();
        yield return StartCoroutine(instance.SavePic_Android(null, triple.picPaths[triple.correctTexture], saveTo, bytes));
        int latestPicNr = PPS.GetIntWithoutPrefix(PPS.IngameGalleryPicsSavedNr);
        PPS.SaveValueWithoutPrefix(PPS.MimicedSavedPicTripleID + latestPicNr, (int)triple.uid);
        PPS.SaveValueWithoutPrefix(PPS.MimicedSavedPicTripleCorrect + latestPicNr, triple.correctTexture);
        instance.SaveCurrentPathNrs();

        Destroy(instance);
    }

    /// <summary>
    /// Hiding the pause button shows the report button, and showing it hides the report button.
    /// </summary>
    public void HidePauseFromReport(bool hide)
    {
        this.HidePauseButton(hide);
        this.SetReportButton(!hide);
    }
    /// <summary>
    /// Turning the button on also calls SetInteraction(false); turning it off disables its
    /// InteractableElement.
    /// </summary>
    void SetReportButton(bool active)
    {
        reportButton.SetActive(active);
        if (!active)
        {
            reportButton.GetComponent<InteractableElement>().Disable();
            Debug.Log("Disable Report");
        }
        else
        {
            reportButton.GetComponent<InteractableElement>().Enable();
            Debug.Log("Enable Report");
            InteractableElement.SetInteraction(false);
        }
    }

    /// <summary>
    /// Text starting with "ee_" counts as an error, and its first six characters are passed to
    /// CheckError: "ee_099 rest" is checked as "ee_099". Anything else returns false.
    /// </summary>
    public static bool HasError(string text)
    {
        if (text.Length > 2 && text[0] == 'e' && text[1] == 'e' && text[2] == '_')
        {
            OnlineModi.CheckError(text.Substring(0, 6));
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Only logs the code when it is in MM_ERRORS; nothing is returned or thrown.
    /// </summary>
    public static void CheckError(string error)
    {
        foreach (string errorCode in MM_ERRORS)
        {
            if (error == errorCode)
            {
                Debug.Log("ErrorCode " + errorCode);
            }
        }
    }

}
