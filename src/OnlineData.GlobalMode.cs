/*
 * Runs the client side of a global picture-guessing mode and of logout. It loads other players'
 * picture triples from a server, uploads the player's own triple and their guesses, and asks the
 * server about the state of the player's own picture. Each request is a flat list of post keys,
 * each followed by its value, and is sent through OnlineRequestCoroutine. The reply is read back
 * from OnlineHandler as a semicolon-separated list of keys and values. The shared list
 * currentStrangerTriples holds the triples still to guess, and guesses take them from the front;
 * guessedGlobalTriple collects the guesses until UploadGlobalHotTriple or
 * UploadGlobalGuessedTripleResults sends them. Most coroutines wait while
 * OnlineHandler.NewRequestAllowed is false, retry once after an Unauthorized reply by fetching a
 * new JWT, and call OnlineHandler.CleanRequest when they finish.
 */
using System.Collections;
using System.Collections.Generic;
using System.Net;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Text;
using Facebook.Unity;

public partial class OnlineData : MonoBehaviour
{

	// **** get user from online profile id, log out with this button ****

	public void Logout(bool doFbLogout = true, bool doGoogleLogout = true)
	{
		// Some private informations to delete in all cases
		PPS.DeleteKey (PPS.FriendSocialPicPath + GetOurSocialId());

		// The friend lists are read through GetAllFriends, which takes them from user, so that
		// each friend's cached picture key can be deleted before user.DeleteExisting runs further
		// down.
		List<string[]> fbFriends, ggFriends; List<string> otherFriends;
		GetAllFriends(out fbFriends, out otherFriends, out ggFriends);


		foreach (string[] s in fbFriends)
		{
			// For Facebook entries the key suffix is element 1, so an entry with fewer than two
			// elements is skipped instead of throwing IndexOutOfRangeException.
			if (s.Length > 1)
			{
				PPS.DeleteKey(PPS.FriendSocialPicPath + s[1]);
			}
		}
		foreach (string[] s in ggFriends)
		{
			if (s.Length > 1)
			{
				PPS.DeleteKey (PPS.FriendSocialPicPath + s[1]);
			}
		}
		// Entries in the other friend list are plain strings, and each is used whole as the key
		// suffix.
		foreach(string s in otherFriends)
		{
			PPS.DeleteKey (PPS.FriendSocialPicPath + s);
		}

		user.DeleteExisting(); // delete profile
		if(doFbLogout)  
		{
		    // The stored token under PPS.SecToken is removed only when a Facebook logout is
		    // requested.
		    PPS.DeleteKey(PPS.SecToken); //delete this global id!!
		    // FB.LogOut is called only after the Facebook SDK reports that it is initialized.
		    if (FB.IsInitialized)
		        FB.LogOut();
		}
		// Scene 0 is loaded only when the active scene has build index 9; from any other scene the
		// caller stays where it is.
		if (SceneManager.GetActiveScene().buildIndex == 9) // Zuhuase
		    SceneManager.LoadScene(0);
	}


	// used to check, if any user still has work to do.

	public bool ItsOurGlobalTurn()
	{
		return globalGameYourTurn;
	}

	public bool OurGlobalTurnChanged()
	{
		return globalTurnChanged;
	}

	public bool GlobalTripleWasGuessedRight()
	{
		return globalGamePreviousOutcome;
	}

    public UploadState GetGlobalTripleUploadState()
    {
        return globalTripleUpload;
    }
    public UploadState GetCoopTripleUploadState()
    {
        return coopTripleUpload;
    }

    public int GetCoopRevengeState()
    {
        return coopRevengeState;
    }

    public void GlobalGameStarted()
	{
	}

    /// <summary>
    /// Returns 0 both when the list was never created and when every loaded triple has already been
    /// guessed.
    /// </summary>
    public int GetTripleCountWeHaveToGuess()
    {
        if (currentStrangerTriples == null)
            return 0;
        return currentStrangerTriples.Count;
    }

