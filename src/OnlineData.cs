using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using Purchasing = UnityEngine.Purchasing;
using Advertisements = UnityEngine.Advertisements;
using SceneManager = UnityEngine.SceneManagement.SceneManager;
using GoogleMobileAds; // GoogleMobileAds.Api.AdRequest etc
using GoogleMobileAds.Api; // new
using System.Security.Cryptography.X509Certificates;
using Facebook.Unity;

public partial class OnlineData : MonoBehaviour {

	//core
	public const string urlCheckNickname = "CheckNickname.php";
	public const string urlVerifyNewFbId = "VerifyNewFBid.php";
	public const string urlRegisterUser = "RegisterUser.php";
	public const string urlGetUserDataByFb = "GetUserDataByFb.php";	
	public const string urlCheckUser = "CheckUser.php";
	//abuse:
	public const string urlCreateGlobalTriple = "CreateGlobal.php";
	public const string urlCreateAbuseGlobalTriple = "CreateAnotherGlobal.php";
	public const string urlGetGlobalTriple = "GetGlobalTriple.php";
	public const string urlUpdPush = "UpdatePush.php";
	public const string urlTestPush = "TestPush.php";
	public const string urlUpdFbFriends = "UpdateFacebookFriendsNew.php";
	public const string urlRelogin = "Relogin.php";
	public const string urlRequestNewJWT = "JWTRefresh.php";
	public const string urlGetGlobalState = "GetGlobalState.php";
	public const string urlVerifyGlobalState = "VerifyGlobalState.php";
	public const string urlUpdateGlobalTripleState = "UpdateGlobalState.php";
	//coop multiplayer:
	public const string urlCreateNewCoopGame = "CreateCoopGame.php";
	public const string urlUpdateCoopGame = "UpdateCoop.php";
	public const string urlUpdateCoopFinished = "UpdateCoopGameFinished.php";
	public const string urlAskForRevenge = "AskForCoopRevenge.php";
	public const string urlCoopGameRevenge = "ResetCoopForRevenge.php";
	public const string urlDeleteCoop = "DeleteCoop.php";
	public const string urlGetCoopGame = "GetCoopGame.php";
	//others (not important)
	public const string urlPremium = "UpdateUserState.php";
	public const string urlReport = "Report.php";
	public const string urlRemoveBroken = "RemoveBroken.php";
	public const string urlRegisterFakeUser = "RegisterUser_Fake.php";
	public const string FakeUserPrefix = "F4KE-T3ST";
	//search & friendship
	public const string urlSearch = "SearchNick.php";
	public const string urlRequestFriendship = "RequestFriendship.php";
	public const string urlRequestCoopGameFriendship = "RequestCoopGameFriendship.php";
	public const string urlUpdateFriendship = "UpdateFriendship.php";
	public const string urlUpdateFacebookAccess = "UpdateFacebookAccess.php";
	//emotion
	public const string urlPostEmotion = "PostEmotion.php";

	public const int timeOutRegister = 7000;
	const int timeOutCreateGlobal = 7000;
	const int timeOutRegisterFake = 7000;
	const int standardTimeOut = 7000;
	const double ResumeTimeToRefresh = 20;

	public const bool actLikeNewUser = false;

	//secrets POST
	public const string postSecretRegister = "postSecretRegister";
	public const string postSecretCheckUser = "postSecretCheckUser";
	public const string postSecretCheckNick = "postSecretCheckNick";
	public const string postSecretVerifyFb = "postSecretVerifyFb";
	public const string postSecretUpdFbFriends = "postSecretUpdFbFriends";
	public const string postSecretRefreshJWT = "postSecretRefreshJWT";
	public const string postSecretUserDataByFbIdRelogin = "postSecretUserDataByFbIdRelogin";
	public const string postSecretUserDataByGgIdRelogin = "postSecretUserDataByGgIdRelogin";
	public const string postSecretCreateGlobal = "postSecretCreateGlobal";
	public const string postSecretUpdGlobalState = "postSecretUpdGlobalState";
	public const string postSecretCreateCoop = "postSecretCreateCoop";
	public const string postSecretUpdCoopRes = "postSecretUpdCoopRes";
	public const string postSecretUpdCoopPic = "postSecretUpdCoopPic";
	public const string postSecretUpdCoopGuess = "postSecretUpdCoopGuess";
	public const string postSecretGetGlobal = "postSecretGetGlobal";
	public const string postSecretUpdPush = "postSecretUpdPush";

