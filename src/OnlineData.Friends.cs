using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Net;
using JWT;
using Debug = UnityEngine.Debug;

//Kommunikation mit den Server über PHP

public partial class OnlineData : MonoBehaviour {
	#region Suchen Request
	/// <summary>
	/// Coroutine: waits while another request is active, posts the JWT data and the nick, then
	/// fills nicknameSearchHits from the reply's ';'-separated fields.
	/// </summary>
	public IEnumerator SearchForNickname (string nick, int calls = 0) {
		if (!OnlineHandler.NewRequestAllowed ()) {
			while (!OnlineHandler.NewRequestAllowed ()) {
				Debug.Log ("Search For Nick:: no new REQUEST allowed " + Time.time);
				yield return new WaitForSeconds (1f); //Zum auf Current Request warten
			}
		}
		// Hits are reset before the request so a failed or rejected search leaves an empty list
		// rather than the previous results.
		nicknameSearchHits = new List<string> ();
		//Vorbereitung
		List<string> dataToSend = new List<string> ();
		//JWT
		JsonWebToken.AddJWTData(ref dataToSend);
		//Nick
		dataToSend.Add (postFriendRequestIDs);
		dataToSend.Add (nick);
		//Starte Coroutine für PHP Aufruf
		yield return StartCoroutine (OnlineRequestCoroutine (urlSearch, standardTimeOut, dataToSend.ToArray ()));
		// Only the first request's result is read here; OnlineHandler.CleanRequest() must run on
		// every exit path so the next NewRequestAllowed() wait can end.
		List<string> stringData = new List<string> (OnlineHandler.ReturnOnlineRequestReturn ().Split (';'));
		// Server messages are checked before the status code; when CheckServerMessages returns
		// false, no status handling or popup happens.
		if (!CheckServerMessages (stringData.ToArray ())) {
			OnlineHandler.CleanRequest ();
			yield break;
		}
		switch (OnlineHandler.ReturnOnlineRequestStatusCode ()) {
		case HttpStatusCode.Unauthorized:
			//Falsches JWT
			if (calls == 0) {
				// The failed request is cleared before RequestNewJWT, which itself waits on
				// NewRequestAllowed and would otherwise block forever.
				OnlineHandler.CleanRequest ();
				yield return StartCoroutine (RequestNewJWT ());
				// ReturnOnlineRequestSuccess here reflects the token renewal, not the search; if
				// renewal failed, control falls to break and the final CleanRequest.
				if(OnlineHandler.ReturnOnlineRequestSuccess()) {
					// One retry only: the nested call passes calls + 1, so a second Unauthorized
					// falls through to CleanRequest instead of fetching yet another token.
					yield return StartCoroutine (SearchForNickname (nick, calls + 1));
					yield break;
				}
			}
			break;
		case HttpStatusCode.MethodNotAllowed:
			//Falsche Arguments
			break;
		case HttpStatusCode.OK:
			//Erfolg
			RemoveServerMsg (ref stringData); // ServerMsgs entfernen
			int count = stringData.Count; //Hilfsvariable für den Loop
			int x = 0; //Hilfivariable für den Loop
			// Server data is consumed in pairs; with an odd count the last single item is still
			// added, so callers cannot assume the hit list length is even.
			while (x < count) {
				nicknameSearchHits.Add (stringData [x]);
				if (x+1 < count)
					nicknameSearchHits.Add (stringData[x+1]);
				x += 2;
			}
			break;
		case HttpStatusCode.Accepted:
			//Alle FriendRequests erledigt
			break;
		// HttpStatusCode.Unused (306) is handled separately: no connectivity shows one popup, any
		// other cause shows a popup with a "PingLonger" action.
		case HttpStatusCode.Unused:
			//Keine neue Client-Version im Store
			if (Application.internetReachability == NetworkReachability.NotReachable) { //Fehler beim Verbinden
				yield return StartCoroutine(ShowLocalizedPopup(334, 335, 271));
			} else { //Grund unklar
				yield return StartCoroutine(ShowLocalizedPopup(336, 337, 274, 315, "PingLonger"));
			}
			break;
		default:
			//Unbekannter Fehler
			yield return StartCoroutine(ShowLocalizedPopup(340,341,227));
			break;
		}
		OnlineHandler.CleanRequest ();
	}
	#endregion
	 