    /// <summary>
    /// Requests triples only when currentStrangerTriples is null or empty; if triples are still
    /// waiting, the coroutine ends without a request. The calls argument counts token refreshes,
    /// and only calls == 0 may fetch a new JWT and start again.
    /// </summary>
    public IEnumerator  LoadGlobalTriple (OnlineModi globalMode, int calls = 0) 
	{
		if (currentStrangerTriples == null)
		{
			// When no triple list exists yet, the guess list is also started fresh, so a first
			// load begins with no pending guesses.
			guessedGlobalTriple = new List<GlobalGuessesTripleClass>();
		}


		if (currentStrangerTriples == null || currentStrangerTriples.Count < 1)
		{
			const int triplesShouldBe = 3;


			int triplesWeNeed = triplesShouldBe;

			// By default 3 triples are asked for, and a positive UserProfile.phpGlobalTripleInRow
			// replaces that count. For example, 5 gives triplesWeNeed = 5, while 0 or a negative
			// value keeps 3.
			if (UserProfile.phpGlobalTripleInRow > 0)
			{
				triplesWeNeed = UserProfile.phpGlobalTripleInRow;
			}


            #region Data Collecting
            List<string> dataToSend = new List<string>();
            JWT.JsonWebToken.AddJWTData(ref dataToSend);
			string readUidFromFile = PPS.GetString(PPS.ourGlobalTripleUidPP); // used, to prevent duplicate images

			if(readUidFromFile != string.Empty && readUidFromFile != string.Empty)
			{
				// The key postGlobalUID and the stored UID of our own triple are added as two
				// neighbouring entries, the key/value layout every request list here uses.
				dataToSend.Add(postGlobalUID);
				dataToSend.Add(PPS.GetString (PPS.ourGlobalTripleUidPP));
			}

			dataToSend.Add (postGlobalTriplesWeWant);
			dataToSend.Add (triplesWeNeed.ToString());
			#endregion

			// The request coroutine is awaited, so the status and text read from OnlineHandler
			// below belong to this request.
			yield return StartCoroutine (OnlineRequestCoroutine (urlGetGlobalTriple, standardTimeOut, dataToSend.ToArray()) );


			/// Response Anker

			if (!CheckServerMessages(OnlineHandler.ReturnOnlineRequestReturn().Split (';')))
			{
				// When CheckServerMessages rejects the reply, nothing is parsed and
				// currentStrangerTriples keeps its null or empty value.
				OnlineHandler.CleanRequest();
				yield break;	
			}

			switch (OnlineHandler.ReturnOnlineRequestStatusCode ()) //Status Code 306 -> no php connection
			{
			case HttpStatusCode.Unauthorized: // local JWT invalid - try to get new one once!
				// On the first Unauthorized reply a new JWT is fetched and the load restarts with
				// calls + 1. A second Unauthorized reply, or a failed refresh, shows the popup and
				// calls ResetApplicationTo instead.
				if (calls == 0)
				{
					OnlineHandler.CleanRequest();
					yield return StartCoroutine(RequestNewJWT());

					if (OnlineHandler.ReturnOnlineRequestSuccess())
					{
						yield return StartCoroutine (LoadGlobalTriple (globalMode, calls+1));
						// The nested call cleans the request itself, so the outer call leaves here
						// and skips the CleanRequest at the end.
						yield break;
					}
					else
					{

						yield return StartCoroutine (ShowLocalizedPopup(340, 341, 227, 0, string.Empty,  string.Empty, string.Empty));
						ResetApplicationTo();
					}
				}
				else
				{
					yield return StartCoroutine (ShowLocalizedPopup(340, 341, 227, 0, string.Empty,  string.Empty, string.Empty));
					ResetApplicationTo();
				}
				break;

			case HttpStatusCode.OK: // we found some!


				string responseText = OnlineHandler.ReturnOnlineRequestReturn ();
                Debug.Log("LoadGlobalTriple: " + responseText);
                List<string> data = new List<string> (responseText.Split ( ';' ) );

				// RemoveServerMsg edits the token list in place through ref before the triples are
				// parsed from it.
				RemoveServerMsg (ref data);
				responseText = string.Empty;


				// Parsing still runs after this popup. With fewer than two tokens the extraction
				// finds no "oid" pair and leaves an empty list, so the empty-list popup below is
				// shown as well.
				if (data.Count < 2) //not enough pictures on data base found
					yield return StartCoroutine (ShowLocalizedPopup(348, 349, 350, 0, string.Empty,  string.Empty, ErrorCodes.GLOBALgetnotdata));



				// Replaces currentStrangerTriples with the triples parsed from the reply.
				ExtractGlobalTriplesToGuess (ref data, triplesWeNeed);

				// If the first triple came from the archive and the last did not, the list is
				// reversed so that a non-archive triple sits at index 0, where
				// GetGlobalStrangerTriple and PushGlobalGuessedTriple read it. For example, the
				// archive flags [true, true, false] become [false, true, true].
				if (currentStrangerTriples.Count <= 0)
					yield return StartCoroutine (ShowLocalizedPopup(348, 349, 350, 0, string.Empty,  string.Empty, ErrorCodes.GLOBALgetnopicdata));
				else if  (currentStrangerTriples[0].usedArchive == true 
				          && currentStrangerTriples[currentStrangerTriples.Count-1].usedArchive == false ) // danger to be archived! .. is that danger? mess with other indices
					currentStrangerTriples.Reverse();



				break;

			case HttpStatusCode.ExpectationFailed:
				// something went wrong - but we cant do anyhting therfore reset
				yield return StartCoroutine (ShowLocalizedPopup(340, 341, 227, 0, string.Empty,  string.Empty, ErrorCodes.GLOBALgetdberror));

				break;

			// Unused, like any status not listed here, goes straight to the cleanup below without
			// a popup.
			case HttpStatusCode.Unused:
				break;

			}


			OnlineHandler.CleanRequest ();


			yield break;

		}
	}

	/// <summary>
	/// Plays the "LoadingOut" animation on the loading overlay if one exists, shows a popup that
	/// depends on reachability, turns off interaction through
	/// InteractableElement.SetInteraction(false), and cleans the pending request.
	/// </summary>
	private void ShowConnectionLostPopup()
	{ 
		#region Not Connected

		// irgendwas ist mit der Verbindung schiefgelaufen griffige Info an User
		GameObject loadingScreen = GameObject.Find ("LoadingOverlay");
		// GameObject.Find returns null when no object has that name; the check then skips the
		// animation.
		if(loadingScreen)
		{
			loadingScreen.GetComponentInChildren<Animation> ().Play ("LoadingOut");
		}

		// Popup ids 334, 335 and 271 are used when Unity reports NetworkReachability.NotReachable,
		// and 336, 337 and 227 otherwise. Both pass the string "ResetDueNoInternet".
		if( Application.internetReachability == NetworkReachability.NotReachable)
		{
			StartCoroutine (ShowLocalizedPopup (334, 335, 271, 0, "ResetDueNoInternet", string.Empty, string.Empty));
		}
		else
		{
			StartCoroutine (ShowLocalizedPopup (336, 337, 227, 0, "ResetDueNoInternet", string.Empty, string.Empty));
		}
		InteractableElement.SetInteraction(false);
		OnlineHandler.CleanRequest ();
		#endregion
	}