	//Data POST
	public const string postNickname = "postNickname";
	public const string postUserLanguage = "postUserLanguage";
	public const string postFbId = "postFbId";
	public const string postFbToken = "postFbToken";
	public const string postUserVersion = "postUserVersion";
	public const string postUserDevice = "postUserDevice";
	public const string postUserMail = "m4Ga";
	public const string postUserPwd = "axLc8asK3f";
	public const string postUpdFbFriendIDS = "postUpdFbFriendIDS";
	public const string postTripleId = "postTripleId";
	public const string postGuessed = "postGuessed";
	public const string postCorrect = "postCorrect";
	public const string postArchive = "postArchive";
	public const string postDiff = "postDiff";
	public const string postCoopFriendNick = "postCoopFriendNick";
	public const string postPicBytes = "postPicBytes";
	public const string postCoopId = "postCoopId";
	public const string postCoopState = "FHSAZ73d";
	public const string postCoopOurNr = "postCoopOurNr";
	public const string postCoopFriendsNr = "ASF8s";
	public const string postUpdGlobalStateProgress = "f_3-F";
	public const string postGlobalUID = "postGlobalUID";
	public const string postPushToken = "postPushToken";
	public const string postDeviceType = "postDeviceType";
	public const string postJWT = "postJWT";
	public const string postGlobalTriplesWeWant = "postGlobalTriplesWeWant";
	public const string postFriendRequestIDs = "postFriendRequestIDs";
	public const string postFriendRequestStates = "postFriendRequestStates";
	public const string postClientVersion = "postClientVersion";
	public const string postClientServerMsgVersion = "postClientServerMsgVersion";
	public const string postReportUser = "postReportUser";
	public const string postGgId = "postGgId";
	public const string postGgToken = "postGgToken";
	public const string postDvId = "postFbId";
	public const string postEmotion = "postEmotion";
	public const string postEmotionGameType = "postEmotionGameType";

	//Secrets GET
	public const string secretRegisterUser = "secretRegisterUser";
	public const string secretRefreshJWT = "secretRefreshJWT";
	public const string secretCheckuser = "secretCheckuser";
	public const string secretCreateGlobal = "secretCreateGlobal";
	public const string secretUpdGlobalState = "secretUpdGlobalState";
	public const string secretCreateCoop = "secretCreateCoop";
	public const string secretUpdCoopSaw = "secretUpdCoopSaw";
	public const string secretUpdCoopPic = "secretUpdCoopPic";
	public const string secretUpdCoopGuess = "secretUpdCoopGuess";
	public const string secretCheckNick = "secretCheckNick";
	public const string secretVerifyFb = "secretVerifyFb";
	public const string secretUpdFbFriends = "secretUpdFbFriends";
	public const string secretDataByFbIdRelogin = "secretDataByFbIdRelogin";
	public const string secretDataByGgIdRelogin = "secretDataByGgIdRelogin";
	public const string secretGetGlobalTriple = "secretGetGlobalTriple";
	public const string secretUpdPush = "secretUpdPush";

	//Datenbankanswers | Brain_Security:
	public const string seperator = ";"; // String.Split does not accept Multi-char Strings (string of length>1), so char[]{';',';'}
	public const string seperatorNoVal = ";;"; //	 has to be adjusted on server side or all requests will fail!
	public const string returnSuccess = "r00";
	public const string returnWrongSecret = "r10";
	public const string returnUserNotFound = "r20";
	public const string returnLoginSuccess_SameDevice = "r30";
	public const string returnLoginSuccess_DiffDevice = "r40";
	public const string returnLoginFail_WrongFbId = "r50";
	public const string returnLoginFail_WrongFbIdMatch = "r60";
	public const string returnVerifyFBbIdFree = "r70";
	public const string returnNoFbFriendsUpdated = "r80";
	public const string returnNeededValueNotGiven = "r90";
	public const string returnTripleSavedInNewDB = "r100";
	public const string returnTripleDontExist = "r110";
	public const string returnTripleNotFound = "r120";
	public const string returnLoginSuccess_FbNotSetAndUsedYet = "r130";
	public const string returnNotImplementedYet = "r1000";

	//Data_Security:
	public const int JPEG_Encode_Quali = 60;
	public static string ServerAdress = "https://gameserver.example/";
	public static string PingAdress = "8.8.8.8";