	#region Freundschaftsanfrage
	/// <summary>
	/// Same request pattern as SearchForNickname; only HttpStatusCode.OK sets
	/// friendshipRequestSuccessful, so every other outcome reads as false.
	/// </summary>
	public IEnumerator AskForFriendship (string nick, int calls = 0) {
		if (!OnlineHandler.NewRequestAllowed ()) {
			while (!OnlineHandler.NewRequestAllowed ()) {
				Debug.Log ("Ask For Friendship:: no new REQUEST allowed " + Time.time);
				yield return new WaitForSeconds (1f); //Zum auf Current Request warten
			}
		}
		// Reset before sending so GetFriendshipOutcome never reports an earlier success for this
		// nick.
		friendshipRequestSuccessful = false;
		//Vorbereitung
		List<string> dataToSend = new List<string> ();
		//JWT
		JsonWebToken.AddJWTData(ref dataToSend);
		//Nick
		dataToSend.Add (postCoopFriendNick);
		dataToSend.Add (nick);
		//Starte Coroutine für PHP Aufruf
		yield return StartCoroutine (OnlineRequestCoroutine (urlRequestFriendship, standardTimeOut, dataToSend.ToArray ()));
		List<string> stringData = new List<string> (OnlineHandler.ReturnOnlineRequestReturn ().Split (';'));
		if (!CheckServerMessages (stringData.ToArray ())) {
			OnlineHandler.CleanRequest ();
			yield break;
		}
		switch (OnlineHandler.ReturnOnlineRequestStatusCode ()) {
		case HttpStatusCode.Unauthorized:
			//JWT falsch
			if (calls == 0) {
				OnlineHandler.CleanRequest ();
				yield return StartCoroutine (RequestNewJWT ());
				if(OnlineHandler.ReturnOnlineRequestSuccess()) {
					yield return StartCoroutine(AskForFriendship(nick, calls+1));
					yield break;
				}
			}
			break;
		case HttpStatusCode.MethodNotAllowed:
			//Arguments falsch
			break;
		case HttpStatusCode.NotAcceptable:
			//Nick nicht in der DB
			break;
		case HttpStatusCode.Conflict:
			//Anfrage selbst an sich
			break;
		case HttpStatusCode.ExpectationFailed:
			//Friendrequest vorhanden
			break;
		case HttpStatusCode.OK:
			//Alles hat geklappt, neue Friendrequest gestartet
			friendshipRequestSuccessful = true;
			break;
		case HttpStatusCode.ResetContent:
			//Bereits Friends
			break;
		case HttpStatusCode.Unused:
			//Keine neue Client-Version im Store
			if (Application.internetReachability == NetworkReachability.NotReachable) { //Fehler beim Verbinden
				yield return StartCoroutine(ShowLocalizedPopup(334, 335, 271));
			} else { //Grund unklar
				yield return StartCoroutine(ShowLocalizedPopup(336, 337, 274, 315, "PingLonger"));
			}
			break;
		default:
			//Unbekannter Fehler						
			yield return StartCoroutine(ShowLocalizedPopup(340,341,227));
			break;
		}
		OnlineHandler.CleanRequest ();
	}
	#endregion
	