	/// <summary>
	/// Its name matches the string that ShowConnectionLostPopup passes to ShowLocalizedPopup.
	/// </summary>
	public void ResetDueNoInternet()
	{
		ResetApplicationTo();
	}



	// fills the currentGlobalTriple List this class should SHOULD contain an array of triples - those are the one has to choose between when a game opens
	private void ExtractGlobalTriplesToGuess(ref List<string> data, int idCountShouldBe = 0)
	{
		// Strips the reply down to the first "oid" key and cuts it into one sublist per triple. A
		// sublist whose "u" value equals the current nickname is dropped, so the player's own
		// triples are not offered. Each remaining sublist goes to ExtractTriple.
		int count = data.Count;

		// The list is replaced before any early return, so a reply that cannot be parsed leaves an
		// empty list and not the old triples.
		currentStrangerTriples = new List<StrangerTripleClass>();
		#region Find First idStart Tag
		// Every token before the first "_id" is discarded. If there is none, the method returns
		// with the empty list.
		while (data != null && data.Count > 0 && data [0] != "_id") 
		{
			data.RemoveAt (0);
		}

		if (data == null || data.Count == 0)
			return;

		count = data.Count;
		#endregion


		bool idFound = false;

		// Every token up to the first "oid" is dropped as well. After that, data[0] is "oid", even
		// indices hold keys and odd indices hold values.
		while (idFound == false && data.Count > 0)
		{
			if (data [0] == "oid") {
				idFound = true;
			} else {
				data.RemoveAt (0);

			}
		}

		if (data == null || data.Count == 0)
			return;


		// A split of text that ends in ';' leaves an empty last token. For example, "a;b;" splits
		// into ["a","b",""], three entries, and removing the empty one restores whole pairs.
		if (data.Count % 2 != 0 && string.IsNullOrEmpty(data [data.Count - 1]) ){ // last element is " " Single space -> we remove it!
			data.RemoveAt (data.Count - 1);
		}

		count = data.Count;


		#region Devide all Entries into Sublists to handle them seperatly here

		List<List<string>> devidedData = new List<List<string>> ();


		bool startToCopy = false;
		// Only even indices are checked as keys. Trace for [oid,A,u,bob,oid,B,u,me] when our
		// nickname is me: index 0 opens the first sublist, which collects oid,A,u,bob. Index 4
		// opens a second one that collects oid,B. Index 6 removes that second sublist and stops
		// copying, so only the first triple is left.
		for (int x = 0; x < count; x++)
		{
			if(x%2 == 0)
			{
				if(data[x] == "oid")
				{
					devidedData.Add(new List<string>());
					startToCopy = true;
				}
				else if( data[x] == "u" && data[x+1] == UserProfile.GetCurrentNickname() && devidedData.Count > 0)
				{
                    // After the removal, copying stays off until the next "oid" key, so the rest
                    // of that triple's tokens are skipped.
                    devidedData.RemoveAt(devidedData.Count - 1);
					startToCopy = false;
				}
				
			}
			
			if(startToCopy == true)
			{
				// Because data[0] is always "oid" at this point, the first token opens a sublist
				// before any copying starts, so devidedData.Count - 1 is a valid index here.
				devidedData[devidedData.Count-1].Add(data[x]); 
			}
		}

		#endregion


		int devidedCount = devidedData.Count;
		Debug.Log( "Extracted " + devidedCount + " triples." );
		for (int x = 0; x <devidedCount; x++ )
		{
			ExtractTriple(devidedData[x]); 
		}


	}

