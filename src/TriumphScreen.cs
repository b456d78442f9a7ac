/*
 * Runs the end-of-match screen. Init, or InitGameOver for the game-over layout, picks the winning
 * and losing team from the points and fills the photo renderers from per-team lists of
 * TripleClass. It then writes the score and opens the curtain. In online coop,
 * SetOnlineCoopTeamTriples first rebuilds those lists from photo files whose paths are stored
 * under PPS keys, and a won coop game also runs a level-up and reward sequence that advances on
 * touches. Update ignores taps while inputAllowed is false, a flag several coroutines toggle;
 * otherwise a tap opens the share screen. TriumphScreenOut closes the curtain, deletes leftover
 * coop photo files and keeps this object and the curtain alive across the next scene load.
 */
using UnityEngine;
using static Game;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using System.IO;
using static Localisation;

public class TriumphScreen : MonoBehaviour {

    //Buttons to press to proceed to the next screen 
    //Each button can hold several buttons... yes weird order -.-
    public KeyCode[] buttonToPress;

    //If an animation is set, it will play once the triumph object opened
    public Animation[] anim;

    //Object holding the visual text of the winning teams
    public GameObject triumphObject;

    public GameObject gameOverObject;

    //Material replacement for some game objects
    public bool replaceMaterials;
    //The current display of the pics 
    public MeshRenderer picWinner;

    public MeshRenderer picLooser;

    /// <summary>
    /// Optional: SetupPics and the game-over code test it with Unity's object-to-bool check before
    /// use.
    /// </summary>
    public  MeshRenderer picGameOver;
    /// <summary>
    /// Optional as well; when assigned, ChangePicGameOver switches from one alternating picture to
    /// two pictures, one per team.
    /// </summary>
    public  MeshRenderer picGameOverCoop2;
    //List of the player color materials for the red team
    public List<Material> playerRed;
    //List of the player color materials for the blue team
    public List<Material> playerBlue;
    //MeshRenderer which needs to be changed from the array above
    [SerializeField]
    public MeshRenderer[] allMeshRenderer;

    //The background animation + sound are stopped and replaced
    public Animation[] stopThoseForTriumph;

    //Gets filled with the texting of the victory
    public LocalizeThis[] textTeamRed;
    //of the defeat
    public LocalisationFilesNeeded[] textTeamBlue;
    

    //Visual info for photos and stuff
    private List<Game.TripleClass>[] teamTriples;

    //Object to set whether is red or blue
    public GameObject winnerTextsObject;

    //Real score to set
    public TextMesh scoreText;
    /// <summary>
    /// Used only by InitGameOver, which writes the sum of both teams' points here.
    /// </summary>
    public TextMesh scoreTwoPlayer;


    public Texture2D[] noPicsAvailableShareTextures;

    /// <summary>
    /// Index into teamTriples and the points array; stays 0 unless DidBlueWin sets it to 1.
    /// </summary>
    private int winner;


    
    /// <summary>
    /// Set on equal points; winner and looser then keep their defaults 0 and 1.
    /// </summary>
    private bool draw = false;

    //For display of the mimiced pic in the animation
    private int currentWinnerPicNr;

    /// <summary>
    /// Index of the photo shown for the losing team, advanced modulo that team's list count.
    /// </summary>
    private int currentLooserPicNr;
    

    /// <summary>
    /// Curtain whose Animation holds clips named with "_in" and "_out"; when null, OpenCurtain uses
    /// the generic curtain of OnlineData instead, while CloseCurtain and TriumphScreenOut use it
    /// without a check.
    /// </summary>
    [HideInInspector]
    public GameObject triumphPrevCurtain;


	//-----------

	private bool inputAllowed = false;

	/// <summary>
	/// Keeps the anim array from playing again when OpenCurtain runs a second time.
	/// </summary>
	private bool wasInitialOpened = false;

    //---------

    private bool gameOver;

    private bool noPicsToSaveAvailable;

    //--------- LEVEL UP ----------

    private bool onlineCoopMode;
    /// <summary>
    /// Set from outside; Init starts the level-up sequence only when it is true.
    /// </summary>
    public bool onlineCoopGameWon = false;

    /// <summary>
    /// Its GameObject must also carry a SocialPicLoader, which is fetched when a Google or Facebook
    /// login exists.
    /// </summary>
    public AnimationOrderClass levelUpIN_Animation;

    /// <summary>
    /// Each of these arrays is played in order by DoAnimations.
    /// </summary>
    [SerializeField]
    public AnimationOrderClass[] rewardNewShareIN_AnimationOrders;

    [SerializeField]
    public AnimationOrderClass[] rewardNewShareOUT_AnimationOrders;

    [SerializeField]
    public AnimationOrderClass[] rewardNewPicIN_AnimationOrders;

    [SerializeField]
    public AnimationOrderClass[] rewardNewPicOUT_AnimationOrders;

    [SerializeField]
    public AnimationOrderClass[] levelUpOUT_AnimationOrders;

    /// <summary>
    /// Its parent must have children named "AvatarPic" and "innerCircle", which the share reward
    /// branch hides.
    /// </summary>
    public MeshRenderer rewardHolder;

