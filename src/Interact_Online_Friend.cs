/*
 * Fills one selectable friend entry and, when it is used, reports the stored nickname to OnlineHub
 * as the chosen co-op friend. SetNewFriendToChoose must run first so that friendNick is set.
 */
using UnityEngine;
using System.Collections;

public class Interact_Online_Friend : InteractionScript {

	public TextMesh buttonName;
	public TextMesh fbName;
	public GameObject newFriendIndicator;

	string friendNick;

	public float minPosToDenyInteraction = -100f;
	public float maxPosToDenyInteraction = 100f;


	public override void Do(InteractableElement i)
	{
		StartCoroutine (EnableObject ());
	}

	public override IEnumerator RunYield (InteractableElement i)
	{
		yield return StartCoroutine (EnableObject ());
	}

	IEnumerator EnableObject()
	{
		yield return null;
		FindObjectOfType<OnlineHub>().ChoosenCoopFriend(friendNick, false);
		ActionFinished();
	}


	public void SetNewFriendToChoose(string _friendNick, string _friendFbName, string _fbid){
		friendNick = _friendNick;

		// The social name label appears only for a non-empty name other than FRIEND, while the
		// nickname label is shown in every case.
		if (_friendFbName != string.Empty) {
			if ("FRIEND" != _friendFbName.ToUpper ()) {
				fbName.gameObject.SetActive (true);
				fbName.GetComponent<LocalizeThis> ().ScriptInsertText (_friendFbName.ToUpper (), true);

				buttonName.gameObject.SetActive (true);
				buttonName.GetComponent<LocalizeThis> ().ScriptInsertText (_friendNick.ToUpper (), true);
			} else {
				buttonName.gameObject.SetActive (true);
				buttonName.GetComponent<LocalizeThis> ().ScriptInsertText (_friendNick.ToUpper (), true);
			}
		} else {
			buttonName.gameObject.SetActive (true);
			buttonName.GetComponent<LocalizeThis>().ScriptInsertText(_friendNick.ToUpper(), true);
		}
		OnlineData od = GameObject.FindGameObjectWithTag("OnlineTag").GetComponent<OnlineData>();

		// With an id but no Google, Facebook or online social access, no picture load starts at
		// all. An empty id still loads with the nickname.
		if (_fbid != string.Empty) {
			if (od.GoogleLoginAccessGained () || od.FacebookAccessGained () || od.SocialAccessOnlineSet ()) {
				GetComponent<SocialPicLoader> ().Load (_fbid, friendNick, false, false);
			}
		} else {
			GetComponent<SocialPicLoader> ().Load (string.Empty, friendNick, false, false);
		}

        // The marker shows only the first time a nickname is seen, because the saved key makes
        // later calls skip it.
        if(!PPS.HasKey(PPS.NewCoopFriends + _friendNick)) {
            newFriendIndicator.SetActive(true);
            PPS.SaveValue(PPS.NewCoopFriends + _friendNick, 1);
        }

    }

	/// <summary>
	/// Unlike the co-op entry, this disables the element rather than removing it when y leaves the
	/// min–max range.
	/// </summary>
	public void RemoveOutOfSceen() {
		float posY = GetComponent<Transform> ().position.y;
		if (posY < minPosToDenyInteraction) {
			this.GetComponent<InteractableElement> ().Disable ();
		} else if (posY > maxPosToDenyInteraction) {
			this.GetComponent<InteractableElement> ().Disable ();
		}
	}
}
