/*
 * Sets interaction state when run, optionally after WaitForOthers. It limits interaction to one
 * object's InteractableElements and switches scrolling on the scene's ScrollableElement. It then
 * either makes one element the only usable button or disables it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Interact_SetButtonState : InteractionScript
{
    public bool setTo=true;
    public GameObject activateAllOnThisONLY;
    public InteractableElement script;
    public bool disableScroll;
    public bool enableScroll;
    public bool waitForOthersToFinish;

	public override void Do(InteractableElement i)
    {
        StartCoroutine(EnableObject());
    }

	public override IEnumerator RunYield (InteractableElement i)
	{
		yield return StartCoroutine(EnableObject ());
	}

    IEnumerator EnableObject()
    {
        if(waitForOthersToFinish)
        {
            yield return StartCoroutine(WaitForOthers());
        }
        Set();
        ActionFinished();
    }

    void Set()
    {
        if (activateAllOnThisONLY != null)
        {
            // The true argument also collects inactive children.
            InteractableElement.RemoveAllExcept(new List<InteractableElement>(activateAllOnThisONLY.GetComponentsInChildren<InteractableElement>(true)));
        }
            ScrollableElement scroll = FindObjectOfType<ScrollableElement>();
        // When both flags are set, disabling wins. If the scene has no ScrollableElement, neither
        // call runs.
        if (disableScroll && scroll!=null)
        {
            scroll.DisableScroll();
        }
        else if(enableScroll && scroll != null)
        {
            scroll.EnableScroll();
        }
        if (script != null)
        {
            if (setTo)
            {
                script.AllowInteractionOnlyOnThisButton();
            }
            else
            {
                script.Disable();
            }
        }
    }
}