	// creates a triple from that list and handles potential bugs
	private void ExtractTriple(List<string> data)
	{
		// The triple is added to currentStrangerTriples before parsing, and cs is its index. It
		// starts flagged as coming from the archive, and only an "s" key clears that flag. A
		// second "oid", "t", "c" or "p" key ends parsing of this sublist.
		bool usedArchive = true;

		int count = data.Count;

		currentStrangerTriples.Add(new StrangerTripleClass(usedArchive));
		int cs = currentStrangerTriples.Count - 1;
		for (int x = 0; x < count; x+=2 )
		{

			if(x >= count)
			{ // triple is broken
				return;
			}

			switch (data[x])
			{
			case "oid": // id of original triple in mongoDB
				// if we already have a valid id, the triple is ... not valid?
				if(currentStrangerTriples[cs].currentStrangerTripleUID != string.Empty)
				{
					return;
				}
				currentStrangerTriples[cs].currentStrangerTripleUID = data[x+1];
				break;
			case "u": // user who uploaded this triple
				currentStrangerTriples[cs].strangerNick = data[x+1];
				break;
			case "t": // index of triple in his order
				if(currentStrangerTriples[cs].currentStrangerTripleNr != -1)
				{
					return;
				}
				// -1 marks the triple number as not yet set. int.Parse throws FormatException if
				// the value is not a number.
				currentStrangerTriples[cs].currentStrangerTripleNr = int.Parse(data[x + 1]);
				break;
			case "c": // index of correct index
				if(currentStrangerTriples[cs].currentStrangerTripleCorrect != -1)
				{
					return;
				}
				currentStrangerTriples[cs].currentStrangerTripleCorrect = int.Parse(data[x + 1]);
				break;
			case "d": // time at which this triple was created
				break;
			case "i": // amount of already guessed over all
				break;
			case "e": // amount of already guessed right
				break;
			case "g": // difficulty how often it was guessed correctly per guesses
				break;
			case "p": // picture
				if(currentStrangerTriples[cs].otherPeoplesPic != null)
				{
					return;
				}
				// The 2x2 texture is a placeholder; Texture2D.LoadImage resizes it to the size of
				// the decoded image.
				currentStrangerTriples[cs].otherPeoplesPic = new Texture2D(2,2,TextureFormat.RGB24, false);
				// Base64 text may contain '+', which form decoding turns into a space. Putting it
				// back lets IsBase64String accept the text.
				data[x+1] =  data[x+1].Replace(' ', '+'); // corrects the texcture to be viable
				if(IsBase64String(data[x+1]))
				{
					currentStrangerTriples[cs].otherPeoplesPic.LoadImage ( ConvertStringToTextureBytes(data[x+1]));
				}
				else
				{
					Debug.Log( "<color=cyan>REGEX ERROR</color>" );
					// The server is asked to remove the picture by this triple's UID. The triple
					// was added last, so removing the last element drops exactly this triple.
					StartCoroutine( RemoveBrokenHotPic(currentStrangerTriples[cs].currentStrangerTripleUID, 0));
                    currentStrangerTriples.RemoveAt(currentStrangerTriples.Count - 1);
					return;
				}
				break;
			case "s": // set to 0 -> means not used archive
				// Only the presence of the "s" key counts; its value is not read.
				currentStrangerTriples[cs].usedArchive = false;
				break;
			case "h": // guess all property - which if set to 1 restricts ppl to only guess -> doesnt touch this class
				break;
			case "v": // isVerified filtered already
				break;
			default:
				break;
			}

		} // for post array
		// After a full pass, a triple that never got a picture is discarded, so every triple kept
		// this way has a texture.
		if(currentStrangerTriples[cs].otherPeoplesPic == null)
		{
			currentStrangerTriples.RemoveAt(cs);
		}

	}

	/// <summary>
	/// Returns the head of the queue, or null when there is none, without removing it;
	/// PushGlobalGuessedTriple removes it.
	/// </summary>
	public StrangerTripleClass GetGlobalStrangerTriple()
	{
		if (currentStrangerTriples != null && currentStrangerTriples.Count > 0)
		{
			return currentStrangerTriples[0];
		}

		return null;
	}


	public void UploadGlobalTriple(ref Game.TripleClass _triple2upload)
	{
		// The state is set before the coroutine starts, so anyone polling
		// GetGlobalTripleUploadState sees uploading at once.
		globalTripleUpload = UploadState.uploading;
        // The triple is kept in a field because the coroutine and its retry read triple2upload and
        // not an argument.
        triple2upload = _triple2upload;
		StartCoroutine (UploadGlobalTriple ());

        // StartCoroutine runs until the first yield inside EncodeTexture, so the triple list is
        // emptied while the upload is still pending. The OK reply then refills it.
        currentStrangerTriples = new List<StrangerTripleClass>();
    }

