/*
 * Runs the client's server requests and the overlays shown around them, as part of the OnlineData
 * component. OnlineRequestCoroutine sends one request through OnlineHandler and polls its shared
 * state each frame, handling timeouts, token refresh and forced resets. The request coroutines
 * built on it first wait until OnlineHandler allows a new request. They then send a flat list of
 * alternating field names and values that begins with the JWT data. Afterwards they read the
 * reply's status code from the same shared state and end with CleanRequest. The coded curtain and
 * the loading overlay are each kept as a single instance in a field and placed just in front of
 * the main camera.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using System.Net;

public partial class OnlineData : MonoBehaviour
{
	#region FUNCTIONS_CODED_CURTAIN
	/// <summary>
	/// Handles the four combinations of an existing curtain and isOpen. A curtain is created only
	/// when none exists and isOpen is true, and removed only when one exists and isOpen is false;
	/// the other two cases just log. Unity reports activeCodedCurtain as null once the object is
	/// really destroyed, so a new curtain can be made only after the 0.1 s destroy delay has
	/// passed.
	/// </summary>
	public void SetGenericCurtainHor(bool isOpen)
	{
		if(activeCodedCurtain != null && isOpen)
		{
			Debug.Log("No two coded curtains allowed to be set!");
			return;
		}

		if(activeCodedCurtain != null && !isOpen)
		{
			// Samples the first child animation clip at its start (normalizedTime 0), so the
			// curtain shows that pose in its last frame before the delayed destroy.
			Animation animationInKids = activeCodedCurtain.GetComponentInChildren<Animation> ();
			animationInKids [animationInKids.clip.name].enabled = true;
			animationInKids [animationInKids.clip.name].weight = 1.0f;
			animationInKids [animationInKids.clip.name].normalizedTime = 0.0f;
			animationInKids [animationInKids.clip.name].speed = 1.0f;
			animationInKids.Sample ();
			Destroy (activeCodedCurtain, 0.1f);
		}

		if(activeCodedCurtain == null && isOpen)
		{
			activeCodedCurtain = Instantiate (genericCurtainVerticalPrefab);
			// DontDestroyOnLoad keeps the curtain across scene loads; RemoveAllNotNeededObjects
			// relies on this when it reloads scene 0 with the curtain still present.
			DontDestroyOnLoad (activeCodedCurtain);

			if(Camera.main != null)
			{
				// Parenting to the camera only to set a local offset, then unparenting, places the
				// curtain at nearClipPlane + nearest_third along the camera's forward axis while
				// leaving it free in world space afterwards.
				activeCodedCurtain.GetComponent<Transform> ().parent = Camera.main.GetComponent<Transform>();
				activeCodedCurtain.GetComponent<Transform> ().localPosition = Vector3.zero + (Vector3.forward * (Camera.main.nearClipPlane + nearest_third));
				activeCodedCurtain.GetComponent<Transform> ().parent = null;
			}

			Animation animationInKids = activeCodedCurtain.GetComponentInChildren<Animation> ();
			animationInKids [animationInKids.clip.name].enabled = true;
			animationInKids [animationInKids.clip.name].weight = 1.0f;
			// Sampling at normalizedTime 1 with speed -1 and then disabling the state freezes the
			// curtain at the clip's last frame instead of letting the clip play on.
			animationInKids [animationInKids.clip.name].normalizedTime = 1.0f;
			animationInKids [animationInKids.clip.name].speed = -1.0f;
			animationInKids.Sample ();

			animationInKids [animationInKids.clip.name].enabled = false;
			return;
		}

		if(activeCodedCurtain == null && !isOpen)
		{
			Debug.Log("No active curtains available to set closed!");
			return;
		}
	}
	#endregion

    #region FUNCTIONS_ONLINEREQUEST

    /**
     * Coroutines that access the server, are always to be handled as if nearly instantaneous, from the calling scripts perspective
     * as we feel it is the calling scripts job to wait until we can offer the data at a resonable point in time.
     */
    public IEnumerator OnlineRequestCoroutine(string phpToCall, int timeInMStoMaxWait, string[] fields)
    {
        // With no network reachability the coroutine ends at once without sending anything, and
        // callers then go on to read OnlineHandler's request state as it stands.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            yield break;
        }
        else
        {
            OnlineHandler.MakeRequest(ServerAdress + phpToCall, timeInMStoMaxWait, fields);

			// Polls the shared request once per frame until it reports finished. The state is read
			// before the frame yield and checked for timeout after it. TryAgainAfterTimeout either
			// reissues the request or marks it finished, and both paths let this loop go on.
			OnlineHandler.OnlineStateEnum currentState = OnlineHandler.OnlineStateEnum.downloading;
			while(currentState != OnlineHandler.OnlineStateEnum.finished)
			{
				currentState = OnlineHandler.ReturnOnlineRequestState ();
				yield return null;
				if(currentState == OnlineHandler.OnlineStateEnum.timeout)
				{
					yield return StartCoroutine (TryAgainAfterTimeout(ServerAdress + phpToCall, fields));
					Debug.Log ("Tried again after timeout: " + OnlineHandler.ReturnOnlineRequestState ());
				}
			}
			// A reply can set refreshJWT. The flag is cleared first, so RequestNewJWT setting it
			// again signals that the refresh itself failed. In that case a popup is shown and the
			// coroutine ends, skipping the status-code handling below.
			if(OnlineHandler.refreshJWT)
			{
				OnlineHandler.refreshJWT = false;
				yield return StartCoroutine (RequestNewJWT ());
				if (!OnlineHandler.refreshJWT) 
				{
					// fields holds alternating names and values, so the value after the postJWT
					// name is replaced with the fresh token. This writes into the caller's array
					// before the request is sent again with the same URL and timeout.
					int maxP = fields.Length;
					for (int c = 0; c < maxP; c++)
					{
						if (fields [c] == postJWT) {
							fields [c + 1] = JWT.JsonWebToken.GetAuth ();
							break;
						}
					}

					OnlineHandler.MakeRequest (ServerAdress + phpToCall, timeInMStoMaxWait, fields);
					currentState = OnlineHandler.OnlineStateEnum.downloading;
					while (currentState != OnlineHandler.OnlineStateEnum.finished) {
						currentState = OnlineHandler.ReturnOnlineRequestState ();
						yield return null;
						if (currentState == OnlineHandler.OnlineStateEnum.timeout) {
							yield return StartCoroutine (TryAgainAfterTimeout (ServerAdress + phpToCall, fields));
						}
					}
				}
                else
                {
                    yield return StartCoroutine(ShowLocalizedPopup(340, 341, 227, 0));
                    yield break;
                }
			}
            // ResetContent and NotModified both end the session: after the popup and three more
            // frames, ResetApplicationTo clears the scene objects and reloads scene 0. NotModified
            // also passes UpdateClientGoToStore as the popup's callback name.
            switch(OnlineHandler.ReturnOnlineRequestStatusCode())
            {
                case HttpStatusCode.ResetContent:
                    yield return StartCoroutine(ShowLocalizedPopup(346, 347, 227, 0));
                    yield return null;
                    yield return null;
                    yield return null;
                    ResetApplicationTo();
                    break;
                case HttpStatusCode.NotModified:
                    yield return StartCoroutine(ShowLocalizedPopup(368, 321, 227, 0, "UpdateClientGoToStore"));
                    yield return null;
                    yield return null;
                    yield return null;
                    ResetApplicationTo();
                    break;
            }

            // Only clears the local parameter; the caller keeps its own reference to the array.
            fields = null;
            Debug.Log ("Request took " + OnlineHandler.ReturnOnlineRequestTime () + " seconds");
			if(OnlineHandler.ReturnOnlineRequestSuccess())
			{
				Debug.Log ("OnlineRequestCoroutine::success.");

			}
			else
			{
				Debug.Log ("OnlineRequestCoroutine::fail.");

			}
        }
        yield break;
    }
	/// <summary>
	/// Goes through the list in order and shows one popup for each entry that needs one; state 0
	/// shows nothing. For state 1 it waits until currentRequest is null, which
	/// FriendRequestAcceptCB and FriendRequestDenyCB do after filing the request, so these popups
	/// appear one at a time. Both result lists are replaced on every call, so answers from an
	/// earlier call are dropped.
	/// </summary>
	IEnumerator ShowFriendRequestNews(List<UserProfile.FriendRequest> requests)
	{
		if (requests == null)
			yield break;

		if (requests.Count == 0)
			yield break;

		int requestCount = requests.Count;
		int requestNr = 0;

		acceptedFriends = new List<UserProfile.FriendRequest> ();
		deniedFriends = new List<UserProfile.FriendRequest> ();
		currentRequest = null;
		foreach (UserProfile.FriendRequest r in requests)
		{
			// requestNr counts every entry, including ones that show no popup, so the counter in
			// the title can skip numbers. For example, a pending entry at position 1 makes the
			// first requested popup read (2/3).
			requestNr++;
			switch (r.state)
			{
			case 0://PENDING
				break;
			case 1://REQUESTED
				while (currentRequest != null) {
					yield return null;
				}
				currentRequest = r;

					yield return StartCoroutine (ShowGenericDebugPopup ("Friend Request (" + requestNr + "/" + requestCount + ")", "Do you want to accept the friend request from " + r.id, "Yes", "No", "FriendRequestAcceptCB", "FriendRequestDenyCB"));
				yield return null;
				break;
			case 2://DENIED
			case 3://BLOCKED
				yield return StartCoroutine (ShowGenericDebugPopup ("Friend Request Denied", r.id + " denied your friend request. Maybe it's someone else?", "Continue", string.Empty, string.Empty, string.Empty));
				break;
			case 4://ACCEPTED
					yield return StartCoroutine (ShowGenericDebugPopup ("Friend Request Accepted", r.id + " accepted your friend request.", "Great.", string.Empty, string.Empty, string.Empty));
				
				break;
			}
		}
		yield break;
	}
	/// <summary>
	/// Sends the new state for the friendship with nick and stores the result in
	/// friendRequestSuccessfull, which GetFriendRequestOutcome returns. The flag is reset to false
	/// first. It stays false for justRemove and justPlay, for a reply stopped by
	/// CheckServerMessages, and for every status code but OK. It holds the result only once this
	/// coroutine has finished.
	/// </summary>
	public IEnumerator UpdateFriendRequestState(Interact_FriendRequest.RequestEnum requestUpdate, string nick, int state)
	{
		friendRequestSuccessfull = false;
		// Polls once a second until OnlineHandler allows a new request, since every request here
		// reads and cleans the same shared OnlineHandler request state.
		if (!OnlineHandler.NewRequestAllowed ()) {
			while (!OnlineHandler.NewRequestAllowed ()) {
				Debug.Log ("Update FriendRequest State:: no new REQUEST allowed " + Time.time);
				yield return new WaitForSeconds (1.0f);
			}
		}

		int requestUpdateState = -1;
		switch (requestUpdate)
		{
            case Interact_FriendRequest.RequestEnum.accept:
                requestUpdateState = (int)UserProfile.FriendRequestStateEnum.ACCEPTED;
                break;
            case Interact_FriendRequest.RequestEnum.deny:
                requestUpdateState = (int)UserProfile.FriendRequestStateEnum.DENIED;
                break;
            case Interact_FriendRequest.RequestEnum.block:
                requestUpdateState = (int)UserProfile.FriendRequestStateEnum.BLOCKED;
                break;
            // These two choices need no server call, so the coroutine ends before anything is
            // sent.
            case Interact_FriendRequest.RequestEnum.justRemove:
                yield break;
            case Interact_FriendRequest.RequestEnum.justPlay:
                yield break;
		}


		// After the JWT entries the payload is postFriendRequestIDs followed by nick, and
		// postFriendRequestStates followed by the state number as text.
		List<string> dataToSend = new List<string>();
		JWT.JsonWebToken.AddJWTData (ref dataToSend);
		dataToSend.Add (OnlineData.postFriendRequestIDs);
		dataToSend.Add (nick);
		dataToSend.Add (OnlineData.postFriendRequestStates);
		dataToSend.Add ("" + requestUpdateState);
		yield return StartCoroutine (OnlineRequestCoroutine (OnlineData.urlUpdateFriendship, standardTimeOut, dataToSend.ToArray()));

		// False means the reply carried the update-client key and CheckServerMessages has already
		// started its own popup. The request is then cleaned and no status code is handled.
		if(!CheckServerMessages(OnlineHandler.ReturnOnlineRequestReturn().Split(';')))
		{
			OnlineHandler.CleanRequest ();
			yield break;
		}
		switch (OnlineHandler.ReturnOnlineRequestStatusCode ()) 
		{
		case HttpStatusCode.MethodNotAllowed:
			break;
		case HttpStatusCode.OK:
			friendRequestSuccessfull = true;
			break;
		// This branch shows one of two popups, depending on whether the device currently has any
		// network reachability.
		case HttpStatusCode.Unused:
			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				yield return StartCoroutine(ShowLocalizedPopup(334, 335, 227, 0));
			}
			else
			{
				yield return StartCoroutine(ShowLocalizedPopup(336, 337, 227, 0));
			}
			break;
		}
		OnlineHandler.CleanRequest ();
	}

	public bool GetFriendRequestOutcome()
	{
		return friendRequestSuccessfull;
	}
		

	/// <summary>
	/// Runs when a request has timed out. It pings PingAdress and polls the ping state each frame;
	/// a result of none marks the request finished, so the caller's polling loop stops. Otherwise
	/// it retries with a longer timeout or gives up, based on timeoutRetry. TimeoutYes and
	/// TimeoutNo set that flag and are passed to the popup by name.
	/// </summary>
	IEnumerator TryAgainAfterTimeout(string url, string[] fields)
	{
		GameObject overlayLoading = GameObject.Find ("LoadingOverlay");
		if (overlayLoading) {
			overlayLoading.GetComponentInChildren<Animation> ().Play ("LoadingIdle");
		}

		OnlineHandler.OnlineStateEnum pingState = OnlineHandler.OnlineStateEnum.timeout;
		StartCoroutine(OnlineHandler.PingHost (PingAdress));
		yield return null;
		while (pingState == OnlineHandler.OnlineStateEnum.timeout) 
		{
			pingState = OnlineHandler.ReturnPingState ();
			yield return null;
		}
		if (pingState == OnlineHandler.OnlineStateEnum.none)//Network down
		{
			OnlineHandler.GetRequest().state = OnlineHandler.OnlineStateEnum.finished;
			yield break;
		}
        // timeoutRetry starts as true, so the request is retried unless the TimeoutNo callback
        // clears it.
        timeoutRetry = true;
        // Counts consecutive timeouts on the same URL. The first timeout on a URL sets the count
        // to 0, each further one adds 1, and a different URL starts over. For example, three
        // timeouts in a row on one URL give 0, 1 and 2. Only the third exceeds 1; it shows the
        // popup without yes/no callbacks, so timeoutRetry stays true.
        if (prevTimeoutRety != url)
        {
            prevTimeoutRety = url;
            prevTimeoutTries = 0;
        }
        else
        {
            prevTimeoutTries++;
        }
        if (prevTimeoutTries > 1)
        {
            yield return StartCoroutine(ShowLocalizedPopup(346, 347, 227, 0));
        }
        else
        {
            yield return StartCoroutine(ShowLocalizedPopup(336, 337, 274, 315, "TimeoutYes", "TimeoutNo"));
            yield return null;
            yield return new WaitForEndOfFrame();
        }


		if (timeoutRetry) {
			// Reissues the request with the same fields, using the timeout returned by
			// IncreaseCurrentTimeout(5000). It then waits two frames before the caller resumes
			// polling.
			OnlineHandler.RetryRequest(url, fields, OnlineHandler.IncreaseCurrentTimeout(5000));
			yield return null;
			yield return null;
		} else {
			// Marking the request finished ends the caller's polling loop without a retry.
			OnlineHandler.GetRequest ().state = OnlineHandler.OnlineStateEnum.finished;
		}
	yield break;
	}
	public void TimeoutYes()
	{
		timeoutRetry = true;
	}
	public void TimeoutNo()
	{
		timeoutRetry = false;
	}

	/// <summary>
	/// Both callbacks file the request held in currentRequest and then clear it, which lets
	/// ShowFriendRequestNews move on to the next requested popup.
	/// </summary>
	public void FriendRequestAcceptCB()
	{
		acceptedFriends.Add (currentRequest);
		currentRequest = null;
	}
	public void FriendRequestDenyCB()
	{
		deniedFriends.Add (currentRequest);
		currentRequest = null;
	}
	#endregion

    /**
	 * Reset application instance and return to running login stuff
	 */
	public void ResetApplicationTo()
	{
		StartCoroutine (RemoveAllNotNeededObjects ());
	}
	/// <summary>
	/// Takes the object list first, so objects created later, such as the new scene's content, are
	/// not destroyed. It destroys everything but three objects, loads scene 0 and then destroys the
	/// old camera. It waits for the curtain a second time before destroying the curtain as well.
	/// </summary>
	IEnumerator RemoveAllNotNeededObjects()
	{
		List<GameObject> all = new List<GameObject> (FindObjectsOfType (typeof(GameObject)) as GameObject[]);

		yield return StartCoroutine(ShowGenericCurtainHor(false));
        GameObject mainCam = Camera.main.gameObject;
		foreach (GameObject g in all) 
		{
			// This component's object must survive because this coroutine runs on it and would
			// stop if it were destroyed. The curtain and the old camera are destroyed later, in
			// their own steps.
			if (g != this.gameObject && g!= activeCodedCurtain && g != mainCam)
				Destroy (g);
		}
		SceneManager.LoadScene (0);
		Destroy (mainCam);
		yield return StartCoroutine(ShowGenericCurtainHor(true));
		Destroy (activeCodedCurtain);
	}

	/**
	 * Takes a server response and splits it into key-value pairs, to search for a simple error message given back
	 * 
	 * @param string array s containing key value pair s
	 * @return boolean if we are in normal request limits or not, statement will conain "server-message" so we can branch
	 * 
	 */
	public bool CheckServerMessages(string[] data)
	{
		// The reply is read as alternating keys and values, so only even indices are checked as
		// keys. Null or empty data counts as a normal reply and returns true.
		if (data == null || data.Length < 1)
			return true;

		int max = data.Length;
		List<string> msgs = new List<string> ();
		for (int c = 0; c < max; c+=2)
		{
			switch (data[c])
			{
			// Each distinct message text is kept once, so a message repeated within one reply is
			// shown only once.
			case UserProfile.serverMsgReturn:
				if (!msgs.Contains (data [c + 1]))
					msgs.Add (data [c + 1]);
				break;
			// A version value is stored only when it parses as an int; any other value is ignored.
			case UserProfile.serverMsgVersionReturn:
				int gotValidMsgNr = 0;
				if (int.TryParse (data [c + 1], out gotValidMsgNr))
				{
					PPS.SaveValueWithoutPrefix (PPS.serverMsgVersion, gotValidMsgNr);
				}
				break;
			// The update-client key stops the scan at once and returns false. Messages collected
			// so far are not shown. The popup gets ReturnToStartMenuCallback, which deletes the
			// user and loads scene 0.
			case UserProfile.updateClientReturnValue:
				StartCoroutine(ShowLocalizedPopup(368, 321, 227, 0, "ReturnToStartMenuCallback"));
				return false;
			}
		}

		if (msgs.Count > 0)
			StartCoroutine (DisplayServerMessages (msgs));

		return true;
	}
	/// <summary>
	/// Removes every server-message, version and update-client pair from a reply split into
	/// alternating keys and values. The value at c + 1 is removed before the key at c, so index c
	/// still points at the key. Stepping c back by 2 makes the next step check the same index
	/// again, which now holds the following pair. For example, [msgKey, text, a, b] becomes [a, b].
	/// </summary>
	public void RemoveServerMsg(ref List<string> data)
	{
		if (data == null || data.Count < 1)
			return;

		int max = data.Count;
		for (int c = 0; c < max; c += 2)
		{
			switch (data[c])
			{
			case UserProfile.serverMsgReturn:
			case UserProfile.serverMsgVersionReturn:
			case UserProfile.updateClientReturnValue:
				data.RemoveAt (c + 1);
				data.RemoveAt (c);
				c -= 2;
				max -= 2;
				break;
			}
		}
	}

	/// <summary>
	/// Starts one popup per message without waiting for it, yielding one frame between messages.
	/// Texts that are empty or five characters or shorter are skipped. Progress is kept in fields,
	/// so SkipToLatestServerMessage can change it while the loop runs.
	/// </summary>
	IEnumerator DisplayServerMessages(List<string> msgs)
	{
		maxServerMessageToDisplay = msgs.Count;
		currentServerMessageToDisplay = 0;
		currentServerMessageToDisplay = 0;
		while (currentServerMessageToDisplay < maxServerMessageToDisplay)
		{
			string titleWithNumber = loka.GetString (368u);
			string msgNoTitle = msgs[currentServerMessageToDisplay];
			if (msgNoTitle != string.Empty && msgNoTitle.Length > 5)
			{
			StartCoroutine (ShowGenericDebugPopup (titleWithNumber, msgNoTitle, 
				loka.GetString (227u), string.Empty, string.Empty, string.Empty));
			}
			yield return null;
			currentServerMessageToDisplay++;
		}
		yield break;
	}
	/// <summary>
	/// Sets the index to the last message. Because the loop adds 1 after each frame, calling this
	/// between steps makes the loop end on its next step.
	/// </summary>
	public void SkipToLatestServerMessage()
	{
		currentServerMessageToDisplay = maxServerMessageToDisplay - 1;
	}

	public void ReturnToStartMenuCallback()
	{
		user.DeleteExisting ();
		SceneManager.LoadScene (0);
	}


	#region FUNCTIONS_ADS
	private void SecurityAdCount(int cost1, int cost2, int dummy)
	{
		adCountSecurity += Mathf.CeilToInt(dummy / 2);
		adCountSecurity = Mathf.Clamp (adCountSecurity, 0, 100);
		adCountSecurity = Mathf.Clamp (cost1, 0, 100);
	}
	public int GetAdNumber()
	{
		return adCountSecurity;
	}
	#endregion

	#region FUNCTIONS_LOADINGOVERLAY
	/// <summary>
	/// Only one overlay may exist; a second call logs and returns. Unlike the curtain, the overlay
	/// stays parented to the main camera at nearClipPlane + nearest_second. It stays unparented
	/// when there is no main camera.
	/// </summary>
	public void ShowLoadingOverlay()
	{
		if (currentLoadingOverlay != null) 
		{
			Debug.Log("Loading Overlay already exists!");
			return;
		}
		currentLoadingOverlay = Instantiate (loadingOverlay);
		Transform tr = currentLoadingOverlay.GetComponent<Transform> ();

		if (Camera.main != null) 
		{
			tr.parent = Camera.main.GetComponent<Transform> ();
			tr.localPosition = Vector3.zero + (Vector3.forward * (Camera.main.nearClipPlane + nearest_second));
		}
		currentLoadingOverlay.SetActive (true);
		currentLoadingOverlay.GetComponentInChildren<Animation>().Play ("LoadingIn");
	}
	/// <summary>
	/// The destroy is delayed by the LoadingOut clip length plus 0.2 s, so the out animation can
	/// finish. currentLoadingOverlay still refers to the object until then, so ShowLoadingOverlay
	/// during that delay logs and creates nothing.
	/// </summary>
	public void DismissLoadingOverlay()
	{
		if (currentLoadingOverlay == null) 
		{
			Debug.Log("No Loading Overlay exists!");
			return;
		}
		Animation anim = currentLoadingOverlay.GetComponentInChildren<Animation>();
		if (anim != null) 
		{
			Destroy (currentLoadingOverlay, anim["LoadingOut"].length + 0.2f);
			anim.Play ("LoadingOut");
		}
	}
	#endregion

	#region FUNCTIONS_PREMIUM
	/// <summary>
	/// Waits until a main camera exists. If more than one object is tagged MainCamera, the curtain
	/// is left to the other scene and neither curtain call runs. Otherwise doCurtains wraps the
	/// popup's creation between an awaited ShowGenericCurtainHor(false) and a
	/// ShowGenericCurtainHor(true) that is started but not awaited.
	/// </summary>
	public IEnumerator ShowPremiumPopup(bool doCurtains = false)
	{
		premiumPopupActive = true;
		bool curtainHandledByOtherScene = false;
		while (Camera.main == null)
			yield return null;
		GameObject[] cams = GameObject.FindGameObjectsWithTag ("MainCamera");
		if (cams.Length > 1) 
		{
			curtainHandledByOtherScene = true;
		}
		else if(doCurtains)
		{
			yield return StartCoroutine (ShowGenericCurtainHor (false));
		}

		currentPremium = Instantiate (premiumPopup);

		DontDestroyOnLoad (currentPremium);
		Transform tr = currentPremium.GetComponent<Transform> ();
		// With two cameras the popup goes to the first if it has an OnlineHub component, otherwise
		// to the second. In every case it sits nearClipPlane + nearest_fourth in front of the
		// chosen camera.
		if (cams.Length > 1) 
		{
			if (cams [0].GetComponent<OnlineHub> ()) 
			{
				tr.parent = cams [0].GetComponent<Transform> ();
				tr.localPosition = Vector3.zero + (Vector3.forward * (cams [0].GetComponent<Camera> ().nearClipPlane + nearest_fourth));
			} 
			else 
			{
				tr.parent = cams [1].GetComponent<Transform> ();
				tr.localPosition = Vector3.zero + (Vector3.forward * (cams [1].GetComponent<Camera> ().nearClipPlane + nearest_fourth));
			}
		}
		else
		{
			tr.parent = cams [0].GetComponent<Transform> ();
			tr.localPosition = Vector3.zero + (Vector3.forward * (cams [0].GetComponent<Camera> ().nearClipPlane + nearest_fourth));
		}


        // When UseIngameCurtain is set, scenes other than build index 1 detach the popup and clear
        // the flag. Detached, localPosition is a world position, so the popup sits 4, 5.5 or 0.4
        // units along negative z. Index 1 keeps the camera placement and leaves the flag set.
        if(UseIngameCurtain)
        {
            if (SceneManager.GetActiveScene().buildIndex == 9)//intro
            {
                tr.parent = null;
                tr.localPosition = Vector3.zero - (Vector3.forward * 4.0f);
                UseIngameCurtain = false;
            }
            else if (SceneManager.GetActiveScene().buildIndex == 5)//finalPuzzle
            {
                tr.parent = null;
                tr.localPosition = Vector3.zero - (Vector3.forward * 5.5f);
                UseIngameCurtain = false;
            }
            else if (SceneManager.GetActiveScene().buildIndex == 1)//mainlobby
            {
                //do normal
            }
            else
            {
                tr.parent = null;
                tr.localPosition = Vector3.zero - (Vector3.forward * 0.4f);
                UseIngameCurtain = false;
            }
        }


		currentPremium.SetActive (true);
		// Limits interaction to the popup's own InteractableElements through RemoveAllExcept;
		// DismissPremiumPopup clears these exceptions again.
		List<InteractableElement> them = new List<InteractableElement> (currentPremium.GetComponentsInChildren<InteractableElement> ());
		InteractableElement.RemoveAllExcept (them);
		if(doCurtains && !curtainHandledByOtherScene)
			StartCoroutine (ShowGenericCurtainHor (true));
	}
	public void DismissPremiumPopup()
	{
		premiumPopupActive = false;
		InteractableElement.EmptyRemoveExceptions ();
		Destroy (currentPremium, 0.2f);
		InteractableElement.SetInteraction (false);
	}
	/// <summary>
	/// Iterator methods cannot take ref parameters, so the store controller is passed to
	/// UpdatePremium by value.
	/// </summary>
	public void Premium(ref UnityEngine.Purchasing.IStoreController storeC, UnityEngine.Purchasing.Product p)
	{
		StartCoroutine (UpdatePremium (storeC, p, 0));
	}

	/// <summary>
	/// Reports the purchase for the user's nick and confirms the pending store purchase only after
	/// an OK reply; any other outcome leaves it unconfirmed here. An Unauthorized reply on the
	/// first call (calls 0) refreshes the JWT and runs this coroutine again with calls 1. A second
	/// Unauthorized shows a popup, so there is at most one retry.
	/// </summary>
	IEnumerator UpdatePremium(UnityEngine.Purchasing.IStoreController storeC, UnityEngine.Purchasing.Product p, int calls = 0)
	{
		Debug.Log ("UPDATE R");
		if (!OnlineHandler.NewRequestAllowed ()) {
			while (!OnlineHandler.NewRequestAllowed ()) {
				Debug.Log ("UpdatePremium:: no new REQUEST allowed " + Time.time);
				yield return new WaitForSeconds (1.0f);
			}
		}

		List<string> dataToSend = new List<string>();
		JWT.JsonWebToken.AddJWTData (ref dataToSend);
		dataToSend.Add (OnlineData.postNickname);
		dataToSend.Add (user.GetNick ());
		yield return StartCoroutine (OnlineRequestCoroutine (OnlineData.urlPremium, 7000, dataToSend.ToArray()));

		if(!CheckServerMessages(OnlineHandler.ReturnOnlineRequestReturn().Split(';')))
		{
			OnlineHandler.CleanRequest ();
			yield break;
		}
		switch (OnlineHandler.ReturnOnlineRequestStatusCode ()) 
		{
			case HttpStatusCode.Unauthorized:
			if (calls == 0) 
			{
				// The nested call cleans its own request, so yield break skips the CleanRequest at
				// the end.
				OnlineHandler.CleanRequest ();
				yield return StartCoroutine (RequestNewJWT ());
				if (OnlineHandler.ReturnOnlineRequestSuccess ()) {
					yield return StartCoroutine (UpdatePremium (storeC, p, calls + 1));
					yield break;
				}
				// The server could not authentificate us
				yield return StartCoroutine(ShowGenericDebugPopup("Authentification Error",
					"Error: " + OnlineHandler.ReturnOnlineRequestReturn() + ". We could not authentificate you. We'll try again on AppRestart",
					"Ok.", string.Empty, string.Empty, string.Empty));
			}
			else
			{
				yield return StartCoroutine(ShowLocalizedPopup(340, 341, 227, 0));
			}
			break;
		case HttpStatusCode.MethodNotAllowed:
			yield return StartCoroutine(ShowLocalizedPopup(340, 341, 227, 0));
			break;
		case HttpStatusCode.NotAcceptable:
			yield return StartCoroutine(ShowLocalizedPopup(340, 341, 227, 0));
			break;
		case HttpStatusCode.OK:
			if (storeC != null) 
			{
				storeC.ConfirmPendingPurchase (p);
			}
			break;
		case HttpStatusCode.ResetContent:
				break;
		case HttpStatusCode.Unused:
			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				yield return StartCoroutine(ShowLocalizedPopup(334, 335, 227, 0));
			}
			else
			{
				yield return StartCoroutine(ShowLocalizedPopup(336, 337, 
					274, 315, "PingLonger", string.Empty));
			}
			break;
		default:
			yield return StartCoroutine(ShowLocalizedPopup(340, 341, 227, 0));
			break;
		}
		OnlineHandler.CleanRequest ();
		yield break;
	}
	public void BuyPremiumCallback()
	{
		StartCoroutine (ShowPremiumPopup (true));
	}
	#endregion

	#region REPORT_ABUSE
    /// <summary>
    /// Takes the first queued stranger entry, records it as guessed in guessedGlobalTriple and the
    /// user profile, and removes it from the queue. It then starts ReportAbuse with the entry's
    /// nick and UID. With nothing queued it only restores the paused game and interaction state,
    /// using the same steps ReportAbuse runs at its end.
    /// </summary>
    public void DoReportAbuse()
    {
        if (currentStrangerTriples == null || currentStrangerTriples.Count == 0)
        {
            FindObjectOfType<OnlineModi> ().HidePauseFromReport (false);
            InteractableElement.EmptyRemoveExceptions ();
            InteractableElement.SetInteraction (false);
			FindObjectOfType<OnlineModi> ().ContinueAfterReport ();
			Interact_ScriptThing.isPaused = false;
			DismissLoadingOverlay ();
            return;
        }
        // The nick and UID are read before RemoveAt(0) drops the entry from the queue.
        string gotUID = currentStrangerTriples[0].currentStrangerTripleUID;
        string gotUser = currentStrangerTriples[0].strangerNick;

        guessedGlobalTriple.Add(new GlobalGuessesTripleClass(false, 0, gotUID, currentStrangerTriples[0].usedArchive));
        user.UpdateGlobalGuessedTripleList(currentStrangerTriples[0].currentStrangerTripleNr);
        user.globalGameGuessedPics += 1;
        user.globalGameState = UserProfile.GlobalStateEnum.guessedSome;

        currentStrangerTriples.RemoveAt(0);
        StartCoroutine (ReportAbuse (gotUser, gotUID, 0));
    }

	/// <summary>
	/// Asks the server to remove the picture with globalUID. It does not check server messages and
	/// acts only on Unauthorized, which refreshes the JWT and retries once, the same way as
	/// UpdatePremium; every other status code is ignored.
	/// </summary>
	IEnumerator RemoveBrokenHotPic(string globalUID, int calls = 0)
	{
		if (!OnlineHandler.NewRequestAllowed ()) {
			while (!OnlineHandler.NewRequestAllowed ()) {
				yield return new WaitForSeconds (1.0f);
			}
		}

		List<string> dataToSend = new List<string>();
		JWT.JsonWebToken.AddJWTData (ref dataToSend);
		dataToSend.Add (OnlineData.postGlobalUID);
		dataToSend.Add (globalUID);
		yield return StartCoroutine (OnlineRequestCoroutine (OnlineData.urlRemoveBroken, standardTimeOut, dataToSend.ToArray()));

		switch (OnlineHandler.ReturnOnlineRequestStatusCode ()) 
		{
		case HttpStatusCode.Unauthorized:
			if (calls == 0) 
			{
				OnlineHandler.CleanRequest ();
				yield return StartCoroutine (RequestNewJWT ());
				if (OnlineHandler.ReturnOnlineRequestSuccess ()) 
				{
					yield return StartCoroutine (RemoveBrokenHotPic(globalUID, calls + 1));
					yield break;
				}
			}
			break;
		case HttpStatusCode.MethodNotAllowed:
			break;
		case HttpStatusCode.NotAcceptable:
			break;
		case HttpStatusCode.OK:
			break;
		case HttpStatusCode.ResetContent:
			break;
		case HttpStatusCode.Unused:
			break;
		default:
			break;
		}
		OnlineHandler.CleanRequest ();
	}

	/// <summary>
	/// Keeps the loading overlay up for the whole report. If the user may not report, it waits 5 s
	/// and restores the game without sending anything. Otherwise it waits a random time before
	/// sending: the float Random.Range gives 5 up to 6 plus HowOftenReported seconds, for example 5
	/// to 8 s when that returns 2.
	/// </summary>
	IEnumerator ReportAbuse(string reportUser, string globalUID, int calls = 0)
	{
		if (!OnlineHandler.NewRequestAllowed ()) {
			while (!OnlineHandler.NewRequestAllowed ()) {
				Debug.Log ("Report Abuse:: no new REQUEST allowed " + Time.time);
				yield return new WaitForSeconds (1.0f);
			}
		}

        ShowLoadingOverlay();

        if (!user.ReportAbuseAllowed())
        {
            yield return new WaitForSeconds(5.00f);
            FindObjectOfType<OnlineModi>().HidePauseFromReport(false);
            InteractableElement.EmptyRemoveExceptions();
            InteractableElement.SetInteraction(false);
			FindObjectOfType<OnlineModi> ().ContinueAfterReport ();
            Interact_ScriptThing.isPaused = false;
            DismissLoadingOverlay();

            yield break;
        }
        yield return new WaitForSeconds(UnityEngine.Random.Range(5.0f, 6.0f + user.HowOftenReported()));

		List<string> dataToSend = new List<string>();
		JWT.JsonWebToken.AddJWTData (ref dataToSend);

		dataToSend.Add (OnlineData.postReportUser);
		dataToSend.Add (reportUser);
		dataToSend.Add (OnlineData.postGlobalUID);
		dataToSend.Add (globalUID);
		yield return StartCoroutine (OnlineRequestCoroutine (OnlineData.urlReport, standardTimeOut, dataToSend.ToArray()));

		if(!CheckServerMessages(OnlineHandler.ReturnOnlineRequestReturn().Split(';')))
		{
			OnlineHandler.CleanRequest ();
			yield break;
		}
		// Unauthorized refreshes the JWT and retries once with calls 1, and that nested run does
		// the cleanup and game restore itself. Unused and the default case show popups, and the
		// remaining codes do nothing.
		switch (OnlineHandler.ReturnOnlineRequestStatusCode()) 
		{
			case HttpStatusCode.Unauthorized:
			if (calls == 0) 
			{
				OnlineHandler.CleanRequest ();
				yield return StartCoroutine (RequestNewJWT ());
				if (OnlineHandler.ReturnOnlineRequestSuccess ()) {
					yield return StartCoroutine (ReportAbuse (reportUser, globalUID, calls + 1));
					yield break;
				}
			}
			break;
		case HttpStatusCode.MethodNotAllowed:
			break;
		case HttpStatusCode.NotAcceptable:
			break;
		case HttpStatusCode.OK:
			break;
		case HttpStatusCode.ResetContent:
			break;
		case HttpStatusCode.Unused:
			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				yield return StartCoroutine(ShowLocalizedPopup(334, 335, 271, 0));
			}
			else
			{
				yield return StartCoroutine(ShowLocalizedPopup(336, 337,
					274, 315, "PingLonger", string.Empty));
			}
			break;
		default:
			yield return StartCoroutine(ShowLocalizedPopup(340, 341, 227, 0));
			break;
		}
		OnlineHandler.CleanRequest ();

        // Restores the game with the same steps as the early exit in DoReportAbuse, after the
        // request has been cleaned.
        DismissLoadingOverlay();

        FindObjectOfType<OnlineModi>().HidePauseFromReport(false);
        InteractableElement.EmptyRemoveExceptions();
        InteractableElement.SetInteraction(false);
		FindObjectOfType<OnlineModi> ().ContinueAfterReport ();
		Interact_ScriptThing.isPaused = false;
	}
	#endregion
}
