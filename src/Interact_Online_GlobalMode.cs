/*
 * Handles the button that starts a global online game, and plays a short attention animation when
 * its state changes. SetOurTurn and SetWaitingTurn set gameStartable. EnableObject reads that flag
 * together with two OnlineModi flags to choose between starting the game and a refusal wiggle.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class Interact_Online_GlobalMode : InteractionScript {
	
	public bool gameStartable;

	public Animation stateUpdatedAnim;
	public Animation stillWaitingWiggle;
	public Animation startGameCloseCurtain;
	public AnimationClip startGameCloseCurtainClip;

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

		Debug.Log ("Pressed Interact_Online_GlobalMode");

			// Starting notifies OnlineData, plays the curtain clip to its end, turns off
			// interaction through the static InteractableElement.SetInteraction, and then loads
			// build index 10.
			if (gameStartable || OnlineModi.ReEnactGlobalPicsInRow || OnlineModi.PlayGlobalContinous) {
				GameObject.FindGameObjectWithTag ("OnlineTag").GetComponent<OnlineData> ().GlobalGameStarted ();

				startGameCloseCurtain.gameObject.SetActive (true);
				startGameCloseCurtain.Play (startGameCloseCurtainClip.name);
				while (startGameCloseCurtain.isPlaying) {
					yield return null;
				} 
            InteractableElement.SetInteraction(false);

				SceneManager.LoadScene (10);
			} else {
				stillWaitingWiggle.Play ();
				while (stillWaitingWiggle.isPlaying) {
					yield return null;
				}
			}
			yield return new WaitForEndOfFrame ();
			ActionFinished();

    }

    public void SetOurTurn()
    {
		gameStartable = true;
    }

    public void SetWaitingTurn()
    {
        gameStartable = false;
    }


    /// <summary>
    /// Plays the default clip five times, at speed 3 once, 5 twice, 8 once and 2 once, then hides
    /// the object again.
    /// </summary>
    public IEnumerator ShowStateJustUpdated()
    {
        stateUpdatedAnim.gameObject.SetActive(true);
        stateUpdatedAnim.Play();
        SetSpeed(ref stateUpdatedAnim, 3f);
        yield return StartCoroutine(Play(stateUpdatedAnim, 1));
        SetSpeed(ref stateUpdatedAnim, 5f);
        yield return StartCoroutine(Play(stateUpdatedAnim, 2));
        SetSpeed(ref stateUpdatedAnim, 8f);
        yield return StartCoroutine(Play(stateUpdatedAnim, 1));
        SetSpeed(ref stateUpdatedAnim, 2f);
        yield return StartCoroutine(Play(stateUpdatedAnim, 1));
        stateUpdatedAnim.gameObject.SetActive(false);
        yield break;
    }


    /// <summary>
    /// Sets the default clip state of stateUpdatedAnim to enabled, full weight and the given speed,
    /// which later Play calls then use.
    /// </summary>
    private void SetSpeed(ref Animation a, float speed)
    {
            string stateName = stateUpdatedAnim.clip.name;
            stateUpdatedAnim[stateName].enabled = true;
            stateUpdatedAnim[stateName].weight = 1;
            stateUpdatedAnim[stateName].speed = speed;
    }

    /// <summary>
    /// Each round starts the default clip and waits until it stops, so a times value of 2 plays it
    /// back to back twice.
    /// </summary>
    IEnumerator Play(Animation a, int times)
    {
        
        int x = 0;
        while (x < times)
        {
            a.Play();
            while (a.isPlaying)
            {
                yield return null;
            }
            x++;
        }
    }
}
