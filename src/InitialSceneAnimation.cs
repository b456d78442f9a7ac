/*
 * Plays an intro animation in Awake when Game.recentRound is -1, then calls SetInteraction(false)
 * if allowInteractionAfterwards is set. CurtainReady either triggers skipFirstScreen by script or
 * starts every startAnimations clip.
 */
using UnityEngine;
using System.Collections;

public class InitialSceneAnimation : MonoBehaviour {

	public Animation anim;
	public InteractableElement skipFirstScreen;

	public Animation[] startAnimations;
	public bool allowInteractionAfterwards = true;
	public float speed = 1f;
	
	void Awake () {
		if(Game.recentRound == -1)
			StartCoroutine(PlayAnimation());
	}
	
	public void CurtainReady () {
		if(skipFirstScreen != null) {
			skipFirstScreen.gameObject.SetActive(true);
			skipFirstScreen.InteractViaScript();
		}
		else
		{
			foreach(Animation a in startAnimations) {
				a.Play();
			}
			if(allowInteractionAfterwards)
				InteractableElement.SetInteraction(false);
		}
	}
	
	IEnumerator PlayAnimation () {
		anim.gameObject.SetActive(true);
		
		// Sampling with the state enabled at weight 1 applies the start pose right away; a
		// negative speed plays backward, so time starts at the clip length.
		anim[anim.clip.name].speed = speed;
		if(speed < 0) {
			anim[anim.clip.name].time = anim[anim.clip.name].length;
			anim[anim.clip.name].weight = 1;
			anim[anim.clip.name].enabled = true;
			anim.Sample();
			anim[anim.clip.name].enabled = false;
		}
		else {
			anim[anim.clip.name].time = 0;
			anim[anim.clip.name].weight = 1;
			anim[anim.clip.name].enabled = true;
			anim.Sample();
			anim[anim.clip.name].enabled = false;
		}
		
		anim.Play();
		
		while(anim.isPlaying)
			yield return null;
		
		if(allowInteractionAfterwards)
			InteractableElement.SetInteraction(false);
	}
}
