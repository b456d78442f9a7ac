/*
 * Deactivates toDisable either before or after WaitForOthers, chosen by disableInstantly, then
 * calls ActionFinished.
 */
using UnityEngine;
using System.Collections;

public class Interact_DisableGameObjects : InteractionScript {
  public GameObject[] toDisable;
  public bool disableInstantly;
  public bool waitForOthersToFinish;

	public override void Do (InteractableElement i) {
		StartCoroutine(DisableObject());
	}

	public override IEnumerator RunYield (InteractableElement i) {
    yield return StartCoroutine(DisableObject());
	}

	private IEnumerator DisableObject () {
		// The wait still happens after an instant disable if waitForOthersToFinish is set.
		if(disableInstantly)
			Disable();

		if(waitForOthersToFinish)
			yield return StartCoroutine(WaitForOthers());

		if(!disableInstantly)
			Disable();

		ActionFinished();
	}

	private void Disable () {
		foreach(GameObject g in toDisable)
			g.SetActive(false);
	}
}
