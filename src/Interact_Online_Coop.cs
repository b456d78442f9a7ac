/*
 * Fills and handles one entry in a list of cooperative games. SetNewCoopGame must be called first.
 * It stores the game, shows either the friend's social name with the nickname or only the
 * nickname, and picks the waiting or our-turn text from the game state. It also writes the round,
 * starts the avatar picture load and returns whether the game can be opened. Using the entry then
 * either opens the game through OnlineHub or, when the game is not available, plays a wiggle and
 * re-enables interaction. RemoveOutOfSceen removes the entry once it leaves a vertical range.
 */
using UnityEngine;
using System.Collections;

public class Interact_Online_Coop : InteractionScript {

    public TextMesh buttonName;
    public TextMesh fbName;
    public TextMesh onlyNicknameAvailable;
    public Animation stillWaitingWiggle;
    public TextMesh currentRound;
    public GameObject waitingText;
    public GameObject ourTurnText;
	public GameObject newGameIndicator;

	public float minPosToDenyInteraction = -100f;
	public float maxPosToDenyInteraction = 100f;

	UserProfile.CoopGameFriend thisGame;
    /// <summary>
    /// Set only by SetNewCoopGame, and stays false until a state of -1 or 1 is seen.
    /// </summary>
    bool gameAvailable = false;

    public override void Do(InteractableElement i)
    {
        StartCoroutine(EnableObject());
    }

    public override IEnumerator RunYield(InteractableElement i)
    {
        yield return StartCoroutine(EnableObject());
    }

    IEnumerator EnableObject()
    {
        yield return null;
        if (gameAvailable)
        {
			FindObjectOfType<OnlineHub>().OpenCoopGame(thisGame);
        }
        else
        {
            // Interaction is allowed again only after the wiggle has finished playing.
            stillWaitingWiggle.Play();
            while (stillWaitingWiggle.isPlaying)
            {
                yield return null;
            }
            this.GetComponent<InteractableElement>().AllowInteractionAgain();
        }
        ActionFinished();
    }
		

	/// <summary>
	/// fbData is read as a name at index 0 and a social id at index 1; any missing, null, empty
	/// or length-below-2 array falls back to showing only the nickname.
	/// </summary>
	public bool SetNewCoopGame(UserProfile.CoopGameFriend _thisGame, string[] fbData){
		Debug.Log ("SetNewCoopGame");
		thisGame = _thisGame;

		if (fbData != null) {
			if (fbData.Length > 1) {
				if (fbData[0] != null) {
					if (fbData[0] != string.Empty) {
						string socialName = fbData[0];
						// A social name equal to FRIEND in any letter case is treated as no social
						// name; for example "Friend" falls back to the nickname-only label.
						if ("FRIEND" != socialName.ToUpper()) {
							fbName.gameObject.SetActive (true);
							fbName.GetComponent<LocalizeThis>().ScriptInsertText(socialName.ToUpper(), true);

							buttonName.gameObject.SetActive (true);
							buttonName.GetComponent<LocalizeThis>().ScriptInsertText(thisGame.friend.ToUpper(), true);
						} else {
							onlyNicknameAvailable.gameObject.SetActive (true);
							onlyNicknameAvailable.GetComponent<LocalizeThis>().ScriptInsertText(thisGame.friend.ToUpper(), true);
						}
					} else {
						onlyNicknameAvailable.gameObject.SetActive (true);
						onlyNicknameAvailable.GetComponent<LocalizeThis>().ScriptInsertText(thisGame.friend.ToUpper(), true);
					}
				} else {
					onlyNicknameAvailable.gameObject.SetActive (true);
					onlyNicknameAvailable.GetComponent<LocalizeThis>().ScriptInsertText(thisGame.friend.ToUpper(), true);
				}
			} else {
				onlyNicknameAvailable.gameObject.SetActive (true);
				onlyNicknameAvailable.GetComponent<LocalizeThis>().ScriptInsertText(thisGame.friend.ToUpper(), true);
			}
		} else {
			onlyNicknameAvailable.gameObject.SetActive (true);
			onlyNicknameAvailable.GetComponent<LocalizeThis>().ScriptInsertText(thisGame.friend.ToUpper(), true);
		}

        // States -1 and 1 make the game available, and 0 and 2 mark it as waiting. Any other value
        // is logged and leaves gameAvailable and both texts as they were. The new-game marker
        // appears only for state 1 at level 1.
        switch (thisGame.state)
        {
            case -1:{
                gameAvailable = true;
                waitingText.SetActive(false);
                ourTurnText.SetActive(true);
                break;}
            case 0:{
                gameAvailable = false;
                waitingText.SetActive(true);
                ourTurnText.SetActive(false);
                break;}
            case 1:{
                gameAvailable = true;
                waitingText.SetActive(false);
                ourTurnText.SetActive(true);
				if (thisGame.lvl == 1) {
					newGameIndicator.SetActive (true);
				}
                break;}
            case 2:{
                gameAvailable = false;
                waitingText.SetActive(true);
                ourTurnText.SetActive(false);
                break;}
            default:{
                Debug.LogError("SetNewCoopGame, wrong output: " + thisGame.state);
                break;
            }

        }

        // The localized label is written first and the level appended after it, so level 3 gives
        // the label followed by " 3".
        currentRound.GetComponent<LocalizeThis>().ScriptLocalisation(0);
        currentRound.text += " " + thisGame.lvl.ToString();

		// A non-empty id at index 1 is passed to the loader; in every other case the loader gets
		// an empty id along with the friend's nickname.
		if (fbData != null) {
			if (fbData.Length > 1) {
				if (fbData [1] != string.Empty) {
					GetComponent<SocialPicLoader> ().Load (fbData [1], thisGame.friend, false, false);
				} else {
					GetComponent<SocialPicLoader> ().Load (string.Empty, thisGame.friend, false, false);
				}
			} else {
				GetComponent<SocialPicLoader> ().Load (string.Empty, thisGame.friend, false, false);
			}
		} else {
			GetComponent<SocialPicLoader> ().Load (string.Empty, thisGame.friend, false, false);
		}

        return gameAvailable;
    }

	/// <summary>
	/// Only a y strictly below the minimum or above the maximum removes the element; a position
	/// equal to a bound stays.
	/// </summary>
	public void RemoveOutOfSceen() {
		float posY = GetComponent<Transform> ().position.y;
        if (posY < minPosToDenyInteraction) {
            this.GetComponent<InteractableElement> ().Remove();
		} else if (posY > maxPosToDenyInteraction) {
            this.GetComponent<InteractableElement> ().Remove();
		}
	}
}
