/*
 * Drives menu, gallery, pause, share-screen and online-login buttons from one component, whose
 * inspector-set buttonType picks the behaviour. OnEnable, and ResetState which just calls it,
 * makes a button's look match stored settings: the audio icon, the save-location marker, the
 * push-notification label and the photo count. A tap comes in through Do or RunYield, and both run
 * the RunButtonAction coroutine. That coroutine's switch performs the action, waits one frame and
 * then calls ActionFinished. Static fields such as isPaused and the saved render queue are shared
 * by every instance, so openPause and closePause on different objects work together through them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class Interact_ScriptThing : InteractionScript {

	/// <summary>
	/// Explicit values start numbered blocks per feature, and members without a value count up from
	/// the previous one. So closeGallery is 19 and menuChangeMimic 27, exitPause is 52 and
	/// onlineNoRevengeBackToHub 66. Unity serializes enum fields as their numbers, so renumbering
	/// members changes what buttons already set up in scenes and prefabs do.
	/// </summary>
	public enum InteractScriptThing{
		rateAppYes = 0,
		rateAppNo,
		rateAppLater,
		
		changeAudio = 10,
		
		closeGallery = 19,
		openGallery,
        changeSavePictures,
		shareGalleryPic,
		maximizeGalleryPic,
		minimizeGalleryPic,
		gallerySwipeFwd,
		gallerySwipeBack,
		menuChangeMimic,

		openTwitter = 30,
		openFacebook,
		
		openCredits = 40,

		openPause = 50,
		closePause,
		exitPause,
		globalSummaryContinue,
		globalSummaryShare,
		globalReport,
		globalReportYes,
		globalReportNo,

		randomizeShareScreen = 60,
		randomizeSharePic,
		share,
		revenge,
		shareScreenToMenu,
		onlineRevenge,
		onlineNoRevengeBackToHub,
		
		transferPhotos = 70,
		deleteIngamePhotos,
		
		onlineModiBeta = 80,
		retryOnlineModiConnection,
		logout,
		
		agbFwd = 100,
		agbBck,
		agbReadAndOkWithIt,
		agbContinue,
		
		nicknameCtn = 110,
		nicknameChange,
		setNickname,
		
		startNewCoopGame = 120,
		fromCoopBackToHub,
		openOnlineProfile,
		
		
		registerViaFacebook = 130,
		switchToRegisterViaMail,
		registerViaMail,
		inputMail,
		inputPassword,
		verifyPassword,

		switchToAlreadyHaveAccount = 140,
		reLoginViaFacebook,
		reLoginInsertMail,
		reLoginInsertPwd,
		reLoginMail,

		registerPopupBack = 150,

		openUrl = 160,
		
		changePushNotif = 170,
		inviteFacebookFriends = 180,
		lookForFacebookFriends = 181,

		retakeGlobalPic = 190,
		dontRetakeGlobal = 191,
		openWindowsExploer = 200
	}

	/// <summary>
	/// Selects the branch that OnEnable and RunButtonAction run for this instance. A value with no
	/// case in RunButtonAction still waits a frame and calls ActionFinished.
	/// </summary>
	public InteractScriptThing buttonType;
	/// <summary>
	/// Static, so every instance shares it. openPause and globalReport set it; closePause,
	/// exitPause and globalReportNo clear it.
	/// </summary>
	public static bool isPaused;

	[Tooltip("Only connect if type is 'openGallery'")]
	public MenuGalleryScript 							galleryScript;
	[Range(0,9)]
	public int 											galleryPictureNr = 0;
	/// <summary>
	/// Set by GalleryPicNotFound. menuChangeMimic skips slots with this flag when it looks for the
	/// picture a photo imitated.
	/// </summary>
	private bool 										noGalleryPicAvailable;
	/// <summary>
	/// Cache for menuChangeMimic. oldPic is the photo shown when the switch was first tapped and
	/// newTexture is the imitated picture. DeleteLoadedTextures clears both, so the next tap looks
	/// them up again.
	/// </summary>
	private Texture2D									newTexture,oldPic;
	public Texture2D									galleryPicNotAvailable;

	/// <summary>
	/// One marker per save option. The index stored by PicFunctions picks the only marker left
	/// enabled, both in OnEnable and after a tap.
	/// </summary>
	public MeshRenderer[]								savePicsGalleryDeviceOff;
	/// <summary>
	/// Per instance, so the font shrink in TransferPhotosText happens once, however often OnEnable
	/// runs.
	/// </summary>
	private bool 										textAlreadyAdjustedForTransfer;
	/// <summary>
	/// Picture handed in by EnableMimicSwitch. Its non-text path names the imitated picture that
	/// menuChangeMimic loads.
	/// </summary>
	private PicClass									mimicsGalleryPic;

	public static bool NicknameSet;
	public TextMesh nicknameTm;
	private static TouchScreenKeyboard keyboard;
	private static bool nicknameOnceChanged = false;

	public ButtonToEnableClass[] enableTheseButtons;
	public ButtonToEnableClass[] disableTheseButtons;
	public GameObject checkingNicknameOverlay;

	public TextMesh emailTextMesh;
	public TextMesh pwdTextMesh;
	public TextMesh verifyPwdTextMesh;
	public TextMesh reLoginPwdTextMesh;
	public TextMesh reLoginMailTextMesh;
	private static bool emailCorrectFormat;
	private static bool passwordCorrectFormat;
	private static bool passwordsDoMatch;
	private static bool pwIsNick;
	private static bool pwHasNrAndLetter;
	public GameObject previewTextToDisable;
	public GameObject correctTextToEnable;
	public GameObject checkingMailOverlay;
	public GameObject mailTakenText;
	private static bool MailSet;
	public GameObject checkingReloginOverlay;
	private static bool ReLoginSuccess;
	public GameObject gainFacebookAccessOverlay;
	public GameObject fbUserAlreadyRegistered;
	private static bool FacebookAccessGained;
	public GameObject createUserAccountOverlay;
	public GameObject userAccountCreationFailedText;

	/// <summary>
	/// The clip is played by the name of playThisPopupClip in the report and profile cases.
	/// OpenUserProfilePopup plays the same name on the instantiated prefab's Animation, so that
	/// component needs a clip with this name too.
	/// </summary>
	public Animation popupAnimation;
	public AnimationClip playThisPopupClip;
	/// <summary>
	/// In openOnlineProfile, enableBeforehand plays "back_out" or "back_in", and disableAfterwards
	/// is hidden once the profile is open and shown again before it closes.
	/// </summary>
	public GameObject enableBeforehand;
	public GameObject disableAfterwards;
	/// <summary>
	/// Reused by several types. openCredits writes the version into inputWrong and the generated
	/// code into inputCorrect, and changePushNotif shows inputWrong only while push is off.
	/// </summary>
	public GameObject inputCorrect;
	public GameObject inputWrong;
	public GameObject userProfilePopupPrefab;
	/// <summary>
	/// Holds at most one popup. OpenUserProfilePopup destroys the previous one before it creates
	/// another.
	/// </summary>
	private GameObject openedRegPopup;

	public string urlToOpen = string.Empty;

	[Tooltip("Set to -1 for left and 1 for right!")]
	public int leftOrRightArrow = 1;
	/// <summary>
	/// Static render queue saved by openPause and restored by closePause. -1 means nothing is
	/// stored, so closePause skips the restore.
	/// </summary>
	private static int renderQueueOfReEnactForPauseWas = -1;

	private static string nicknameToEdit = "MN";
	private static string emailToEdit = string.Empty;
	private static string pwdToEdit = string.Empty;
	private static string verifyPwdToEdit = string.Empty;
	private static string reLoginPwdToEdit = string.Empty;
	private static string reLoginMailToEdit = string.Empty;
	private static bool pwTooShort = true;
	private static bool UserAccountFailed = true;


	/// <summary>
	/// Lets other code repeat the OnEnable sync without disabling and re-enabling the object.
	/// </summary>
	public void ResetState(){
		OnEnable();
	}

	void OnEnable(){

		switch(buttonType){
			// These types need no setup when they are enabled.
			case InteractScriptThing.rateAppLater:
			case InteractScriptThing.rateAppNo:
			case InteractScriptThing.rateAppYes:
			case InteractScriptThing.closeGallery:
			case InteractScriptThing.openGallery:
			case InteractScriptThing.shareGalleryPic:
			case InteractScriptThing.minimizeGalleryPic:
			case InteractScriptThing.openTwitter:
			case InteractScriptThing.openFacebook:
			case InteractScriptThing.openCredits:
				break;

			case InteractScriptThing.transferPhotos:
				// Runs as a coroutine because it must wait until the label's localisation is done
				// before it edits the text.
				StartCoroutine(TransferPhotosText());
				break;
			case InteractScriptThing.deleteIngamePhotos:
				break;

			case InteractScriptThing.changeAudio:
				// Needs a MusicObserver in the scene. It finds the first child renderer (inactive
				// ones included) that shows either music icon and gives it the texture for the
				// current audio state. The break stops after that first match.
				MusicObserver obs = GameObject.FindObjectOfType<MusicObserver>();
				foreach(MeshRenderer mr in GetComponentsInChildren<MeshRenderer>(true)){
					if (mr.material.mainTexture == obs.musicOffOn[0] || mr.material.mainTexture == obs.musicOffOn[1]){
						mr.material.mainTexture = obs.GetAudioTextures(isMusic:true);
						break;
					}
				}
				break;
			case InteractScriptThing.changeSavePictures:
				// The clamp keeps a stored index out of the array's range from throwing. For
				// example, a stored 5 with three markers shows the third marker (index 2). All
				// markers are hidden first so that only one stays visible.
				int saveNow = Mathf.Clamp(PicFunctions.WhereToSave(), 0, savePicsGalleryDeviceOff.Length-1);
				foreach(MeshRenderer mr in savePicsGalleryDeviceOff){
					mr.enabled = false;
				}
				savePicsGalleryDeviceOff[saveNow].enabled = true;
				break;

			case InteractScriptThing.maximizeGalleryPic:
				// A maximizable slot stays untappable until GalleryPicLoaded enables it again.
				GetComponent<InteractableElement>().Disable();
				break;
			
			case InteractScriptThing.changePushNotif:
				// A stored push state of 2 or -1 counts as off, and any other value counts as on.
				// Off shows inputWrong and localisation entry 251, the same entry RunButtonAction
				// uses when it switches push off.
				bool pushOn = true;
				int prevSaveVal = PPS.GetInt(PPS.PushState);
				if (prevSaveVal == 2 || prevSaveVal == -1){
					pushOn = false;
				}
				if (pushOn){
					inputWrong.SetActive(false);
					GetComponentInChildren<LocalizeThis>().ScriptLocalisation(252, replaceWith:-1);
				}
				else{
					inputWrong.SetActive(true);
					GetComponentInChildren<LocalizeThis>().ScriptLocalisation(251, replaceWith:-1);
				}
				break;
			case InteractScriptThing.lookForFacebookFriends:
				break;
		}
	}



	/// <summary>
	/// Fire-and-forget start. RunYield below lets the caller wait until the action has finished.
	/// </summary>
	public override void Do(InteractableElement i){
		StartCoroutine(RunButtonAction());
	}
	public override System.Collections.IEnumerator RunYield(InteractableElement i){
		yield return StartCoroutine(RunButtonAction());
	}

	IEnumerator RunButtonAction(){
		// Looked up for every button type. It needs an object tagged OnlineTag that carries
		// OnlineData, even for types that never use od.
		OnlineData od = GameObject.FindGameObjectWithTag("OnlineTag").GetComponent<OnlineData>();
		// Shared by exitPause, which clamps the stored location to 0..3, and transferPhotos, which
		// fixes it to 1.
		int saveTo;
		OnlineHub hub;

		switch(buttonType){
			case InteractScriptThing.rateAppYes:
				// Records the click before opening the rating page, then waits 0.2 s before the
				// action counts as finished.
				RateAppStuff ras = GameObject.FindObjectOfType<RateAppStuff>();
				ras.ClickedRateApp();
				ras.OpenRateApp();
				yield return new WaitForSeconds(0.2f);
				break;
			case InteractScriptThing.rateAppNo:
				GameObject.FindObjectOfType<RateAppStuff>().DismissedRateApp();
				break;
			case InteractScriptThing.rateAppLater:
				GameObject.FindObjectOfType<RateAppStuff>().ClickedRateLater();
				break;
			case InteractScriptThing.changeAudio:
				MusicObserver musicObserver = GameObject.FindObjectOfType<MusicObserver>();
				// Same icon search as in OnEnable, but the renderer gets the texture returned by
				// ChangeAudio, so the icon follows the new state.
				foreach(MeshRenderer mr in GetComponentsInChildren<MeshRenderer>(true)){
					if (mr.material.mainTexture == musicObserver.musicOffOn[0] || mr.material.mainTexture == musicObserver.musicOffOn[1]){
						mr.material.mainTexture = musicObserver.ChangeAudio(true);
						break;
					}
				}
				break;

			case InteractScriptThing.openGallery:
				Debug.Log("Load pics - claim access to photos");
				galleryScript.Open();
				break;

			case InteractScriptThing.closeGallery:
				galleryScript.Close();
				// Lets three frames render, then waits one more frame, before the close counts as
				// finished.
				yield return new WaitForEndOfFrame();
				yield return new WaitForEndOfFrame();
				yield return new WaitForEndOfFrame();
				yield return null;
				break;
			
			case InteractScriptThing.changeSavePictures:
				// Steps through the options with wrap-around. With three options, stored 2 and
				// step +1 gives 3 % 3 = 0, the first option. Stored 0 and step -1 gives -1 % 3 =
				// -1, because the C# remainder keeps the sign, and the check below turns that into
				// 2.
				int saveAt = Mathf.Clamp(PicFunctions.WhereToSave(), 0, savePicsGalleryDeviceOff.Length-1);
				saveAt = (saveAt + leftOrRightArrow) % (savePicsGalleryDeviceOff.Length);
				if (saveAt < 0){
					saveAt = savePicsGalleryDeviceOff.Length-1; // from 0 back to last option
                }
				Debug.Log("changeSavePictures is "+saveAt);
				foreach(MeshRenderer mr in savePicsGalleryDeviceOff){
					mr.enabled = false;
				}
				saveAt = Mathf.Clamp(saveAt, 0, savePicsGalleryDeviceOff.Length-1);
				savePicsGalleryDeviceOff[saveAt].enabled = true;
				// The marker is updated before the choice is saved, and the 0.25 s wait delays
				// ActionFinished.
				PicFunctions.SetSaveToGallery(saveAt);
				yield return new WaitForSeconds(0.25f);
				break;

			case InteractScriptThing.shareGalleryPic:
				Debug.Log("Open Share-Thingy with the choosen texture...");
				StartCoroutine(od.ShowGenericDebugPopup("Beta", "This function is not implemented yet. Sorry for that", "Continue"));
				break;
			case InteractScriptThing.gallerySwipeFwd:
				GameObject.FindObjectOfType<MenuGalleryScript>().SwipedFwd();
				break;
			case InteractScriptThing.gallerySwipeBack:
				GameObject.FindObjectOfType<MenuGalleryScript>().SwipedBack();
				break;
			case InteractScriptThing.maximizeGalleryPic:
				// Works as a toggle: if the big picture is already open it is minimized, otherwise
				// this slot's renderer is enlarged.
				if (GameObject.FindObjectOfType<MenuGalleryScript>().IsBigPicOpen()){
					GameObject.FindObjectOfType<MenuGalleryScript>().MinimizePicture();
				}
				else{
					GameObject.FindObjectOfType<MenuGalleryScript>().MaximizePicture(GetComponent<MeshRenderer>());
				}
				break;
			case InteractScriptThing.minimizeGalleryPic:
				GameObject.FindObjectOfType<MenuGalleryScript>().MinimizePicture();
				break;
			case InteractScriptThing.menuChangeMimic:
				// The switch on the enlarged photo: the page slot that shows the same photo got the picture it
				// imitated (EnableMimicSwitch). A tap shows that picture, the next tap the photo again.
				MeshRenderer bigPicMr = transform.parent.GetComponent<MeshRenderer>();
				// Looks up only when nothing is cached. It scans every instance for a slot whose
				// mimic picture is not text, whose photo loaded, and whose texture equals the
				// enlarged one. If several slots match, the last one wins. The imitated picture is
				// loaded by the file name of its path, without the extension.
				if (newTexture == null){
					foreach(Interact_ScriptThing slot in GameObject.FindObjectsOfType<Interact_ScriptThing>()){
						if (slot.mimicsGalleryPic != null && !slot.mimicsGalleryPic.isText && !slot.noGalleryPicAvailable && slot.GetComponent<MeshRenderer>().sharedMaterial.mainTexture == bigPicMr.sharedMaterial.mainTexture){
							oldPic = bigPicMr.sharedMaterial.mainTexture as Texture2D;
							newTexture = SessionClass.GetUnlockPic(System.IO.Path.GetFileNameWithoutExtension(slot.mimicsGalleryPic.path)) as Texture2D;
						}
					}
				}
				if (newTexture != null){
					// Toggles by comparing with the current texture: while newTexture shows, it
					// goes back to oldPic, otherwise it shows newTexture. Writing through
					// .material gives the renderer its own material instance.
					bigPicMr.material.mainTexture = bigPicMr.sharedMaterial.mainTexture == newTexture ? oldPic : newTexture;
				}
				break;

			case InteractScriptThing.openTwitter:
				Application.OpenURL("http://www.twitter.com/FenmeRa");
				break;
			case InteractScriptThing.openFacebook:
				Application.OpenURL("https://www.fb.com/FenmeRa");
				break;
			case InteractScriptThing.openCredits:
				Debug.Log("Here come the credits");
				inputWrong.SetActive(true);
				// inputWrong shows "V" followed by the upper-cased application version.
				inputWrong.GetComponent<TextMesh>().text = "V"+Application.version.ToUpper();
				
				// The code line is built only for a non-empty nickname, because the parts below
				// index its first, middle and last characters.
				if (UserProfile.GetCurrentNickname() != string.Empty && UserProfile.GetCurrentNickname() != null && UserProfile.GetCurrentNickname().Length > 0){
					inputCorrect.SetActive(true);
					// Parts in order: a random number from 10 to 98, "X7", the nickname length, a
					// dash, the alternating sum, the first four characters of the device
					// identifier, then the character part and the device-type part.
					string lengthPart =  string.Empty + UserProfile.GetCurrentNickname().Length;
					string sumPart = string.Empty;
					double alternatingSum = 0;
					// Adds code points at even positions and subtracts those at odd positions. For
					// "AB" that is 65 - 66 = -1.
					for (int n = 0; n < UserProfile.GetCurrentNickname().Length; n++){
						if (n%2==0){
							alternatingSum += char.ConvertToUtf32(UserProfile.GetCurrentNickname(), n);
						}else{
							alternatingSum -= char.ConvertToUtf32(UserProfile.GetCurrentNickname(), n);
						}
					}
					sumPart = string.Empty + alternatingSum;
					string charPart = string.Empty;
					// First code point times last, plus the one at index floor(length/2). For "AB"
					// that is 65 * 66 + 66 = 4356.
					charPart += (string.Empty + (char.ConvertToUtf32(UserProfile.GetCurrentNickname(), 0) * char.ConvertToUtf32(UserProfile.GetCurrentNickname(), UserProfile.GetCurrentNickname().Length-1) +
					                                char.ConvertToUtf32(UserProfile.GetCurrentNickname(), Mathf.FloorToInt(UserProfile.GetCurrentNickname().Length/2f))));
					// Appends the first letter of the device-type name and the name's length, for
					// example "H8" for Handheld.
					charPart += "-" + SystemInfo.deviceType.ToString()[0] + SystemInfo.deviceType.ToString().Length;
					string codeLine = Random.Range(10,99) + "X7" + lengthPart + "-" + sumPart  + SystemInfo.deviceUniqueIdentifier.Substring(0,4) + charPart;
					inputCorrect.GetComponent<TextMesh>().text = codeLine.ToUpper();
				}
				break;

			case InteractScriptThing.openPause:
				isPaused = true;
				// If the re-enact picture is visible, its shared render queue is saved in the
				// static field and set to 2990. closePause reads the saved value to restore it.
				if (Camera.main.GetComponent<Game>().picToFaceItMr.gameObject.activeInHierarchy){
					renderQueueOfReEnactForPauseWas = Camera.main.GetComponent<Game>().picToFaceItMr.sharedMaterial.renderQueue;
					Camera.main.GetComponent<Game>().picToFaceItMr.sharedMaterial.renderQueue = 2990;
				}
				// Every AudioSource in the scene gets the pause filter from MusicObserver.
				AudioSource[] audios = GameObject.FindObjectsOfType<UnityEngine.AudioSource>();
				MusicObserver musicOfPause = GameObject.FindObjectOfType<MusicObserver>();
				foreach(AudioSource aso in audios){
					musicOfPause.SetPauseFilter(aso);
				}
				// Animations under this pause object are left out, so the pause menu itself keeps
				// animating. Every other playing animation with a clip has its state speed set to
				// 0.
				Animation[] pauseObjectAnimations = GetComponentsInChildren<Animation>();
				Animation[] allAnims = GameObject.FindObjectsOfType<Animation>();
				foreach(Animation a in allAnims){
					bool isPauseObject = false;
					foreach(Animation checkAgainstPauseObject in pauseObjectAnimations){
						if (a == checkAgainstPauseObject){
							isPauseObject = true;
							break;
						}
					}
					if (!isPauseObject && a.isPlaying && a.clip != null){
						a[a.clip.name].enabled = true;
						a[a.clip.name].weight = 1f;
						a[a.clip.name].speed = 0f;
						a[a.clip.name].enabled = false;
					}
				}
				// Texture animations are paused as well, then the pause button fades out and stops
				// taking input.
				TextureAnimation[] texAnim = GameObject.FindObjectsOfType<TextureAnimation>();
				foreach(TextureAnimation ta in texAnim){
					ta.Pause(true);
				}
				yield return StartCoroutine(FadeOutPauseButton());
				break;
			case InteractScriptThing.closePause:
				AudioSource[] audios2 = GameObject.FindObjectsOfType<UnityEngine.AudioSource>();
				MusicObserver musicOfPause2 = GameObject.FindObjectOfType<MusicObserver>();
				foreach(AudioSource aso in audios2){
					musicOfPause2.RemovePauseFilter(aso);
				}
				// Here the exclusion covers the whole root hierarchy rather than only this
				// object's children.
				Animation[] pauseObjectAnimations2 = transform.root.GetComponentsInChildren<Animation>();
				Animation[] allAnims2 = GameObject.FindObjectsOfType<Animation>();
				foreach(Animation a in allAnims2){
					bool isPauseObject = false;
					foreach(Animation checkAgainstPauseObject in pauseObjectAnimations2){
						if (a == checkAgainstPauseObject){
							isPauseObject = true;
							break;
						}
					}
					if (!isPauseObject && a.isPlaying && a.clip != null){
						a[a.clip.name].enabled = true;
						a[a.clip.name].weight = 1f;
						// Speed is set back to 1 whatever it was before the pause.
						a[a.clip.name].speed = 1f;
						a[a.clip.name].enabled = false;
					}
				}
				TextureAnimation[] texAnim2 = GameObject.FindObjectsOfType<TextureAnimation>();
				foreach(TextureAnimation ta in texAnim2){
					ta.Pause(false);
				}
				// The fade-in re-enables the root's InteractableElement only when it has finished.
				yield return StartCoroutine(FadeInPauseButton());
				// Restores the render queue only if openPause stored one, then marks the slot
				// empty again.
				if (renderQueueOfReEnactForPauseWas != -1){
					Camera.main.GetComponent<Game>().picToFaceItMr.sharedMaterial.renderQueue = renderQueueOfReEnactForPauseWas;
					renderQueueOfReEnactForPauseWas = -1;
				}
				isPaused = false;
				break;
			case InteractScriptThing.exitPause:
				PPS.SaveValue(PPS.RevengeSceneOverwrite, -1);// early exit - no summaryScreen
				// The webcam is stopped, then the camera, this button and the curtain are kept
				// alive across the scene load while the pause root is destroyed. The button is
				// detached from the root first so that Destroy(root) does not take it along.
				Game g = GameObject.FindObjectOfType<Game>();
				g.EndWebcam();
				GameObject cam = Camera.main.gameObject;
				DontDestroyOnLoad(cam);
				GameObject root = transform.root.gameObject;
				transform.parent = null;
				Destroy(root);
				Vector3 pos = g.triumphChangeCurtain.transform.position;
				pos.z = 1;
				g.triumphChangeCurtain.transform.position = pos;
				DontDestroyOnLoad(gameObject);
				DontDestroyOnLoad(g.triumphChangeCurtain);
				// The curtain is sampled and closed before the scene change, and the load starts
				// only once the close has finished.
				g.SampleCurtain(true);
				yield return StartCoroutine(g.CloseCurtain());
				if (GetComponent<MeshRenderer>()){
					GetComponent<MeshRenderer>().enabled = false;
				}
				g.name += "toDelete";
				cam.name += "toDelete";
				// A remaining share screen is moved 5 units forward.
				ShareScreen ss = FindObjectOfType<ShareScreen>();
				if (ss != null){
					ss.gameObject.transform.position += Vector3.forward * 5f;
				}
				// Loads scene 9 when the current build index is above 9, and scene 1 otherwise.
				if (SceneManager.GetActiveScene().buildIndex > 9){
					SceneManager.LoadScene(9);
				}else{
					SceneManager.LoadScene(1);
				}
				yield return new WaitForEndOfFrame();
				// After the load frame the old camera and its listener are turned off, so they
				// don't render or listen alongside the new scene's ones.
				cam.GetComponent<Camera>().enabled = false;
				cam.GetComponent<AudioListener>().enabled = false;
				bool wasOnlineMode = false;
				// Only without OnlineModi and OnlineCoop: a PicFunctions added to this surviving
				// object saves each team's triples one after another. Each triple saves its
				// mimicked picture together with the path at index correctTexture. Path counters
				// are loaded before saving and stored afterwards.
				if (FindObjectOfType<OnlineModi>() == null && FindObjectOfType<OnlineCoop>() == null){
					PicFunctions savePics = gameObject.AddComponent<PicFunctions>();
					savePics.SetupCurrentPathNrs();
					saveTo = Mathf.Clamp(PicFunctions.WhereToSave(), 0, 3);
					List<Game.TripleClass>[] triples = FindObjectOfType<Game>().GetTeamTriplesToSaveBecauseOfExit();
					for (int team = 0; team < triples.Length; team++){
						for (int i = 0; i < triples[team].Count; ++i){
							yield return StartCoroutine(savePics.SavePic_Android(triples[team][i].mimicedPic, triples[team][i].picPaths[triples[team][i].correctTexture], saveTo));
						}
					}
					savePics.SaveCurrentPathNrs();
				}
				else{
					wasOnlineMode = true;
				}
				yield return new WaitForEndOfFrame();
				// In online mode it waits for the hub to finish initialising before opening the
				// curtain.
				while (wasOnlineMode && !OnlineHub.hubIsInited){
					yield return null;
				}
				yield return StartCoroutine(g.OpenCurtain());
				// Staggered destroys remove the game after 0.05 s, the camera after 0.1 s and this
				// button last, after 0.15 s.
				Destroy(g.triumphChangeCurtain);
				Destroy(g, 0.05f);
				Destroy(cam, 0.1f);
				isPaused = false;
				// Clears interaction exceptions and allows input again, then refreshes the hub's
				// list and avatar if a hub exists.
				InteractableElement.EmptyRemoveExceptions();
				InteractableElement.SetInteraction(deny:false);
				hub = GameObject.FindObjectOfType<OnlineHub>();
				if (hub){
					hub.scrollableGames.GetComponent<ScrollableElement>().RemoveOutOfScreenStuff();
					hub.avatarButton.Calc();
				}
				Destroy(gameObject, 0.15f);
				break;
			case InteractScriptThing.globalSummaryContinue:
				GameObject.FindObjectOfType<Game>().SummaryInteractionToContinue();
				break;
			case InteractScriptThing.globalSummaryShare:
				yield return StartCoroutine(GameObject.FindObjectOfType<ShareScreen>().DoShare());
				break;

			case InteractScriptThing.globalReport:
				// Pauses and plays the report popup. When it is done, only the popup's own
				// elements accept input. Needs an OnlineModi in the scene.
				isPaused = true;
				popupAnimation.gameObject.SetActive(true);
				popupAnimation.Play(playThisPopupClip.name);
				while(popupAnimation.isPlaying){
					yield return null;
				}
				InteractableElement.RemoveAllExcept(new List<InteractableElement>(popupAnimation.GetComponentsInChildren<InteractableElement>()));
				GameObject.FindObjectOfType<OnlineModi>().HidePauseFromReport(true);
				break;
			case InteractScriptThing.globalReportYes:
				// Sends the report, then plays the same popup clip again.
				od.DoReportAbuse();
				popupAnimation.Play(playThisPopupClip.name);
				while(popupAnimation.isPlaying){
					yield return null;
				}
				break;
			case InteractScriptThing.globalReportNo:
				// Plays the clip, then unpauses, shows the pause control again and allows input on
				// every element.
				popupAnimation.Play(playThisPopupClip.name);
				while(popupAnimation.isPlaying){
					yield return null;
				}
				isPaused = false;
				GameObject.FindObjectOfType<OnlineModi>().HidePauseFromReport(false);
				InteractableElement.EmptyRemoveExceptions();
				InteractableElement.SetInteraction(deny:false);
				break;

			case InteractScriptThing.randomizeShareScreen:
				yield return StartCoroutine(GameObject.FindObjectOfType<ShareScreen>().Randomize());
				break;
			case InteractScriptThing.randomizeSharePic:
				// In online mode, this button's element stops letting the user continue in game
				// before the picture is randomized.
				if (GameObject.FindObjectOfType<OnlineModi>() != null){
					GetComponent<InteractableElement>().allowUserToContinueIngame = false;
					Debug.Log("Global dont allowUserToContinueIngame");
				}
				GameObject.FindObjectOfType<ShareScreen>().RandomizePic(GetComponent<MeshRenderer>().material);
				yield return new WaitForSeconds(0.25f);
				break;
			case InteractScriptThing.share:
				yield return StartCoroutine(GameObject.FindObjectOfType<ShareScreen>().DoShare());
				break;
			case InteractScriptThing.revenge:
				yield return StartCoroutine(GameObject.FindObjectOfType<ShareScreen>().Revenge());
				break;
			case InteractScriptThing.onlineRevenge:
				yield return StartCoroutine(GameObject.FindObjectOfType<ShareScreen>().OnlineRevenge());
				break;
			case InteractScriptThing.shareScreenToMenu:
				yield return StartCoroutine(GameObject.FindObjectOfType<ShareScreen>().BackToMenu());
				break;
			case InteractScriptThing.onlineNoRevengeBackToHub:
				yield return StartCoroutine(GameObject.FindObjectOfType<ShareScreen>().NoRevengeToHub());
				break;
			
			case InteractScriptThing.transferPhotos:
				// The sibling label shows progress as i/total: with 3 pictures it reads 0/3, 1/3,
				// 2/3, and afterwards the original text comes back.
				TextMesh buttonTextOfAndPics  = GetComponent<Transform>().parent.GetComponentInChildren<TextMesh>();
				string buttonTextBefore = buttonTextOfAndPics.text;
				int savedPicsOverall_Android =  PicFunctions.GetSavedPicturesCount();
				buttonTextOfAndPics.text = "0/"+savedPicsOverall_Android;
				saveTo = 1;
				for (int i = 0; i < savedPicsOverall_Android; ++i){
					buttonTextOfAndPics.text = i+"/"+savedPicsOverall_Android;
					byte[] picBytes = PicFunctions.GetGalleryPic(i);
					// Empty entries are skipped. LoadImage resizes the 2x2 placeholder to the
					// decoded picture.
					if (picBytes.Length>0){
						Texture2D pic = new Texture2D(2, 2, TextureFormat.RGB24, false);
						pic.LoadImage(picBytes);
						yield return null;
						GameObject go = new GameObject("SavePic");
						DontDestroyOnLoad(go);
						// Each save runs on its own temporary object that survives scene loads and
						// is destroyed 0.1 s after its save.
						PicFunctions savePics = go.AddComponent<PicFunctions>();
						yield return StartCoroutine(savePics.SavePic_Android(pic, PPS.MimicsTransferPhotosString+i,saveTo));
						Destroy(go, 0.1f);
					}
					yield return null;
				}
				buttonTextOfAndPics.text = buttonTextBefore;
				break;
			case InteractScriptThing.deleteIngamePhotos:
				// Shows the loading overlay and blocks input while every non-empty stored picture
				// is deleted one per frame.
				od.ShowLoadingOverlay();
				InteractableElement.SetInteraction(deny:true);
				TextMesh buttonTextOfDelete  = GetComponent<Transform>().parent.GetComponentInChildren<TextMesh>();
				buttonTextBefore = buttonTextOfDelete.text;
				savedPicsOverall_Android = PicFunctions.GetSavedPicturesCount();
				buttonTextOfDelete.text = "0/"+savedPicsOverall_Android;
				for (int i = 0; i < savedPicsOverall_Android; ++i){
					buttonTextOfDelete.text = i+"/"+savedPicsOverall_Android;
					byte[] picBytes = PicFunctions.GetGalleryPic(i);
					
					if (picBytes.Length>0){
						picBytes = null;
						PicFunctions.DeletePic_Android(i);
					}
					yield return null;
				}
				// The saved-picture count is reset to -1, stored without the usual key prefix.
				PPS.SaveValueWithoutPrefix(PPS.IngameGalleryPicsSavedNr, -1);
				buttonTextOfDelete.text = buttonTextBefore;
				// With no pictures at all, it still waits 0.25 s before the overlay is dismissed.
				if (savedPicsOverall_Android < 1){
					yield return new WaitForSeconds(0.25f);
				}
				od.DismissLoadingOverlay();
				InteractableElement.SetInteraction(deny:false);
				// Re-runs OnEnable on every instance, so photo-count labels such as the transfer
				// button's show the new count.
				foreach(Interact_ScriptThing ist in GameObject.FindObjectsOfType<Interact_ScriptThing>()){
					ist.OnEnable();
				}
				break;

			case InteractScriptThing.onlineModiBeta:
				// Once the user check reports ready, a stored device id is tried first and a
				// Facebook id second. With neither, a popup is shown and the action stops.
				yield return StartCoroutine(od.CheckExistingUser());
				if (od.ReadyToPlay()){
					Debug.Log("Clicked onlineModiBeta and 'ReadyToPlay'. LoadHub");
					InteractableElement.SetInteraction(deny:false);
					if (PPS.HasKey(PPS.DvId)){
						yield return StartCoroutine(od.GainDeviceAccess(true));
						if (!od.DeviceLoginAccessGained()){
							// On a failed login, the popup is awaited and the profile popup is
							// started, then input is denied. The yield break skips the
							// ActionFinished call at the end.
							yield return StartCoroutine(od.ShowLocalizedPopup(330, 331, 227));
							StartCoroutine(OpenUserProfilePopup(od));
							InteractableElement.SetInteraction(deny:true);
							yield break;
						}
					}
					else if(PPS.HasKey(PPS.FbId)){
						yield return StartCoroutine(od.GainFacebookAccess(true));
						if (!od.FacebookAccessGained()){
							yield return StartCoroutine(od.ShowLocalizedPopup(330, 331, 227));
							StartCoroutine(OpenUserProfilePopup(od));
							InteractableElement.SetInteraction(deny:true);
							yield break;
						}
					}
					else{
						yield return StartCoroutine(od.ShowLocalizedPopup(338, 339, 227));
						yield break;
					}
					// On success this object survives the load, moves 20 units up and loads scene
					// 9. It then waits three frames and for hub init before it shows the curtain,
					// restores input, refreshes the hub and destroys itself.
					DontDestroyOnLoad(gameObject);
					GameObject.FindGameObjectWithTag("OnlineTag").GetComponent<OnlineData>().SetGenericCurtainHor(true);
					GetComponent<Transform>().position += Vector3.up * 20f;
					yield return null;
					SceneManager.LoadScene(9);
					yield return new WaitForEndOfFrame();
					yield return new WaitForEndOfFrame();
					yield return new WaitForEndOfFrame();
					while (!OnlineHub.hubIsInited){
						yield return null;
					}
					yield return StartCoroutine(GameObject.FindGameObjectWithTag("OnlineTag").GetComponent<OnlineData>().ShowGenericCurtainHor(true));
					InteractableElement.EmptyRemoveExceptions();
					InteractableElement.SetInteraction(deny:false);
					hub = GameObject.FindObjectOfType<OnlineHub>();
					if (hub){
						hub.scrollableGames.GetComponent<ScrollableElement>().RemoveOutOfScreenStuff();
						hub.avatarButton.Calc();
					}
					Destroy(gameObject, 0.1f);
				}
				else{
					// Started without waiting, so ActionFinished runs while the popup is still
					// animating.
					StartCoroutine(OpenUserProfilePopup(od));
				}
				break;
			case InteractScriptThing.retryOnlineModiConnection:
				GameObject.FindObjectOfType<OnlineModi>().RetryOnlineConnection();
				// Hides the whole root after asking OnlineModi to retry.
				transform.root.gameObject.SetActive(false);;
				break;
			case InteractScriptThing.logout:
				od.Logout(true, true);
				break;
			
			case InteractScriptThing.startNewCoopGame:
				GameObject.FindObjectOfType<OnlineHub>().StartNewCoopGame();
				break;
			case InteractScriptThing.fromCoopBackToHub:
				GameObject.FindObjectOfType<OnlineHub>().FromCoopViewBackToHub();
				break;
			case InteractScriptThing.openOnlineProfile:
				// Opening samples the clip's first frame, then plays it forward. After that it
				// hides disableAfterwards, turns scrolling off and allows input.
				if (leftOrRightArrow == 1){ // open		
					leftOrRightArrow = -1;
					enableBeforehand.GetComponent<Animation>().Play("back_out");
					popupAnimation[playThisPopupClip.name].enabled = true;
					popupAnimation[playThisPopupClip.name].weight = 1f;
					popupAnimation[playThisPopupClip.name].normalizedTime = 0f;
					popupAnimation[playThisPopupClip.name].speed = 1f;
					popupAnimation.Sample();
					popupAnimation.Play(playThisPopupClip.name);
					while (popupAnimation.isPlaying){
						yield return null;
					}
					disableAfterwards.SetActive(false);
					ScrollableElement se = GameObject.FindObjectOfType<ScrollableElement>();
					if (se != null){
						se.DisableScroll();
					}
					InteractableElement.SetInteraction(deny:false);
				}
				else{
					// Closing shows disableAfterwards first, then plays the clip backward from its
					// end, using speed -1 from normalizedTime 1. Afterwards input exceptions are
					// cleared and scrolling comes back.
					disableAfterwards.SetActive(true);
					enableBeforehand.GetComponent<Animation>().Play("back_in");
					leftOrRightArrow = 1;
					popupAnimation[playThisPopupClip.name].enabled = true;
					popupAnimation[playThisPopupClip.name].weight = 1f;
					popupAnimation[playThisPopupClip.name].normalizedTime = 1f;
					popupAnimation[playThisPopupClip.name].speed = -1f;
					popupAnimation.Sample();
					popupAnimation.Play(playThisPopupClip.name);
					while (popupAnimation.isPlaying){
						yield return null;
					}
					InteractableElement.EmptyRemoveExceptions();
					InteractableElement.SetInteraction(deny:false);
					ScrollableElement se = GameObject.FindObjectOfType<ScrollableElement>();
					if (se != null){
						se.EnableScroll();
						se.RemoveOutOfScreenStuff();
					}
				}
				break;
			case InteractScriptThing.openUrl:
				Application.OpenURL(urlToOpen);
				yield return new WaitForEndOfFrame();
				break;
			
			case InteractScriptThing.changePushNotif:
				// Uses the same on/off rule as OnEnable, then flips it: an on state turns push off
				// with entry 251, and an off state turns it on with entry 252.
				bool wasOn = true;
				int state = PPS.GetInt(PPS.PushState);
				if (state == 2 || state == -1){
					wasOn = false;
				}
				if (wasOn){ 
					inputWrong.SetActive(true);
					GetComponentInChildren<LocalizeThis>().ScriptLocalisation(251, replaceWith:-1);
					od.DenyPush();
				}
				else{
					inputWrong.SetActive(false);
					GetComponentInChildren<LocalizeThis>().ScriptLocalisation(252, replaceWith:-1);
                    od.AllowPush();
				}
				break;
			case InteractScriptThing.inviteFacebookFriends:
				od.InviteFacebookFriends();
				break;
			case InteractScriptThing.lookForFacebookFriends:
				// Logs the friend search before waiting for the Facebook friends check.
				OnlineData.LogSumAvg("FriendSearch", "enableFb");
				yield return StartCoroutine(od.CheckForFacebookFriends());
				break;
			case InteractScriptThing.retakeGlobalPic:
				Debug.Log("retakeGlobalPic");
				GameObject.FindObjectOfType<OnlineModi>().RetakePicture();
				break;
			case InteractScriptThing.dontRetakeGlobal:
				GameObject.FindObjectOfType<OnlineModi>().ContinueAfterMadePicture();
				break;
		}
		// Every case that does not end early waits one frame, then reports completion.
		yield return null;
		ActionFinished();
	}
	
	/// <summary>
	/// The gallery slot keeps the picture it shows, and leftOrRightArrow is overwritten with the
	/// given index.
	/// </summary>
	public void EnableMimicSwitch(PicClass pc, int currentPic){
		leftOrRightArrow = currentPic;
		mimicsGalleryPic = pc;
	}
	
	/// <summary>
	/// Marks the slot so menuChangeMimic skips it, and shows the placeholder texture.
	/// </summary>
	public void GalleryPicNotFound(){
		noGalleryPicAvailable = true;
		GetComponent<MeshRenderer>().material.mainTexture = galleryPicNotAvailable;
	}
	public void GalleryPicLoaded(){
		GetComponent<InteractableElement>().Enable();
	} 

	/// <summary>
	/// Clears the mimic cache so that the next menuChangeMimic tap looks up the pictures again.
	/// </summary>
	public void DeleteLoadedTextures(){
		newTexture = null;
		oldPic = null;
	}
	
	/// <summary>
	/// The root must have a MeshRenderer and an InteractableElement. Input is disabled at once. t
	/// grows by 4 * deltaTime per frame, so the fade takes about 0.25 s, which is 15 frames at 60
	/// fps.
	/// </summary>
	private IEnumerator FadeOutPauseButton(){
		Material m = transform.root.GetComponent<MeshRenderer>().material;
		transform.root.GetComponent<InteractableElement>().enabled = false;
		float t = 0f;
		Color c = m.color;
		while (t < 1f){
			t += Time.deltaTime * 4f;
			c.a = Mathf.Lerp(1f, 0f, t);
			m.color = c;
			yield return null;
		}
	}
	/// <summary>
	/// Same timing as the fade-out. Input comes back only after alpha has reached 1.
	/// </summary>
	private IEnumerator FadeInPauseButton(){
		Material m = transform.root.GetComponent<MeshRenderer>().material;
		float t = 0f;
		Color c = m.color;
		while (t < 1f){
			t += Time.deltaTime * 4f;
			c.a = Mathf.Lerp(0f, 1f, t);
			m.color = c;
			yield return null;
		}
		transform.root.GetComponent<InteractableElement>().enabled = true;
	}
	
	/// <summary>
	/// With reverse set, each activate flag is inverted for this call and restored afterwards, so
	/// the stored flags never change. Null references in an entry are skipped.
	/// </summary>
	private void SetTheseButtons (ButtonToEnableClass[] buttons, bool reverse = false){
		foreach(ButtonToEnableClass b in buttons){
			if (reverse){
				b.activate = !b.activate;
			}
			if (b.activate){
				if (b.interactionScript != null){
					b.interactionScript.Enable();
				}
				if (b.changeThisObject != null){
					b.changeThisObject.SetActive(true);
				}
			}
			else{
				if (b.interactionScript != null){
					b.interactionScript.Disable();
				}
				if (b.changeThisObject != null){
					b.changeThisObject.SetActive(false);
				}
			}
			if (reverse){
				b.activate = !b.activate;
			}
		}
	}
	
	/// <summary>
	/// Serializable so that entries can be edited in the inspector arrays above.
	/// </summary>
	[System.Serializable]
	public class ButtonToEnableClass {
		public InteractableElement	interactionScript;
		public GameObject 			changeThisObject;
		public bool					activate;
	}

	/// <summary>
	/// Destroys a previously opened popup, blocks input while the new popup's clip plays, then lets
	/// only the elements under the popup's root (inactive ones included) take input.
	/// </summary>
	IEnumerator OpenUserProfilePopup(OnlineData onlineData){
		if (openedRegPopup != null){
			Destroy(openedRegPopup);
		}
		Debug.Log("OpenUserProfilePopup");
		InteractableElement.SetInteraction(deny:true);
		openedRegPopup = Instantiate(userProfilePopupPrefab);
		if (!openedRegPopup.activeSelf){
			openedRegPopup.SetActive(true);
		}
		Animation a = openedRegPopup.GetComponent<Animation>();
		a.Play(playThisPopupClip.name);
		while (a.isPlaying){
			yield return null;
		}
		InteractableElement.SetInteraction(deny:false);
		InteractableElement[] loginButtons = openedRegPopup.transform.root.GetComponentsInChildren<InteractableElement>(true);
		InteractableElement.RemoveAllExcept(new List<InteractableElement>(loginButtons));
	}

	/// <summary>
	/// Waits for localisation first so that the suffix is added to the final text. The check below
	/// strips an earlier " (n)" only when it does not start at index 0. For example "Transfer (3)"
	/// becomes "Transfer" and then "Transfer (5)".
	/// </summary>
	private IEnumerator TransferPhotosText(){
		LocalizeThis lt = GetComponent<Transform>().parent.GetComponentInChildren<LocalizeThis>();
		while (!lt.IsLocalizedYet()){
			yield return null;
		}
		if (GetComponent<Transform>().parent.GetComponentInChildren<TextMesh>().text.IndexOf(" (") > 0){
			GetComponent<Transform>().parent.GetComponentInChildren<TextMesh>().text = GetComponent<Transform>().parent.GetComponentInChildren<TextMesh>().text.Substring(0, GetComponent<Transform>().parent.GetComponentInChildren<TextMesh>().text.IndexOf(" ("));
		}
		// A count of zero or less shows " (0)".
		if (PicFunctions.GetSavedPicturesCount() > 0){
			GetComponent<Transform>().parent.GetComponentInChildren<TextMesh>().text += " ("+PicFunctions.GetSavedPicturesCount()+")";
		}else{
			GetComponent<Transform>().parent.GetComponentInChildren<TextMesh>().text += " (0)";
		}
		if (!textAlreadyAdjustedForTransfer){
			textAlreadyAdjustedForTransfer = true;
			GetComponent<Transform>().parent.GetComponentInChildren<TextMesh>().fontSize -= 10;
		}
	}
}
