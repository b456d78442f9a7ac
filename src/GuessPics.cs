/*
 * Handles one selectable picture in a guess round. A click, tap or key press on it runs CheckPic,
 * which locks the sibling pictures and plays an anticipation clip, then plays win or lose clips on
 * itself and the others and reports to Game. Right and Wrong must set correct before the choice is
 * made. The correct, choosen and pressed flags then pick which outro clip PlayTelephoneGameOut or
 * BurstModeOut plays, and Reset clears all three for the next round.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using System.Collections;
using System.Collections.Generic;

public class GuessPics : MonoBehaviour {
		
	/// <summary>
	/// Projects the collider bounds to screen space; while it is null CheckRect returns false, so
	/// only keys or ScriptClicked can choose this picture.
	/// </summary>
	public Camera camForCast;
	[Tooltip("ANTICIPATION")]
	public AnimationClip choosenClip;
	[Tooltip("CLICKED THIS PIC > CORRECT")]
	public AnimationClip winThisPic;
	[Tooltip("CLICKED THIS PIC > CORRECT > IDLE")]
	public AnimationClip winThisPicIdle;
	[Tooltip("CLICKED THIS PIC > CORRECT > IDLE > ANIMATE OUT")]
	public AnimationClip winThisPicBurstModeOut;
	[Tooltip("CLICKED OTHER PIC > WAS CORRECT > ANIMATE OUR")]
	public AnimationClip winThisNotPicked;
	
	[Tooltip("CLICKED THIS PIC > WRONG")]
	public AnimationClip looseThisPic;
	[Tooltip("CLICKED THIS PIC > WRONG > IDLE")]
	public AnimationClip looseThisPicIdle;
	[Tooltip("CLICKED OTHER PIC > WRONG > THIS IS OUR CORRECT PIC")]
	public AnimationClip looseRightPic;
	[Tooltip("CLICKED OTHER PIC > WRONG > THIS IS OUR CORRECT PIC IDLE")]
	public AnimationClip looseRightPicIdle;
	
	[Tooltip("CLICKED OTHER PIC > WAS WRONG > WE ARE WRONG TOO")]
	public AnimationClip looseNotPicked;
	[Tooltip("CLICKED THIS PIC > WAS WRONG > ANIMATE OUT")]
	public AnimationClip looseThisBurstModeOut;
	[Tooltip("CLICKED OTHER PIC > WRONG > THIS IS OUR CORRECT PIC > ANIMATE OUT")]
	public AnimationClip looseRightPicBurstModeOut;

	public AnimationClip telephoneGame_CorrectOut;
	public AnimationClip telephoneGame_WrongClickedOut;
	public AnimationClip telephoneGame_WrongThisRightOut;
	
	/// <summary>
	/// Keys are scanned only in frames where mouse button 0 did not go down.
	/// </summary>
	public KeyCode[] buttonToPress;
	
	[Tooltip("Cannot be clicked manually!")]
	public bool onlyForResult; 
	
	private BoxCollider boxCollider;
	private Transform tr;
	private Rect rectToInteract;
	
	/// <summary>
	/// correct comes from Right/Wrong, pressed blocks further CheckPic runs, and choosen marks the
	/// picture the player actually picked.
	/// </summary>
	private bool correct;	
	private bool pressed;
	private bool choosen;
	
	public int indexNr;
	/// <summary>
	/// Holds the index that was in place before the last SetIndexNr call.
	/// </summary>
	private int indexNrWas;
	
	void Start () {
		if(onlyForResult)
			return;
		boxCollider = GetComponent<BoxCollider>();
		tr = GetComponent<Transform>();
	}
	void Update () {
		if(onlyForResult)
			return;
		
		// While this static pause flag is set, no input of any kind is read.
		if(Interact_ScriptThing.isPaused)
			return;

		if(Input.GetMouseButtonDown(0)) {
			if(CheckRect(Input.mousePosition))
				StartCoroutine(CheckPic());
		}
		else {
			foreach (KeyCode keyToPress in buttonToPress) {
				if(Input.GetKeyDown(keyToPress)){
					StartCoroutine(CheckPic());
					break;
				}
			}
		}
		
		// Touches are checked in every frame alongside mouse and keys; if two paths fire together,
		// the second CheckPic exits because the first sets pressed before its first yield.
		foreach(Touch finger in Input.touches) {
			// A touch counts on release or cancel, not when it begins.
			if(finger.phase == TouchPhase.Ended || finger.phase == TouchPhase.Canceled) {
				if(CheckRect(finger.position))
					StartCoroutine(CheckPic());
			}
		}
	}

	public void SetIndexNr (int _index) {
		indexNrWas = indexNr;
		indexNr = _index;
	}
	
	public void Right () {
		correct = true;
	}
	
	public void Wrong () {
		correct = false;
	}
	
	public bool IsCorrect () {
		return correct;
	}
	
	/// <summary>
	/// Called on the siblings of the chosen picture so their own CheckPic exits at once; ReEnable
	/// clears only this flag and leaves correct and choosen as they are.
	/// </summary>
	public void Interacted () {
		pressed = true;
	}
	
	public void ReEnable () {
		pressed = false;
	}
	
	public void Reset() {
		correct = false;
		choosen = false;
		pressed = false;
	}

	public void ScriptClicked() {
		StartCoroutine(CheckPic());
	}

	/// <summary>
	/// Polls isPlaying each frame until the win clip ends, then starts the idle clip without
	/// waiting, so the coroutine finishes as the idle begins.
	/// </summary>
	public IEnumerator PlayOurCorrect () {
		Animation ani = GetComponent<Animation>();
		ani.Play(winThisPic.name);
		while(ani.isPlaying)
			yield return null;
		ani.Play(winThisPicIdle.name);
	}	
	
	public IEnumerator PlayWrongViaCorrect () {
		Animation ani = GetComponent<Animation>();
		ani.Play(winThisNotPicked.name);
		while(ani.isPlaying)
			yield return null;
	}

	public IEnumerator PlayOurWrongClicked () {
		Animation ani = GetComponent<Animation>();
		ani.Play(looseThisPic.name);
		while(ani.isPlaying)
			yield return null;
		ani.Play(looseThisPicIdle.name);
	}	
	
	/// <summary>
	/// Started together with PlayOtherCorrect on each sibling; the correct flag decides which of
	/// the two actually plays anything.
	/// </summary>
	public IEnumerator PlayOtherWrong () {
		if(!correct){
			Animation ani = GetComponent<Animation>();
			ani.Play(looseNotPicked.name);
			while(ani.isPlaying)
				yield return null;
		}
	}
	
	public IEnumerator PlayOtherCorrect () {
		if(correct){
			Animation ani = GetComponent<Animation>();
			ani.Play(looseRightPic.name);
			while(ani.isPlaying)
				yield return null;
			ani.Play(looseRightPicIdle.name);

			// In burst mode the correct sibling ends the riddle here, because CheckPic's wrong
			// branch skips RiddleFinished whenever a TeamModi_Burst exists.
			if(FindObjectOfType<TeamModi_Burst>() != null) {
				FindObjectOfType<Game>().RiddleFinished();
				FindObjectOfType<Game>().Interactable_CodeDependent();
			}
		}
	}
	
	/// <summary>
	/// Returns the clip length so the caller can wait. Correct and chosen plays CorrectOut, correct
	/// but not chosen plays WrongThisRightOut, and wrong and chosen plays WrongClickedOut. A wrong
	/// picture that was not chosen plays nothing and returns 0.
	/// </summary>
	public float PlayTelephoneGameOut () {
		if(correct) {
			if(choosen) {
				Animation ani = GetComponent<Animation>();
				ani.Play(telephoneGame_CorrectOut.name);
				return telephoneGame_CorrectOut.length;
			}
			else {
				Animation ani = GetComponent<Animation>();
				ani.Play(telephoneGame_WrongThisRightOut.name);
				return telephoneGame_WrongThisRightOut.length;
			}
		}
		else if(!correct && choosen) {
			Animation ani = GetComponent<Animation>();
			ani.Play(telephoneGame_WrongClickedOut.name);
			return telephoneGame_WrongClickedOut.length;
		}
		return 0f;
	}
	
	/// <summary>
	/// Follows the same case table as PlayTelephoneGameOut with the burst clips; a wrong picture
	/// that was not picked returns 0 and plays nothing.
	/// </summary>
	public float BurstModeOut() {
		if (correct && choosen) {
			Animation ani = GetComponent<Animation>();
			ani.Play(winThisPicBurstModeOut.name);
			return ani[winThisPicBurstModeOut.name].length;
		}
		
		if (!correct && choosen) {
			Animation ani = GetComponent<Animation>();
			ani.Play(looseThisBurstModeOut.name);
			return ani[looseThisBurstModeOut.name].length;
		}
		
		if (correct && !choosen) {
			Animation ani = GetComponent<Animation>();
			ani.Play(looseRightPicBurstModeOut.name);
			return ani[looseRightPicBurstModeOut.name].length;
		}
		return 0f;
	}
	
	/// <summary>
	/// Builds a screen rect from the transform position minus and plus the collider extents, with z
	/// zeroed. For example, position (0,0) and extents (1,0.5) give world corners (-1,-0.5) and
	/// (1,0.5); the rect spans their projected points.
	/// </summary>
	private bool CheckRect (Vector3 inputPos) {
		Vector3 pos = tr.position;
		Vector3 size = boxCollider.bounds.extents;
		size.z = 0;
		pos.z = 0;
		if(camForCast != null) {
			rectToInteract = new Rect (camForCast.WorldToScreenPoint(pos-size).x,
			                           camForCast.WorldToScreenPoint(pos-size).y, 
			                           camForCast.WorldToScreenPoint(pos+size).x - camForCast.WorldToScreenPoint(pos-size).x, 
			                          camForCast.WorldToScreenPoint(pos+size).y - camForCast.WorldToScreenPoint(pos-size).y);
			if(rectToInteract.Contains(inputPos))
				return true;
		}
		return false;
	}
	
	private IEnumerator CheckPic () {
		// The first call sets pressed before yielding, so repeat clicks and pictures locked
		// through Interacted stop here.
		if(pressed)
			yield break;
		pressed = true;
		choosen = true;

		// Siblings are all GuessPics under the same parent; if that yields none, Game's
		// scriptPickedPicThingy list is used instead.
		List<GuessPics> picScripts = new List<GuessPics>(GetComponent<Transform>().parent.GetComponentsInChildren<GuessPics>());

		if(picScripts.Count == 0)
			picScripts = new List<GuessPics>(FindObjectOfType<Game>().scriptPickedPicThingy);
		
		// Removing this leaves only the other pictures for the reactions below.
		picScripts.Remove(this);
		
		foreach(GuessPics gp in picScripts)
			gp.Interacted();
		
		// The result is reported before the anticipation clip. Sibling clips run in parallel and
		// are not awaited, and only our own win sequence delays RiddleFinished.
		if(correct) {
			if(!onlyForResult)
				FindObjectOfType<Game>().PlayCorrect(indexNr);
			
			Animation ani = GetComponent<Animation>();
			ani.Play(choosenClip.name);
			while(ani.isPlaying)
				yield return null;
			foreach(GuessPics gp in picScripts) 
				StartCoroutine(gp.PlayWrongViaCorrect());
			yield return StartCoroutine(PlayOurCorrect());

			if(!onlyForResult)
				FindObjectOfType<Game>().RiddleFinished();

			if(FindObjectOfType<TeamModi_Burst>() != null)
				FindObjectOfType<Game>().Interactable_CodeDependent();
		}
		else {
			if(!onlyForResult)
				FindObjectOfType<Game>().PlayWrong(indexNr);

			Animation ani = GetComponent<Animation>();
			ani.Play(choosenClip.name);
			while(ani.isPlaying)
				yield return null;
			// Each sibling gets both coroutines; the correct one plays its reveal and the wrong
			// ones play their not-picked clip.
			foreach(GuessPics gp in picScripts){
				StartCoroutine(gp.PlayOtherCorrect());
				StartCoroutine(gp.PlayOtherWrong());
			}
			yield return StartCoroutine(PlayOurWrongClicked());
		
			// Burst mode is excluded because there the correct sibling's PlayOtherCorrect calls
			// RiddleFinished.
			if(!onlyForResult && FindObjectOfType<TeamModi_Burst>() == null)
				FindObjectOfType<Game>().RiddleFinished();
		}
	}
}