	/// <summary>
	/// On the first call the picture is resized, encoded and saved locally. A retry after a token
	/// refresh passes the finished base64 text in textureToString and skips all of that.
	/// </summary>
	IEnumerator UploadGlobalTriple(int calls = 0, string textureToString = "")
	{	
		if (calls == 0)
		{
			// Textures that are at least 512 wide are rescaled to 512 by PicFunctions.Rescale;
			// narrower ones are left as they are.
			TextureDimensionCheck (ref triple2upload.mimicedPic, 512);

			yield return StartCoroutine(EncodeTexture(triple2upload.mimicedPic, JPEG_Encode_Quali));

			if (OnlineHandler.NewRequestAllowed() == false)
			{
				// Polls once per second until OnlineHandler allows a new request.
				while(OnlineHandler.NewRequestAllowed() == false)
				{
					Debug.Log("UploadGlobalTriple:: no new REQUEST allowed " + Time.time);
					yield return new WaitForSeconds(1.0f);
				}
			} //while tihng

			textureToString = ConvertTextureBytesToString(ref encodedTexturetoByte);

			// The raw JPEG bytes are handed to the scene's OnlineModi before the next line clears
			// the shared buffer.
			FindObjectOfType<OnlineModi>().ByteTextureToSave(encodedTexturetoByte); //HotTriple replay 

			encodedTexturetoByte = null;

			#region Save Triple locally

			// The base64 picture, the triple's UID cast to int and its correct index are saved
			// through PPS.
			PPS.SaveValuePlain(PPS.GlobalPic, textureToString);
			PPS.SaveValue(PPS.GlobalTripleId, (int)triple2upload.uid);
			PPS.SaveValue(PPS.GlobalTripleCorrect, triple2upload.correctTexture);

			#endregion
		}



        #region Data Collection
        // package right number together -> give to server
        List<string> dataToSend = new List<string>();

		JWT.JsonWebToken.AddJWTData(ref dataToSend);
		dataToSend.Add (postCorrect);
		dataToSend.Add (triple2upload.correctTexture.ToString());



		// When user.DontUploadBecauseAbuse returns true, only the token data and the correct index
		// go to urlCreateAbuseGlobalTriple. Otherwise the full set, including the picture, goes to
		// urlCreateGlobalTriple.
		if (user.DontUploadBecauseAbuse() == true)
		{
			yield return StartCoroutine (OnlineRequestCoroutine (urlCreateAbuseGlobalTriple, timeOutCreateGlobal, dataToSend.ToArray()) );	
		}
		else
		{
			dataToSend.Add (postTripleId);
			dataToSend.Add ( triple2upload.uid.ToString() );
			dataToSend.Add (postDiff);
			dataToSend.Add ("100");
			dataToSend.Add (postPushToken);
			dataToSend.Add(user.GetPushToken());
			dataToSend.Add (postDeviceType);
			dataToSend.Add(user.GetPushDeviceType().ToString());
			dataToSend.Add (postUserLanguage);
			dataToSend.Add(Localisation.LanguageToInt().ToString());
            dataToSend.Add(postPicBytes);
            dataToSend.Add(textureToString);
            yield return StartCoroutine (OnlineRequestCoroutine (urlCreateGlobalTriple, timeOutCreateGlobal, dataToSend.ToArray()) );
		}
        #endregion

        #region Handling Response
        /// Response Anker

        if (!CheckServerMessages (OnlineHandler.ReturnOnlineRequestReturn().Split (';')))
		{
			globalTripleUpload = UploadState.failed;
			OnlineHandler.CleanRequest();
			yield break;	
		}


		switch (OnlineHandler.ReturnOnlineRequestStatusCode ())
		{
		case HttpStatusCode.Unauthorized: // local JWT invalid - try to get new one once!
			// Same single token refresh as in LoadGlobalTriple, but a failure only shows the popup
			// and sets the state to failed, without a reset.
			if (calls == 0)
			{
				OnlineHandler.CleanRequest();
				yield return StartCoroutine(RequestNewJWT());

				if (OnlineHandler.ReturnOnlineRequestSuccess())
				{
					// After a successful retry the outer call leaves at once, and the nested call
					// sets globalTripleUpload and cleans the request.
					yield return StartCoroutine (UploadGlobalTriple (calls+1, textureToString));
					yield break;
				}
				else
				{
					yield return StartCoroutine (ShowLocalizedPopup(340, 341, 227, 0, string.Empty,  string.Empty, string.Empty));
				}
			}
			else
			{
				yield return StartCoroutine (ShowLocalizedPopup(340, 341, 227, 0, string.Empty,  string.Empty, string.Empty));
			}
			globalTripleUpload = UploadState.failed;
			break;


        case HttpStatusCode.MethodNotAllowed: // we uploaded way to often within a certian time
			globalTripleUpload = UploadState.failed;
			yield return StartCoroutine (ShowLocalizedPopup(340, 341, 227, 0, string.Empty,  string.Empty, ErrorCodes.GLOBALdbError));

			break;


		case HttpStatusCode.ExpectationFailed:
			//expectation failer. i expectend allright
			yield return StartCoroutine (ShowLocalizedPopup(351, 352, 350, 0, string.Empty,  string.Empty, ErrorCodes.GLOBALpicnotset));
			globalTripleUpload = UploadState.failed;
			break;


		case HttpStatusCode.OK:

			string responseText = OnlineHandler.ReturnOnlineRequestReturn ();

			List<string> data = new List<string> (responseText.Split (';'));

			RemoveServerMsg (ref data);
			responseText = string.Empty;
			textureToString = string.Empty;
			encodedTexturetoByte = null;


			// With fewer than two tokens, every GameObject is destroyed after 0.5 seconds and the
			// scene with build index 9 is loaded.
			if (data.Count < 2) 
			{
				yield return StartCoroutine (ShowLocalizedPopup (348, 349, 350, 0, string.Empty, string.Empty, ErrorCodes.GLOBALnopicsdownload));
				List<GameObject> allObjects = new List<GameObject>(FindObjectsOfType<GameObject>());
				foreach (GameObject g in allObjects)
				{
					Destroy (g, 0.5f);
				}
				SceneManager.LoadScene (9);

				globalTripleUpload = UploadState.failed;

				OnlineHandler.CleanRequest();
				yield break;
			}
			// upload went well. no we get new data and interpret it!
			// either -> no new data or completly new data -> new triples.

			user.globalGameState = UserProfile.GlobalStateEnum.mimicUploaded;
			user.globalGameGuessedPics = 0;

			int count = data.Count;
			int x = 0;
			// Scans the even positions for the key "q". Its value is stored as our triple's UID,
			// which LoadGlobalTriple later sends as postGlobalUID, together with the current Unix
			// time in whole seconds. Setting x = count ends the loop after the first match.
			while (x < count)
			{
				if(data[x] == "q")
				{
					PPS.SaveValue(PPS.ourGlobalTripleUidPP, data[x+1]);
					int globalTime = (int) (System.DateTime.UtcNow - new System.DateTime(1970, 1, 1)).TotalSeconds;
					PPS.SaveValue(PPS.ourGlobalTripleUidPPTime, globalTime);
					x = count;
				}

				x+=2;
			}
			// The same reply also carries triples to guess, parsed exactly as in LoadGlobalTriple.
			ExtractGlobalTriplesToGuess (ref data, 0);

			if (currentStrangerTriples.Count <= 0)
			{
				yield return StartCoroutine (ShowLocalizedPopup(351, 352, 350, 0, string.Empty, string.Empty, ErrorCodes.GLOBALnopicsextract));
				globalTripleUpload = UploadState.failed;
			} 
			else if  (currentStrangerTriples[0].usedArchive == true && currentStrangerTriples[currentStrangerTriples.Count-1].usedArchive == false ) // danger to be archived! .. is that danger? mess with other indices
				currentStrangerTriples.Reverse();
			globalTripleUpload = UploadState.success;
			break;

		case HttpStatusCode.Unused:
		// For Unused and any status not listed, ShowConnectionLostPopup cleans the request itself,
		// and yield break skips the reset below.
		default:
			#region Not Connected
			{
				ShowConnectionLostPopup();
				yield break;
			}

			#endregion
		}
        #endregion
        // For each handled status the guess list is emptied, so guesses start over after an
        // upload.
        guessedGlobalTriple = new List<GlobalGuessesTripleClass>();
        OnlineHandler.CleanRequest();
    }