	const float nearest_fourth = 3f;
	const float nearest_third = 2.5f;
	const float nearest_second = 2f;
	const float nearest_first = 0.5f;

	public GameObject genericPopupDebugPrefab;
	public GameObject aksForPushPopup;
	public GameObject genericCurtainVerticalPrefab;
	bool closeCurtainAfterLevelLoaded = false;
	bool abortPushAsk = false;
	bool androidPushNotifAdded = false;


	/// <summary>
	/// DEBUG CODE
	/// </summary>
	public bool testReachability;
	//test jwt: 0-off,1-getGuest,2-getRegistered
	[Tooltip("0-off,1-getGuest,2-getRegistered")]
	public int testJWT = 0;
	public const string DebugTestColor = "<color=magenta>";
	public const string DebugHttpColor = "<color=cyan>";
	public const string DebugServicePointColor = "<color=yellow>";
	public const string DebugSSLColor = "<color=orange>";
	public const string DebugHighlightColor = "<color=green>";
	public const string DebugIAPColor = "<color=brown>";
	public const string DebugColorEnd = "</color>";

	UserProfile user;
	bool userIsInitializing=false;
	bool appResumed = false;
	public bool inRegistrationProcess = false;
	Localisation loka;
	string createUser_DownloadedData;
	string getUser_DownloadedData;
	string getGlobalTriple_DownloadedData;
	GoogleMobileAds.Api.InterstitialAd admobInterstitial;
	bool adIsLoading = false;
	int adCycle = -1;
	int adCount1;
	int adCountSecurity;
	int adOccurences;
	int adNetworksToUse = 2;
	bool globalGameCheckFinished = false;
	bool globalGameYourTurn = false;
	bool globalGamePreviousOutcome = false;
	bool globalTurnChanged = false;
	bool nicknameAvailable = false;
	bool mailAvailable = false;
	bool loginSucceed = false;
	public static bool premiumPopupActive;
	bool onlineSocialAccessSet = false;
	bool facebookAccessGained = false;
	bool fbCallbackExecuted = false;
	bool fbFriendsPermission = false;

	public bool userAccountCreationResult = false;
	public bool coopGamesLoaded = false;
	bool fbFriendsCallbackCalled = false;

	bool deviceLoginCallbackSuccess = false;

	List<StrangerTripleClass> currentStrangerTriples;
	string guessedStrangerNick = string.Empty;
	Game.TripleClass triple2upload = null;

	public List<GlobalGuessesTripleClass> guessedGlobalTriple = null;
	List<string> fbLoginPermissionsWeWant = new List<string> { "public_profile", "user_friends" };
	byte[] encodedTexturetoByte;
	string convertedTextureBytes = null;
	bool FbLoginCallbackShouldCall_CheckUser = true;

	UploadState globalTripleUpload = UploadState.none;
	UploadState coopTripleUpload = UploadState.none;

	/// <summary>
	/// COOP FRIENDS PART STARTS
	/// </summary>
	public bool coopFriendsLoaded = false;

	bool startNewCoopGame = false;
	bool weCreatedThisCoopGame = false;
	int coopRevengeState = -1;
	int currentCoopRound = 1;
	string currentCoopFriendName = string.Empty;
	string currentCoopGameUid = string.Empty;
	int currentCoopEmotion = -1;

	string currentTripleNr = string.Empty;
	string currentCorrectPic = string.Empty;
	string currentUploadTimestamp = string.Empty;
	string currentGuessedPic = string.Empty;

	List<CoopTripleClass> bothCoopTriples = new List<CoopTripleClass>();

	int activePopups;
	int delayedPopupUniqueNr = -1;
	List<int> popupsDelayed = new List<int>();
	public static bool popupsIncoming = false;
	bool calledViaHubInit = false;

	bool newPushTokenReceived = true;

	public GameObject loadingOverlay;
	GameObject currentLoadingOverlay;
	public GameObject activeCodedCurtain;
	public GameObject premiumPopup;
	GameObject currentPremium;

	public TextAsset sslCertificateObj;

	string prevTimeoutRety = string.Empty;

	// Searching people by nick
	List<string> nicknameSearchHits = new List<string>();


	//friendship request
	bool friendshipRequestSuccessful = true;
	int coopFriendshipRequestSuccessful = -1;