    /// <summary>
    /// Handshake with Update: while this is true and input is locked, any touch sets
    /// waitForInputWhileLevelUpDone, which the level-up coroutine clears and then waits on.
    /// </summary>
    private bool waitForInputWhileLevelUp = false;

    private bool waitForInputWhileLevelUpDone = false;
    
    /// <summary>
    /// True only while DoAnimations is running its list.
    /// </summary>
    private bool animationIsPlaying = false;

    //----------------------

    public GameObject shareScreen;

    public AnimationClip shareScreenIn;

    //Does the mimic pic could appear to the user?
    private bool doesMimicPicCouldAppear;

    //---------

    public static bool IsVErticallyMirrored = false;

    /// <summary>
    /// Defaults to team 1, so after a red win or a draw the blue team supplies the loser pictures.
    /// </summary>
    private int looser = 1;
	/// <summary>
	/// Input stays locked for the first second, so Update ignores taps until AllowInput sets the
	/// flag.
	/// </summary>
	void Start () {
		StartCoroutine(AllowInput());
	}


    void Update()
    {

		// While locked, only touches count for the level-up handshake; mouse clicks are not
		// recorded here.
		if (!inputAllowed)
        {
            //wait for input swipe...
            if(waitForInputWhileLevelUp && Input.touchCount > 0)
            {
                waitForInputWhileLevelUpDone = true;
            }

			return;
        }
			
		// A tap counts on mouse button release or when the first touch ends or is cancelled; with
		// no touches, the inner test is true only through the mouse release.
		if(Input.touchCount > 0 || Input.GetMouseButtonUp(0))
		{
            //touch
            if(Input.touchCount == 0 || Input.touches[0].phase == TouchPhase.Ended || Input.touches[0].phase == TouchPhase.Canceled)
            { 
                // Cleared before starting the coroutine so the share screen is loaded only once.
                inputAllowed = false;
                StartCoroutine(LoadShareScreen());
            }
		}


    }

    /// <summary>
    /// teamPoints needs at least two entries, index 0 for red and 1 for blue. _teamTriples is
    /// passed by ref because SetOnlineCoopTeamTriples may replace the array, and the caller
    /// receives the replacement too.
    /// </summary>
    public void Init(int[] teamPoints, GameObject triumphChangeCurtain, ref List<TripleClass>[] _teamTriples)
    {

        SetOnlineCoopTeamTriples(ref _teamTriples);

        teamTriples = _teamTriples;
        triumphPrevCurtain = triumphChangeCurtain;
  
        ShareScreenPhotoConnection.wiggleFirstTime = true;

        // DidBlueWin must run before SetupPics and SetupScore, because it sets winner and looser.
        if(DidBlueWin(ref teamPoints))
        {
            ChangeMaterials();

            int cnt = 0;
            // Pairs texts by position, so textTeamBlue needs at least as many entries as
            // textTeamRed.
            foreach(LocalizeThis ltt in textTeamRed)
            {
                ltt.ScriptLocalisation(textTeamBlue[cnt].id,-1);
                cnt++;
            }
           




        }
        else
        {
            foreach (LocalizeThis ltt in textTeamRed)
            {
                ltt.ScriptLocalisation(0, -1);
            }
        }

        // InitGameOver sets these two the other way round.
        triumphObject.SetActive(true);
        gameOverObject.SetActive(false);
        

        SetupPics();
        SetupScore(ref teamPoints);


       
        StartCoroutine(OpenCurtain());

        // Runs alongside OpenCurtain; the coroutine locks input at once.
        if(onlineCoopGameWon)
        {
            StartCoroutine(DoLevelUpVizExactFromGameCS());
        }

    }

