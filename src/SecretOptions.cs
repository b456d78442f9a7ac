/*
 * Draws a hidden debug panel with Unity's immediate-mode GUI once a touch gesture unlocks it.
 * Update watches for the unlock gestures. OnGUI then draws a row of section tabs and passes a
 * starting y to one of the Show…Settings methods, which lay out full-width buttons from their
 * label array and act when one is pressed. Labels are rebuilt on every GUI pass from status fields
 * that ad, Facebook and Firebase callbacks and coroutines write, so their results show on the next
 * redraw. OnEnable restores the camera choice and rotation through PPS and starts the timer that
 * clears the tap counter.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;

using GoogleMobileAds.Api;
using Firebase;
using Firebase.Messaging;

public class SecretOptions : MonoBehaviour
{	
	const int ITEM_NR = 12;

	string[] currentSetting = new string[ITEM_NR];
	/// <summary>
	/// Each label array sets the row count of its section, and an entry's index is the case number
	/// in the matching Show method's switch, so the entries must keep their order.
	/// </summary>
	string[] adSettings = new string[]{"UnityAds ","AdMob ","Chartboost "};
	string[] webcamSettings = new string[]{"WebcamSize is ","Rotate Camera: ","Change Camera: "};
	string[] socialSettings = new string[]{"Delete All PlayerPrefs","FB Logout"};
	string[] pushSettings = new string[]{"deviceToken: ","enabledNotificationTypes: ","remoteNotificationCount: ","registrationError: ",
		"hexToken: ","Register For Notifications","Unregister from remote!"};
	/// <summary>
	/// Entry 4 is overwritten with progress text while DownloadAndDeleteAllPics runs, and it is
	/// restored when that coroutine ends.
	/// </summary>
	string[] otherSettings = new string[]{"Do ReEnact Global Pics in row = ","RecordVideo = ","Save every pic immediately local ",
		"Continous PlayGlobal ","Download all pics and delete from gallery","Show Debug Cam: ","Show Debug IAP"};

	void Awake()
	{
		showSecretOptions = false;
		deleteStatus = String.Empty;
		fbStatus = String.Empty;
		
		admobMessage = string.Empty;
		chartboostMessage = string.Empty;
		
		// This flag is set in the Inspector; when it is on, gallery saving is switched on through
		// PicFunctions at Awake.
		if(zkmOption_standardStoreInGallery)
			PicFunctions.SetSaveToGallery(1);
	}
	
	void OnEnable()
	{	
		secondSecretTapCount = 0;
		// Clears the tap counter every 5 seconds, so the 21 taps that unlock the panel must fall
		// between two resets; the schedule is fixed and is not started by the first tap.
		InvokeRepeating("ResetSecondSecret",5f,5f);
		
		if(PPS.HasKey(PPS.SecretOptions_OtherCam))
		{
			// A saved choice wins. Otherwise the loop keeps overwriting without breaking, so the
			// last front-facing device found is chosen and saved.
			currentCamera = PPS.GetString(PPS.SecretOptions_OtherCam);
		}
		else
		{
			var all = WebCamTexture.devices;
			var devices = String.Empty;
			for(int i=0; i<all.Length; i++)
			{
				if(all[i].isFrontFacing)
					currentCamera = all[i].name;
			}
			// If no device is front-facing, the name stays empty and the text "No cam found" is
			// stored instead.
			if(currentCamera == String.Empty)
				currentCamera = "No cam found";
			
			PPS.SaveValue(PPS.SecretOptions_OtherCam,currentCamera);
		}
		
		if(PPS.HasKeyPlain(PPS.SecretOptions_CamRotation))
		{
			// Rotation is kept in quarter turns, 0 to 3; -1 means the camera's own angle is used.
			cameraExtraRotation = PPS.GetIntWithoutPrefix(PPS.SecretOptions_CamRotation);
		}
		else
		{
			// When no rotation has been saved yet, -1 is stored so the key exists from now on.
			cameraExtraRotation = -1;
			PPS.SaveValueWithoutPrefix(PPS.SecretOptions_CamRotation,cameraExtraRotation);
		}
	}
	
	void OnDisable()
	{
		// Stops the repeating ResetSecondSecret call started in OnEnable; enabling the component
		// again starts a fresh one.
		CancelInvoke();
	}
	
	void ResetSecondSecret()
	{
		secondSecretTapCount = 0;
	}
	
	int showOptionsType;
	GoogleMobileAds.Api.InterstitialAd interstitial;
	bool showSecretOptions;
	float showTimer;
	public bool zkmOption_standardStoreInGallery;
	bool changingSettings;
	int secondSecretTapCount;

	/// <summary>
	/// There are two ways to open the panel: three or more fingers held until showTimer passes 8
	/// seconds, or more than 20 single-finger tap begins before ResetSecondSecret clears the count.
	/// showTimer resets only on frames with fewer than three touches and no new tap.
	/// </summary>
	void Update () 
	{
		if(!showSecretOptions)
		{
			if(Input.touchCount>=3)
			{
				showTimer += Time.deltaTime;
				if(showTimer>8f)
				{
					showSecretOptions = true;
					showTimer = 0f;
				}
			}
			else if(Input.touchCount>0 && Input.touches[0].phase==TouchPhase.Began)
			{
				secondSecretTapCount += 1;
				if(secondSecretTapCount>20)
				{
					secondSecretTapCount = 0;
					showSecretOptions = true;
				}
			}
			else
				showTimer = 0f;
		}
	}
	
	void OnGUI()
	{
		if(!showSecretOptions)
			return;
		
		// One button a section along the top, then the close button; the chosen section is drawn
		// below them.
		string[] sections = new string[]{"Ads","Webcam","Social","Push","Other"};
		// The five tabs plus Close share the width in sixths. On a 1080-pixel-wide screen each
		// gets 180 pixels and is drawn 175 wide from x = 10, 190, 370 and so on, with Close at
		// 910.
		int buttonWidth = Screen.width/(sections.Length+1);
		for(int i=0;i<sections.Length;i++)
		{
			if(GUI.Button(new Rect(10+buttonWidth*i,10,buttonWidth-5,40),sections[i]))
				showOptionsType = i;
		}
		if(GUI.Button(new Rect(10+buttonWidth*sections.Length,10,buttonWidth-5,40),"Close"))
			showSecretOptions = false;
		
		int startY = 60;
		// showOptionsType persists between frames, so the last chosen tab stays drawn; it starts
		// at 0, the Ads section.
		switch(showOptionsType)
		{
		case 0:
			ShowAdSettings(startY);
			break;
		case 1:
			ShowWebcamSettings(startY);
			break;
		case 2:
			ShowSocialSettings(startY);
			break;
		case 3:
			ShowPushSettings(startY);
			break;
		case 4:
			ShowOtherSettings(startY);
			break;
		}
	}
	
	string deleteStatus = string.Empty;
	void ShowAdSettings(int startY)
	{
		int itemNr = adSettings.Length;

		// Row height is the screen height divided by the row count, held between 20 and 40 pixels.
		// With three rows on a 1920-pixel screen, 640 clamps to 40, so the rows sit at startY,
		// startY+45 and startY+90.
		int boxHeight = Mathf.Clamp(Screen.height/itemNr,20,40);
		int boxHeightAndSpacer = boxHeight+5;
		
		string t = string.Empty;
		for(int i=0;i<itemNr;i++)
		{
			switch(i)
			{
			case 0: //UnityAds
				t = adSettings[i];
				if(GUI.Button(new Rect(10,startY+boxHeightAndSpacer*i,Screen.width, boxHeight),t))
				{
					// Shows a Unity Ads ad directly, with no load step here.
					UnityEngine.Advertisements.Advertisement.Show();
				}
				break;
			case 1: //AdMob
				t = adSettings[i] + admobMessage;
				if(GUI.Button(new Rect(10,startY+boxHeightAndSpacer*i,Screen.width, boxHeight),t))
				{
					// This label suffix is overwritten later by the AdMob callbacks below.
					admobMessage = "Requesting Interstitial";
					string adUnitId = string.Empty;
					adUnitId = "YOUR_ADMOB_INTERSTITIAL_UNIT_ID";
					
					// An existing interstitial that has not loaded is destroyed and replaced below by
					// a new one with the handlers attached.
					if(interstitial!=null)
					{
						// A loaded interstitial is shown and then, like a newly made one, sent a
						// fresh load request further down.
						if(!interstitial.IsLoaded())
						{
							interstitial.Destroy();
							interstitial = null;
						}
						else
						{
							interstitial.Show();
						}
					}
					if(interstitial==null)
					{
						// Handlers are attached only when the object is created, so a reused
						// loaded interstitial keeps its first set.
						interstitial = new GoogleMobileAds.Api.InterstitialAd(adUnitId);
						interstitial.OnAdLoaded += HandleOnAdLoaded;
						interstitial.OnAdFailedToLoad += HandleOnAdFailedToLoad;
						interstitial.OnAdClosed += HandleOnAdClosed;
						interstitial.OnAdLeavingApplication += HandleOnAdLeavingApplication;
					}
					
					AdRequest request = new AdRequest.Builder()
						.AddTestDevice("YOUR_TEST_DEVICE_ID_1")
							.AddTestDevice("YOUR_TEST_DEVICE_ID_2")
							.Build();
					
					// Loading is asynchronous: HandleOnAdLoaded shows the ad once it arrives, and
					// the other handlers report into admobMessage.
					interstitial.LoadAd(request);
				}
				break;
				
			case 2: //Chartboost
				t = adSettings[i] + chartboostMessage;
				if(GUI.Button(new Rect(10,startY+boxHeightAndSpacer*i,Screen.width, boxHeight),t))
				{
				}
				break;
			}
		}
	}
	
	#region AdCallbacks
	
	string admobMessage = string.Empty;
	string chartboostMessage = string.Empty;
	/// <summary>
	/// These callbacks write the status shown after "AdMob " in the Ads section; HandleOnAdLoaded
	/// also displays the ad.
	/// </summary>
	public void HandleOnAdLoaded(object sender, EventArgs args)
	{
		admobMessage = "OnAdLoaded event received.";
		interstitial.Show();
	}
	
	public void HandleOnAdClosed(object sender, EventArgs args)
	{
		admobMessage = "OnAdClosed event received.";
	}
	
	public void HandleOnAdLeavingApplication(object sender, EventArgs args)
	{
		admobMessage = "OnAdLeavingApplication event received.";
	}
	
	public void HandleOnAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
	{
		admobMessage = "Interstitial Failed to load: " + args.Message;
	}
	#endregion
	
	#region Push Settings
	
	string androidPushToken = "none yet";
	string androidPushMsg = "none yet";
	
	/// <summary>
	/// Hooked up by the Check Push Service button. The token fills both the shown label and
	/// pushToken, and a non-empty pushToken makes the Send Push To Us button appear.
	/// </summary>
	public void OnTokenReceived(object sender, Firebase.Messaging.TokenReceivedEventArgs token)
	{
		androidPushToken = token.Token;
		pushToken = token.Token;
		pushMessage = "received";
	}
	
	/// <summary>
	/// Each data pair is appended to androidPushMsg as key:value with no separator, after whatever
	/// text it already holds, including its initial "none yet"; the Push section's text area shows
	/// the result.
	/// </summary>
	public void OnMessageReceived(object sender, Firebase.Messaging.MessageReceivedEventArgs e)
	{
		UnityEngine.Debug.Log("Received Firebase PushMsg");
		var notification = e.Message.Data;
		List<string> val = new List<string>();
		foreach(var x in notification)
		{
			val.Add(x.Key);
			val.Add(x.Value);
			androidPushMsg = androidPushMsg+x.Key+":"+x.Value;
		}
	}
	
	#endregion
	
	string currentCamera = String.Empty;
	void ShowWebcamSettings(int startY)
	{
		int itemNr = webcamSettings.Length;
		
		int boxHeight = Mathf.Clamp(Screen.height/itemNr,20,40);
		int boxHeightAndSpacer = boxHeight+5;
		
		string t = string.Empty;
		for(int i=0;i<itemNr;i++)
		{
			switch(i)
			{
			case 0:
				// Each press steps the size by its current height: 144 goes to 480x360, 360 or 480
				// to 1280x720, 720 to 1280x960, and 960 back to 192x144. Any other height calls
				// Game.ResetWebcamSize.
				t = webcamSettings[i]+Game.webcamWidth+"x"+Game.webcamHeight;
				if(GUI.Button(new Rect(10,startY+boxHeightAndSpacer*i,Screen.width, boxHeight),t))
				{
					if(Game.webcamHeight==144)
					{
						Game.webcamWidth = 480;
						Game.webcamHeight = 360;
					}
					else if(Game.webcamHeight==360 || Game.webcamHeight==480)
					{
						Game.webcamWidth = 1280;
						Game.webcamHeight = 720;
					}
					else if(Game.webcamHeight==720)
					{
						Game.webcamWidth = 1280;
						Game.webcamHeight = 960;
					}
					else if(Game.webcamHeight==960)
					{
						Game.webcamWidth = 192;
						Game.webcamHeight = 144;
					}
					else
						Game.ResetWebcamSize();
				}
				break;
			case 1:
				t = webcamSettings[i]+cameraExtraRotation;
				if(GUI.Button(new Rect(10,startY+boxHeightAndSpacer*i,Screen.width, boxHeight),t))
				{
					// Steps through quarter turns: from the initial -1 it goes to 0, then 1, 2, 3
					// and back to 0, so pressing never returns to -1. Each step is saved at once.
					cameraExtraRotation += 1;
					cameraExtraRotation = cameraExtraRotation % 4;
					PPS.SaveValueWithoutPrefix(PPS.SecretOptions_CamRotation,cameraExtraRotation);
				}
				break;
			case 2:
				t = webcamSettings[i]+currentCamera;
				
				if(GUI.Button(new Rect(10,startY+boxHeightAndSpacer*i,Screen.width, boxHeight),t))
				{				
					// Takes the first device whose name differs from the current one, so with two
					// cameras each press swaps them; with one camera whose name matches, nothing
					// changes.
					var all = WebCamTexture.devices;
					var devices = String.Empty;
					for(int deviceNr=0; deviceNr<all.Length; deviceNr++)
					{
						if(all[deviceNr].name != currentCamera)
						{
							currentCamera = all[deviceNr].name;
							break;
						}
					}
					if(currentCamera == String.Empty)
						currentCamera = "No cam found";
					
					// Saved with the prefixed setter, under the same key that OnEnable reads back
					// with PPS.GetString.
					PPS.SaveValue(PPS.SecretOptions_OtherCam,currentCamera);
				}
				break;
			}
		}
	}
	
	void ShowSocialSettings(int startY)
	{
		int itemNr = socialSettings.Length;
		
		int boxHeight = Mathf.Clamp(Screen.height/itemNr,20,40);
		int boxHeightAndSpacer = boxHeight+5;
		
		string t = string.Empty;
		
		for(int i=0;i<itemNr;i++)
		{
			
			switch(i)
			{
			case 0:
				t = socialSettings[i]+deleteStatus;
				if(GUI.Button(new Rect(10,startY+boxHeightAndSpacer*i,Screen.width, boxHeight),t))
				{
					// Clears stored data through PPS; the status suffix confirms the press, but
					// nothing is reloaded.
					PPS.DeleteAll();
					deleteStatus = "Deletion done";
				}
				break;
			case 1:
				t = socialSettings[i]+fbStatus;
				if(GUI.Button(new Rect(10,startY+boxHeightAndSpacer*i,Screen.width, boxHeight),t))
				{
					// If FB is not yet initialised, InitFB does the logout after init, and the
					// return skips drawing the rest of this section for this GUI pass.
					if(!FB.IsInitialized)
					{
						StartCoroutine(InitFB());
						return;
					}
					
					if(FB.IsLoggedIn)
					{
						FB.LogOut();
						fbStatus = "FB logged out";
					}
					else
						fbStatus = "FB user not logged in";
				}
				break;
			}
		}
	}
	
	/// <summary>
	/// Polls once a frame until FB.IsInitialized turns true, then does the same logout-or-report
	/// step as the button.
	/// </summary>
	IEnumerator InitFB()
	{
		fbStatus = "FB initialising...";
		FB.Init();
		
		while(!FB.IsInitialized)
			yield return null;
		
		if(FB.IsLoggedIn)
		{
			FB.LogOut();
			fbStatus = "FB logged out";
		}
		else
			fbStatus = "FB user not logged in";
	}
	
	string fbStatus = String.Empty;
	
	string pushMessage = "none";
	string hexToken = string.Empty;
	string pushToken = string.Empty;
	void ShowPushSettings(int startY)
	{
		int itemNr = pushSettings.Length;
		
		int boxHeight = Mathf.Clamp(Screen.height/itemNr,20,40);
		int boxHeightAndSpacer = boxHeight+5;
		
		// Rows here are placed by fixed index rather than a loop: the check button at row 1,
		// status labels at rows 2 to 4, token deletion at row 7 and the send button at row 8.
		if(GUI.Button(new Rect(10,startY+boxHeightAndSpacer*1,Screen.width, boxHeight),"Check Push Service"))
		{
			var dependencyStatus = Firebase.FirebaseApp.CheckDependencies();			
			// When Firebase dependencies are not available, FixDependenciesAsync runs first. The
			// handlers are attached only if the recheck in its continuation reports them
			// available; otherwise the text area shows the out-of-date message.
			if (dependencyStatus != Firebase.DependencyStatus.Available)
			{
				Firebase.FirebaseApp.FixDependenciesAsync().ContinueWith(task => {
					dependencyStatus = Firebase.FirebaseApp.CheckDependencies();					
					if (dependencyStatus == Firebase.DependencyStatus.Available)
					{
						FirebaseMessaging.TokenReceived += OnTokenReceived;
						FirebaseMessaging.MessageReceived += OnMessageReceived;
					}
					else
						androidPushMsg = "Google Play Services OutOfDate!";
				});
			}
			else
			{
				        FirebaseMessaging.TokenReceived += OnTokenReceived;
						FirebaseMessaging.MessageReceived += OnMessageReceived;
			}
			
		}
		
		GUI.Label(new Rect(10,startY+boxHeightAndSpacer*2,Screen.width, boxHeight),pushMessage);
		GUI.Label(new Rect(10,startY+boxHeightAndSpacer*3,Screen.width, boxHeight),androidPushToken);
		GUI.TextArea(new Rect(10,startY+boxHeightAndSpacer*4,Screen.width, boxHeight),androidPushMsg);

		if(GUI.Button(new Rect(0,startY+boxHeightAndSpacer*itemNr,Screen.width, boxHeight),"Delete User PushToken"))
		{
			// Removes the token key through both the prefixed and the plain delete, covering
			// either way it may have been stored.
			PPS.DeleteKey(PPS.PushToken);
			PPS.DeleteKeyPlain(PPS.PushToken);
		}
		
		if(pushToken!=String.Empty)
		{
			if(GUI.Button(new Rect(0,startY+boxHeightAndSpacer*(itemNr+1),Screen.width, boxHeight),"Send Push To Us"))
			{
				// Finds the object tagged OnlineTag and runs its OnlineData.SendTestPush coroutine
				// on this component.
				StartCoroutine(GameObject.FindGameObjectWithTag("OnlineTag").GetComponent<OnlineData>().SendTestPush(pushToken));
			}
		}
	}
	
	int cameraExtraRotation;
	
	void ShowOtherSettings(int startY)
	{
		int itemNr = otherSettings.Length;
		
		int boxHeight = Mathf.Clamp(Screen.height/itemNr,20,40);
		int boxHeightAndSpacer = boxHeight+5;
		
		string t = string.Empty;
		
		for(int i=0;i<itemNr;i++)
		{
			switch(i)
			{
			case 0:
				// Each toggle row shows the current value after its label and flips a static flag
				// when pressed.
				t = otherSettings[i]+OnlineModi.ReEnactGlobalPicsInRow;
				if(GUI.Button(new Rect(10,startY+boxHeightAndSpacer*i,Screen.width, boxHeight),t))
				{
					OnlineModi.ReEnactGlobalPicsInRow = !OnlineModi.ReEnactGlobalPicsInRow;
				}
				break;
				
			case 1:
				t = otherSettings[i]+Game.RecordVideo;
				if(GUI.Button(new Rect(10,startY+boxHeightAndSpacer*i,Screen.width, boxHeight),t))
				{
					Game.RecordVideo = !Game.RecordVideo;
				}
				break;
				
			case 2:
				t = otherSettings[i]+Game.SaveAllLocal;
				if(GUI.Button(new Rect(10,startY+boxHeightAndSpacer*i,Screen.width, boxHeight),t))
				{
					Game.SaveAllLocal = !Game.SaveAllLocal;
				}
				break;
			case 3:
				t = otherSettings[i]+OnlineModi.PlayGlobalContinous;
				if(GUI.Button(new Rect(10,startY+boxHeightAndSpacer*i,Screen.width, boxHeight),t))
				{
					OnlineModi.PlayGlobalContinous = !OnlineModi.PlayGlobalContinous;
				}
				break;
			case 4: //save and delete all pics in gallery
				t = otherSettings[i];
				if(GUI.Button(new Rect(10,startY+boxHeightAndSpacer*i,Screen.width, boxHeight),t))
				{
					// While a run is in progress the press is ignored and the rest of this section
					// is not drawn this pass; the coroutine sets the flag back when it finishes.
					if(!savingAndDeletingReady)
						return;
					savingAndDeletingReady = false;
					StartCoroutine(DownloadAndDeleteAllPics(i));
				}
				break;
			case 5:
				t = otherSettings[i]+Game.ShowVideoDebugText;
				if(GUI.Button(new Rect(10,startY+boxHeightAndSpacer*i,Screen.width, boxHeight),t))
				{
					Game.ShowVideoDebugText = !Game.ShowVideoDebugText;
				}
				break;
			case 6:
				t = otherSettings[i]+Purchy.showDebug;
				if(GUI.Button(new Rect(10,startY+boxHeightAndSpacer*i,Screen.width, boxHeight),t))
				{
					// Unlike the other rows, this calls ShowDebug on the scene's Purchy instance
					// instead of flipping the shown flag.
					FindObjectOfType<Purchy>().ShowDebug();
				}
				break;
			}
		}
	}
	
	bool savingAndDeletingReady = true;
	/// <summary>
	/// Makes two passes over the saved gallery. First each non-empty picture is decoded into a
	/// texture and handed to PicFunctions.SavePic_Android; then the count is read again and each
	/// non-empty picture is deleted. The row label is replaced with progress such as "saving 3/10",
	/// counting from 0, and restored at the end along with the ready flag.
	/// </summary>
	IEnumerator DownloadAndDeleteAllPics(int arrayNr)
	{
		int howManyPicsSavedOverall = PicFunctions.GetSavedPicturesCount();
		
		string wasInThisArray = otherSettings[arrayNr];
		otherSettings[arrayNr] = "saving 0/"+howManyPicsSavedOverall;
		
		int saveTo = 1;
		for(int i=0;i<howManyPicsSavedOverall;i++)
		{
			otherSettings[arrayNr] = "saving "+i+"/"+howManyPicsSavedOverall;
			byte[] bytes = PicFunctions.GetGalleryPic(i);
			if(bytes.Length>0)
			{
				// LoadImage replaces the 256x256 size with the image's own dimensions.
				Texture2D tex = new Texture2D(256,256);
				tex.LoadImage(bytes);
				
				yield return null;
				
				// A temporary object hosts a PicFunctions component to run the save coroutine.
				// DontDestroyOnLoad keeps it alive across a scene load mid-save, and it is
				// destroyed 0.1 seconds after the save finishes.
				GameObject instanceGo = new GameObject("SavePic");
				GameObject.DontDestroyOnLoad(instanceGo);
				
				PicFunctions instance = instanceGo.AddComponent<PicFunctions>();
				
				yield return StartCoroutine(instance.SavePic_Android(tex,PPS.MimicsTransferPhotosString+i, saveTo));
				
				Destroy(instanceGo,0.1f);
			}
			// Yielding on every item spreads the work over frames, so the GUI keeps redrawing the
			// progress label.
			yield return null;
		}
		otherSettings[arrayNr] = "now deleting";
		yield return null;
		
		howManyPicsSavedOverall = PicFunctions.GetSavedPicturesCount();
		otherSettings[arrayNr] = "deleting 0/"+howManyPicsSavedOverall;
		for(int i=0;i<howManyPicsSavedOverall;i++)
		{
			otherSettings[arrayNr] = "deleting "+i+"/"+howManyPicsSavedOverall;
			byte[] bytes = PicFunctions.GetGalleryPic(i);
			if(bytes.Length>0)
			{
				bytes = null;
				PicFunctions.DeletePic_Android(i);
			}
			yield return null;
		}
		
		// Once all deletions are done, the saved-count key is set to -1 with the plain setter.
		PPS.SaveValueWithoutPrefix(PPS.IngameGalleryPicsSavedNr,-1);
		
		otherSettings[arrayNr] = wasInThisArray;
		savingAndDeletingReady = true;
	}
	
	IEnumerator CheckTokenSent()
	{
		bool tokenSent = false;
		while(!tokenSent)
		{
			yield break;
		}
	}
}
