/*
 * Runs the mimic-and-guess round flow. At Start it picks one weighted-random SessionClass among
 * its children, and that session supplies picture triples through SetTriple and LoadTextures. It
 * drives the webcam sequence: lens apertures, countdown, flash, then a centre-square crop of the
 * frame stored as the current triple's mimicedPic. It also shows the three pictures to guess from,
 * plays summary, level-up and curtain animations, and hands the per-team triples to TriumphScreen
 * after loading the result scene. Update feeds touches to one of three waits, or to Interact,
 * which starts the virtual DoNext coroutine when no InteractableElement was hit. Coroutines
 * coordinate by polling shared flags (interactable, tripleInitialised, extracted,
 * waitForPhotoInput) and static round state (teamsTurnX, recentRound, teamPoints).
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Text.RegularExpressions;
using Facebook.Unity;
using UnityEngine.SceneManagement;
using UnityEngine.Analytics;

public class Game : MonoBehaviour
{
	public KeyCode[] buttonToPress;
	public const string correctPicGameObjectName = "CORRECT_PIC";

	[SerializeField] public AnimationOrderClass[] initialCurtainDown_AnimationOrders;
	public MeshRenderer picToFaceItMr;
	public GameObject[] picturesToChoose;
	public Transform[] timerObjects;
	public GameObject[] timerFillObjects;
	public GameObject faceItHelperText;
	public MeshRenderer blitzMr;
	public GameObject firstAperture;
	public GameObject secondAperture;
	public AudioClip countdownSound3;
	public AudioClip countdownSound2;
	public AudioClip countdownSound1;
	public AudioClip flashSound;
	public MeshRenderer webcamMeshRenderer;
	/// <summary>
	/// MakeInvisible helpers that are disconnected, rescaled or hidden, and reconnected each time
	/// the webcam quad changes size in SetWebcamTransformToAspect and RevertWebcamTransform.
	/// </summary>
	public MakeInvisible[] inviScripts;
	public Material webcamMaterial;
	public TextMesh pointsTeam1;
	public TextMesh pointsTeam2;
	/// <summary>
	/// Per-team result slots indexed by round in SetResultScreen; each list needs at least ROUNDS /
	/// 2 entries, and the same holds for the three lists below.
	/// </summary>
	public List<MeshRenderer> teamPics1;
	public List<MeshRenderer> teamWrongPics1;
	public List<MeshRenderer> teamPics2;
	public List<MeshRenderer> teamWrongPics2;
	public Texture2D notplayedRoundPic;
	public AudioClip clickSound;
	public AudioClip turnAroundSound;
	public GameObject triumphChangeCurtain;

	/// <summary>
	/// Paired by index with playerBlue: ChangeTeamStuff swaps material i of one list for material i
	/// of the other, so both lists need the same order and length.
	/// </summary>
	public List<Material> playerRed;
	public List<Material> playerBlue;
	/// <summary>
	/// Paired by index with textTeamBlue; when the turn goes to blue, entry i is relocalised with
	/// textTeamBlue[i].id, so textTeamBlue needs at least as many entries.
	/// </summary>
	public LocalizeThis[] textTeamRed;
	public Localisation.LocalisationFilesNeeded[] textTeamBlue;

	/// <summary>
	/// Renderers whose materials ChangeTeamStuff swaps between the red and blue sets; null entries
	/// and entries without a material are skipped.
	/// </summary>
	[SerializeField] public MeshRenderer[] allMeshRenderer;
	public TextMesh scoreTeamRed;
	public TextMesh scoreTeamBlue;
	/// <summary>
	/// Seconds FirstLenseReady waits before hiding the aperture root; DoLevelUpViz reuses it as the
	/// delay before destroying its share dummy.
	/// </summary>
	public const float lenseClosedWaitingTime = 0.2f;

	/// <summary>
	/// One step for DoAnimations: clipToPlay is played on animation, optionally awaited, may set
	/// interactable again, and may deactivate the whole root hierarchy afterwards.
	/// </summary>
	[System.Serializable]
	public class AnimationOrderClass
	{
		public Animation animation = null;
		public AnimationClip clipToPlay = null;
		public bool canInteractAgain;
		public bool disableAnimationRootGameObject;
		public bool waitForEnd = true;
	}

	/// <summary>
	/// One guessing round: allTextures, picUdids and picPaths are parallel arrays that
	/// SetRiddlePictures shuffles together, and correctTexture follows the correct picture through
	/// the shuffle. In the mimic-only path allTextures holds a single element.
	/// </summary>
	public class TripleClass
	{
		public Object[] allTextures;
		public int correctTexture; // wir merken uns hier die ID den richtigen Bildes des tripels, von 0 - 2
		public Texture2D mimicedPic; // wir merken uns unser gemimtes bild

		public int[] picUdids;
		public string[] picPaths;

		public uint uid; // ist die eindeutige position des tripel in der DB
	}

	// The numbers Localisation.LanguageToInt sends to the server; 5 is unused, 13 and 14 are the
	// South-American variants (the CSV columns of saSpanish and saPortuguese).
	public enum LANGUAGE { ENGLISH = 0, GERMAN = 1, SPANISH = 2, ITALIAN = 3, FRANCE = 4, RUSSIAN = 6, PORTUGUESE = 7, TURKISH = 8, CHINESE = 9, CHINESE_SIMPLIFIED = 10, JAPANESE = 11, KOREAN = 12, SPANISHSA = 13, PORTUGUESESA = 14 }

	/// <summary>
	/// SetResultScreen shows ROUNDS / 2 slots per team, so the default 8 gives 4 pictures for each
	/// team.
	/// </summary>
	public static int ROUNDS = 8;
	public static int teamCount = 1;
	/// <summary>
	/// Starts at -1; ChangeTeamStuff advances it with (x + 1) % teamCount, so the first call
	/// selects team 0. It indexes teamTriples and teamStats everywhere.
	/// </summary>
	public static int teamsTurnX = -1;
	/// <summary>
	/// Read by SetResultScreen and passed on to TriumphScreen; InitGuessedSummary refills it from
	/// OnlineData only when it is null.
	/// </summary>
	public static int[] teamPoints = new int[2];
	/// <summary>
	/// -1 before the first round; NextRound(true) increments it, and GetTriple asks the session for
	/// round recentRound + 1.
	/// </summary>
	public static int recentRound = -1;

	/// <summary>
	/// Format of every square photo built by CutSquareTexture and MakePhoto.
	/// </summary>
	public const TextureFormat WebcamSaveTextureFormat = TextureFormat.ARGB32;
	public const bool WebcamSaveWithMipmap = false;

	/// <summary>
	/// The four waits of Countdown: before the first, second and third tick, and after the last one
	/// (2.5 s in total by default).
	/// </summary>
	public float[] countdownTimes = { 0.50f, 0.75f, 0.75f, 0.50f };
	/// <summary>
	/// Magnitude of the webcam quad's local scale; RevertWebcamTransform applies it with a negative
	/// x to mirror the quad.
	/// </summary>
	public float webcamSize = 4;

	public int thisSceneNr = 1;
	public int triumphSceneNr = 2;
	public int drawTriumphSceneNr = 3;

	/// <summary>
	/// Multipliers on Time.deltaTime in LerpAlpha: 16 fades the flash in within about 1/16 s, and 4
	/// fades it out within about 1/4 s.
	/// </summary>
	public float flashSpeedIn = 16;
	public float flashSpeedOut = 4;

	/// <summary>
	/// Resolution requested when InitWebcam creates the WebCamTexture; being static, it carries
	/// over between scenes until ResetWebcamSize restores 640 x 480.
	/// </summary>
	public static int webcamWidth = 640; // default
	public static int webcamHeight = 480; // default
	/// <summary>
	/// Created lazily by InitWebcam and set back to null there when it fails to start within the
	/// time budget.
	/// </summary>
	protected WebCamTexture wTex;
	/// <summary>
	/// Set by InitWebcam; StartWebcam and RotateWebcamUV stop early while it is true, and
	/// PlayLenseAnim retries the camera until it clears.
	/// </summary>
	protected bool webCamInitFailed = false;

	/// <summary>
	/// When true, WaitForInputToMakePhoto records video through VideoFunctions while the player
	/// poses.
	/// </summary>
	public static bool RecordVideo = false;
	public static bool SaveAllLocal = false;
	public static bool ShowVideoDebugText = false;

	public Animation globalSummaryBottomBar;
	public static string textureFolderToUse;
	public static string[] texturesToUse;
	/// <summary>
	/// One list per team; the last entry of the current team's list is the running round, which
	/// InitTriple appends and MakePhoto and RemoveTexturesFromTriple write to.
	/// </summary>
	protected List<TripleClass>[] teamTriples;
	/// <summary>
	/// Per team and per round, whether the guess was correct; SetResultScreen reads entry i
	/// together with teamTriples entry i.
	/// </summary>
	protected List<bool>[] teamStats;
	/// <summary>
	/// Compared with previousStep in DontDoStepsTwice to detect a step being started twice.
	/// </summary>
	protected int currentStep;
	protected bool riddleMode;
	protected int guessedPicIndex;
	/// <summary>
	/// The triple currently being played; GetTriple clears it and then waits until the session
	/// hands a new one back through SetTriple.
	/// </summary>
	protected TripleClass triple;
	/// <summary>
	/// Becomes true one frame after a triple arrives; CheckExtraction does nothing before that.
	/// </summary>
	protected bool tripleInitialised;
	/// <summary>
	/// Counts texture slots filled for the current triple; 3 means complete and sets extracted,
	/// which callers poll.
	/// </summary>
	private int extractionCount;
	private bool extractionStarted;
	protected bool extracted;
	protected bool animationIsPlaying;
	private Vector3 webcamTransformWas;
	private ExhibitionReset exhibitionResetTimer;
	/// <summary>
	/// Session chosen in ChooseSession; every triple, texture and round count is requested from it.
	/// </summary>
	private SessionClass thisSessions;
	/// <summary>
	/// Categories from FrontendTriples; passed by ref to LoadProbabilites, so the session may
	/// replace the list, and UpdateAllCatsViaSessions replaces it too.
	/// </summary>
	private List<CategoryClass> allCats;
	/// <summary>
	/// The aperture selected by ActivateLense, which the lens coroutines and DeactivateLense act
	/// on.
	/// </summary>
	private GameObject aperture;
	private float previousStepTimeCalled;
	protected bool summaryContinue;
	/// <summary>
	/// While true, Update ignores all other input and only clears this flag on the next touch.
	/// </summary>
	private bool waitForPhotoInput;
	private bool hadSecretOptionsKey;
	private Transform webcamTransform;
	/// <summary>
	/// Only IsBurst sets this, and nothing in this class clears it; while it is set, MakePhoto
	/// leaves the live webcam view in place instead of showing the shot.
	/// </summary>
	private bool burstMode;
	private Color32[] webcamTexturePixels32;

	[Header("..::Online::.. GuessedSummary")]
	public MeshRenderer ourMimicedPicForResult;
	/// <summary>
	/// The three summary pictures; ShuffleCorrectTexture fills slots 0 to 2, paired by index with
	/// scriptPickedPicThingy.
	/// </summary>
	public MeshRenderer[] ourMimicsTriplePics;
	/// <summary>
	/// Played by PlayGuessedSummary when the correct picture was placed in slot 0; the next two
	/// fields cover slots 1 and 2.
	/// </summary>
	[SerializeField] public AnimationOrderClass guessedSummaryCorrectPic1;
	[SerializeField] public AnimationOrderClass guessedSummaryCorrectPic2;
	[SerializeField] public AnimationOrderClass guessedSummaryCorrectPic3;
	/// <summary>
	/// Alternative hand gestures towards slot 0; PlayGuessedSummary picks one at random, and the
	/// next two arrays do the same for slots 1 and 2.
	/// </summary>
	[SerializeField] public AnimationOrderClass[] handGuesturesPic1;
	[SerializeField] public AnimationOrderClass[] handGuesturesPic2;
	[SerializeField] public AnimationOrderClass[] handGuesturesPic3;
	public GuessPics[] scriptPickedPicThingy;
	[SerializeField] public AnimationOrderClass[] resultCorrect;
	[SerializeField] public AnimationOrderClass[] resultWrong;

	[Space(20f)]
	[SerializeField]
	[Header("..::Online::.. LevelUp/Reward")]
	public AnimationOrderClass[] levelUpIN_AnimationOrders;
	/// <summary>
	/// Its parent must have children named "AvatarPic" and "innerCircle", which DoLevelUpViz shows
	/// or hides.
	/// </summary>
	public MeshRenderer rewardHolder;
	[SerializeField] public AnimationOrderClass[] rewardNewShareIN_AnimationOrders;
	[SerializeField] public AnimationOrderClass[] rewardNewShareOUT_AnimationOrders;
	[SerializeField] public AnimationOrderClass[] rewardNewPicIN_AnimationOrders;
	[SerializeField] public AnimationOrderClass[] rewardNewPicOUT_AnimationOrders;
	[SerializeField] public AnimationOrderClass[] levelUpOUT_AnimationOrders;

	[Space(20f)]
	[Header("..::Online::.. Other Stuff")]
	public GameObject serverNotReachableMessage;
	public GameObject internetNotReachableMessage;
	public GameObject errorLoadingUserMessage;
	public GameObject reportButton;
	public GameObject uploadingGameObject;
	public GameObject downloadingGameObject;
	/// <summary>
	/// OnlineData found in Start through the "OnlineTag" tag.
	/// </summary>
	protected OnlineData od;
	protected UserProfile userDataScript;
	public GameObject sendEmotionPrefab;
	public GameObject[] receiveEmitionPrefab;
	protected List<GameObject> emotions;

	/// <summary>
	/// Gate for touch input in Update; Interact clears it, and it is set again by
	/// Interactable_CodeDependent or by an AnimationOrderClass step with canInteractAgain.
	/// </summary>
	protected bool interactable = true;
	/// <summary>
	/// Receives the timeCalled value of each call that DontDoStepsTwice rejects as a repeated step.
	/// </summary>
	protected List<float> abortedDoNext = new List<float>();
	/// <summary>
	/// Starts true, so the first ChangeTeamStuff swaps red materials for blue ones.
	/// </summary>
	private bool turnTeamRed = true;
	private int previousStep = -1;
	/// <summary>
	/// Snapshot of the webcam material's tiling and offset, taken after RotateWebcamUV and
	/// RevertWebcamUVs.
	/// </summary>
	private Vector2 camMatTile = Vector2.zero;
	private Vector2 camMatOff = Vector2.zero;
	protected bool onlineTripleAvailable = true;
	protected int originalCorrectTextureNr = -1;

	const float lenseClosingSpeed = 1.8f; //This is separated, because it should be faster at the start than coming back home!
	const float lenseOpeningSpeed = 2.2f;

	/// <summary>
	/// UVs for quad vertices 0 to 3, indexed by camera rotation / 90; RotateWebcamUV picks the
	/// entry and RevertWebcamUVs always uses entry 0. The mesh needs at least four vertices.
	/// </summary>
	protected static readonly List<Vector2[]> uvRotationHits = new List<Vector2[]>() {
		new Vector2[] { new Vector2(0, 0), new Vector2(1, 1), new Vector2(1, 0), new Vector2(0, 1) },   // 0         |3  2|
		new Vector2[] { new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(0, 0) },   // 90        |2  1|
		new Vector2[] { new Vector2(1, 1), new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 0) },   // 180       |1  0|
		new Vector2[] { new Vector2(0, 1), new Vector2(1, 0), new Vector2(0, 0), new Vector2(1, 1) }    // 270       |0  3|
	};

	protected static readonly List<Vector2[]> webcamOnlineModeUVRotationList = new List<Vector2[]>() {
		new Vector2[] { new Vector2(0, 0), new Vector2(1, 1), new Vector2(1, 0), new Vector2(0, 1) }    // 0         |3  2|
	};

	/// <summary>
	/// Index into uvRotationHits; static, so an angle that matches no case keeps the last value
	/// used.
	/// </summary>
	public static int currentWebcamRotationUsed = 0;

	/// <summary>
	/// The order matters: od must exist before its user script is read, and LoadProbabilities needs
	/// both thisSessions from ChooseSession and allCats.
	/// </summary>
	void Start()
	{
		od = GameObject.FindGameObjectWithTag("OnlineTag").GetComponent<OnlineData>();
		userDataScript = od.GetUserScript();
		exhibitionResetTimer = FindObjectOfType<ExhibitionReset>();
		allCats = FindObjectOfType<FrontendTriples>().GetSerializedCategories();
		ChooseSession();
		LoadProbabilities();
	}

	/// <summary>
	/// Input priority: nothing happens while input is off and no photo wait runs. A pending photo
	/// wait swallows the touch, and a level-up wait marks itself done. Otherwise every touch
	/// restarts the exhibition timer, and each touch that ends or is cancelled goes to Interact.
	/// </summary>
	private void Update()
	{
		if (!interactable && !waitForPhotoInput) { return; }
		if (waitForPhotoInput) { if (Input.touchCount > 0) { waitForPhotoInput = false; } return; }
		if (waitForInputWhileLevelUp && Input.touchCount > 0) { waitForInputWhileLevelUpDone = true; return; }
		foreach (Touch t in Input.touches)
		{
			StopExhibitionReset();
			if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
			{
				Debug.Log("Touch ended!");
				Interact(t.position);
			}
		}
	}

	public void RiddleFinished()
	{
		riddleMode = false;
		interactable = false;
		Debug.Log("Riddle Finished");
	}

	public void Interactable_CodeDependent() { interactable = true; }

	public List<bool>[] GetTeamStats()
	{
		return teamStats;
	}

	public bool DoWePlayCorrectSound()
	{
		// Last recorded result of the current team; the list must hold at least one entry.
		return (teamStats[teamsTurnX][teamStats[teamsTurnX].Count - 1]);
	}

	public List<TripleClass>[] GetTeamTriplesToSaveBecauseOfExit()
	{
		return teamTriples;
	}

	public void ResetForExhibition()
	{
		if (wTex != null && wTex.isPlaying) { wTex.Stop(); }
	}

	public void EndWebcam()
	{
		Debug.Log("EndWebcam!");
		if (wTex != null) { wTex.Stop(); }
	}

	public void UpdateAllCatsViaSessions(List<CategoryClass> updatetCats)
	{
		allCats = updatetCats;
	}

	/// <summary>
	/// GetTriple and GetThisTriple poll triple until this call arrives.
	/// </summary>
	public void SetTriple(TripleClass t) // WIRD DIREKT ZU BEGINN IN SESSIONCLASS aufgerufen!!!!!!
	{
		triple = t;
	}

	public void SummaryInteractionToContinue()
	{
		summaryContinue = true;
	}

	/// <summary>
	/// Picks the session for this game. Sessions with zero weight are dropped, and an update-only
	/// session that is of the newest version and has never been counted for this scene is taken at
	/// once. Otherwise a roulette over percentage weights chooses one.
	/// </summary>
	private void ChooseSession()
	{
		List<uint> realProbabilities = new List<uint>();
		List<SessionClass> sessions = new List<SessionClass>(GetComponentsInChildren<SessionClass>());
		int count = sessions.Count;
		uint allProbabilitySum = 0;

		for (int i = 0; i < count; i++)
		{
			// A regular session with probability 0, or an update-only session with
			// updateProbability 0, is removed; i and count step back so the shifted next element
			// is not skipped.
			if (
				(sessions[i].probability == 0 && !sessions[i].justShowCertainRoundsAfterUpdate) ||
				(sessions[i].justShowCertainRoundsAfterUpdate && sessions[i].updateProbability == 0)
				)
			{
				sessions.RemoveAt(i);
				count--;
				i--;
			}
			else
			{
				if (!sessions[i].justShowCertainRoundsAfterUpdate)
				{
					// Only regular sessions feed allProbabilitySum, which scales the update
					// sessions' weights below.
					allProbabilitySum += sessions[i].GetProbability();
				}
			}
		}

		sessions = Shuffle(sessions);
		int newestVersionNr = 0;
		// Only update-only sessions carrying the highest versionNr can be chosen.
		foreach (SessionClass s in sessions) { if (s.justShowCertainRoundsAfterUpdate && s.versionNr > newestVersionNr) { newestVersionNr = s.versionNr; } }

		int currentScene = SceneManager.GetActiveScene().buildIndex;
		// The counters are kept per scene build index and per sessionUpdate value, so each scene
		// counts its update sessions separately.
		string baseKey = PPS.SessionsUpdates + currentScene;

		foreach (SessionClass s in sessions)
		{
			if (!s.justShowCertainRoundsAfterUpdate)
			{
				realProbabilities.Add(s.GetProbability());
			}
			else
			{
				Debug.Log("Choose Session at update enum " + (int)s.sessionUpdate);
				// A skipped update session keeps weight 0, so that weights and sessions line up.
				realProbabilities.Add(0);
				if (PPS.HasKeyPlain(baseKey + (int)s.sessionUpdate))
				{
					if (PPS.GetIntWithoutPrefix(baseKey + (int)s.sessionUpdate) < s.numberOfOccurences && s.versionNr == newestVersionNr)
					{
						// Weight = updateProbability * allProbabilitySum /
						// clamp(updateProbability, 1, 100); for example 20 * 150 / 20 = 150, as
						// much as all regular sessions together, while the count stays below
						// numberOfOccurences.
						realProbabilities[realProbabilities.Count - 1] = (uint)((float)s.updateProbability * ((float)allProbabilitySum / Mathf.Clamp((float)s.updateProbability, 1f, 100f)));
					}
				}
				else
				{
					// The first time a newest-version update session is seen in this scene, it is
					// chosen without the roulette and its counter becomes 1.
					if (s.versionNr == newestVersionNr)
					{
						thisSessions = s;
						PPS.SaveValueWithoutPrefix(baseKey + (int)s.sessionUpdate, PPS.GetIntWithoutPrefix(baseKey + (int)s.sessionUpdate) + 1);
						return; // Special Session at given Time every game 
					}
				}
			}
		}

		// sum probabilities to make one of them 100%
		count = realProbabilities.Count;
		uint sumProbabilities = 0;
		for (int i = 0; i < count; i++)
		{
			sumProbabilities += realProbabilities[i];
		}
		// since every session can be 0-99% we have to find a new "100%" to mimic 1% steps
		var onePercentNew = (float)sumProbabilities / 100f;
		uint newProbability = (uint)Random.Range(0, 100);
		sumProbabilities = 0;
		int index = 0;
		for (int i = 0; i < count; i++)
		{
			sumProbabilities += (uint)Mathf.RoundToInt(realProbabilities[i] / onePercentNew);
			if (newProbability < sumProbabilities)
			{
				index = i;
				break;
			}
		}

		// An update session that wins the roulette also counts one more occurrence.
		if (sessions[index].justShowCertainRoundsAfterUpdate)
		{
			PPS.SaveValueWithoutPrefix(baseKey + (int)sessions[index].sessionUpdate, PPS.GetIntWithoutPrefix(baseKey + (int)sessions[index].sessionUpdate) + 1);
		}
		thisSessions = sessions[index];
	}

	/// <summary>
	/// Fisher-Yates shuffle in place; the same list instance is returned.
	/// </summary>
	public List<SessionClass> Shuffle(List<SessionClass> list)
	{
		System.Random rng = new System.Random();
		int n = list.Count;
		while (n > 1)
		{
			n--;
			int k = rng.Next(n + 1);
			SessionClass value = list[k];
			list[k] = list[n];
			list[n] = value;
		}
		return list;
	}

	private void LoadProbabilities()
	{
		thisSessions.LoadProbabilites(ref allCats);
	}

	/// <summary>
	/// Interactable elements get priority: each recomputes its bounds through Calc, and a hit on an
	/// active one ends here. Interactable stays false in every path until something sets it again.
	/// </summary>
	private void Interact(Vector2 screenPos)
	{
		interactable = false;
		InteractableElement[] elements = FindObjectsOfType<InteractableElement>();
		foreach (InteractableElement e in elements)
		{
			e.Calc();
			if (e.ContainPoint(screenPos))
			{
				if (e.IsInteractable())
				{
					Debug.Log("Interact with Button " + e.gameObject.name);
					return;
				}
			}
		}
		Debug.Log("no button hit");
		if (Interact_ScriptThing.isPaused)
		{
			Debug.Log("we are paused! so we do not continue what we are doing!");
		}
		else
		{
			StartCoroutine(DoNext());
		}
	}

	/// Changes Webcam Scaling depending on its Aspect Ratio and resets it to be played locally
	private void SetWebcamTransformToAspect()
	{
		// Each helper is disconnected, rescaled to the camera's width/height ratio (640 x 480
		// gives 1.333), made visible and reconnected; without a webcam the ratio 0.75 is used.
		foreach (MakeInvisible mi in inviScripts)
		{
			mi.DeconnectInvisibles();

			if (wTex != null)
			{
				mi.DoScalingStuff(webcamSize, (float)(wTex.width) / wTex.height);
			}
			else
			{
				mi.DoScalingStuff(webcamSize, 0.75f); // default scale, which ever it is
			}

			mi.ChangeVisiblity(true);
			mi.ReconnectInvisibles();
		}
	}

	protected void OnlineModeMirrorTryfix(ref MeshRenderer mr)
	{
	}

	/// Reverts Changes Webcam Scaling be localy played
	private void RevertWebcamTransform(ref MeshRenderer mr)
	{
		Debug.Log("RevertWebcam Transform at " + mr.name);
		if (mr == null) { return; }
		Transform t = mr.GetComponent<Transform>();
		foreach (MakeInvisible mi in inviScripts)
		{
			mi.DeconnectInvisibles();
			mi.ChangeVisiblity(false);
		}

		// The negative x mirrors the quad horizontally; RevertWebcamUVs later reads the sign of
		// this scale to pick the texture tiling.
		t.localScale = new Vector3(-webcamSize, webcamSize, 1);

		foreach (MakeInvisible mi in inviScripts)
		{
			mi.ReconnectInvisibles();
		}
	}

	/// <summary>
	/// Crops the centre square in place and replaces the caller's texture with the cropped copy,
	/// which is also set on the webcam quad's shared material.
	/// </summary>
	private void CutSquareTexture(ref Texture2D texToSquare) //we do not copy since we squaring if anyway
	{
		if (texToSquare.width == texToSquare.height) { return; } // nothing to do!

		List<Color32> pixelList = new List<Color32>(texToSquare.GetPixels32());
		float w = texToSquare.width;
		float h = texToSquare.height;
		int intW = Mathf.RoundToInt(w);
		int intH = Mathf.RoundToInt(h);
		int n;
		int i;
		float per;
		int pwidth;

		// Portrait: whole rows are removed from top and bottom. For 480 x 640, per = 25 and n =
		// 6.4 * 25 / 2 = 80 rows each side, leaving 480 rows.
		if (w < h)
		{
			per = (100f - ((w / h) * 100f));
			pwidth = intW;
			n = Mathf.RoundToInt(((h / 100f) * per) / 2f);
			for (int j = 0; j < n; j++)
			{
				pixelList.RemoveRange(0, intW);
			}

			for (int j = 0; j < n; j++)
			{
				pixelList.RemoveRange(pixelList.Count - intW, intW);
			}
		}
		else
		{
			// Landscape: i pixels are cut from both ends of each row. For 640 x 480, i = 80. Every
			// processed row has shrunk the list by 2i, so the row start is x - y.
			per = (100f - ((h / w) * 100f));
			pwidth = intH;
			i = Mathf.RoundToInt(((w / 100f) * per) / 2f);
			for (int j = 0; j < intH - 1; ++j)
			{
				int x = j * intW;
				int y = j * i * 2;
				pixelList.RemoveRange(x - y, i);
				pixelList.RemoveRange(x + (intW - i) - y, i);
			}
			// The loop covers intH - 1 rows; these two removals trim the last row, whose start is
			// Count - intW.
			pixelList.RemoveRange(pixelList.Count - intW, i);
			pixelList.RemoveRange(pixelList.Count - i, i);
		}

		texToSquare = new Texture2D(pwidth, pwidth, WebcamSaveTextureFormat, WebcamSaveWithMipmap);
		texToSquare.SetPixels32(pixelList.ToArray());
		texToSquare.Apply();
		webcamMeshRenderer.sharedMaterial.mainTexture = texToSquare;
	}

	/// <summary>
	/// Fades the pause icon's alpha from its current value to fadeTo in about 1/8 s; fading to 0
	/// also disables its InteractableElement so it cannot be tapped.
	/// </summary>
	private IEnumerator FadePause(float fadeTo)
	{
		var pause = GameObject.FindGameObjectWithTag("Pause");
		if (pause == null)
		{
			Debug.LogWarning("Pause FindGameObjectWithTag not found!");
			yield break;
		}
		MeshRenderer pauseIconMr = pause.GetComponent<MeshRenderer>();

		if (fadeTo == 0)
		{
			pauseIconMr.GetComponent<InteractableElement>().enabled = false;
		}
		else
		{
			pauseIconMr.GetComponent<InteractableElement>().enabled = true;
		}
		float t = 0f;
		Material pauseMat = pauseIconMr.material;
		Color c = pauseMat.color;
		float fadeFrom = c.a;
		while (t < 1.0f)
		{
			t += Time.deltaTime * 8f;
			c.a = Mathf.Lerp(fadeFrom, fadeTo, t);
			pauseMat.color = c;
			yield return null;
		}
	}

	private void StopExhibitionReset()
	{
		if (exhibitionResetTimer != null)
		{
			exhibitionResetTimer.HadInput();
		}
	}

	protected void RemoveTexturesFromTriple() // we remove it here to have a smooth transition instead of it happening anywhere suddenly
	{
		// The textures are unassigned from the renderers before they are destroyed, and the slots
		// are nulled so later reads see null.
		picturesToChoose[0].GetComponent<MeshRenderer>().material.mainTexture = null;
		picturesToChoose[1].GetComponent<MeshRenderer>().material.mainTexture = null;
		picturesToChoose[2].GetComponent<MeshRenderer>().material.mainTexture = null;

		Destroy(teamTriples[teamsTurnX][teamTriples[teamsTurnX].Count - 1].allTextures[0]);
		Destroy(teamTriples[teamsTurnX][teamTriples[teamsTurnX].Count - 1].allTextures[1]);
		Destroy(teamTriples[teamsTurnX][teamTriples[teamsTurnX].Count - 1].allTextures[2]);

		teamTriples[teamsTurnX][teamTriples[teamsTurnX].Count - 1].allTextures[0] = null;
		teamTriples[teamsTurnX][teamTriples[teamsTurnX].Count - 1].allTextures[1] = null;
		teamTriples[teamsTurnX][teamTriples[teamsTurnX].Count - 1].allTextures[2] = null;
	}

	/// <summary>
	/// Default coroutine for a tap outside any button; it only logs unless a subclass overrides it,
	/// and the same holds for the virtual members below except DoTakeImageStuff.
	/// </summary>
	public virtual IEnumerator DoNext()
	{
		Debug.Log("DoNext - NO OVERRIDE"); yield break;
	}

	/// <summary>
	/// Freezes the frame under a full white flash, captures it through MakePhoto with the camera's
	/// vertical-mirror flag, then fades the flash out.
	/// </summary>
	public virtual IEnumerator DoTakeImageStuff()
	{
		Debug.Log("DoTakeImageStuff - NO OVERRIDE");

		yield return StartCoroutine(FlashIN());

		wTex.Pause(); // because our photo pose can be always the same!

		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		MakePhoto(wTex.videoVerticallyMirrored);

		yield return StartCoroutine(FlashOUT());
		yield return new WaitForEndOfFrame();
	}

	/// <summary>
	/// The default returns a blank 2 x 2 texture.
	/// </summary>
	public virtual Texture2D GetCamshot() { Debug.Log("GetCamshot - NO OVERRIDE"); return new Texture2D(2, 2); }

	public virtual void PlayCorrect(int _guessedPicIndex) { Debug.Log("PlayCorrect - NO OVERRIDE"); }

	public virtual IEnumerator CorrectIN(int _guessedPicIndex) { Debug.Log("CorrectIN - NO OVERRIDE"); yield break; }

	public virtual void PlayWrong(int _guessedPicIndex) { Debug.Log("PlayWrong - NO OVERRIDE"); }

	public virtual IEnumerator WrongIN(int _guessedPicIndex) { Debug.Log("WrongIN - NO OVERRIDE"); yield break; }

	public virtual void AssignTextToTextureTriple(Object textureObj, int picNr)
	{
		Debug.Log("AssignTextToTextureTriple - NO OVERRIDE");
	}

	/// <summary>
	/// Passes the turn to the next team and swaps every matching material between the red and blue
	/// sets.
	/// </summary>
	protected void ChangeTeamStuff()
	{
		turnTeamRed = !turnTeamRed;
		teamsTurnX = (teamsTurnX + 1) % teamCount;

		//Portraits ändern vielleicht
		if (turnTeamRed == false)
		{
			List<string> allIndexesMaterialList = new List<string>();
			string tempstring;
			foreach (Material mat in playerRed)
			{
				tempstring = mat.name;
				// Renderer.material returns instances named with " (Instance)", so both sides are
				// compared on the base name.
				if (tempstring.Contains(" (Instance)")) { int x = tempstring.IndexOf(" (Instance)"); tempstring = tempstring.Substring(0, x); }
				allIndexesMaterialList.Add(tempstring);
			}
			string tempName;
			foreach (MeshRenderer mr in allMeshRenderer)
			{
				if (mr == null) { continue; }
				if (mr.material == null) { continue; }
				tempName = mr.material.name;
				if (tempName.Contains(" (Instance)")) { int x = tempName.IndexOf(" (Instance)"); tempName = tempName.Substring(0, x); }
				if (allIndexesMaterialList.Contains(tempName))
				{
					int index = allIndexesMaterialList.IndexOf(tempName);
					mr.material = playerBlue[index];
				}
			}
			int coutingIter = 0;
			foreach (LocalizeThis loca in textTeamRed)
			{
				loca.ScriptLocalisation(textTeamBlue[coutingIter].id);
				coutingIter++;
			}
		}
		else
		{
			List<string> allIndexesMaterialList = new List<string>();
			string tempstring;
			foreach (Material mat in playerBlue)
			{
				tempstring = mat.name;
				if (tempstring.Contains(" (Instance)")) { int x = tempstring.IndexOf(" (Instance)"); tempstring = tempstring.Substring(0, x); }
				allIndexesMaterialList.Add(tempstring);
			}
			string tempName;
			foreach (MeshRenderer mr in allMeshRenderer)
			{
				if (mr == null) { continue; }
				if (mr.material == null) { continue; }
				tempName = mr.material.name;
				if (tempName.Contains(" (Instance)")) { int x = tempName.IndexOf(" (Instance)"); tempName = tempName.Substring(0, x); }
				if (allIndexesMaterialList.Contains(tempName))
				{
					int index = allIndexesMaterialList.IndexOf(tempName);
					mr.material = playerRed[index];
				}
			}
			foreach (LocalizeThis loca in textTeamRed)
			{
				// Switching back to red relocalises every text with id 0 rather than with
				// per-entry ids.
				loca.ScriptLocalisation(0);
			}
		}
	}

	/// <summary>
	/// Steps run strictly in order; animationIsPlaying stays true until the last step has finished
	/// or been started.
	/// </summary>
	protected IEnumerator DoAnimations(AnimationOrderClass[] animationOrders)
	{
		animationIsPlaying = true;

		foreach (AnimationOrderClass aoc in animationOrders)
		{
			aoc.animation.gameObject.SetActive(true);  // just to be sure
			aoc.animation.Play(aoc.clipToPlay.name);
			if (aoc.waitForEnd) { while (aoc.animation.isPlaying) { yield return null; } }
			if (aoc.canInteractAgain) { Debug.Log("canInteractAgain"); interactable = true; }
			// This deactivates the topmost ancestor, so everything under that root disappears, not
			// only the animation object.
			if (aoc.disableAnimationRootGameObject) { aoc.animation.GetComponent<Transform>().root.gameObject.SetActive(false); }
		}
		animationIsPlaying = false;
	}

	protected void RiddlePicturesClickable(bool clickable)
	{
		if (!clickable)
		{
			foreach (GameObject g in picturesToChoose) { g.GetComponent<GuessPics>().Interacted(); }
		}
		else
		{
			foreach (GameObject g in picturesToChoose) { g.GetComponent<GuessPics>().ReEnable(); }
		}
	}

	/// <summary>
	/// Resets the three guess pictures; recentRound advances only when updateRound is true.
	/// </summary>
	protected void NextRound(bool updateRound)
	{
		if (updateRound) { recentRound++; }

		picturesToChoose[0].GetComponent<GuessPics>().Reset();
		picturesToChoose[1].GetComponent<GuessPics>().Reset();
		picturesToChoose[2].GetComponent<GuessPics>().Reset();
	}

	public static void ResetWebcamSize()
	{
		webcamWidth = 640; // default
		webcamHeight = 480; // default
	}

	/// <summary>
	/// Chooses a camera: a device whose name matches the stored secret option wins and stops the
	/// search, otherwise the first front-facing one. Without either, the only device or the second
	/// of several is used, and no devices fails the init.
	/// </summary>
	protected IEnumerator InitWebcam(float maxTimer = 5f)
	{
		Debug.Log("Init Webcam");

		if (wTex == null)
		{
			WebCamDevice[] devices = WebCamTexture.devices;
			string camToFind = PPS.GetString(PPS.SecretOptions_OtherCam);
			string frontCamName = string.Empty;
			for (int i = 0; i < devices.Length; i++)
			{
				if (camToFind != null && camToFind != string.Empty && camToFind == devices[i].name)
				{
					frontCamName = devices[i].name;
					Debug.Log("Found camera " + frontCamName + " to use!");
					break;
				}
				else if (devices[i].isFrontFacing && frontCamName == string.Empty)
				{
					frontCamName = devices[i].name;
					Debug.Log("Found camera " + frontCamName + " to use!");
				}
			}
			if (frontCamName != string.Empty)
			{
				wTex = new WebCamTexture(frontCamName, webcamWidth, webcamHeight);
			}
			else if (devices != null)
			{
				if (devices.Length == 1)
				{
					wTex = new WebCamTexture(devices[0].name, webcamWidth, webcamHeight);
				}
				else if (devices.Length > 1)
				{
					wTex = new WebCamTexture(devices[1].name, webcamWidth, webcamHeight);
				}
				else
				{
					webCamInitFailed = true;
					yield break;
				}
			}
			else
			{
				webCamInitFailed = true;
				yield break;
			}
		}

		// The material gets wTex before the null check, so it is cleared when no camera was
		// created.
		webcamMaterial.mainTexture = wTex;

		if (wTex == null) { webCamInitFailed = true; yield break; }
		wTex.Play();
		// maxTimer is a single budget shared by all waits in this coroutine; on timeout the camera
		// is stopped and dropped so a later call starts fresh.
		while (!wTex.isPlaying)
		{
			maxTimer -= Time.deltaTime;
			if (maxTimer < 0)
			{
				Debug.Log("No Camera Access or broken!");
				webCamInitFailed = true;
				wTex.Stop();
				wTex = null;
				yield break;
			}
			yield return null;
		}
		webCamInitFailed = false;
		Debug.Log("Webcam size is " + wTex.width + " x " + wTex.height + " at " + wTex.requestedFPS);

		// WebCamTexture reports a 16-pixel width until its first frame arrives; this waits for a
		// frame, then stops and restarts the camera with what remains of the time budget.
		if (wTex.width <= 16)
		{
			while (!wTex.didUpdateThisFrame && maxTimer > 0)
			{
				maxTimer -= Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}

			if (maxTimer < 0)
			{
				webCamInitFailed = true;
				yield break;
			}

			wTex.Pause();
			Color32[] colors = wTex.GetPixels32();
			wTex.Stop();

			yield return new WaitForEndOfFrame();
			wTex.Play();

			while (!wTex.isPlaying && maxTimer > 0)
			{
				maxTimer -= Time.deltaTime;
				yield return null;
			}

			if (maxTimer < 0)
			{
				webCamInitFailed = true;
				yield break;
			}

			Debug.Log("Run into bugfix::" + "Webcam size is " + wTex.width + " x " + wTex.height + " at " + wTex.requestedFPS);
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// Loads a specific triple by udid, with a known correct index and mimic picture, and resets
	/// the extraction state so CheckExtraction runs again for it.
	/// </summary>
	protected IEnumerator GetThisTriple(int udid, int correctTexture, Texture2D mimicedStrangerPic)
	{
		extracted = false;
		extractionCount = 0;
		extractionStarted = false;

		float startTime = Time.time;
		Debug.Log("--> GetThisTriple Start " + startTime + " correctPic = " + correctTexture);
		tripleInitialised = false;

		yield return StartCoroutine(thisSessions.GetDefinedTriple(allCats, udid, this, correctTexture, mimicedStrangerPic));
		while (triple == null) { yield return null; }
		Debug.Log("--> GetThisTriple took " + (Time.time - startTime) + " seconds " + Time.time);
		yield return new WaitForEndOfFrame();
		tripleInitialised = true;
	}

	/// <summary>
	/// Requests the triple for round recentRound + 1, clamped to [0, GetRounds()], so round -1 asks
	/// for 0.
	/// </summary>
	protected IEnumerator GetTriple()
	{
		extracted = false;
		extractionCount = 0;
		extractionStarted = false;

		float startTime = Time.time;
		Debug.Log("--> GetTriple Start " + startTime);
		tripleInitialised = false;

		if (recentRound >= thisSessions.GetRounds()) { Debug.LogWarning("Game.GetTriple, recentRound >= thisSessions.GetRounds(). ATTENTION. SimpleBugfix did not work"); }
		triple = null;

		bool onlineMode = false;
		// Online mode is chosen whenever an OnlineModi or OnlineCoop component exists anywhere in
		// the scene.
		if (FindObjectOfType<OnlineModi>() != null || FindObjectOfType<OnlineCoop>() != null)
		{
			onlineMode = true;
		}

		yield return StartCoroutine(thisSessions.GetTriple(allCats, Mathf.Clamp(recentRound + 1, 0, thisSessions.GetRounds()), this, onlineMode));

		while (triple == null) { yield return null; }
		Debug.Log("--> GetTriple took " + (Time.time - startTime) + " seconds " + Time.time);

		yield return new WaitForEndOfFrame();
		tripleInitialised = true;
	}

	/// <summary>
	/// Starts extraction once the triple is ready. Because ExtractTextures runs synchronously, all
	/// three slots may be filled at once; otherwise WaitForTripleToInitialise fills the rest, and
	/// callers poll extracted every frame.
	/// </summary>
	protected void CheckExtraction()
	{
		if (tripleInitialised && !extractionStarted)
		{
			extractionStarted = true;
			ExtractTextures();
			if (extractionCount == 3) { extracted = true; }
		}
		if (extractionCount == 3) { extracted = true; }
	}

	protected void CheckExtraction_OnlyMimicPic()
	{
		if (tripleInitialised && !extractionStarted)
		{
			extractionStarted = true;
			ExtractTextures_OnlyMimicPic();
			if (extractionCount == 3) { extracted = true; }
		}
		if (extractionCount == 3) { extracted = true; }
	}

	/// <summary>
	/// Keeps requesting and extracting new triples until all three textures exist and none has
	/// width 2; a triple that never passes keeps this loop running.
	/// </summary>
	protected IEnumerator CheckCorrectExtracted()
	{
		bool wrong = false;
		if (
			triple.allTextures == null || 
			triple.allTextures.Length == 0 || 
			triple.allTextures[0] == null ||
			triple.allTextures[1] == null ||
			triple.allTextures[2] == null ||
			(triple.allTextures[0] as Texture2D).width == 2 ||	// width 2 means it is a txt, not a png and therefore a wrong extraction
			(triple.allTextures[1] as Texture2D).width == 2 ||	// width 2 means it is a txt, not a png and therefore a wrong extraction
			(triple.allTextures[2] as Texture2D).width == 2		// width 2 means it is a txt, not a png and therefore a wrong extraction
			) 
		{
			wrong = true;
		}

		Debug.Log("CheckCorrectExtracted is WRONG? -> "+wrong);

		while (wrong)
		{
			yield return StartCoroutine(GetTriple());
			ExtractTextures();
			while (!extracted) { yield return null; }
			yield return null;
			wrong = false;
			if (
			triple.allTextures == null ||
			triple.allTextures.Length == 0 ||
			triple.allTextures[0] == null ||
			triple.allTextures[1] == null ||
			triple.allTextures[2] == null ||
			(triple.allTextures[0] as Texture2D).width == 2 ||  // width 2 means it is a txt, not a png and therefore a wrong extraction
			(triple.allTextures[1] as Texture2D).width == 2 ||  // width 2 means it is a txt, not a png and therefore a wrong extraction
			(triple.allTextures[2] as Texture2D).width == 2        // width 2 means it is a txt, not a png and therefore a wrong extraction
			)
			{
				wrong = true;
			}
		}
		Debug.Log("..... found something!");
	}

	/// <summary>
	/// Same retry as CheckCorrectExtracted, but only the single mimic picture in slot 0 is checked.
	/// </summary>
	protected IEnumerator CheckCorrectExtracted_OnlyMimic()
	{
		bool wrong = false;
		if (
			triple.allTextures == null ||
			triple.allTextures.Length == 0 ||
			triple.allTextures[0] == null ||
			(triple.allTextures[0] as Texture2D).width == 2    // width 2 means it is a txt, not a png and therefore a wrong extraction
			)
		{
			wrong = true;
		}

		while (wrong)
		{
			yield return StartCoroutine(GetTriple());
			ExtractTextures_OnlyMimicPic();
			while (!extracted) { yield return null; }
			yield return null;
			wrong = false;
			if ((triple.allTextures[0] as Texture2D).width == 2) // width 2 means it is a txt, not a png and therefore a wrong extraction
			{
				wrong = true;
			}
		}
	}

	/// <summary>
	/// Each slot filled after extraction counts once; the third sets extracted.
	/// </summary>
	protected void TextExtractedAndAssigned()
	{
		extractionCount++;
		if (extractionCount >= 3) { extracted = true; }
	}

	protected IEnumerator WaitForTripleToInitialise(Object textureObj, int picNr)
	{
		while (triple == null || picNr >= triple.allTextures.Length) { yield return null; } //if it takes really long, pics could be missing!
		triple.allTextures[picNr] = textureObj;
		TextExtractedAndAssigned();
		Debug.Log(Time.realtimeSinceStartup + " assigned triple in WaitForTripleToInitialise");
	}

	/// <summary>
	/// Every slot of the fresh array is null, so all three loaded objects are stored and counted.
	/// Each null is then subtracted: with one null the count is 2, extracted stays false, and the
	/// log reports one text.
	/// </summary>
	private void ExtractTextures()
	{
		float startTime = Time.realtimeSinceStartup;
		Debug.Log("--> ExtractTextures at " + Time.time);

		triple.allTextures = new Object[3];
		Object[] gotTextures = thisSessions.LoadTextures(thisSessions.ChoosenCategoryPics());
		for (int i = 0; i < 3; i++)
		{
			if (triple.allTextures[i] == null)
			{
				triple.allTextures[i] = gotTextures[i];
				extractionCount++;
			}
		}
		if (triple.allTextures[0] == null) { extractionCount--; }
		if (triple.allTextures[1] == null) { extractionCount--; }
		if (triple.allTextures[2] == null) { extractionCount--; }
		if (extractionCount == 3)
		{
			Debug.Log("--> ExtractTextures took " + (Time.realtimeSinceStartup - startTime) + " seconds " + Time.time);
			extracted = true;
		}
		else { Debug.Log("We have " + (3 - extractionCount) + " texts"); }
	}

	private void ExtractTextures_OnlyMimicPic()
	{
		float startTime = Time.realtimeSinceStartup;
		Debug.Log("--> ExtractTextures_OnlyMimicPic at " + Time.time);

		// Only the correct picture is loaded into a one-element array; the counter is set straight
		// to 3 so that one picture completes extraction, and a null result leaves it at 2.
		triple.allTextures = new Object[] { thisSessions.LoadTextures_MimicOnly(thisSessions.ChoosenCategoryPics()[triple.correctTexture]) };
		extractionCount = 3; // because we ignore others
		if (triple.allTextures[0] == null) { Debug.Log("ExtractTextures_OnlyMimicPic test = null, means we have a text!");  extractionCount--; }
		else { Debug.Log("--> ExtractTextures_OnlyMimicPic took " + (Time.realtimeSinceStartup - startTime) + " seconds " + Time.time); }
		if (extractionCount == 3) { extracted = true; }
	}

	/// <summary>
	/// The appended entry becomes the last one of the team's list, the slot that MakePhoto and
	/// RemoveTexturesFromTriple use.
	/// </summary>
	protected void InitTriple(TripleClass triple)
	{
		teamTriples[teamsTurnX].Add(triple);
	}

	/// <summary>
	/// Hiding moves the button 10 units up and showing moves it back, so calls must alternate or
	/// the offset adds up.
	/// </summary>
	protected void HidePauseButton(bool hide)
	{
		GameObject pauseObject = GameObject.FindGameObjectWithTag("Pause");
		if (pauseObject == null) { return; }

		if (hide)
		{
			pauseObject.GetComponent<Transform>().position += (Vector3.up * 10);
			pauseObject.GetComponent<InteractableElement>().Disable();
		}
		else
		{
			pauseObject.GetComponent<Transform>().position -= (Vector3.up * 10);
			pauseObject.GetComponent<InteractableElement>().Enable();
		}
	}

	/// <summary>
	/// Sets the webcam quad's UVs and texture tiling for the camera's rotation; a stored secret
	/// option overrides the reported angle.
	/// </summary>
	protected void RotateWebcamUV()
	{
		if (webcamMeshRenderer == null || webCamInitFailed) { return; }

		int rotationAngle;
		if (wTex != null)
		{
			rotationAngle = wTex.videoRotationAngle;
		}
		else
		{
			rotationAngle = 0; // alway default 0, because there is no webcam ;)
		}

		// Normalises the angle into [0, 360): -90 gives FloorToInt(-0.25) = -1, so 360 is added to
		// reach 270; 450 gives 1, so 360 is subtracted to reach 90.
		if (rotationAngle < 0) { rotationAngle += 360 * Mathf.Abs(Mathf.FloorToInt(rotationAngle / 360f)); }
		else if (rotationAngle >= 360) { rotationAngle -= 360 * Mathf.Abs(Mathf.FloorToInt(rotationAngle / 360f)); }

		// A stored value of -1 means no override; other values are clamped to 0 to 3.
		if (PPS.HasKeyPlain(PPS.SecretOptions_CamRotation) && PPS.GetIntWithoutPrefix(PPS.SecretOptions_CamRotation) != -1)
		{
			currentWebcamRotationUsed = Mathf.Clamp(PPS.GetIntWithoutPrefix(PPS.SecretOptions_CamRotation), 0, uvRotationHits.Count - 1);
			hadSecretOptionsKey = true;
		}
		else
		{
			// Angles other than 0, 90, 180 or 270 keep the previous static index.
			switch (rotationAngle)
			{
				case 0:
					currentWebcamRotationUsed = 0;
					break;
				case 90:
					currentWebcamRotationUsed = 1;
					break;
				case 180:
					currentWebcamRotationUsed = 2;
					break;
				case 270:
					currentWebcamRotationUsed = 3;
					break;
			}
		}

		Mesh webcamMesh = webcamMeshRenderer.GetComponent<MeshFilter>().mesh;
		webcamMesh.name = "newQuadForWebcam";
		Vector3[] vertices = webcamMesh.vertices;
		Vector2[] uvs = new Vector2[vertices.Length];
		uvs[0] = uvRotationHits[currentWebcamRotationUsed][0];
		uvs[1] = uvRotationHits[currentWebcamRotationUsed][1];
		uvs[2] = uvRotationHits[currentWebcamRotationUsed][2];
		uvs[3] = uvRotationHits[currentWebcamRotationUsed][3];

		webcamMesh.vertices = vertices;
		webcamMesh.uv = uvs;
		webcamMeshRenderer.GetComponent<MeshFilter>().mesh = webcamMesh;
		Material mat;
		// An unmirrored feed gets a horizontal flip at index 0 and a vertical flip at index 1;
		// indexes 2 and 3, a mirrored feed, and a missing camera all use plain tiling.
		// sharedMaterial is changed, so every renderer sharing it is affected.
		if (wTex != null && !wTex.videoVerticallyMirrored)
		{
			mat = webcamMeshRenderer.sharedMaterial;
			if (currentWebcamRotationUsed == 0 || currentWebcamRotationUsed == 2)
			{
				if (currentWebcamRotationUsed == 0)
				{
					mat.SetTextureScale("_MainTex", new Vector2(-1, 1));
					mat.SetTextureOffset("_MainTex", new Vector2(1, 0));
				}
				else if (currentWebcamRotationUsed == 2)
				{
					mat.SetTextureScale("_MainTex", new Vector2(1, 1));
					mat.SetTextureOffset("_MainTex", new Vector2(0, 0));
				}
			}
			else if (currentWebcamRotationUsed == 1)
			{
				mat.SetTextureScale("_MainTex", new Vector2(1, -1));
				mat.SetTextureOffset("_MainTex", new Vector2(0, 1));
			}
			else if (currentWebcamRotationUsed == 3)
			{
				mat.SetTextureScale("_MainTex", new Vector2(1, 1));
				mat.SetTextureOffset("_MainTex", new Vector2(0, 0));
			}
		}
		else
		{
			mat = webcamMeshRenderer.sharedMaterial;
			mat.SetTextureScale("_MainTex", new Vector2(1, 1));
			mat.SetTextureOffset("_MainTex", new Vector2(0, 0));
		}

		camMatTile = mat.GetTextureScale("_MainTex");
		camMatOff = mat.GetTextureOffset("_MainTex");
		webcamTransform = webcamMeshRenderer.GetComponent<Transform>();
	}

	protected void IsBurst()
	{
		burstMode = true;
	}

	/// <summary>
	/// Builds the square photo from the current webcam frame and stores it as the running triple's
	/// mimicedPic.
	/// </summary>
	private void MakePhoto(bool webcamIsFlipped)
	{
		// The quad is mirrored first, so that RevertWebcamUVs at the end sees a negative x scale
		// and applies the flipped tiling.
		if (!burstMode) { RevertWebcamTransform(ref webcamMeshRenderer); }

		Texture2D camShot;

		List<Color32> pixelList = new List<Color32>(wTex.GetPixels32());
		// The size is read from the quad's material texture, so the webcam must still be on it
		// here; a square frame skips both crops, and pwidth stays the width.
		float w = webcamMeshRenderer.sharedMaterial.mainTexture.width;
		float h = webcamMeshRenderer.sharedMaterial.mainTexture.height;
		int intW = Mathf.RoundToInt(w);
		int intH = Mathf.RoundToInt(h);
		int i, pwidth;
		float per;
		pwidth = intW;

		// Same centre-square crop as CutSquareTexture, applied to the live frame's pixels.
		if (w < h)
		{
			per = (100f - ((w / h) * 100f));
			pwidth = intW;
			i = Mathf.RoundToInt(((h / 100f) * per) / 2f);
			for (int j = 0; j < i; ++j)
			{
				pixelList.RemoveRange(0, intW);
			}

			for (int j = 0; j < i; ++j)
			{
				pixelList.RemoveRange(pixelList.Count - intW, intW);
			}
		}
		else if (w > h)
		{
			per = (100f - ((h / w) * 100f));
			pwidth = intH;
			i = Mathf.RoundToInt(((w / 100f) * per) / 2f);
			for (int j = 0; j < intH - 1; ++j)
			{
				int x = j * intW;
				int y = j * i * 2;
				pixelList.RemoveRange(x - y, i);
				pixelList.RemoveRange(x + (intW - i) - y, i);
			}
			pixelList.RemoveRange(pixelList.Count - intW, i);
			pixelList.RemoveRange(pixelList.Count - i, i);
		}

		// The cropped pixels are rotated as a pwidth x pwidth square, with the camera's mirror
		// flag passed along.
		PicFunctions.Rotate(ref pixelList, pwidth, webcamIsFlipped);


		camShot = new Texture2D(pwidth, pwidth, WebcamSaveTextureFormat, WebcamSaveWithMipmap);
		camShot.SetPixels32(pixelList.ToArray());
		camShot.Apply();

		// Outside burst mode the shot replaces the live view; in burst mode the live quad is
		// restored to its aspect.
		if (!burstMode)
		{
			webcamMeshRenderer.sharedMaterial.mainTexture = camShot; //this is the renderer where the stranger pic will appear
		}
		else
		{
			SetWebcamTransformToAspect();
		}
		teamTriples[teamsTurnX][teamTriples[teamsTurnX].Count - 1].mimicedPic = camShot;

		if (!burstMode) { RevertWebcamUVs(); }
	}

	/// <summary>
	/// Resets the quad to unrotated UVs and chooses the tiling from the sign of its x scale: a
	/// mirrored quad gets a horizontal flip.
	/// </summary>
	private void RevertWebcamUVs()
	{
		Transform t = webcamMeshRenderer.GetComponent<Transform>();

		Mesh webcamMesh = webcamMeshRenderer.GetComponent<MeshFilter>().mesh;
		webcamMesh.name = "newQuadForWebcam";
		Vector3[] vertices = webcamMesh.vertices;
		Vector2[] uvs = new Vector2[vertices.Length];
		uvs[0] = uvRotationHits[0][0];
		uvs[1] = uvRotationHits[0][1];
		uvs[2] = uvRotationHits[0][2];
		uvs[3] = uvRotationHits[0][3];

		webcamMesh.vertices = vertices;
		webcamMesh.uv = uvs;
		webcamMeshRenderer.GetComponent<MeshFilter>().mesh = webcamMesh;

		if (t.localScale.x > 0)
		{
			webcamMeshRenderer.sharedMaterial.SetTextureScale("_MainTex", new Vector2(1, 1));
			webcamMeshRenderer.sharedMaterial.SetTextureOffset("_MainTex", new Vector2(0, 0));
		}
		else
		{
			webcamMeshRenderer.sharedMaterial.SetTextureScale("_MainTex", new Vector2(-1, 1));
			webcamMeshRenderer.sharedMaterial.SetTextureOffset("_MainTex", new Vector2(1, 0));
		}
		camMatTile = webcamMeshRenderer.sharedMaterial.GetTextureScale("_MainTex");
		camMatOff = webcamMeshRenderer.sharedMaterial.GetTextureOffset("_MainTex");
	}

	/// <summary>
	/// The target picture's queue is set to 3030, and the webcam material goes on the quad. The
	/// wait for the camera gives up silently after 5 seconds.
	/// </summary>
	protected IEnumerator StartWebcam()
	{
		picToFaceItMr.material.renderQueue = 3030;
		SetWebcamTransformToAspect();
		if (webCamInitFailed) { yield break; }
		webcamMeshRenderer.material = webcamMaterial;

		float maxTimer = 5;
		while (wTex == null || !wTex.isPlaying)
		{
			maxTimer -= Time.deltaTime;
			if (maxTimer < 0)
			{
				Debug.Log("Camera could not be started!");
				yield break;
			}
			yield return null;
		}
	}

	/// <summary>
	/// Rebuilds the live camera view for another shot: live texture back on, lenses reset, first
	/// aperture closed over the scene, webcam playing again, then the aperture root hidden and the
	/// target picture shown.
	/// </summary>
	protected IEnumerator RevertCamForGlobalRetake()
	{
		webcamMaterial.mainTexture = wTex;
		firstAperture.GetComponent<Transform>().root.gameObject.SetActive(true);
		InitLenses();
		ActivateLense(false);
		secondAperture.SetActive(false);
		picToFaceItMr.gameObject.SetActive(false);
		RotateWebcamUV();
		picToFaceItMr.material.renderQueue = 3030;
		SetWebcamTransformToAspect();
		webcamMeshRenderer.material = webcamMaterial;
		yield return StartCoroutine(CloseLenseOverPicToMimic());
		wTex.Play();
		yield return StartCoroutine(FirstLenseReady());
		picToFaceItMr.gameObject.SetActive(true);
	}

	/// <summary>
	/// Poses both apertures without playing them: the first at the end of its clip and the second
	/// at its start. Each state is disabled after Sample so the pose holds, and the speeds stored
	/// here are used when the clip is played later.
	/// </summary>
	protected void InitLenses()
	{
		firstAperture.SetActive(true);
		secondAperture.SetActive(true);
		Animation ani = firstAperture.GetComponent<Animation>();
		float normTimeFirst = 1;
		float speedFirst = -lenseClosingSpeed;
		ani[ani.clip.name].enabled = true;
		ani[ani.clip.name].weight = 1;
		ani[ani.clip.name].normalizedTime = normTimeFirst;
		ani[ani.clip.name].speed = speedFirst;
		ani.Sample();
		ani[ani.clip.name].enabled = false;
		MeshRenderer[] meshs = firstAperture.GetComponentsInChildren<MeshRenderer>();
		foreach (MeshRenderer mesh in meshs) { mesh.sharedMaterial.renderQueue = 3030; } // first one visible overall

		ani = secondAperture.GetComponent<Animation>();
		float normTime = 0;
		float speed = lenseOpeningSpeed;
		ani[ani.clip.name].enabled = true;
		ani[ani.clip.name].weight = 1;
		ani[ani.clip.name].normalizedTime = normTime;
		ani[ani.clip.name].speed = speed;
		ani.Sample();
		ani[ani.clip.name].enabled = false;
		meshs = secondAperture.GetComponentsInChildren<MeshRenderer>();
		foreach (MeshRenderer mesh in meshs) { mesh.sharedMaterial.renderQueue = 3030; } // first one visible overall
		firstAperture.SetActive(false);
	}

	/// <summary>
	/// false selects the first aperture and true the second.
	/// </summary>
	protected void ActivateLense(bool atBeginning)
	{
		if (!atBeginning)
		{
			firstAperture.SetActive(true);
			aperture = firstAperture;
		}
		else
		{
			secondAperture.SetActive(true);
			aperture = secondAperture;
		}
	}

	/// <summary>
	/// Plays the aperture clip backwards from its end at the closing speed and returns when it
	/// stops.
	/// </summary>
	protected IEnumerator CloseLenseOverPicToMimic()
	{
		Animation openAnim = aperture.GetComponent<Animation>();
		openAnim[openAnim.clip.name].enabled = true;
		openAnim[openAnim.clip.name].weight = 1;
		openAnim[openAnim.clip.name].normalizedTime = 1;
		openAnim[openAnim.clip.name].speed = -lenseClosingSpeed;
		openAnim.Sample();
		openAnim.Play();
		while (openAnim.isPlaying) { yield return null; }
	}

	/// <summary>
	/// The clip runs with whatever speed was last set on its state by InitLenses or
	/// CloseLenseOverPicToMimic.
	/// </summary>
	protected IEnumerator PlayLenseAnim()
	{
		Animation openAnim = aperture.GetComponent<Animation>();
		openAnim[openAnim.clip.name].enabled = true;
		openAnim[openAnim.clip.name].weight = 1;
		// With no working camera, the player is shown a permission popup, and the camera is
		// retried with a 1-second budget every 5 seconds until it starts. Only then is the lens
		// played.
		if (webCamInitFailed)
		{
			yield return new WaitForSeconds(1);
			EnablePauseButton();
			RevertWebcamUVs();
			StartCoroutine(GameObject.FindGameObjectWithTag("OnlineTag").GetComponent<OnlineData>().ShowLocalizedPopup(282, 283, 281, 263, "GoToPermissionSetting", "ResetApplicationTo", string.Empty));
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();

			GameObject popup = GameObject.Find("GenericPopup");
			if (popup != null)
			{
				MeshRenderer[] renderers = popup.GetComponentsInChildren<MeshRenderer>();
				foreach (MeshRenderer mr in renderers)
				{
					// Queue 3060 draws the popup after the lens and pictures at 3030.
					mr.material.renderQueue = 3060;
				}
			}

			// popup is never found again inside this loop, so the wait ends only once the object
			// itself is destroyed.
			while (popup != null)
			{
				yield return null;
			}
			while (webCamInitFailed)
			{
				yield return new WaitForSeconds(2.5f);
				StartCoroutine(InitWebcam(1));
				yield return new WaitForSeconds(2.5f);

				if (webCamInitFailed)
				{
					StartCoroutine(GameObject.FindGameObjectWithTag("OnlineTag").GetComponent<OnlineData>().ShowLocalizedPopup(282, 283, 281, 263, "GoToPermissionSetting", "ResetApplicationTo", string.Empty));
					yield return new WaitForEndOfFrame();
					yield return new WaitForEndOfFrame();

					popup = GameObject.Find("GenericPopup");
					if (popup != null)
					{
						MeshRenderer[] renderers = popup.GetComponentsInChildren<MeshRenderer>();
						foreach (MeshRenderer mr in renderers)
						{
							mr.material.renderQueue = 3060;
						}
					}

					while (popup != null)
					{
						yield return null;
					}
				}
			}
			DisablePauseButton();
			RotateWebcamUV();
			// StartWebcam is not awaited here; the lens animation below runs while the camera
			// starts.
			StartCoroutine(StartWebcam());
		}
		openAnim.Play();
		while (openAnim.isPlaying) { yield return null; }
	}

	protected IEnumerator FirstLenseReady()
	{
		yield return new WaitForSeconds(lenseClosedWaitingTime);
		aperture.GetComponent<Transform>().root.gameObject.SetActive(false);
	}

	protected void DeactivateLense()
	{
		aperture.SetActive(false);
	}

	protected void DisablePauseButton() { StartCoroutine(FadePause(0)); }

	protected void EnablePauseButton() { StartCoroutine(FadePause(1)); }

	protected void SetPictureToMimic(Texture2D pic)
	{
		picToFaceItMr.material.mainTexture = pic;
	}

	/// <summary>
	/// Waiting until no finger is down keeps the touch that led here from counting as the photo
	/// input.
	/// </summary>
	protected IEnumerator WaitForInputToMakePhoto(AnimationOrderClass clickToContinue)
	{
		while (Input.touchCount > 0) { yield return null; }
		clickToContinue.animation.gameObject.SetActive(true);
		Vector3 finalPos = clickToContinue.animation.GetComponent<Transform>().position;
		finalPos.y = -3f;
		clickToContinue.animation.GetComponent<Transform>().position = finalPos;

		// Recording covers only the posing time, from showing the prompt until the player taps.
		if (RecordVideo)
		{
			VideoFunctions vf = GetComponent<VideoFunctions>();
			if (vf == null) { vf = gameObject.AddComponent<VideoFunctions>(); }
			vf.StartRecordingVideo(ref wTex);
		}

		waitForPhotoInput = true;
		while (waitForPhotoInput) { yield return null; }
		// The prompt is shown at y = -3 and pushed down to -5.5 before it is hidden.
		finalPos.y = -5.5f;
		clickToContinue.animation.GetComponent<Transform>().position = finalPos;
		clickToContinue.animation.gameObject.SetActive(false);

		if (RecordVideo)
		{
			GetComponent<VideoFunctions>().StopRecordingVideo();
		}
		yield return null;
	}

	protected IEnumerator PlopCountdowns()
	{
		Animation ani;
		timerObjects[0].gameObject.SetActive(true);
		timerObjects[1].gameObject.SetActive(true);
		timerObjects[2].gameObject.SetActive(true);

		ani = timerObjects[0].GetComponent<Animation>();
		ani.Play("CountdownAppearance1");
		ani = timerObjects[1].GetComponent<Animation>();
		ani.Play("CountdownAppearance2");
		ani = timerObjects[2].GetComponent<Animation>();
		ani.Play("CountdownAppearance3");
		while (ani.isPlaying) { yield return null; } // Max length at 1.0 sec
	}

	protected IEnumerator Countdown()
	{
		yield return new WaitForSeconds(countdownTimes[0]);
		timerFillObjects[0].SetActive(true);
		timerObjects[0].GetComponent<Animation>().Play("CountdownWobble");
		Sound.PlaySound(countdownSound3, false);
		yield return new WaitForSeconds(countdownTimes[1]);
		timerFillObjects[1].SetActive(true);
		timerObjects[1].GetComponent<Animation>().Play("CountdownWobble");
		Sound.PlaySound(countdownSound2, false);
		yield return new WaitForSeconds(countdownTimes[2]);
		timerFillObjects[2].SetActive(true);
		timerObjects[2].GetComponent<Animation>().Play("CountdownWobble");
		Sound.PlaySound(countdownSound1, false);
		yield return new WaitForSeconds(countdownTimes[3]);
	}

	/// <summary>
	/// Queue 3040 draws the flash over the lens and pictures at 3030; the countdown objects are
	/// hidden and scaled to zero while the screen is white, ready for the next appearance.
	/// </summary>
	protected IEnumerator FlashIN()
	{
		blitzMr.sharedMaterial.renderQueue = 3040;
		Sound.PlaySound(flashSound, false);
		yield return StartCoroutine(LerpAlpha(blitzMr, flashSpeedIn, true, false));
		timerObjects[0].gameObject.SetActive(false);
		timerObjects[0].localScale = new Vector3(0, 0, 1);
		timerObjects[1].gameObject.SetActive(false);
		timerObjects[1].localScale = new Vector3(0, 0, 1);
		timerObjects[2].gameObject.SetActive(false);
		timerObjects[2].localScale = new Vector3(0, 0, 1);
		timerFillObjects[0].SetActive(false);
		timerFillObjects[1].SetActive(false);
		timerFillObjects[2].SetActive(false);
		if (faceItHelperText) { faceItHelperText.SetActive(false); }

		yield return null;
	}
	/// <summary>
	/// After the flash the queue drops to 2995, and the pause button fades back in unless this
	/// object carries TeamModi_Burst or OnlineModi.
	/// </summary>
	protected IEnumerator FlashOUT()
	{
		yield return StartCoroutine(LerpAlpha(blitzMr, flashSpeedOut, false, false));
		blitzMr.sharedMaterial.renderQueue = 2995;
		if (!GetComponent<TeamModi_Burst>() && !GetComponent<OnlineModi>())
		{
			StartCoroutine(FadePause(1));
		}
	}

	protected void SetWebcamTextureTelephoneGame(ref Texture2D tex, ref MeshRenderer riddleWebcamMr)
	{
		riddleWebcamMr.sharedMaterial.mainTexture = tex;
		riddleWebcamMr.sharedMaterial.SetTextureScale("_MainTex", new Vector2(1, 1));
		riddleWebcamMr.sharedMaterial.SetTextureOffset("_MainTex", new Vector2(0, 0));
	}

	/// <summary>
	/// The renderer keeps the texture passed in; CutSquareTexture then replaces the caller's
	/// variable with the cropped copy, which goes onto the webcam quad.
	/// </summary>
	protected void SetRiddleWebcamTextureAfterBurst(ref Texture2D tex, MeshRenderer riddleWebcamPic)
	{
		riddleWebcamPic.material.mainTexture = tex;
		CutSquareTexture(ref tex);
		riddleWebcamPic.material.renderQueue = 2995;
	}

	protected void WebcamshotFinished()
	{
		StartCoroutine(Sound.PlaySoundDelayed(0.5f, turnAroundSound));
	}

	/// <summary>
	/// The transform is reverted before the UVs so that the mirrored tiling is chosen, and then the
	/// camera stops.
	/// </summary>
	protected void RevertWebcamAfterBurst()
	{
		RevertWebcamTransform(ref webcamMeshRenderer);
		RevertWebcamUVs();
		webcamMeshRenderer.sharedMaterial.renderQueue = 2995;
		wTex.Stop();
	}

	/// <summary>
	/// Five random swaps of neighbouring slots, applied to all three parallel arrays, with
	/// correctTexture following its picture. Example: ran_1 = 2 gives ran_2 = 0, so a correct index
	/// of 0 becomes 2.
	/// </summary>
	protected void SetRiddlePictures(TripleClass triple)
	{
		int shuffleIterations = 5, length = triple.allTextures.Length;
		int[] udidsToBe = new int[length];
		for (int i = 0; i < length; i++) { udidsToBe[i] = triple.picUdids[i]; }

		for (int i = 0; i < shuffleIterations; i++)
		{
			int ran_1 = Random.Range(0, length);
			Object switched = triple.allTextures[ran_1];
			int ran_2 = (ran_1 + 1) % length;
			triple.allTextures[ran_1] = triple.allTextures[ran_2];
			triple.allTextures[ran_2] = switched;
			int uidSwitch = triple.picUdids[ran_1];
			triple.picUdids[ran_1] = triple.picUdids[ran_2];
			triple.picUdids[ran_2] = uidSwitch;
			string pathSwitch = triple.picPaths[ran_1];
			triple.picPaths[ran_1] = triple.picPaths[ran_2];
			triple.picPaths[ran_2] = pathSwitch;

			if (ran_2 == triple.correctTexture) { triple.correctTexture = ran_1; }
			else if (ran_1 == triple.correctTexture) { triple.correctTexture = ran_2; }
		}

		for (int i = 0; i < length; i++)
		{
			picturesToChoose[i].SetActive(true);
			picturesToChoose[i].GetComponent<GuessPics>().Wrong();
			picturesToChoose[i].GetComponent<MeshRenderer>().material.mainTexture = triple.allTextures[i] as Texture2D;
			if (i == triple.correctTexture) { picturesToChoose[i].GetComponent<GuessPics>().Right(); }
			// Each slot receives the new position of the picture that stood in it before the
			// shuffle: [A,B,C] shuffled to [B,A,C] gives slots 0, 1 and 2 the indexes 1, 0 and 2.
			for (int j = 0; j < length; j++)
			{
				if (udidsToBe[i] == triple.picUdids[j])
				{
					picturesToChoose[i].GetComponent<GuessPics>().SetIndexNr(j);
				}
			}
		}
	}

	/// <summary>
	/// Shows another player's picture on the webcam quad, mirrored both by the transform and by the
	/// flipped texture tiling.
	/// </summary>
	protected void SetOnlineStrangerModeGuessPic(Texture2D pic)
	{
		webcamMeshRenderer.sharedMaterial.mainTexture = pic;
		RevertWebcamTransform(ref webcamMeshRenderer);
		webcamMeshRenderer.sharedMaterial.SetTextureScale("_MainTex", new Vector2(-1, 1));
		webcamMeshRenderer.sharedMaterial.SetTextureOffset("_MainTex", new Vector2(1, 0));
	}

	/// <summary>
	/// Prepares a one-round summary of the player's own mimic: the picture comes from
	/// picIfAvailable or from the stored encrypted string. The result is recorded as a single team
	/// stat, then the triple is loaded and checked.
	/// </summary>
	protected IEnumerator InitGuessedSummary(
		string localPlayerPrefPic, 
		string localPlayerPrefCorrect, 
		string localPlayerPrefTripleId, 
		int guessedPic,
		Texture2D picIfAvailable = null,
		int correctPic = -1,
		int tripleId = 1000
		) {
		teamStats = new List<bool>[2];
		teamStats[0] = new List<bool>();
		teamStats[0].Add(false);

		if (teamPoints == null) { teamPoints = new int[] { od.GetCurrentCoopRound(), od.GetCurrentCoopRound() }; }

		int correct, tripleToLoad;
		Texture2D ourPic = new Texture2D(2, 2, TextureFormat.RGB24, false);
		// A passed-in picture wins over the stored one; the correct index is clamped to 0 to 2 in
		// both cases.
		if (PPS.HasKey(localPlayerPrefPic) || picIfAvailable != null)
		{
			if (picIfAvailable == null)
			{
				string eString = PPS.GetStringEncrypted(localPlayerPrefPic);

				if (OnlineData.IsBase64String(eString))
				{
					ourPic.LoadImage(od.ConvertStringToTextureBytes(eString));
					ourMimicedPicForResult.material.mainTexture = ourPic;
				}
				else
				{
					yield return StartCoroutine(od.ShowGenericDebugPopup("Regex Base64String Error", 
						"Picture data was compromised. We will try another triple", 
						"Alright.", string.Empty, string.Empty, string.Empty)
						);
				}
				eString = string.Empty;
				correct = Mathf.Clamp(PPS.GetInt(localPlayerPrefCorrect), 0, 2);
				tripleToLoad = PPS.GetInt(localPlayerPrefTripleId);
			}
			else
			{
				ourPic = picIfAvailable;
				ourMimicedPicForResult.material.mainTexture = ourPic;
				correct = Mathf.Clamp(correctPic, 0, 2);
				tripleToLoad = tripleId;
			}

			if (guessedPic == correct) { teamStats[0][0] = true; }
			ourMimicedPicForResult.material.renderQueue = 2995;
		}
		else
		{
			// we need that for the stats later on, so we "know" this was wrong
			correct = 0;
			tripleToLoad = 1001; // fake id, which will never occur!
			ourMimicedPicForResult.GetComponent<Transform>().FindChild("SilhouetteFace").gameObject.SetActive(true);
		}
		ourMimicedPicForResult.material.SetTextureScale("_MainTex", new Vector2(-1, 1));
		ourMimicedPicForResult.material.SetTextureOffset("_MainTex", new Vector2(1, 0));

		// The stored picture is deleted once read, so the same summary is not built from it again.
		PPS.DeleteKey(localPlayerPrefPic);

		PPS.SaveValue(PPS.GlobalSummarySeenWith, tripleToLoad);
		yield return StartCoroutine(GetThisTriple(tripleToLoad, correct, ourPic));
		ourPic = null;

		CheckExtraction();
		while (!extracted) { yield return null; }
		yield return StartCoroutine(CheckCorrectExtracted());
	}

	/// <summary>
	/// Moves the correct picture into a random slot that differs from guessedPic and swaps it with
	/// the picture shown there. For example, correct 1, guessed 1, draw 1 becomes 2: slot 2 shows
	/// picture 1, slot 1 shows picture 2, and the method returns 2 so the guess stays right.
	/// </summary>
	protected int ShuffleCorrectTexture(int guessedPic, out int putCorrecPictureTo)
	{
		putCorrecPictureTo = Random.Range(0, 3);

		if (guessedPic == triple.correctTexture)
		{
			if (putCorrecPictureTo == guessedPic) { putCorrecPictureTo = (putCorrecPictureTo + 1) % 3; }
			guessedPic = putCorrecPictureTo;

			ourMimicsTriplePics[putCorrecPictureTo].material.mainTexture = triple.allTextures[triple.correctTexture] as Texture2D;
			scriptPickedPicThingy[putCorrecPictureTo].SetIndexNr(triple.correctTexture);
			ourMimicsTriplePics[triple.correctTexture].material.mainTexture = triple.allTextures[putCorrecPictureTo] as Texture2D;
			scriptPickedPicThingy[triple.correctTexture].SetIndexNr(putCorrecPictureTo);
			for (int i = 0; i < 3; i++)
			{
				if (i != putCorrecPictureTo && i != triple.correctTexture)
				{
					ourMimicsTriplePics[i].material.mainTexture = triple.allTextures[i] as Texture2D;
					scriptPickedPicThingy[i].SetIndexNr(i);
				}
			}
		}
		else
		{
			// For a wrong guess the guessed slot is avoided, so the guess stays wrong after the
			// move.
			if (putCorrecPictureTo == guessedPic) { putCorrecPictureTo = (putCorrecPictureTo + 1) % 3; }
			ourMimicsTriplePics[putCorrecPictureTo].material.mainTexture = triple.allTextures[triple.correctTexture] as Texture2D;
			scriptPickedPicThingy[putCorrecPictureTo].SetIndexNr(triple.correctTexture);
			ourMimicsTriplePics[triple.correctTexture].material.mainTexture = triple.allTextures[putCorrecPictureTo] as Texture2D;
			scriptPickedPicThingy[triple.correctTexture].SetIndexNr(putCorrecPictureTo);
			for (int i = 0; i < 3; i++)
			{
				if (i != putCorrecPictureTo && i != triple.correctTexture)
				{
					ourMimicsTriplePics[i].material.mainTexture = triple.allTextures[i] as Texture2D;
					scriptPickedPicThingy[i].SetIndexNr(i);
				}
			}
		}

		return guessedPic;
	}

	/// <summary>
	/// Animates the correct picture moving to its slot, a hand pointing at the guessed slot, and
	/// the click. It then awards XP only for a right guess when updateXP is set, and may show
	/// emotions and the level-up.
	/// </summary>
	protected IEnumerator PlayGuessedSummary(int putCorrecPictureTo, int guessedPic, bool updateXP = true, List<GameObject> emotionToShow = null)
	{
		for (int i = 0; i < 3; i++) { scriptPickedPicThingy[i].ReEnable(); }
		// start animation - move their pic to correct on of there
		if (putCorrecPictureTo == 0)
		{
			yield return StartCoroutine(DoAnimations(new AnimationOrderClass[] { guessedSummaryCorrectPic1 }));
		}
		else if (putCorrecPictureTo == 1)
		{
			yield return StartCoroutine(DoAnimations(new AnimationOrderClass[] { guessedSummaryCorrectPic2 }));
		}
		else
		{
			yield return StartCoroutine(DoAnimations(new AnimationOrderClass[] { guessedSummaryCorrectPic3 }));
		}

		// start hand moving/clicking in one of three directions above pics
		if (guessedPic == 0)
		{
			yield return StartCoroutine(DoAnimations(new AnimationOrderClass[] { handGuesturesPic1[Random.Range(0, handGuesturesPic1.Length)] }));
		}
		else if (guessedPic == 1)
		{
			yield return StartCoroutine(DoAnimations(new AnimationOrderClass[] { handGuesturesPic2[Random.Range(0, handGuesturesPic2.Length)] }));
		}
		else
		{
			yield return StartCoroutine(DoAnimations(new AnimationOrderClass[] { handGuesturesPic3[Random.Range(0, handGuesturesPic3.Length)] }));
		}


		// make them press the pic
		// and make correct/wrong animation in plus
		for (int i = 0; i < 3; i++)
		{
			if (i == putCorrecPictureTo) { scriptPickedPicThingy[i].Right(); }
			else { scriptPickedPicThingy[i].Wrong(); }
		}

		bool pickedRight = false;
		if (putCorrecPictureTo == guessedPic) { pickedRight = true; }

		scriptPickedPicThingy[guessedPic].ScriptClicked();

		if (pickedRight)
		{
			if (updateXP) { od.GetUserScript().SetFutureXpIncreasement(UserProfile.xpGlobalOurGuessed); }
			yield return StartCoroutine(DoAnimations(resultCorrect));
		}
		else
		{
			if (updateXP) { od.GetUserScript().SetFutureXpIncreasement(0); }
			yield return StartCoroutine(DoAnimations(resultWrong));
		}

		if (emotionToShow != null)
		{
			foreach (GameObject g in emotionToShow)
			{
				// Incoming emotions are placed at a random x in [-2, 2] and y in [2.5, 3.5].
				g.GetComponent<Transform>().position = new Vector3(
				Random.Range(-2f, 2f),
				Random.Range(2.5f, 3.5f), 0);
				g.SetActive(true);
				g.GetComponent<Animation>().Play("ShowEmotionIncoming");
			}
		}

		if (updateXP && pickedRight)
		{
			if (od.GetUserScript().GlobalOurTripleXP())
			{
				yield return StartCoroutine(DoLevelUpViz());
			}
		}

		if (updateXP) { od.GetUserScript().SaveXpLocal(); }

		if (FindObjectOfType<OnlineModi>()) { InteractableElement.SetInteraction(false); } // For "interactable", we need to get interactable again!
		yield return null;
	}

	/// <summary>
	/// While true, Update reports every touch as Done, which ends each wait of the level-up
	/// sequence.
	/// </summary>
	private bool waitForInputWhileLevelUp;
	private bool waitForInputWhileLevelUpDone;
	/// <summary>
	/// Guards the music fade-in, which can come from the 4.5-second timer or from the end of
	/// DoLevelUpViz; whichever comes first sets it, so the fade-in runs only once.
	/// </summary>
	private bool musicAlreadyFadedIn;
	/// <summary>
	/// Runs the level-up screen and one reward, waiting for a touch between the steps. interactable
	/// is set so Update gets past its first check and reaches the level-up branch.
	/// </summary>
	protected IEnumerator DoLevelUpViz()
	{
		StartCoroutine(FindObjectOfType<MusicObserver>().FadeOutMusicForLevelUp());
		musicAlreadyFadedIn = false;
		StartCoroutine(FadeInLevelUpBgMusicTimer());
		waitForInputWhileLevelUp = true;
		interactable = true;
		waitForPhotoInput = false;
		levelUpIN_AnimationOrders[0].animation.gameObject.SetActive(true);
		rewardHolder.GetComponent<Transform>().parent.Find("AvatarPic").GetComponent<MeshRenderer>().enabled = true;
		rewardHolder.GetComponent<Transform>().parent.Find("innerCircle").GetComponent<MeshRenderer>().enabled = true;
		levelUpIN_AnimationOrders[0].animation.gameObject.GetComponent<SocialPicLoader>().Load(od.GetUserScript().GetSocialUID(), UserProfile.GetCurrentNickname(), true, true);
		yield return StartCoroutine(DoAnimations(levelUpIN_AnimationOrders));

		bool isShare;
		int rewardNr = od.GetUserScript().ReturnReward(out isShare);

		waitForInputWhileLevelUpDone = false;
		while (!waitForInputWhileLevelUpDone) { yield return null; }

		// A negative reward number plays the picture reward with the reward holder hidden;
		// otherwise the reward shows an unlock picture or a share screen.
		if (rewardNr < 0)
		{
			rewardHolder.gameObject.SetActive(false);
			yield return StartCoroutine(DoAnimations(rewardNewPicIN_AnimationOrders));
			waitForInputWhileLevelUpDone = false;
			while (!waitForInputWhileLevelUpDone) { yield return null; }
			yield return StartCoroutine(DoAnimations(rewardNewPicOUT_AnimationOrders));
		}
		else if (!isShare)
		{
			rewardHolder.material.mainTexture = SessionClass.GetUnlockPic(od.GetUserScript().userLevelCaps[rewardNr].isPic.picName) as Texture2D;

			yield return StartCoroutine(DoAnimations(rewardNewPicIN_AnimationOrders));
			waitForInputWhileLevelUpDone = false;
			while (!waitForInputWhileLevelUpDone) { yield return null; }
			yield return StartCoroutine(DoAnimations(rewardNewPicOUT_AnimationOrders));
		}
		else
		{
			// The share screen is instantiated far to the left only to copy its photo texture, and
			// is then destroyed after a short delay.
			Transform shareDummy = Instantiate(od.GetUserScript().userLevelCaps[rewardNr].isShare.screen).GetComponent<Transform>();
			shareDummy.gameObject.SetActive(true);
			shareDummy.position = Vector3.left * 50;
			rewardHolder.material.mainTexture = shareDummy.Find("Photo").GetChild(0).GetComponent<MeshRenderer>().material.mainTexture as Texture2D;
			rewardHolder.material.shader = Shader.Find("Unlit/Transparent");
			rewardHolder.GetComponent<Transform>().parent.Find("AvatarPic").GetComponent<MeshRenderer>().enabled = false;
			rewardHolder.GetComponent<Transform>().parent.Find("innerCircle").GetComponent<MeshRenderer>().enabled = false;

			shareDummy.gameObject.SetActive(false);
			Destroy(shareDummy.gameObject, lenseClosedWaitingTime);

			yield return StartCoroutine(DoAnimations(rewardNewShareIN_AnimationOrders));
			waitForInputWhileLevelUpDone = false;
			while (!waitForInputWhileLevelUpDone) { yield return null; }
			yield return StartCoroutine(DoAnimations(rewardNewShareOUT_AnimationOrders));
		}

		if (!musicAlreadyFadedIn)
		{
			musicAlreadyFadedIn = true;
			StartCoroutine(FindObjectOfType<MusicObserver>().FadeInMusicForLevelUp());
		}

		foreach (UserTextMeshes utm in FindObjectsOfType<UserTextMeshes>())
		{
			utm.UserUpdated();
		}

		yield return StartCoroutine(DoAnimations(levelUpOUT_AnimationOrders));
		waitForInputWhileLevelUp = false;
	}

	IEnumerator FadeInLevelUpBgMusicTimer()
	{
		yield return new WaitForSeconds(4.5f);
		if (!musicAlreadyFadedIn)
		{
			musicAlreadyFadedIn = true;
			StartCoroutine(FindObjectOfType<MusicObserver>().FadeInMusicForLevelUp());
		}
	}

	/// <summary>
	/// Shows ROUNDS / 2 slots per team: a round with no triple gets notplayedRoundPic; a played
	/// round shows its mimic, with the wrong-mark enabled when its stat is false.
	/// </summary>
	protected void SetResultScreen()
	{
		pointsTeam1.text = string.Empty + teamPoints[0];
		pointsTeam2.text = string.Empty + teamPoints[1];

		int halfRounds = ROUNDS / 2;

		for (int i = 0; i < halfRounds; i++)
		{
			for (int j = 0; j < 2; j++)
			{
				Debug.Log(string.Empty + teamTriples[j].Count + ", " + teamStats[j].Count);
				if (i >= teamTriples[j].Count)
				{
					if (j == 0)
					{
						teamPics1[i].material.mainTexture = notplayedRoundPic;
					}
					else
					{
						teamPics2[i].material.mainTexture = notplayedRoundPic;
					}
				}
				else
				{
					if (j == 0)
					{
						teamPics1[i].material.mainTexture = teamTriples[j][i].mimicedPic;
					}
					else
					{
						teamPics2[i].material.mainTexture = teamTriples[j][i].mimicedPic;
					}

					if (!teamStats[j][i])
					{
						if (j == 0)
						{
							teamWrongPics1[i].enabled = true;
						}
						else
						{
							teamWrongPics2[i].enabled = true;
						}
					}
					else
					{
						if (j == 0)
						{
							teamWrongPics1[i].enabled = false;
						}
						else
						{
							teamWrongPics2[i].enabled = false;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Stops the camera and keeps the curtain across the load. It waits one frame for the new
	/// scene, then passes the points and triples to TriumphScreen. This object's AudioListener is
	/// disabled because the object lives until the delayed Destroy.
	/// </summary>
	protected IEnumerator LoadAndInitTriumphScreen()
	{
		if (wTex != null) { wTex.Stop(); }

		DontDestroyOnLoad(triumphChangeCurtain);
		gameObject.name += "toDelete";
		SceneManager.LoadScene(triumphSceneNr);
		yield return null;
		InputManagerScript.LevelLoaded();
		webcamMaterial.mainTexture = null;
		webcamMaterial = null;
		gameObject.GetComponent<AudioListener>().enabled = false;
		TriumphScreen tri = FindObjectOfType<TriumphScreen>();
		if (FindObjectOfType<OnlineCoop>())
		{
			tri.onlineCoopGameWon = true;
		}
		tri.Init(teamPoints, triumphChangeCurtain, ref teamTriples);
		Destroy(gameObject, .25f);
	}

	/// <summary>
	/// -1 loads triumphSceneNr; any other value is used as the build index to load.
	/// </summary>
	protected IEnumerator LoadAndInitGameOverScreen(int burstGameOver = -1)
	{
		if (wTex != null) { wTex.Stop(); }

		DontDestroyOnLoad(triumphChangeCurtain);
		//we do not like the change curtain here. The game over screen is the State Machine. ALWAYS EXIT THERE!

		gameObject.name += "toDelete";
		if (burstGameOver == -1)
		{
			SceneManager.LoadScene(triumphSceneNr);
		}
		else
		{
			SceneManager.LoadScene(burstGameOver);
		}
		yield return null;
		InputManagerScript.LevelLoaded();
		webcamMaterial.mainTexture = null;
		webcamMaterial = null;
		gameObject.GetComponent<AudioListener>().enabled = false;
		TriumphScreen tri = FindObjectOfType<TriumphScreen>();
		tri.InitGameOver(teamPoints, triumphChangeCurtain, ref teamTriples);
		Destroy(gameObject, .25f);
	}

	/// <summary>
	/// Alpha always goes from a fixed 0 to 1, or from 1 to 0, not from the current value; t
	/// advances by deltaTime * speed, so speed 4 at 60 fps takes about 15 frames.
	/// </summary>
	protected IEnumerator LerpAlpha(MeshRenderer mr, float speed = 1, bool makeVisible = true, bool disable = false)
	{
		mr.enabled = true;
		Material mat = mr.material;
		float t = 0.0f;
		Color c = mat.color;
		if (makeVisible)
		{
			while (t < 1.0f)
			{
				t += Time.deltaTime * speed;
				c.a = Mathf.Lerp(0f, 1f, t);
				mat.color = c;
				yield return null;
			}
		}
		else
		{
			while (t < 1.0f)
			{
				t += Time.deltaTime * speed;
				c.a = Mathf.Lerp(1f, 0f, t); // sollte immer von 1 nach 0 gehen
				mat.color = c;
				yield return null;
			}
		}
		if (disable) { mr.enabled = false; }
	}

	/// <summary>
	/// The first call for a new currentStep records it and returns; a repeat call for the same step
	/// only adds timeCalled to abortedDoNext.
	/// </summary>
	protected IEnumerator DontDoStepsTwice(int nrOfSteps, float timeCalled)
	{
		if (currentStep != previousStep)
		{
			Debug.Log("DontDoStepsTwice - everything is fine (previous = " + previousStep + ") at " + Time.realtimeSinceStartup);
			previousStep = currentStep;
			previousStepTimeCalled = Time.realtimeSinceStartup;
			yield break;
		}
		abortedDoNext.Add(timeCalled);
	}


	/// <summary>
	/// Writes a PNG named after the nickname into persistentDataPath, and stores its path and the
	/// current Unix time in seconds under keys built from that nickname.
	/// </summary>
	protected void SavePicAsOurSocialPic()
	{
		string userName = UserProfile.GetCurrentNickname();
		string fileName = Application.persistentDataPath;
		if (!(System.IO.Directory.Exists(fileName)))
		{
			System.IO.Directory.CreateDirectory(fileName);
		}
		fileName = fileName + "/" + userName + ".png";

		Texture2D inst = Instantiate(triple.mimicedPic);
		PPS.SaveValue(PPS.FriendSocialPicPath + userName, fileName);
		PPS.SaveValue(PPS.FriendSocialPicTime + userName, (int)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1)).TotalSeconds);
		System.IO.File.WriteAllBytes(fileName, inst.EncodeToPNG());
	}

	/// <summary>
	/// Plays "LoadingIn" on the first Animation under the object and returns when it ends; a null
	/// object is ignored.
	/// </summary>
	protected IEnumerator ShowLoadingAnim(GameObject go)
	{
		if (go == null) { yield break; }
		go.SetActive(true);
		Animation anim = go.GetComponentInChildren<Animation>();
		anim.Play("LoadingIn");
		while (anim.isPlaying) { yield return null; }
	}

	protected IEnumerator DismissLoadingAnim(GameObject go, bool instant = false)
	{
		// A hidden overlay has nothing to dismiss (GetComponentInChildren finds no Animation in it).
		if (go == null || !go.activeInHierarchy) { yield break; }
		// instant hides at once without the "LoadingOut" clip; the loop also checks anim, which
		// may be destroyed while waiting.
		if (instant) { go.SetActive(false); yield break; }
		Animation anim = go.GetComponentInChildren<Animation>();
		anim.Play("LoadingOut");
		while (anim != null && anim.isPlaying) { yield return null; }
		if (go != null)
		{
			go.SetActive(false);
		}
	}

	/// <summary>
	/// Poses the curtain at the start of the first state whose name contains "_in" when open is
	/// true, or "_out" otherwise, without playing it.
	/// </summary>
	public void SampleCurtain(bool open)
	{
		triumphChangeCurtain.SetActive(true);
		Animation curtain = triumphChangeCurtain.GetComponent<Animation>();

		foreach (AnimationState state in curtain)
		{
			if (open)
			{
				if (state.name.Contains("_in"))
				{
					curtain[state.name].enabled = true;
					curtain[state.name].normalizedTime = 0;
					curtain[state.name].speed = 1;
					curtain.Sample();
					curtain[state.name].enabled = false;
					break;
				}
			}
			else
			{
				if (state.name.Contains("_out"))
				{
					curtain[state.name].enabled = true;
					curtain[state.name].normalizedTime = 0;
					curtain[state.name].speed = 1;
					curtain.Sample();
					curtain[state.name].enabled = false;
					break;
				}
			}
		}
	}

	/// <summary>
	/// Plays the first state whose name contains "_in" from its start and returns when the curtain
	/// stops; disabling the state first does not prevent Play from running it.
	/// </summary>
	public IEnumerator CloseCurtain()
	{
		triumphChangeCurtain.SetActive(true);
		Animation curtain = triumphChangeCurtain.GetComponent<Animation>();

		foreach (AnimationState state in curtain)
		{
			if (state.name.Contains("_in"))
			{
				curtain[state.name].enabled = true;
				curtain[state.name].normalizedTime = 0;
				curtain[state.name].speed = 1;
				curtain[state.name].enabled = false;
				Debug.Log("CloseCurtain Play " + state.name);
				curtain.Play(state.name);
				while (curtain.isPlaying) { yield return null; }
				break;
			}
		}
	}

	/// <summary>
	/// Same as CloseCurtain but with the first state whose name contains "_out".
	/// </summary>
	public IEnumerator OpenCurtain()
	{
		triumphChangeCurtain.SetActive(true);
		Animation curtain = triumphChangeCurtain.GetComponent<Animation>();

		foreach (AnimationState state in curtain)
		{
			if (state.name.Contains("_out"))
			{
				curtain[state.name].enabled = true;
				curtain[state.name].normalizedTime = 0;
				curtain[state.name].speed = 1;
				curtain[state.name].enabled = false;
				Debug.Log("OpenCurtain Play " + state.name);
				curtain.Play(state.name);
				while (curtain.isPlaying) { yield return null; }
				break;
			}
		}
	}
}