    // returns the global state of our picture

    public IEnumerator CheckGlobalTripleOurPicState(int calls = 0)
    {
        if (OnlineHandler.NewRequestAllowed() == false)
        {
            // Waits in one-second steps until a new request may be sent.
            while (OnlineHandler.NewRequestAllowed() == false)
            {
                Debug.Log("CheckGlobalTripleOurPicState:: no new REQUEST allowed " + Time.time);
                yield return new WaitForSeconds(1.0f);
            }
        }
        #region Data Collection
        List<string> dataToSend = new List<string>();
        JWT.JsonWebToken.AddJWTData(ref dataToSend);
        #endregion
        
        yield return StartCoroutine(OnlineRequestCoroutine(urlGetGlobalState, standardTimeOut, dataToSend.ToArray()));

        #region Handling Response
        if (OnlineHandler.ReturnOnlineRequestSuccess() == false)
        {
            switch (OnlineHandler.ReturnOnlineRequestStatusCode())
            {
                // After one successful token refresh the check runs again with calls + 1; the
                // outer call then cleans up as well.
                case HttpStatusCode.Unauthorized: // local JWT invalid - try to refresh server
                    if (calls == 0)
                    {
                        OnlineHandler.CleanRequest();
                        yield return StartCoroutine(RequestNewJWT());

                        if (OnlineHandler.ReturnOnlineRequestSuccess())
                        {
                            yield return StartCoroutine(CheckGlobalTripleOurPicState(calls + 1));
                        }
                    }
                    break;

                // MethodNotAllowed sets the latest result to -1.
                case HttpStatusCode.MethodNotAllowed: // we havent uploaded anything yet.
                    user.globalGameLatestResult = -1;

                    break;
            }
        }
        else
        {
            int responseValue = -1;
            string[] response = OnlineHandler.ReturnOnlineRequestReturn().Split(';');

            string responseText = string.Empty;

            // need to extract the targeted number
            for (int x = 0; x < response.Length; x++)
            {
                // The value must follow the key "z"; the x < response.Length - 1 check makes sure
                // a value token exists.
                if (response[x] == "z" && x < response.Length - 1)
                {
                    responseText = response[x + 1];
                    break;
                }
            }

            // A parsed value of 0 or more is stored, and a negative one becomes -1. For example,
            // "3" stores 3 and "-5" stores -1. A missing or non-numeric value leaves
            // globalGameLatestResult unchanged.
            if (int.TryParse(responseText, out responseValue))
            {
                if (responseValue > -1)
                {
                    user.globalGameLatestResult = responseValue;
                }
                else
                {
                    user.globalGameLatestResult = -1;
                }
            }
            else
            {
                Debug.Log("Response text could not be parsed to int. It was: " + OnlineHandler.ReturnOnlineRequestReturn());
            }
        }
        #endregion
        OnlineHandler.CleanRequest();
        yield break;
    }

	public IEnumerator SanityCheckForGlobalTriple(int calls = 0)
	{
		// The short delay spaces this request out from others started in the same frame.
		yield return new WaitForSeconds (0.3f); // spread out a little 
		if (OnlineHandler.NewRequestAllowed() == false)
		{
			while(OnlineHandler.NewRequestAllowed() == false)
			{
				Debug.Log("Sanity CheckForGlobalTriple:: no new REQUEST allowed " + Time.time);
				yield return new WaitForSeconds(1.0f);
			}
		}

		#region Data Collecting
		List<string> dataToSend = new List<string>();

		JWT.JsonWebToken.AddJWTData(ref dataToSend);
		#endregion


		yield return StartCoroutine (OnlineRequestCoroutine (urlVerifyGlobalState, standardTimeOut, dataToSend.ToArray()));

        #region Handling Response
        // The default result is 0 or 1, since the int form of Random.Range excludes its maximum.
        // It stays in use when the request fails or the reply has no value after "z" that can be
        // parsed; for example, "z;2" gives 2.
        int globalResult = UnityEngine.Random.Range(0, 2);

        if (OnlineHandler.ReturnOnlineRequestSuccess () == false)
		{
			switch (OnlineHandler.ReturnOnlineRequestStatusCode ())
			{
			case HttpStatusCode.Unauthorized: // local JWT invalid - try to refresh server
				if (calls == 0)
				{
					OnlineHandler.CleanRequest();
					yield return StartCoroutine(RequestNewJWT());

					if (OnlineHandler.ReturnOnlineRequestSuccess())
					{
						// After a successful refresh the nested call sets the game and notifies
						// the hub, so the outer call returns without doing it again.
						yield return StartCoroutine (SanityCheckForGlobalTriple (calls+1));						
						yield break;
					}
				}
				break;

			}


		}
		else
		{
			int responseValue = -1;
			string[] response = OnlineHandler.ReturnOnlineRequestReturn().Split (';');

			// need to extract the targeted number
			for (int x = 0; x < response.Length; x++)
			{
				if (response[x] == "z" && x <  response.Length-1 )
				{
					if(int.TryParse(response[x+1], out responseValue))
					{
						globalResult = responseValue;
					}

					break;
				}

			}

		}
        #endregion

        // Runs with either the server value or the random default, so user.SetGlobalGame is
        // reached on every path except a successful retry's outer call.
        user.SetGlobalGame(globalResult);

		// OnlineHub is notified only if one exists in the scene.
		if (FindObjectOfType<OnlineHub> ())
		{
			FindObjectOfType<OnlineHub> ().ChangeGlobalGameReady ();
		}
		OnlineHandler.CleanRequest();
	}

