/*
 * Optionally waits for the other steps, then triggers callAfterWards as if it were touched.
 * ActionFinished is called only after that trigger.
 */
using UnityEngine;
using System.Collections;

public class Interact_FakeInteraction : InteractionScript {	
  public bool waitForOthersToFinish;
  public InteractableElement callAfterWards;

	public override void Do (InteractableElement i) {
		StartCoroutine(InteractAfterwards());
	}

	public override IEnumerator RunYield (InteractableElement i) {
    yield return StartCoroutine(InteractAfterwards());
	}

	private IEnumerator InteractAfterwards () {
		if(waitForOthersToFinish)
			yield return StartCoroutine(WaitForOthers());

    callAfterWards.InteractViaScript();
		ActionFinished();
	}
}
