/*
 * Waits one frame, runs the request action for buttonType to completion, then calls
 * ActionFinished. RemoveOutOfSceen disables the element while it sits outside a vertical range.
 */
using UnityEngine;
using System.Collections;

public class Interact_FriendRequest : InteractionScript {
	public RequestEnum buttonType;
	public FriendRequest requestScript;

	public float minPosToDenyInteraction = -100;
	public float maxPosToDenyInteraction = 100;

	public enum RequestEnum {
		accept,
		deny,
		justRemove,
		block,
		justPlay
	}

	public override void Do (InteractableElement i) {
		StartCoroutine(EnableObject());
	}
	
	public override IEnumerator RunYield (InteractableElement i) {
		yield return StartCoroutine(EnableObject());
	}
	
	private IEnumerator EnableObject () {
		yield return null;

		yield return StartCoroutine(requestScript.ExecuteUseraction(buttonType));

		ActionFinished();
	}

	public void RemoveOutOfSceen () {
		float posY = GetComponent<Transform>().position.y;

		// With the defaults, y of -150 or 120 disables the element, while y of 0 or exactly -100
		// leaves it enabled.
		if(posY < minPosToDenyInteraction) {
			GetComponent<InteractableElement>().Disable();
		}
		else if(posY > maxPosToDenyInteraction) {
			GetComponent<InteractableElement>().Disable();
		}
	}
}