	List<UserProfile.FriendRequest> acceptedFriends = null;
	List<UserProfile.FriendRequest> deniedFriends = null;
	UserProfile.FriendRequest currentRequest = null;
	bool friendRequestSuccessfull = false;

	int prevTimeoutTries = 0;
	int currentServerMessageToDisplay = 0;
	int maxServerMessageToDisplay = 0;

	public static bool UseIngameCurtain;
	public static bool UsePremiumCurtain;
	bool timeoutRetry = true;
	public bool freshAppStart = true;
	string globalGameStateWas = "none";

	public UserProfile GetUserScript() {
		return user;
	}

	public static int activeScene = 0;
	
	void Awake() {
		Application.runInBackground = false;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		if (sslCertificateObj == null || FindObjectsOfType<OnlineData>().Length > 1) {
			freshAppStart = true;
			foreach (OnlineData obj in FindObjectsOfType<OnlineData>()) {
				if (obj != this) {
					obj.DestroyItself();
				}
			}
		}
		DontDestroyOnLoad(gameObject);
		if (sslCertificateObj != null) {
			OnlineHandler.Init(sslCertificateObj.bytes);
		}
		if (!PPS.HasKeyPlain(PPS.AdPoints)) {
			adCount1 = 35;
			adCountSecurity = Mathf.CeilToInt(Mathf.Sqrt(adCount1 * adCount1));
		} else {
			adCount1 = PPS.GetIntWithoutPrefix(PPS.AdPoints);
			adCountSecurity = Mathf.CeilToInt(Mathf.Sqrt(adCount1 * adCount1));

		}
		if (adCount1 != adCountSecurity) {
			adCountSecurity = adCount1;
		}
		adOccurences = PPS.GetIntWithoutPrefix(PPS.AdOccurence);
		user = GetComponent<UserProfile>();
		premiumPopupActive = false;
		if (PPS.HasKeyPlain(PPS.NewVersionDelete)) {
			Version storedVersion, appVersion;
			if (Version.TryParse(PPS.GetStringWithOutPrefix(PPS.NewVersionDelete), out storedVersion) && Version.TryParse(Application.version, out appVersion))
			{
				if (storedVersion != appVersion) {
					//update
					PPS.DeleteKey(PPS.SecToken);
					PPS.SaveValueWithoutPrefix(PPS.NewVersionDelete, Application.version);
				}
			}
		} else {
			user.DeleteExisting();
			PPS.SaveValueWithoutPrefix(PPS.NewVersionDelete, Application.version);
		}

		user.InitUser(this);
		loka = GameObject.FindGameObjectWithTag("LocaObject").GetComponent<Localisation>();
	}

	void Start() {
		adCycle = PPS.GetIntWithoutPrefix(PPS.AdCycleNumber);
		SceneManager.sceneLoaded += OnSceneLoaded;
	}

	public void DestroyItself() {
		SceneManager.sceneLoaded -= OnSceneLoaded;
		Destroy (this.gameObject);
	}

	void OnSceneLoaded(UnityEngine.SceneManagement.Scene cur, UnityEngine.SceneManagement.LoadSceneMode loadMode) {

		if (this == null) {
			return;
		}
		activeScene = cur.buildIndex;
		Debug.Log("activeScene "+ activeScene);
		InteractableElement.EmptyRemoveExceptions();
		if (closeCurtainAfterLevelLoaded) {
			closeCurtainAfterLevelLoaded = false;
			Debug.Log("Curtain down after OnSceneLoaded");
			if (cur.buildIndex == 1) {
				StartCoroutine(CloseCurtainAfterLoadLevel_Delayed(0.05f));
			} else {
				StartCoroutine(CloseCurtainAfterLoadLevel_Delayed(0.5f));
			}
		}
		if (cur.buildIndex == 1 && FindObjectOfType<SplashScreen>() != null) {
			Debug.Log("From Splash!");
			Analytics.CustomEvent("GameStart", new Dictionary<string, object>{{"fromSplash",1}});
			if (PPS.GetInt(PPS.PushState) == 1) {
				StartCoroutine(CheckPushNotifSetup());
			}

			if (PPS.GetIntWithoutPrefix(PPS.TrackAppClosing) == 1) {
				Debug.Log("AppClose during background detected");
				PPS.SaveValueWithoutPrefix(PPS.TrackAppClosing, 0);
				Caching.CleanCache();
			}
			GetComponent<Purchy>().Init();
			LoadNextAd();
			return;
		} else if (cur.buildIndex == 1 || cur.buildIndex == 9) {
			RateAppStuff rate = GetComponent<RateAppStuff>();
			if (rate && rate.DoWeRateNow()) {
				Debug.Log("Do we rate now");
				if (adCount1 > 50 || adCountSecurity * 2 > 100 || adCount1 != adCountSecurity) {
					rate.SetToRateNextTime();
				} else {
					StartCoroutine(ShowRateApp (rate.rateAppScreen));
				}
			}
			if (cur.buildIndex == 1) {
				PPS.SaveValue(PPS.RevengeSceneOverwrite, -1); //-1: normal default, 1:default once random generated-can be repeated anyways, 2:restart occured. 3:load this triple!
			}
		}
		Debug.Log("On SceneLoaded ready");
	}

