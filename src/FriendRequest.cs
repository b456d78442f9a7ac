/*
 * Drives one friend-request row in the online hub. SetNewRequest stores the nick and a state code,
 * hides every indicator and button, then shows only the ones that state needs and updates a
 * NewFriendRequest key for that nick through PPS. ExecuteUseraction later uses the same nick and
 * state: it sends the pressed action through OnlineData while OnlineHub shows a loading view.
 * Then, depending on the action and its outcome, it slides the row off to the right, may record
 * its removal, and asks OnlineHub to drop the row and reposition the others. SetNewRequest must
 * run first so that friendNick is set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FriendRequest : MonoBehaviour {

	public TextMesh buttonName;

	public GameObject newRequestIndicator;
	public GameObject acceptedIndicator;
	public GameObject waitingIndicator;

	public GameObject acceptButton;
	public GameObject denyButton;
	public GameObject removeButton;
	public GameObject playButton;

	private string friendNick;
	/// <summary>
	/// Stays 0, your own outgoing request, until SetNewRequest assigns it; the codes are listed
	/// below.
	/// </summary>
	private int state = 0;

	/* state 0: Your request 1: incoming request 2: denied by accepter 3: denied by you 4: friend*/

	public void SetNewRequest(string _friendNick,int _state){

		Debug.Log ("Set New Friendrequest");

		friendNick = _friendNick;

		buttonName.GetComponent<LocalizeThis> ().ScriptInsertText (friendNick, true, string.Empty);

		state = _state;

		// Everything is hidden first, so a row reused with a new state keeps no button from its
		// previous state.
		acceptButton.SetActive (false);
		denyButton.SetActive (false);

		acceptButton.SetActive (false);
		newRequestIndicator.SetActive (false);
		waitingIndicator.SetActive (false);

		removeButton.SetActive (false);
		acceptedIndicator.SetActive (false);

		playButton.SetActive (false);

		switch(state){
		case 0:
			waitingIndicator.SetActive (true);
			removeButton.SetActive (true);

			break;
		case 1:
			acceptButton.SetActive (true);
			denyButton.SetActive (true);

			// The new-request indicator shows only the first time this nick's incoming request is
			// seen, because the key written next suppresses it on later calls.
			if (!PPS.HasKey (PPS.NewFriendRequest + friendNick)) {
				newRequestIndicator.SetActive (true);
				PPS.SaveValue (PPS.NewFriendRequest + friendNick, 4);
			}
			break;
		case 2:
			PPS.DeleteKey (PPS.NewFriendRequest + friendNick);
			break;
		case 3:
			PPS.DeleteKey (PPS.NewFriendRequest + friendNick);
			break;
		case 4:
			acceptedIndicator.SetActive (true);
			playButton.SetActive (true);

			PPS.SaveValue (PPS.NewFriendRequest + friendNick, 4);
			break;
		}

	}

	public int GetState(){
		return state;
	}


	public IEnumerator ExecuteUseraction(Interact_FriendRequest.RequestEnum buttonTypePressed){

		OnlineData od = GameObject.FindGameObjectWithTag ("OnlineTag").GetComponent<OnlineData> ();
		OnlineHub oh = FindObjectOfType<OnlineHub> ();

		newRequestIndicator.SetActive (false);

			oh.ShowLoading ();

		yield return StartCoroutine(od.UpdateFriendRequestState(buttonTypePressed, friendNick, state));

		oh.DismissLoading ();

		switch(buttonTypePressed){
		case Interact_FriendRequest.RequestEnum.accept:

			// Only a successful outcome removes the row; on failure it stays with its buttons.
			if (od.GetFriendRequestOutcome ()) {
				yield return StartCoroutine (RemoveButton ());
				oh.AddAcceptedFriend (friendNick);
				oh.RemoveFriendRequest (this.gameObject);
				StartCoroutine (oh.RepositionFriendRequests ());
				
			}
			break;
		case Interact_FriendRequest.RequestEnum.deny:
			yield return StartCoroutine (RemoveButton ());
			oh.RemoveFriendRequest (this.gameObject);
			StartCoroutine (oh.RepositionFriendRequests ());
			break;
		case Interact_FriendRequest.RequestEnum.block:

			break;
		case Interact_FriendRequest.RequestEnum.justRemove:
			yield return StartCoroutine (RemoveButton ());
			PPS.SaveValue(PPS.WaitingFriendRequestRemoved+friendNick,1);
			oh.RemoveFriendRequest (this.gameObject);
			StartCoroutine (oh.RepositionFriendRequests ());
			break;

		case Interact_FriendRequest.RequestEnum.justPlay:

			// When no new online game is allowed, the row stays and a localized popup is shown
			// instead.
			if (od.GetUserScript ().NewOnlineGameAllowed ()) {
				yield return StartCoroutine (RemoveButton ());
				PPS.SaveValue (PPS.WaitingFriendRequestRemoved + friendNick, 1);
				oh.RemoveFriendRequest (this.gameObject);
				oh.ChoosenCoopFriend (friendNick, false);
			} else {
				StartCoroutine (od.ShowLocalizedPopup (388, 389, 243, 271, "BuyPremiumCallback", string.Empty, string.Empty));
			}

			break;
		}
		yield return null;
	}



	IEnumerator RemoveButton(){

		

		Transform tr = GetComponent<Transform> ();
		Vector3 start = tr.position;
		Vector3 end = start + Vector3.right * 20;

		float t = 0.0f;
		// t grows by five times the frame time, so the 20-unit slide lasts about 0.2 seconds; t
		// may overshoot 1 on the last frame, and Lerp clamps it so the row ends exactly at end.
		while(t<1){

			t+=Time.deltaTime*5;
			tr.position = Vector3.Lerp(start,end,t);
			yield return null;
		}
	}

}