	#region Make Coop Friendship
	/// <summary>
	/// Only nick[0] is used; an empty list throws. Results via coopFriendshipRequestSuccessful: 0
	/// started, 1 possible or nick not found, 2 self, 3 already coop friends, -1 still pending or
	/// unhandled status.
	/// </summary>
	public IEnumerator MakeCoopFriendship (List<string> nick, int calls = 0) {
		//Checke ob Fb Friend oder Local Freund
		foreach (string[] ss in user.GetFbFriends()) {
			// Facebook friends are matched on the third field of each entry; a match is resolved
			// locally and never reaches the server.
			if(ss[2] == nick[0]) {
				//Coop-Freundschaft möglich
				//Checke nun ob schon CoopFreundschaft existiert
				foreach(UserProfile.CoopGameFriend cf in user.GetCoops()) {
					if (cf.friend == nick [0]) {
						//Coop-Freund schon vorhanden
						coopFriendshipRequestSuccessful = 3;
						yield break;
					}
				}
				// Code 1 also comes from NotAcceptable below, so callers see the same value for a
				// local friend and an unknown nick.
				coopFriendshipRequestSuccessful = 1;
				yield break;
			}
		}
		// Friends in GetOtherFriends are also settled locally, before waiting for the request
		// slot.
		if (user.GetOtherFriends ().Contains (nick [0])) {
			//Coop-Freundschaft möglich
			//Checke nun ob schon CoopFreundschaft existiert
			foreach(UserProfile.CoopGameFriend cf in user.GetCoops()) {
				if (cf.friend == nick [0]) {
					//Coop-Freund schon vorhanden
					coopFriendshipRequestSuccessful = 3;
					yield break;
				}
			}
			coopFriendshipRequestSuccessful = 1;
			yield break;
		}

		//Rest kann nur bei LocalFriends ausgeführt werden
		//Check ob aktuell irgendein Request läuft
		if (!OnlineHandler.NewRequestAllowed ()) {
			while (!OnlineHandler.NewRequestAllowed ()) {
				Debug.Log ("Make Coop Friendship:: no new REQUEST allowed " + Time.time);
				yield return new WaitForSeconds (1f); //Zum auf Current Request warten
			}
		}
		// Set only after the request slot is free, so -1 marks an outstanding or unrecognised
		// server result.
		coopFriendshipRequestSuccessful = -1;
		//Vorbereitung
		List<string> dataToSend = new List<string> ();
		//JWT
		JsonWebToken.AddJWTData(ref dataToSend);
		//Nick
		dataToSend.Add (postCoopFriendNick);
		dataToSend.Add (nick[0]);
		//Starte Coroutine für PHP Aufruf
		yield return StartCoroutine (OnlineRequestCoroutine (urlRequestCoopGameFriendship, standardTimeOut, dataToSend.ToArray ()));
		List<string> stringData = new List<string> (OnlineHandler.ReturnOnlineRequestReturn ().Split (';'));
		if (!CheckServerMessages (stringData.ToArray ())) {
			OnlineHandler.CleanRequest ();
			yield break;
		}
		switch (OnlineHandler.ReturnOnlineRequestStatusCode ()) {
		case HttpStatusCode.Unauthorized:
			//JWT falsch
			if (calls == 0) {
				OnlineHandler.CleanRequest ();
				yield return StartCoroutine (RequestNewJWT ());
				if(OnlineHandler.ReturnOnlineRequestSuccess()) {
					// The retry repeats the local friend checks too, but they already failed on
					// the first pass, so it reaches the server again.
					yield return StartCoroutine(MakeCoopFriendship(nick, calls+1));
					yield break;
				}
			}
			break;
		case HttpStatusCode.MethodNotAllowed:
			//Arguments falsch
			break;
		case HttpStatusCode.NotAcceptable:
			//Nick nicht in der DB
			coopFriendshipRequestSuccessful = 1;
			break;
		case HttpStatusCode.Conflict:
			//Nick ist man selbst
			coopFriendshipRequestSuccessful = 2;
			break;
		case HttpStatusCode.ExpectationFailed:
			//Schon eine CoopFreundschaft vorhanden
			coopFriendshipRequestSuccessful = 3;
			break;
		case HttpStatusCode.OK:
			//Erfolg, neue CoopFreundschaft gestartet
			coopFriendshipRequestSuccessful = 0;
			break;
		case HttpStatusCode.ResetContent:
			//Bereits Friends
			break;
		case HttpStatusCode.Unused:
			//Keine neue Client-Version im Store
			if (Application.internetReachability == NetworkReachability.NotReachable) { //Fehler beim Verbinden
				yield return StartCoroutine(ShowLocalizedPopup(334, 335, 271));
			} else { //Grund unklar
				yield return StartCoroutine(ShowLocalizedPopup(336, 337, 274, 315, "PingLonger"));
			}
			break;
		default:
			//Unbekannter Fehler						
			yield return StartCoroutine(ShowLocalizedPopup(340,341,227));
			break;
		}
		OnlineHandler.CleanRequest ();
	}
	#endregion
	