	IEnumerator ShowNativeBottomBar() {
		Screen.fullScreen = false;
		yield return new WaitForSeconds(2f);
		Screen.fullScreen = true;
	}

	public static void LogTripleEvent(bool online, uint tripleId, int correctPic, bool correct, int guessed) {
		Analytics.CustomEvent("GuessedTriple_"+tripleId+"_"+correctPic, new Dictionary<string, object>{{"online",online},{"guessed",""+guessed},{"correct",correct}});
	}

	public static void LogSumAvg(string eventName, string eventDataName) {
		Analytics.CustomEvent(eventName, new Dictionary<string, object>{ {eventDataName, 1} } );
	}

	/// <summary>
	/// AD STUFF
	/// </summary>

	public void AdCount(int cost) {
		adCount1 += cost;
		adCount1 = Mathf.Clamp(adCount1, 0, 100);
		cost = cost + cost;
		SecurityAdCount(adCount1, UnityEngine.Random.Range(0,100), cost);
	}

	void LoadNextAd() {
		Debug.Log("Load Next Ad, is loading: " + adIsLoading + ", cycleCount: " + adCycle);
		if (adIsLoading) {
			return;
		}
		adIsLoading = true;
		if (UserProfile.phpAdNetworkCount > 0 && UserProfile.phpAdNetworkCount < 4) {
			adCycle = (adCycle + 1) % UserProfile.phpAdNetworkCount;
		} else {
			adCycle = (adCycle + 1) % adNetworksToUse;
		}
		PPS.SaveValueWithoutPrefix(PPS.AdCycleNumber, adCycle);
		switch (adCycle) {
		case 0:
			if (Advertisements.Advertisement.isSupported) {
				if (!Advertisements.Advertisement.isInitialized) {
					InitializeUnityAds();
				} else {
					Debug.Log("UnityAd already initialized.");
				}
			} else {
				adIsLoading = false;
				// Tries the next network when there is another one.
				if ((UserProfile.phpAdNetworkCount > 0 && UserProfile.phpAdNetworkCount < 4 ? UserProfile.phpAdNetworkCount : adNetworksToUse) > 1) {
					LoadNextAd();
				}
			}
			break;
		case 1:
			LoadNewAdmobInterstitial();
			break;
		default:
			break;
		}
	}

	void InitializeUnityAds() {
		if (Advertisements.Advertisement.isSupported && !Advertisements.Advertisement.isInitialized) {
			bool testMode = false;
			string myGameId = "YOUR_UNITY_ADS_ANDROID_GAME_ID";
			#if UNITY_IOS
				myGameId = "YOUR_UNITY_ADS_IOS_GAME_ID";
			#endif
			Advertisements.Advertisement.Initialize (myGameId, testMode);
		}
	}