    // ********** Personal Guessing History ***************

    public void PushGlobalGuessedTriple(bool guessedCorrect, int guessedIndex)
    {
        if (guessedGlobalTriple == null)
        {
            guessedGlobalTriple = new List<GlobalGuessesTripleClass>();
        }

        // Records the guess for the triple at index 0, so currentStrangerTriples must not be empty
        // when this is called.
        guessedGlobalTriple.Add(new GlobalGuessesTripleClass(guessedCorrect, guessedIndex, currentStrangerTriples[0].currentStrangerTripleUID, currentStrangerTriples[0].usedArchive));
        user.UpdateGlobalGuessedTripleList(currentStrangerTriples[0].currentStrangerTripleNr);

        user.globalGameGuessedPics++;
        user.globalGameState = UserProfile.GlobalStateEnum.guessedSome;
		// The nickname is copied before RemoveAt(0) discards the triple.
		guessedStrangerNick = currentStrangerTriples[0].strangerNick;
		currentStrangerTriples.RemoveAt (0);
		// A guess whose outOfArchive value is 0 is sent at once by UploadGlobalHotTriple; other
		// guesses wait for the batch upload.
		if (guessedGlobalTriple[guessedGlobalTriple.Count - 1].outOfArchive == 0)
		{
			StartCoroutine(UploadGlobalHotTriple (guessedGlobalTriple[guessedGlobalTriple.Count - 1]) );
		}
    }

	public IEnumerator UploadGlobalHotTriple(GlobalGuessesTripleClass hotTriple)
	{
		if (OnlineHandler.NewRequestAllowed() == false)
		{
			while(OnlineHandler.NewRequestAllowed() == false)
			{
				Debug.Log("UploadGlobalHotTriple:: no new REQUEST allowed " + Time.time);
				yield return new WaitForSeconds(1.0f);
			}
		} //while tihng
		#region Data Collection
		List<string> dataToSend = new List<string>();

		JWT.JsonWebToken.AddJWTData(ref dataToSend);
		// Keys carry the suffix "1", the same form as the first entry in the batch upload.
		dataToSend.Add (postTripleId + "1");
		dataToSend.Add (hotTriple.globalTripleUID);
		dataToSend.Add (postGuessed + "1");
		dataToSend.Add (hotTriple.guessedIndex.ToString() );
		dataToSend.Add (postCorrect + "1");
		dataToSend.Add (hotTriple.guessedCorrect.ToString());
		dataToSend.Add (postArchive + "1");
		dataToSend.Add (hotTriple.outOfArchive.ToString());



		yield return StartCoroutine (OnlineRequestCoroutine (urlUpdateGlobalTripleState, standardTimeOut, dataToSend.ToArray()) );
		#endregion

		#region Handling Response
		/// Response Anker

		if (!CheckServerMessages (OnlineHandler.ReturnOnlineRequestReturn().Split (';')))
		{
			OnlineHandler.CleanRequest();
			yield break;	
		}

		switch (OnlineHandler.ReturnOnlineRequestStatusCode ())
		{
		case HttpStatusCode.Unauthorized: // local JWT invalid
			break;
		case HttpStatusCode.MethodNotAllowed: // we uploaded way to often within a certian time
			break;

		case HttpStatusCode.OK:

			// Only an OK reply removes the guess from guessedGlobalTriple, so the batch upload
			// does not send it again. With any other status the guess stays for the batch upload.
			guessedGlobalTriple.Remove (hotTriple);

			break;

		case HttpStatusCode.Unused:
			break;
		}
		#endregion
		OnlineHandler.CleanRequest();
	}