    /// <summary>
    /// Queues the coop XP, waits three seconds and asks CoopLevelXP whether a level was reached;
    /// without one it just unlocks input. With one it fades the music, shows the level-up
    /// animation, waits for a touch and shows a reward: none, a picture or a share screen. It then
    /// waits for another touch, restores the music, refreshes the user texts, saves the XP locally
    /// and plays the out animations.
    /// </summary>
    private IEnumerator DoLevelUpVizExactFromGameCS()
    {
        inputAllowed = false;

        // Needs an object tagged "OnlineTag" with an OnlineData component.
        OnlineData ourOnlineData = GameObject.FindGameObjectWithTag("OnlineTag").GetComponent<OnlineData>();

        ourOnlineData.GetUserScript().SetFutureXpIncreasement(UserProfile.xpCoopLevel);

        yield return new WaitForSeconds(3.0f);

        if (!ourOnlineData.GetUserScript().CoopLevelXP())
        {
            //Not leveled up!
            inputAllowed = true;
            yield break;
        }
        else
        {
            StartCoroutine(FindObjectOfType<MusicObserver>().FadeOutMusicForLevelUp());
            // From here on, Update records touches while input is locked.
            waitForInputWhileLevelUp = true;
            levelUpIN_Animation.animation.gameObject.SetActive(true);


            if (ourOnlineData.GoogleLoginAccessGained() || ourOnlineData.FacebookAccessGained())
            {
                levelUpIN_Animation.animation.gameObject.GetComponent<SocialPicLoader>().Load(ourOnlineData.GetUserScript().GetSocialUID(), UserProfile.GetCurrentNickname(), true, true);
            }

            
            //Play leveled up
            
            levelUpIN_Animation.animation.Play();
            // The touch wait starts only after the level-up animation has finished.
            while (levelUpIN_Animation.animation.isPlaying)
            {
                yield return null;
            }

            //Determinate if new share or pic

            bool isShare = false;
            // ReturnReward gives an index into userLevelCaps, negative when no reward is left, and
            // isShare selects the branch below.
            int rewardNr =  ourOnlineData.GetUserScript().ReturnReward(out isShare);
            // Clearing the flag discards touches made during the animation, so the player has to
            // touch again.
            inputAllowed = false;
            waitForInputWhileLevelUpDone = false;
            while (!waitForInputWhileLevelUpDone)
            {
                yield return null;
            }

            // With no reward left, the holder is hidden but the picture in and out animations
            // still play.
            if (rewardNr < 0)
            {
                //No more rewards

                rewardHolder.gameObject.SetActive(false);
                yield return StartCoroutine(DoAnimations(rewardNewPicIN_AnimationOrders));

                waitForInputWhileLevelUpDone = false;
                inputAllowed = false;
                while (!waitForInputWhileLevelUpDone)
                {
                    yield return null;
                }
                yield return StartCoroutine(DoAnimations(rewardNewPicOUT_AnimationOrders));


            }
            else if (isShare == false)
            {
                // The reward picture is looked up by its name through SessionClass.GetUnlockPic.
                rewardHolder.material.mainTexture = SessionClass.GetUnlockPic(ourOnlineData.GetUserScript().userLevelCaps[rewardNr].isPic.picName) as Texture2D;

                yield return StartCoroutine(DoAnimations(rewardNewPicIN_AnimationOrders));

                waitForInputWhileLevelUpDone = false;
                inputAllowed = false;

                while (!waitForInputWhileLevelUpDone)
                {
                    yield return null;
                }
                yield return StartCoroutine(DoAnimations(rewardNewPicOUT_AnimationOrders));
            }


            //2e reward screen
            else if (isShare == true)
            {
                // The reward prefab must contain "Photo" with a first child holding a
                // MeshRenderer; its texture is shown on the holder, and the copy is moved 50 units
                // left.
                Transform rewardShareScreen = Instantiate(ourOnlineData.GetUserScript().userLevelCaps[rewardNr].isShare.screen).GetComponent<Transform>();

                rewardShareScreen.gameObject.SetActive(true);
                rewardShareScreen.position = (Vector3.left * 50);

                rewardHolder.material.mainTexture = rewardShareScreen.Find("Photo").GetChild(0).GetComponent<MeshRenderer>().material.mainTexture as Texture2D;
                // Built-in unlit shader that keeps the picture's alpha.
                rewardHolder.material.shader = Shader.Find("Unlit/Transparent");

                // Hides the avatar and inner circle so only the reward picture is visible.
                rewardHolder.GetComponent<Transform>().parent.Find("AvatarPic").GetComponent<MeshRenderer>().enabled = false;
                rewardHolder.GetComponent<Transform>().parent.Find("innerCircle").GetComponent<MeshRenderer>().enabled = false;

                //so only home on next start
                rewardShareScreen.gameObject.SetActive(false);
                // The copy is deactivated right away and destroyed 0.2 seconds later.
                Destroy(rewardShareScreen.gameObject, 0.2f);

                yield return StartCoroutine(DoAnimations(rewardNewShareIN_AnimationOrders));

                waitForInputWhileLevelUpDone = false;
                inputAllowed = false;

                while (!waitForInputWhileLevelUpDone)
                {
                    yield return null;
                }
                yield return StartCoroutine(DoAnimations(rewardNewShareOUT_AnimationOrders));

            }



            StartCoroutine(FindObjectOfType<MusicObserver>().FadeInMusicForLevelUp());


            foreach (UserTextMeshes tt in FindObjectsOfType<UserTextMeshes>())
            {
                tt.UserUpdated();
            }


            // Normal taps work again while the out animations below play, so a tap then can open
            // the share screen.
            waitForInputWhileLevelUp = false;
            inputAllowed = true;

            ourOnlineData.GetUserScript().SaveXpLocal();

            yield return StartCoroutine(DoAnimations(levelUpOUT_AnimationOrders));


        }

        yield break;
    }