	bool ShowAd(bool shouldShowAd = false) {
		if (Purchy.GetValidationOnline()) {
			return false;
		}
		if(Application.internetReachability == NetworkReachability.NotReachable) {
			if (adCount1 >= 50 || adCountSecurity*2 >= 100 || adCount1 != adCountSecurity) {
				AdCount(-adCount1);
				StartCoroutine(ShowPremiumPopup(UsePremiumCurtain));
				adOccurences++;
				PPS.SaveValueWithoutPrefix(PPS.AdOccurence, adOccurences);
				return false;
			} else {
				return false;
			}
		}
		if (!adIsLoading) {
			LoadNextAd();
			return false;
		}
		if (shouldShowAd || adCount1 >= 50 || adCountSecurity*2 >= 100 || adCount1 != adCountSecurity) {
				if (!shouldShowAd) {
					AdCount(-50);
				}
				adOccurences++;
				PPS.SaveValueWithoutPrefix(PPS.AdOccurence, adOccurences);
				if (adOccurences == 3 || adOccurences == 16 || adOccurences == 50 || adOccurences == 200) {
					LogSumAvg("Ads", "regularIap");
					StartCoroutine(ShowPremiumPopup(UsePremiumCurtain));
				} else {
					switch (adCycle) {
					case 0:
						if (Advertisements.Advertisement.isSupported && Advertisements.Advertisement.isInitialized) {
							if (Advertisements.Advertisement.IsReady ()) {
								Advertisements.ShowOptions options = new Advertisements.ShowOptions {
									resultCallback = UnityAdsResultHandle
								};
								Advertisements.Advertisement.Show (string.Empty, options);
								LogSumAvg("Ads", "unity");
								return true;
							} else {
								adIsLoading = false;
								LoadNextAd();
								LogSumAvg("Ads", "iap_unity");
								StartCoroutine(ShowPremiumPopup(UsePremiumCurtain));
							}
						} else {
							adIsLoading = false;
							LoadNextAd();
							StartCoroutine(ShowPremiumPopup(UsePremiumCurtain));
						}
						break;
					case 1:
						if (admobInterstitial != null) {
							if (admobInterstitial.IsLoaded()) {
								SetAdMobHandler(true);
								LogSumAvg("Ads", "admob");
								admobInterstitial.Show();
								return true;
							} else {
								admobInterstitial.Destroy();
								adIsLoading = false;
								LoadNextAd();
								LogSumAvg("Ads", "iap_admob");
								StartCoroutine(ShowPremiumPopup(UsePremiumCurtain));
							}
						} else {
							adIsLoading = false;
							LoadNextAd();
							StartCoroutine(ShowPremiumPopup(UsePremiumCurtain));
						}
						break;
					case 2:
							adIsLoading = false;
							LoadNextAd();
							LogSumAvg("Ads", "iap_chartboost");
							StartCoroutine(ShowPremiumPopup(UsePremiumCurtain));
						break;
					}
				}
			return false;
		}
		return false;
	}

	void UnityAdsResultHandle(Advertisements.ShowResult result) {
		adIsLoading = false;
		switch (result) {
		case Advertisements.ShowResult.Finished:
			Debug.Log("The ad was successfully shown.");
			LoadNextAd();
			break;
		case Advertisements.ShowResult.Skipped:
			Debug.Log("The ad was skipped before reaching the end.");
			LoadNextAd();
			break;
		case Advertisements.ShowResult.Failed:
			Debug.LogWarning("The ad failed to be shown.");
			AdCount(50);
			LoadNextAd();
		break;
		}
	}

	public void TestPush() {
		Debug.Log("TestPush");
	}

	void LoadNewAdmobInterstitial() {
		if (admobInterstitial != null) {
			admobInterstitial.Destroy();
		}

		string adUnitId = "unexpected_platform";

		#if UNITY_EDITOR || UNITY_ANDROID
		adUnitId = "YOUR_ADMOB_ANDROID_INTERSTITIAL_ID";
		#elif UNITY_IOS
			adUnitId = "YOUR_ADMOB_IOS_INTERSTITIAL_ID";
		#endif

		admobInterstitial = new InterstitialAd(adUnitId);
		SetAdMobHandler(true);
		AdRequest request = new AdRequest.Builder().Build();
		admobInterstitial.LoadAd(request);
	}

	void SetAdMobHandler(bool active) {
		if (active) {
			admobInterstitial.OnAdLoaded += HandleOnAdLoaded;
			admobInterstitial.OnAdFailedToLoad += HandleOnAdFailedToLoad;
			admobInterstitial.OnAdClosed += HandleOnAdClosed;
			admobInterstitial.OnAdLeavingApplication += HandleOnAdLeavingApplication;
		} else {
			admobInterstitial.OnAdLoaded -= HandleOnAdLoaded;
			admobInterstitial.OnAdFailedToLoad -= HandleOnAdFailedToLoad;
			admobInterstitial.OnAdClosed -= HandleOnAdClosed;
			admobInterstitial.OnAdLeavingApplication -= HandleOnAdLeavingApplication;
		}
	}

