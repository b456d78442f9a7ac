/*
 * Plays clipToPlay on anim at the given speed, optionally after WaitForOthers, then calls
 * ActionFinished. A missing anim or clip finishes at once. ResetAnim only poses the clip's start
 * frame.
 */
using UnityEngine;
using System.Collections;

public class Interact_Animation : InteractionScript {

	public Animation anim;	
	public AnimationClip clipToPlay;
  public bool waitForOthersToFinish;
	public float speed = 1;

	public override void Do (InteractableElement i) {
		StartCoroutine(PlayAnimation());
	}

	public override IEnumerator RunYield (InteractableElement i) {
    // The clip named score_screen_out is skipped near the end; with ROUNDS = 5, it is skipped from
    // recentRound 4 on.
    if(clipToPlay != null && clipToPlay.name == "score_screen_out" && Game.recentRound > Game.ROUNDS-2) {
      ActionFinished();
      yield break;
    }

    yield return StartCoroutine(PlayAnimation());
	}

	private IEnumerator PlayAnimation () {	
		if(waitForOthersToFinish)
			yield return StartCoroutine(WaitForOthers());

		if(anim == null || clipToPlay == null) {
			ActionFinished();
			yield break;
		}

		// Sampling applies the start pose before playing; a negative speed starts from the clip
		// end.
		anim[clipToPlay.name].speed = speed;
		if(speed < 0) {
			anim[clipToPlay.name].time = anim[clipToPlay.name].length;
			anim[clipToPlay.name].weight = 1;
			anim[clipToPlay.name].enabled = true;
			anim.Sample();
			anim[clipToPlay.name].enabled = false;
		}
		else {
			anim[clipToPlay.name].time = 0;
			anim[clipToPlay.name].weight = 1;
			anim[clipToPlay.name].enabled = true;
			anim.Sample();
			anim[clipToPlay.name].enabled = false;
		}

    anim.Play(clipToPlay.name);

    while(anim.isPlaying)
      yield return null;

		ActionFinished();
	}

	public void ResetAnim () {
		if(speed < 0) {
			anim[clipToPlay.name].time = anim[clipToPlay.name].length;
			anim[clipToPlay.name].enabled = true;
			anim[clipToPlay.name].weight = 1;
			anim.Sample();
			anim[clipToPlay.name].enabled = false;
		}
		else {
			anim[clipToPlay.name].time = 0;
			anim[clipToPlay.name].enabled = true;
			anim[clipToPlay.name].weight = 1;
			anim.Sample();
			anim[clipToPlay.name].enabled = false;
		}
	}
}