	// used to inform the server about the peoples guesses!
	public IEnumerator UploadGlobalGuessedTripleResults(int calls = 0)
	{
		// Set before waiting, so pollers see uploading while the request is queued.
		globalTripleUpload = UploadState.uploading;
		if (OnlineHandler.NewRequestAllowed() == false)
		{
			while(OnlineHandler.NewRequestAllowed() == false)
			{
				Debug.Log("UpdateGuessedTriple:: no new REQUEST allowed " + Time.time);
				yield return new WaitForSeconds(1.0f);
			}
		} //while tihng

        // With nothing to send, the round counts as finished and succeeded without a request.
        if (guessedGlobalTriple == null || guessedGlobalTriple.Count == 0)
        {
            globalTripleUpload = UploadState.success;
            user.globalGameState = UserProfile.GlobalStateEnum.guessedAll;
            yield break;
        }

		#region Data Collection
		// package right number together -> give to server
		List<string> dataToSend = new List<string>();


		JWT.JsonWebToken.AddJWTData(ref dataToSend);

		int guessCount = guessedGlobalTriple.Count;

        Debug.Log("UploadGlobalGuessedTripleResults " + guessCount);
        // Keys are numbered from 1. Two guesses produce postTripleId1 to postArchive1 and then
        // postTripleId2 to postArchive2, which is 16 list entries after the token data.
        for (int x = 0; x < guessCount; x++)
		{
			dataToSend.Add (postTripleId + (x+1).ToString() );
			dataToSend.Add (guessedGlobalTriple [x].globalTripleUID);
			dataToSend.Add (postGuessed + (x+1).ToString() );
			dataToSend.Add (guessedGlobalTriple [x].guessedIndex.ToString ());
			dataToSend.Add (postCorrect + (x+1).ToString() );
			dataToSend.Add (guessedGlobalTriple [x].guessedCorrect.ToString ());
			dataToSend.Add (postArchive + (x+1).ToString() );
			dataToSend.Add (guessedGlobalTriple [x].outOfArchive.ToString ());
		}



		yield return StartCoroutine (OnlineRequestCoroutine (urlUpdateGlobalTripleState, standardTimeOut, dataToSend.ToArray()) );
		#endregion

		#region Handling Response
		/// Response Anker

		if (!CheckServerMessages (OnlineHandler.ReturnOnlineRequestReturn().Split (';')))
		{
			OnlineHandler.CleanRequest();
			globalTripleUpload = UploadState.failed;
			yield break;	
		}

		switch (OnlineHandler.ReturnOnlineRequestStatusCode ())
		{
		case HttpStatusCode.Unauthorized: // local JWT invalid - try to get new one once!
			if (calls == 0)
			{
				OnlineHandler.CleanRequest();
				yield return StartCoroutine(RequestNewJWT());

				if (OnlineHandler.ReturnOnlineRequestSuccess())
				{
					yield return StartCoroutine (UploadGlobalGuessedTripleResults (calls+1));
					yield break;
				}
				else
				{
					yield return StartCoroutine (ShowLocalizedPopup(340, 341, 227, 0, string.Empty,  string.Empty, string.Empty));
				}
			}
			else
			{
				yield return StartCoroutine (ShowLocalizedPopup(340, 341, 227, 0, string.Empty,  string.Empty, string.Empty));
			}

			globalTripleUpload = UploadState.failed;
			break;
		case HttpStatusCode.MethodNotAllowed: // we tried to upload results ( without uploading an image? -> should be retried with an image upload .. thats the background plan
			yield return StartCoroutine (ShowLocalizedPopup(351, 352, 350, 0, string.Empty,  string.Empty, string.Empty));

			globalTripleUpload = UploadState.failed;
			break;
		case HttpStatusCode.OK:
			globalTripleUpload = UploadState.success;
			user.globalGameState = UserProfile.GlobalStateEnum.guessedAll;
			break;

		case HttpStatusCode.Unused:
		default:
			#region Not Connected

			{
				ShowConnectionLostPopup();
				yield break;
			}
			#endregion
		}
		#endregion
		// Runs for each handled status, so guesses are dropped after success as well as after
		// failure.
		guessedGlobalTriple = new List<GlobalGuessesTripleClass>();
		OnlineHandler.CleanRequest();
	} //* END OF GLOBALGUESSEDTRIPLES */



	// ********** Picture - string conversions *********************
	/// ******* Quality Coding for Textures **************

	private IEnumerator EncodeTexture( Texture2D tex, int jpegQuali)
	{
		// The picture is re-encoded with quality lowered by 10 while the result exceeds 20000
		// bytes and the quality is above 10. Starting from 40, the steps are 40, 30, 20 and 10,
		// and it stops at 10 whatever the size. The final bytes stay in encodedTexturetoByte.
		encodedTexturetoByte = tex.EncodeToJPG (jpegQuali);

        Debug.Log ("quali " + jpegQuali + " quali.");
		if (encodedTexturetoByte.Length > 20000 && jpegQuali > 10)
		{
			yield return StartCoroutine(EncodeTexture(tex, jpegQuali-10) );
		}
		yield return null;
	}

    // ***** BLOB COnversions Texture to Base 64 string & conversion back ****

    private string ConvertTextureBytesToString(ref byte[] _encodedTexturetoByte)
	{
		return Convert.ToBase64String(_encodedTexturetoByte);
	}

    public static bool IsBase64String(string s)
    {
        s = s.Trim();

        // The trimmed text must have a length that is a multiple of 4 and contain only letters,
        // digits, '+' and '/', followed by at most three '='. For example, "abcd" passes, while
        // "abc" fails on length.
        return (s.Length % 4 == 0) && Regex.IsMatch(s, @"^[a-zA-Z0-9\+/]*={0,3}$", RegexOptions.None);
    }

	public byte[] ConvertStringToTextureBytes (string textureString) 
	{
		return Convert.FromBase64String(textureString);
	}

	private string TryRecoveringStringToTextureBytes (string s)
	{
		// Cuts off the trailing characters beyond a multiple of 4. For example, a length of 10
		// gives diff 2, and 8 characters are kept.
		int diff = s.Length % 4;

		s = s.Remove (s.Length - diff, diff);

		return s;
	}

    private void TextureDimensionCheck(ref Texture2D t, int size)
	{
        // Only the width is checked. A width of 1024 with size 512 is rescaled, while a width of
        // 300 is returned unchanged.
        if(t.width < size)
        {
            return;
        }
        Debug.Log("TextureDimensionCheck. Size was " + t.width );
        PicFunctions.Rescale(ref t, size);
	}


    public void GetAllFriends(out List<string[]> fbFriends, out List<string> otherNormalFriends, out List<string[]> ggFriends)
    {
        // Passes the three lists straight from user to the caller.
        fbFriends = user.GetFbFriends();
		otherNormalFriends = user.GetOtherFriends();
        ggFriends = user.GetGgFriends();
	}

    // coop mode

    public void CreateNewCoopGame(string friendUid)
    {
        // Starts the two-argument overload with 0 as its second argument.
        StartCoroutine(CreateNewCoopGame(friendUid, 0));
    }
}