	public void AdMobDummyShown() {
			SetAdMobHandler(false);
			adIsLoading = false;
			LoadNextAd();
	}

	public void HandleOnAdLoaded(object sender, EventArgs args) {
		Debug.Log("OnAdLoaded event received.");
		SetAdMobHandler(false);
	}

	public void HandleOnAdClosed(object sender, EventArgs args){
		Debug.Log("OnAdClosed event received.");
		SetAdMobHandler(false);
		adIsLoading = false;
		LoadNextAd();
	}

	public void HandleOnAdLeavingApplication(object sender, EventArgs args){
		Debug.Log("OnAdLeavingApplication event received.");
		SetAdMobHandler(false);
	}

	public void HandleOnAdFailedToLoad(object sender, AdFailedToLoadEventArgs args){
		Debug.Log("Interstitial Failed to load: " + args.Message);
		SetAdMobHandler(false);
		adIsLoading = false;
		AdCount(50);
		LoadNextAd();
	}

	void TestPopups() {
	}
		
	void OnApplicationPause(bool pause) {
		Debug.Log("OnApplicationPause start");
		if (pause) {
			appResumed = true;
			OnlineHandler.refreshJWT = false;
			int triggerBackTime = (int)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1)).TotalSeconds;
			PPS.SaveValueWithoutPrefix(PPS.AppPausedTime, triggerBackTime );
			PPS.SaveValueWithoutPrefix(PPS.TrackAppClosing, 1);
		} else {
			if (appResumed == false) {
				Debug.Log("App started. Not resumed!");
				return;
			}
			PPS.SaveValueWithoutPrefix(PPS.TrackAppClosing, 0);
			switch (UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex) {
			case 1:
			case 9:
				if (FindObjectOfType<OnlineHub>()) {
					StartCoroutine(FindObjectOfType<OnlineHub>().RefreshViaPush());
				}
				break;
			}
		}
		Debug.Log("OnApplicationPause end");
	}
        
	IEnumerator RefreshUser(bool freshAppStart) {
		if (user.DoesUserExist() == false) {
			yield break;
		}
		yield return StartCoroutine(user.CheckUserOnline(this, 0, freshAppStart));
		userIsInitializing = false;
		appResumed = false;
	}

	/// <summary>
	/// Registration and related features
	/// </summary>

	public IEnumerator CheckExistingUser() {
		yield return StartCoroutine(RefreshUser(true));
	}

	public bool ReadyToPlay() {
		return user.IsUserVerified();
	}

	public IEnumerator UpdateUserByHub() {
		#if UNITY_EDITOR || !NETFX_CORE
		yield return StartCoroutine(user.CheckUserOnline(this, 0, freshAppStart));
		freshAppStart = false;
		if (fbFriendsPermission == true) {
			int elapsedSeconds = (int)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1)).TotalSeconds;
			if (elapsedSeconds < PPS.GetInt(PPS.LastSocialRefresh) + 90 && PPS.HasKey(PPS.LastSocialRefresh)) {
				//already 1min 30secs fbcall have been made
			} else {
				elapsedSeconds = (int)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1)).TotalSeconds;
				PPS.SaveValue(PPS.LastSocialRefresh, elapsedSeconds);
			}
			fbFriendsCallbackCalled = false;
			FB.API("/me/friends", HttpMethod.GET, FBFriendsCallback);
			float timeLeft = 5f;
			while (fbFriendsCallbackCalled == false && timeLeft > 0f) {
				timeLeft -= Time.deltaTime;
				yield return null;
			}
		} else {
			Debug.Log("No FB-Friends Permission");
		}
		#else
		yield return null;
		#endif
	}

	public bool DoWeHaveFbFriendsPermission() {
		return fbFriendsPermission;
	}

	public void SocialAccessSetOnline() {
		onlineSocialAccessSet = true;
	}

	public bool SocialAccessOnlineSet() {
		return onlineSocialAccessSet;
	}

	/*
	 * COOP GAMES
	 */

	public List<UserProfile.CoopGameFriend> GetCoopOverview() {
		coopGamesLoaded=true;
		return user.GetCoops();
	}

	public string[] GetSocialData(string nickname) {
		return user.FindSocialByNick(nickname);
	}

	public string GetOurSocialId() {
		return user.GetSocialUID();
	}
}
