/*
 * Sends whatToCall through SendMessage to whereToCall, waits one frame, then calls ActionFinished.
 * A null target or empty name finishes at once.
 */
using UnityEngine;
using System.Collections;

public class Interact_CallFunction : InteractionScript {
  public GameObject whereToCall;
  public string whatToCall;
	
	public override void Do (InteractableElement i) {
		StartCoroutine(SendToTarget());
	}

	public override IEnumerator RunYield (InteractableElement i) {
    yield return StartCoroutine(SendToTarget());
	}

	private IEnumerator SendToTarget () {
    if(whereToCall == null || whatToCall == string.Empty) {
			ActionFinished();
			yield break;
		}

    Debug.Log("SendMessage ("+whatToCall+") to "+whereToCall.name);
    whereToCall.SendMessage(whatToCall);
    yield return null;
		ActionFinished();
	}
}