	#region Post Emotion Request
	/// <summary>
	/// Sends the nick of the stranger whose triple was guessed last (kept by
	/// PushGlobalGuessedTriple), not a parameter.
	/// </summary>
	public IEnumerator SendEmotion (int emotionNr, string uid, bool globalArchive, int calls = 0) {
		if (!OnlineHandler.NewRequestAllowed ()) {
			while (!OnlineHandler.NewRequestAllowed ()) {
				Debug.Log ("Send Emotion:: no new REQUEST allowed " + Time.time);
				yield return new WaitForSeconds (1f); //Zum auf Current Request warten
			}
		}
		//Vorbereitung
		List<string> dataToSend = new List<string> ();
		//JWT
		JsonWebToken.AddJWTData(ref dataToSend);
		//FriendNick
		dataToSend.Add (postCoopFriendNick);
		dataToSend.Add (guessedStrangerNick);
		//EmotionNr
		dataToSend.Add (postEmotion);
		dataToSend.Add (emotionNr.ToString ());
		//Triple Data
		dataToSend.Add (postTripleId);
		dataToSend.Add (uid);
		//Archive
		dataToSend.Add (postArchive+1); //archive:+1
		if (globalArchive) {
			dataToSend.Add ("1"); //von globalen triples oder auch nicht
		} else {
			dataToSend.Add ("0"); //von globalen triples oder auch nicht
		}
		//Starte Coroutine für PHP Aufruf
		yield return StartCoroutine (OnlineRequestCoroutine (urlPostEmotion, standardTimeOut, dataToSend.ToArray ()));
		List<string> stringData = new List<string> (OnlineHandler.ReturnOnlineRequestReturn ().Split (';'));
		if (!CheckServerMessages (stringData.ToArray ())) {
			OnlineHandler.CleanRequest ();
			yield break;
		}
		switch (OnlineHandler.ReturnOnlineRequestStatusCode ()) {
		case HttpStatusCode.Unauthorized:
			//Falsches JWT
			if (calls == 0) {
				OnlineHandler.CleanRequest ();
				yield return StartCoroutine (RequestNewJWT ());
				if(OnlineHandler.ReturnOnlineRequestSuccess()) {
					yield return StartCoroutine(SendEmotion(emotionNr, uid, globalArchive, calls+1));
					yield break;
				}
			}
			break;
		case HttpStatusCode.MethodNotAllowed:
			//Falsche Arguments
			break;
		case HttpStatusCode.NotAcceptable:
			//User nicht vorhanden
			break;
		case HttpStatusCode.OK:
			//Erfolg
			break;
		case HttpStatusCode.ResetContent:
			//Kein Coopfriend
			break;
		
		// Unlike the other requests, SendEmotion shows no popup for Unused or unknown codes;
		// failures are silent to the user.
		case HttpStatusCode.Unused:
			//Keine neue Client-Version im Store
			break;
		}
		OnlineHandler.CleanRequest ();
	}
	#endregion

	#region Getter
	public List<string> GetNicknameSearchHits(){
		return nicknameSearchHits;
	}
	public bool GetFriendshipOutcome() {
		return friendshipRequestSuccessful;
	}
	public int GetCoopFriendshipOutcome() {
		return coopFriendshipRequestSuccessful;
	}
	#endregion

	#region Permissions
	public void GoToPermissionSetting() {
	}
	#endregion

	#region Store
	public void UpdateClientGoToStore() {
		Application.OpenURL ("https://play.google.com/store/apps/details?id=com.example.app");
	}
	#endregion
	
	#region JSON Classes
	/// <summary>
	/// Values are spaced by 10 and explicitly assigned; keep them if they are stored or compared as
	/// numbers.
	/// </summary>
	public enum UploadState {
		uploading = 0, // Hochladen noch nicht fertig
		failed = 10, // Hochladen fehlgeschlagen
		success = 20, // Hochladen erfolgreich
		none = 30 // Nichts dergleichen, nur als Platzhalter
	}
	#region Stranger
	public class StrangerTripleClass {
		public string currentStrangerTripleUID;
		public int currentStrangerTripleNr;
		public int currentStrangerTripleCorrect;
		public Texture2D otherPeoplesPic;
		public bool usedArchive;
		public string pushToken;
		public int pushLanguage;
		public int pushDeviceType;
		public string strangerNick;
		/// <summary>
		/// Defaults: empty UID, token and nick, -1 for number and correct index; pushLanguage and
		/// pushDeviceType stay 0.
		/// </summary>
		public StrangerTripleClass(bool _usedArchive) {
			this.currentStrangerTripleUID = this.pushToken = string.Empty;
			this.currentStrangerTripleNr = this.currentStrangerTripleCorrect = -1;
			this.otherPeoplesPic = null;
			this.usedArchive = _usedArchive;
			this.strangerNick = string.Empty;
		}
	}
	#endregion
	#region Global Guesses
	public class GlobalGuessesTripleClass {
		public int guessedCorrect;
		public int guessedIndex;
		public string globalTripleUID;
		public int outOfArchive;
		/// <summary>
		/// Booleans are stored as 0 or 1 ints, matching the "1"/"0" strings sent elsewhere.
		/// </summary>
		public GlobalGuessesTripleClass(bool _guessedCorrect, int _guessedIndex, string _globalTripleUID, bool _outOfArchive) {
			if (_guessedCorrect)
				this.guessedCorrect = 1;
			else 
				this.guessedCorrect = 0;
			if (_outOfArchive)
				this.outOfArchive = 1;
			else
				this.outOfArchive = 0;
			this.guessedIndex = _guessedIndex;
			this.globalTripleUID = _globalTripleUID;
		}
	}
	#endregion
	#region Coop Triple
	public class CoopTripleClass {
		public string tripleId;
		public string correctPic;
		public string guessedPic;
		public string nick;
		public Texture2D picMimic;
		public bool ourTriple;
		public CoopTripleClass() {
			this.tripleId = this.correctPic = this.guessedPic = this.nick = string.Empty;
			this.ourTriple = false;
			this.picMimic = null;
		}
	}
	#endregion
	#endregion
}