    /// <summary>
    /// Plays each order in turn. When waitForEnd is false, the next animation starts in the same
    /// frame. canInteractAgain unlocks normal taps, and disableAnimationRootGameObject deactivates
    /// the whole root hierarchy, not just the animated object.
    /// </summary>
    IEnumerator DoAnimations(AnimationOrderClass[] animationOrders)
    {
        animationIsPlaying = true;

        foreach(AnimationOrderClass aoc in animationOrders)
        {
            aoc.animation.gameObject.SetActive(true);
            aoc.animation.Play(aoc.clipToPlay.name);
            if(aoc.waitForEnd)
            {
                while(aoc.animation.isPlaying) { yield return null; }
            }
            if(aoc.canInteractAgain)
            {
                Debug.Log("canInteractAgain");
                inputAllowed = true;
            }
           
            if(aoc.disableAnimationRootGameObject)
            {
                aoc.animation.GetComponent<Transform>().root.gameObject.SetActive(false);
            }
        }

        animationIsPlaying = false;
        yield break;
    }

    /// <summary>
    /// Game-over layout: winner is fixed to team 0 with no materials, texts or level-up. If team 1
    /// has no photos, looser becomes 0 too, so both pictures come from team 0.
    /// </summary>
    public void InitGameOver(int[] teamPoints, GameObject triumphChangeCurtain, ref List<TripleClass>[] _teamTriples)
    {

        SetOnlineCoopTeamTriples(ref _teamTriples);

        teamTriples = _teamTriples;
        triumphPrevCurtain = triumphChangeCurtain;
        gameOver = true;
        winner = 0;

        looser = 1; //blue
        if (_teamTriples[1].Count == 0)
        {
            looser = winner;
        }

        // Concatenating with an empty string turns the int sum into text, e.g. points 3 and 4 show
        // "7".
        scoreTwoPlayer.text = string.Empty + (teamPoints[0] + teamPoints[1]);

        SetupPics();

        triumphObject.SetActive(false);
        gameOverObject.SetActive(true);


        StartCoroutine(OpenCurtain());
    }

    /// <summary>
    /// Fades the alpha of the renderer's color; t grows by deltaTime times speed each frame, so
    /// speed 16 takes about a sixteenth of a second and speed 4 about a quarter. Mathf.Lerp clamps
    /// t, so the last frame lands exactly on toA.
    /// </summary>
    private IEnumerator Lerp(MeshRenderer mr, float fromA, float toA, float speed)
    {

        if (mr == null)
            yield break;

        // The renderer is enabled even when the material has no _Color and the fade is skipped.
        mr.enabled = true;

        // Each call assigns a fresh material copy to the renderer.
        Material mat = new Material(mr.material);

        //not the local/safe version of the material, we got an assigned one
        if (!mat.HasProperty("_Color"))
            yield break;

        mr.material = mat;

        float t = 0f;


        Color c = mat.color;
        while (t < 1f)
        {

            t += (Time.deltaTime * speed);

            c.a = Mathf.Lerp(fromA, toA, t);
            mat.color = c;

            yield return null;
        }

    }

    /// <summary>
    /// Skipped while the share screen is shown. The overlay fades in fast, the photo is swapped
    /// while covered, then the overlay fades out four times slower. In game-over mode, the work is
    /// handed to ChangePicGameOver without waiting for it.
    /// </summary>
    public IEnumerator ChangePicWinner(MeshRenderer meshToLerp)
    {

        if (shareScreen.activeSelf)
            yield break;

        if (gameOver)
        {
            StartCoroutine(ChangePicGameOver(meshToLerp, true));
            yield break;
        }



        yield return StartCoroutine(Lerp(meshToLerp, 0f, 1f, 16f));

        // Cycles through the list, e.g. with three photos 0, 1, 2, 0; the list must not be empty,
        // as modulo zero throws.
        currentWinnerPicNr = (currentWinnerPicNr + 1) % teamTriples[winner].Count;

        picWinner.material.mainTexture = teamTriples[winner][currentWinnerPicNr].mimicedPic;

        yield return StartCoroutine(Lerp(meshToLerp, 1f, 0f, 4f));



    }

