/*
 * Loads a scene by build index when its button is used, after an optional premium check, an
 * optional wait for other interactions and an optional closing curtain.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class Interact_LoadLevel : InteractionScript {

	public int loadSceneNr;
	public bool openCodedVorhang;
	public bool waitForOthersToFinish = false;
	public bool isSecretButton = false;
	

	int secretTimesTapped;

    public override void Do (InteractableElement i){
        StartCoroutine (LoadLevel ());
    }

    public override IEnumerator RunYield(InteractableElement i){
        yield return StartCoroutine (LoadLevel ());
    }

    IEnumerator LoadLevel() {

		// Without local premium validation the scene is not loaded. A popup carrying the
		// BuyPremiumCallback action is shown instead, and the action ends there.
		if(isPremiumContent){
			if(!Purchy.GetValidationLocal()){
				if(waitForOthersToFinish){
					yield return StartCoroutine(WaitForOthers());
				}
				Debug.Log ("<color=brown>Premium Feature not bought yet! </color>");
				yield return StartCoroutine(GameObject.FindGameObjectWithTag("OnlineTag").GetComponent<OnlineData>().ShowLocalizedPopup(388, 389, 268, 146, "BuyPremiumCallback"));
				ActionFinished();
				yield break;
			}else{
				Debug.Log ("<color=brown>User is premium!</color>");
			}
		}

		if(waitForOthersToFinish){
			yield return StartCoroutine(WaitForOthers());
		}

		// The interaction is released here, before the analytics log, the curtain and the scene
		// switch.
		ActionFinished();


		yield return new WaitForEndOfFrame();
		OnlineData.LogSumAvg("LoadLevel", "lvl_" + loadSceneNr.ToString());

		if (openCodedVorhang) {
			yield return StartCoroutine(GameObject.FindGameObjectWithTag ("OnlineTag").GetComponent<OnlineData> ().ShowGenericCurtainHor (false));
			GameObject.FindGameObjectWithTag ("OnlineTag").GetComponent<OnlineData> ().CloseCurtainAfterLoadLevel ();
		}
		SceneManager.LoadScene (loadSceneNr);
	}


	/// <summary>
	/// Counts taps on a secret button: the first three return true, and the fourth and every later
	/// tap return false. A button that is not secret always returns false.
	/// </summary>
	public bool CheckSecretButton() {
		if (isSecretButton) {
			secretTimesTapped++;
			if (secretTimesTapped < 4) {
				return true;
			} else {
				return false;
			}
		} else {
			return false;
		}
	}
}
