using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InteractionScript : MonoBehaviour {

    /// <summary>
    /// currentState starts at active, so a script counts as busy until ActionFinished runs.
    /// </summary>
    public enum StateEnum { active = 0, finished = 2 }
    public bool switchInteractionAllowed = false;

	protected StateEnum currentState;

	public bool isPremiumContent = false;

    /*
    Make sure to set up correct "Switch Interactable";
        true          => Once ends, the Code sets InteractableElement SetInteraction to false
        false         => Does not interfering with the SetInteraction Code.
                            Be sure to change the Code yourself

    Code Example:
        The script get started by an interactableElement. The Interactable can call this script multiple times.
        So it needs, that the last call of this script tells the InteractableElement, that it finishes.
        To do this, the script needs to wait for himself.
    */


    public virtual void Do(InteractableElement i)
    {

    }
    public virtual IEnumerator RunYield(InteractableElement i)
    {
		yield break;
	}

	/// <summary>
	/// Call at the end of RunYield; without it IsBusy keeps returning true and WaitForOthers waits
	/// forever.
	/// </summary>
	protected void ActionFinished()
    {
		if (switchInteractionAllowed)
        {
            InteractableElement.SetInteraction(false);
        }
        currentState = StateEnum.finished;
    }

    /// <summary>
    /// Waits until every other InteractionScript on the same object reports finished, checking once
    /// per frame.
    /// </summary>
    protected IEnumerator WaitForOthers()
    {
        InteractionScript[] otherActions = GetComponents<InteractionScript>();

        if (otherActions.Length > 1)
        {
            InteractionScript[] allActions = otherActions;
            // Collects every other script on the object; this script itself is left out.
            otherActions = new InteractionScript[allActions.Length - 1];
            int nr = 0;
            for (int i = 0; i < allActions.Length; i++)
            {
                if (this != allActions[i])
                {
                    otherActions[nr] = allActions[i];
                    nr++;
                }
            }

            bool stillPlaying = true;
            while (stillPlaying)
            {
                stillPlaying = false;
                yield return null;
                foreach (InteractionScript i in otherActions)
                {
                    if (i.IsBusy())
                    {
                        stillPlaying = true;
                    }
                }
            }
        }
        yield return null;
    }

    public bool IsBusy()
    {
        if (currentState == StateEnum.active)
        {
            return true;
        } else
        {
            return false;
        }
    }

    /// <summary>
    /// Stops running actions and makes the script busy again so it can be run once more.
    /// </summary>
    public void Reset()
    {
        StopAllCoroutines();
        currentState = StateEnum.active;

    }
}