    public IEnumerator ChangePicLooser(MeshRenderer meshToLerp)
    {
        if (shareScreen.activeSelf)
            yield break;

        if (gameOver)
        {
            StartCoroutine(ChangePicGameOver(meshToLerp, false));
            yield break;
        }


        yield return StartCoroutine(Lerp(meshToLerp, 0f, 1f, 16f));

        currentLooserPicNr = (currentLooserPicNr + 1) % teamTriples[looser].Count;

        picLooser.material.mainTexture = teamTriples[looser][currentLooserPicNr].mimicedPic;

        yield return StartCoroutine(Lerp(meshToLerp, 1f, 0f, 4f));


    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so the test is (looser index ahead and no coop picture) or
    /// (coop picture and isWinner). With one picture it alternates teams: from 0 and 0 the looser
    /// index goes to 1, then the winner index to 1, then the looser index to 2. With two pictures,
    /// isWinner chooses which renderer and list advance.
    /// </summary>
    public IEnumerator ChangePicGameOver(MeshRenderer meshToLerp, bool isWinner)
    {

        yield return StartCoroutine(Lerp(meshToLerp, 0f, 1f, 16f));

        int was;
        if (currentLooserPicNr > currentWinnerPicNr && !picGameOverCoop2 || picGameOverCoop2 && isWinner)
        { //on one pic or winner win


            was = currentWinnerPicNr;
            currentWinnerPicNr = (currentWinnerPicNr + 1) % teamTriples[winner].Count;

            //coop
            if (picGameOverCoop2)
            {
                if (isWinner)
                    picGameOver.material.mainTexture = teamTriples[winner][currentWinnerPicNr].mimicedPic;
            }
            else //normal
            {
                picGameOver.material.mainTexture = teamTriples[winner][currentWinnerPicNr].mimicedPic;
            }

            //they should not be the same, as long we did not start
            if (was == currentLooserPicNr)
            {
                currentWinnerPicNr = currentLooserPicNr;
            }

        }
        else
        {
            was = currentLooserPicNr;
            currentLooserPicNr = (currentLooserPicNr + 1) % teamTriples[looser].Count;

            //coop
            if (picGameOverCoop2)
            {
                if (!isWinner)
                    picGameOverCoop2.material.mainTexture = teamTriples[looser][currentLooserPicNr].mimicedPic;
            }
            else //normal
            {
                picGameOver.material.mainTexture = teamTriples[looser][currentLooserPicNr].mimicedPic;
            }

            //they should not be the same, as long we did not start
            if (was == currentLooserPicNr)
            {
                currentLooserPicNr = currentWinnerPicNr + 1;
            }

        }


        yield return StartCoroutine(Lerp(meshToLerp, 1f, 0f, 4f));
    }

    //called via trigger from out animations
    public IEnumerator OpenCurtainInMainScreen()
    {
        yield return StartCoroutine(OpenCurtain());
    }

    /// <summary>
    /// Only in online coop, marked by a non-empty friend name and coop id, this replaces the photo
    /// lists. It destroys the textures of existing triples and makes sure there are two lists. It
    /// loads the friend's saved photos into team 1 and ours into team 0, then fills an empty side
    /// from the other or adds a single placeholder triple. Outside coop, triples is left untouched
    /// and onlineCoopMode stays false.
    /// </summary>
    private void SetOnlineCoopTeamTriples(ref List<TripleClass>[] triples)
    {
        OnlineData od = GameObject.FindGameObjectWithTag("OnlineTag").GetComponent<OnlineData>();

        string friendName = od.GetCurrentCoopFriendName();
        string coopUid = od.GetCurrentCoopUID();

        if (friendName == string.Empty || coopUid == string.Empty)
        {
            Debug.Log("We are not within online coop to locally load pics via PPS");
            return;
        }

        onlineCoopMode = true;

        // Used only when neither side ends up with a photo: our coop picture if there is one,
        // otherwise a blank 2x2 texture.
        Texture2D triplePicIfNone = null;

        if (od.GetOurCoopPic() == null)
        {
            Debug.Log("triplePicIfNone EMPTY in coop!");
            triplePicIfNone = new Texture2D(2, 2, TextureFormat.RGB24, false);
        }
        else
        {
            Debug.Log("triplePicIfNone set to coop pic!");
            triplePicIfNone = od.GetOurCoopPic();
        }


        //DELETE FIRST BECAUSE WE SAVED PATHS  AND IF WE COME BACK HERE ASSIGNED PICS HAPPEN TO BE DESTROYED BEFORE!

        if (triples != null)
        {
            // With two lists, the entries stay in place after their textures are destroyed, and
            // new photos are added after them. With one list, the array is replaced by a copy of
            // list 0 plus an empty list 1, which the caller sees through ref.
            if (triples.Length > 1)
            {
                foreach (TripleClass tc in triples[0])
                {
                    foreach (UnityEngine.Object to in tc.allTextures)
                    {
                        Destroy(to);
                    }
                }
                foreach (TripleClass tc in triples[1])
                {
                    foreach (UnityEngine.Object to in tc.allTextures)
                    {
                        Destroy(to);
                    }
                }
            }
            else
            {
                foreach (TripleClass tc in triples[0])
                {
                    foreach (UnityEngine.Object to in tc.allTextures)
                    {
                        Destroy(to);
                    }
                }
                List<TripleClass> oldTriple = triples[0];
                triples = new List<TripleClass>[2];
                triples[0] = new List<TripleClass>(oldTriple.ToArray());
                triples[1] = new List<TripleClass>();
                oldTriple = null;
            }

        }
        else
        {
            triples = new List<TripleClass>[2];
            triples[0] = new List<TripleClass>();
            triples[1] = new List<TripleClass>();
        }


       

        //Is for both teams
        int cnt = 0;

        Texture2D t;
        byte[] bytes;

        // Loaded triples get these placeholders in allTextures and picPaths because the real photo
        // file is deleted after loading.
        Object[] placeholderTextures = new Object[] { new Texture2D(2, 2, TextureFormat.RGB24, false) };
        string[] placeholderPaths = new string[] { "playerprefpic-emptypath", "playerprefpic-emptypath", "playerprefpic-emptypath" };
        // Defaults to 5 unless UserProfile gives a positive round count; the loops read rounds 0
        // through maxRounds inclusive, e.g. six keys for 5.
        int maxRounds = 5;

        if (UserProfile.phpCoopRoundsToWin > 0)
        {
            maxRounds = UserProfile.phpCoopRoundsToWin;
        }

        List<string> savedPicPaths = new List<string>();
        for (int i = 0; i <= maxRounds; i++)
        {
            // Friend keys are prefix, coop id, friend name and round; our keys below omit the
            // friend name. Each found key is deleted at once.
            string key = PPS.CoopGameSavedPicPaths + coopUid + friendName + i;
            string path = PPS.GetString(key);

            if (path != string.Empty)
            {
                savedPicPaths.Add(path);
                PPS.DeleteKey(key);
            }
        }

        foreach (string path in savedPicPaths)
        {
            TripleClass tri = new TripleClass();

            if (System.IO.File.Exists(path))
            {
                Debug.Log("Friend PicLoaded");

                bytes = System.IO.File.ReadAllBytes(path);
                // The file is removed right after reading and its key when its round was read,
                // so each stored photo is loaded once.
                System.IO.File.Delete(path);

                t = new Texture2D(2, 2, TextureFormat.RGB24, false);
                // LoadImage resizes the 2x2 texture to the decoded image; Compress(false) uses
                // normal rather than high quality.
                t.LoadImage(bytes);

                t.Compress(false);

                tri.mimicedPic = t;
                tri.correctTexture = 0;
                // Every triple built here shares placeholderTextures and placeholderPaths, so the
                // destroy loops on the next call hit the same placeholder texture many times.
                tri.allTextures = placeholderTextures;
                tri.picPaths = placeholderPaths;


                triples[1].Add(tri);
            }


            cnt++;
        }


        savedPicPaths = new List<string>();
        for (int i = 0; i <= maxRounds; i++)
        {
            string key = PPS.CoopGameSavedPicPaths + coopUid + i;
            string path = PPS.GetString(key);
           

            if (path != string.Empty)
            {
                savedPicPaths.Add(path);
                PPS.DeleteKey(key);
            }
        }

        cnt = 0;

        foreach (string path in savedPicPaths)
        {
            TripleClass tri = new TripleClass();

            if (System.IO.File.Exists(path))
            {
                Debug.Log("Our PicLoaded");

                bytes = System.IO.File.ReadAllBytes(path);
                System.IO.File.Delete(path);

                t = new Texture2D(2, 2, TextureFormat.RGB24, false);
                t.LoadImage(bytes);

                t.Compress(false);

                tri.mimicedPic = t;
                tri.correctTexture = 0;
                tri.allTextures = placeholderTextures;
                tri.picPaths = placeholderPaths;

                triples[0].Add(tri);
            }

            cnt++;

        }

        bytes = null;



        //fall back in case both have no pics, we need our avatar pic to show
		if(triples[0].Count == 0 && triples[1].Count != 0)
		{
			triples[0] = triples[1];
		}
		else if(triples[1].Count == 0 && triples[0].Count != 0)
		{
			triples[1] = triples[0];
		}
        else if(triples[0].Count == 0 && triples[1].Count == 0)
        {
            // The same triple object goes into both lists.
            TripleClass tri = new TripleClass();

            tri.allTextures = placeholderTextures;
            tri.correctTexture = 0;
            tri.picPaths = placeholderPaths;
            tri.mimicedPic = triplePicIfNone;

            triples[0].Add(tri);
            triples[1].Add(tri);

            Debug.Log("Added empty triples.");
        }
    }


    /// <summary>
    /// Without a curtain, the generic horizontal curtain of OnlineData runs and the anim array is
    /// not played. Otherwise, after four end-of-frame waits, the first clip whose name contains
    /// "_out" is rewound and played to its end.
    /// </summary>
    IEnumerator OpenCurtain()
    {
        if (triumphPrevCurtain == null)
        {
            yield return StartCoroutine(GameObject.FindGameObjectWithTag("OnlineTag").GetComponent<OnlineData>().ShowGenericCurtainHor(false));
            InteractableElement.SetInteraction(false);
            yield break;
        }

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        triumphPrevCurtain.SetActive(true);
        Animation curtain = triumphPrevCurtain.GetComponent<Animation>();

       

        foreach (AnimationState an in curtain)
        {
            if (an.name.Contains("_out"))
            {

                // Enabling the state, setting time 0 and speed 1, then disabling it resets the
                // clip so Play starts from its first frame.
                curtain[an.name].enabled = true;
                curtain[an.name].normalizedTime = 0.0f;
                curtain[an.name].speed = 1.0f;
                curtain[an.name].enabled = false;



                Debug.Log("OpenCurtain Play " + an.name);
                curtain.Play(an.name);
                while (curtain.isPlaying)
                {
                    yield return null;
                }
                break;
            }
        }

        if (!wasInitialOpened)
        {
            wasInitialOpened = true;
            foreach (Animation an in anim)
            {
                an.Play();
            }
        }

        InteractableElement.SetInteraction(false);
    }

    /// <summary>
    /// Mirror of OpenCurtain using the first clip containing "_in", with no null check on the
    /// curtain.
    /// </summary>
    IEnumerator CloseCurtain()
    {
        triumphPrevCurtain.SetActive(true);


        Animation curtain = triumphPrevCurtain.GetComponent<Animation>();
        foreach (AnimationState an in curtain)
        {
            if (an.name.Contains("_in"))
            {

                curtain[an.name].enabled = true;
                curtain[an.name].normalizedTime = 0.0f;
                curtain[an.name].speed = 1.0f;
                curtain[an.name].enabled = false;

                curtain.Play(an.name);
                Debug.Log("CloseCurtain Play " + an.name);
                while (curtain.isPlaying)
                {
                    yield return null;
                }
                break;
            }
        }
    }

    IEnumerator AllowInput()
    {
        yield return new WaitForSeconds(1.0f);
        inputAllowed = true;
    }



    /// <summary>
    /// Higher blue points, e.g. [3, 5], make blue the winner and return true. Equal points, e.g.
    /// [4, 4], only set draw and return false.
    /// </summary>
    private bool DidBlueWin(ref int[] teamPoints)
    {

        if (teamPoints[1] > teamPoints[0])
        {
            winner = 1;
            looser = 0;
            return true;
        }
        else if (teamPoints[1] == teamPoints[0])
            draw = true;


        return false;
    }

    /// <summary>
    /// Pairs playerRed and playerBlue by position. Every renderer whose material name matches a red
    /// material name gets the blue material, so playerBlue must be at least as long as the list of
    /// names.
    /// </summary>
    private void ChangeMaterials()
    {
        string maName;
        string tempMaName;
        List<string> ListOfPlayerMaterials = new List<string>();

        foreach (Material ma in playerRed)
        { //exchange this element in team red
            if (ma != null)
            {
                tempMaName = ma.name;

                // Unity appends " (Instance)" to names of runtime material copies; stripping it
                // lets copies match the asset names.
                if (tempMaName.Contains(" (Instance)"))
                {
                    int suffixStart = tempMaName.IndexOf(" (Instance)");
                    tempMaName = tempMaName.Substring(0, suffixStart);
                }


                ListOfPlayerMaterials.Add(tempMaName);
            }


        }

        foreach (MeshRenderer mr in allMeshRenderer)
        {
            if (mr == null)
            {
                continue;
            }

            // Reading renderer.material creates an instance, so the name read next carries the
            // suffix.
            if (mr.material == null)
            {
                continue;
            }

            maName = mr.material.name;

            if (maName.Contains(" (Instance)"))
            {
                int suffixStart = maName.IndexOf(" (Instance)");
                maName = maName.Substring(0, suffixStart);
            }



            if (ListOfPlayerMaterials.Contains(maName))
            {
                int index = ListOfPlayerMaterials.IndexOf(maName);
                mr.material = playerBlue[index];
            }


        }
    }

    /// <summary>
    /// Shows the first photo of each team, so both lists must be non-empty; the game-over pictures
    /// show the winner's team and the looser's team.
    /// </summary>
    private void SetupPics()
    {

        picWinner.material.mainTexture = teamTriples[winner][0].mimicedPic;
        picLooser.material.mainTexture = teamTriples[looser][0].mimicedPic;
        if (picGameOver)
            picGameOver.material.mainTexture = teamTriples[winner][0].mimicedPic;

        if (picGameOverCoop2)
            picGameOverCoop2.material.mainTexture = teamTriples[looser][0].mimicedPic;


    }

    /// <summary>
    /// A PlayerPrefs countdown: the first call stores 20, the next twenty calls count down to 0,
    /// and from the 22nd call on doesMimicPicCouldAppear is set, with the stored value staying at
    /// 0.
    /// </summary>
    private void SetupScore(ref int[] scores)
    {

        //mimicedPic

        if (!PlayerPrefs.HasKey("MimicedPicForSharing"))
		{
			PlayerPrefs.SetInt("MimicedPicForSharing",20); //every 20 games the mimiced pic could appear

		}
		else
		{
			int i = PlayerPrefs.GetInt ("MimicedPicForSharing");
			if(i > 0)
			{
				i--;
				PlayerPrefs.SetInt("MimicedPicForSharing",i);
			}
			else
			{
				doesMimicPicCouldAppear = true;
			}
		}


        // Winner first, e.g. blue 5 and red 3 give "5 - 3".
        string sc = scores[winner] + " - " + scores[looser];

        // Includes the object itself and inactive children, so every TextMesh under the score gets
        // the same text.
        foreach (TextMesh mesh in scoreText.GetComponentsInChildren<TextMesh>(true))
        {
            mesh.text = sc;
        }
        scoreText.text = sc;

    }

    /// <summary>
    /// Replaces the material's texture with the next photo. Before any Init, it uses a 2x2 texture
    /// with one pixel in a random color. Random.Range with ints excludes the maximum, so the team
    /// is 0 to Length - 1, forced to winner when winner equals looser.
    /// </summary>
    public void GetPicForShare(Material photoMat, MeshRenderer[] allPics = null)
    {
        Texture2D t = photoMat.mainTexture as Texture2D;

       
        if (teamTriples == null)
        {
            Texture2D tempTexture = new Texture2D(2, 2, TextureFormat.RGB24, false);
            float rand = UnityEngine.Random.value;

            if (rand < .2f)
                tempTexture.SetPixel(0, 0, Color.red);
            else if (rand < .4f)
                tempTexture.SetPixel(0, 0, Color.blue);
            else if (rand < .6f)
                tempTexture.SetPixel(0, 0, Color.green);
            else if (rand < .8f)
                tempTexture.SetPixel(0, 0, Color.blue);
            else
                tempTexture.SetPixel(0, 0, Color.yellow);

            // Uploads the changed pixel to the GPU.
            tempTexture.Apply();

            photoMat.mainTexture = tempTexture;
        }
        else
        {
            int teams = UnityEngine.Random.Range(0, teamTriples.Length);
            //same tiers

            if (winner == looser)
                teams = winner;

            //make sure that we always also gets the last ones in teams that win
            if (teams >= teamTriples.Length)
            {
                teams = 0;
            }

            int currentPhoto = -1;
            for (int i = 0; i < teamTriples[teams].Count; i++)
            {
                if (teamTriples[teams][i].mimicedPic == t)
                {
                    currentPhoto = i;
                    break;
                }
            }

            // An unknown texture starts from a random index. A found photo in a one-photo team
            // switches to the other team, and the index found in the old team is then advanced in
            // the new one: index 0 with a three-photo team gives photo 1.
            if (currentPhoto == -1)
            {
                currentPhoto = UnityEngine.Random.Range(0, teamTriples[teams].Count);
            }
            else if (teamTriples[teams].Count == 1 && winner != looser)
            {
                teams = (teams + 1) % teamTriples.Length;
            }

            //get the NEXT pic
            int newPhotoNr = (currentPhoto + 1) % teamTriples[teams].Count;

            photoMat.mainTexture = teamTriples[teams][newPhotoNr].mimicedPic;
        }


    }

    /// <summary>
    /// For scenes with a build index below 9, the curtain's z is set to 7 before it closes. In
    /// online mode, the saved photo files are deleted from round 1 upward, one key per frame, until
    /// the first empty path; the keys themselves stay.
    /// </summary>
    public IEnumerator TriumphScreenOut()
    {
        if (SceneManager.GetActiveScene().buildIndex < 9)
        {
            Vector3 zFix = triumphPrevCurtain.GetComponent<Transform>().position;
            zFix.z = 7.0f;
            triumphPrevCurtain.GetComponent<Transform>().position = zFix;
        }
        yield return StartCoroutine(CloseCurtain());


        if (FindObjectOfType<OnlineModi>())
        {
            OnlineData od = GameObject.FindGameObjectWithTag("OnlineTag").GetComponent<OnlineData>();

            string friendName = od.GetCurrentCoopFriendName();
            string coopUid = od.GetCurrentCoopUID();

            //Remove triples too
            int i = 1;

            string path = PPS.GetString(PPS.CoopGameSavedPicPaths + coopUid + friendName + i);

            while (path != string.Empty)
            {
                if (System.IO.File.Exists(path))
                {
                    System.IO.File.Delete(path);
                }

                i++;
                path = PPS.GetString(PPS.CoopGameSavedPicPaths + coopUid + friendName + i);

                yield return null;
            }

            //remove our storage
            i = 1;
            path = PPS.GetString(PPS.CoopGameSavedPicPaths + coopUid + i);

            while (path != string.Empty)
            {
                if (System.IO.File.Exists(path))
                {
                    System.IO.File.Delete(path);
                }

                i++;
                path = PPS.GetString(PPS.CoopGameSavedPicPaths + coopUid + i);
                yield return null;
            }



        }



        // DontDestroyOnLoad acts on root objects, so both must be roots to survive the next scene
        // load.
        DontDestroyOnLoad(triumphPrevCurtain);
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Input stays locked after this runs, because Update cleared the flag, so later taps are
    /// ignored. The background animations and the TriumphPictures animations are stopped only after
    /// the share screen's in-clip has finished.
    /// </summary>
    private IEnumerator LoadShareScreen()
    {

        shareScreen.SetActive(true);
        Animation anim = shareScreen.GetComponent<Animation>();
        anim.Play(shareScreenIn.name);
        while (anim.isPlaying)
        {
            yield return null;
        }

        foreach (Animation a in stopThoseForTriumph)
        {
            a.Stop();
        }

        shareScreen.GetComponentInChildren<ShareScreen>().Init();


        foreach (TriumphPictures p in FindObjectsOfType<TriumphPictures>())
        {
            p.GetComponent<Animation>().Stop();
        }

    }


    /// <summary>
    /// Returns the same array reference, not a copy.
    /// </summary>
    public List<TripleClass>[] GetAllTriples()
    {
        return teamTriples;
    }

    /// <summary>
    /// When one team's list is the other team's list after the fallback, its photos are counted
    /// twice.
    /// </summary>
    public int GetPicCountTaken()
    {
        return (teamTriples[0].Count + teamTriples[1].Count);
    }

    public bool DontSaveCoopPics()
    {
        // True only after SetOnlineCoopTeamTriples found coop data.
        return onlineCoopMode;
    }
}
