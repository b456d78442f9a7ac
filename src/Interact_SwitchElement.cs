/*
 * When run, optionally after WaitForOthers, switches components rather than whole GameObjects. It
 * enables the target's InteractableElement, calls Calc on it and shows its MeshRenderer. It can
 * also switch this object's components off and reset every InteractionScript on it. resetAnimOn
 * chooses on which side Interact_Animation.ResetAnim runs.
 */
using System.Collections;
using UnityEngine;

public class Interact_SwitchElement : InteractionScript
{
	public GameObject enableBehavioursOnThis;
    public bool disableOurBehaviours;
    public bool waitForOthersToFinish;

    public enum ResetAnimEnum { none, onDisabled, onEnabled, onBoth}
    public ResetAnimEnum resetAnimOn;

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
        // Only components change and this GameObject stays active, so the coroutine still reaches
        // ActionFinished after Disable.
        Enable(enableBehavioursOnThis);
        if (disableOurBehaviours)
        {
            Disable(gameObject);
        }
        ActionFinished();
    }



    void Enable(GameObject onThis)
    {
        // Each step checks onThis, so a missing target makes Enable do nothing.
        if (onThis && onThis.GetComponent<InteractableElement>())
        {
            onThis.GetComponent<InteractableElement>().enabled = true;
            onThis.GetComponent<InteractableElement>().Calc();
        }
        if (resetAnimOn == ResetAnimEnum.onBoth || resetAnimOn == ResetAnimEnum.onEnabled)
        {
            if (onThis && onThis.GetComponent<Interact_Animation>())
            {
                onThis.GetComponent<Interact_Animation>().ResetAnim();
            }
        }
        if (onThis && onThis.GetComponent<MeshRenderer>())
        {
            onThis.GetComponent<MeshRenderer>().enabled = true;
        }
    }

    /// <summary>
    /// Called only with this GameObject.
    /// </summary>
    void Disable(GameObject onThis)
    {
        if (onThis.GetComponent<InteractableElement>())
        {
            onThis.GetComponent<InteractableElement>().enabled = false;
        }
        if (onThis.GetComponent<MeshRenderer>())
        {
            onThis.GetComponent<MeshRenderer>().enabled = false;
        }

        if (resetAnimOn == ResetAnimEnum.onBoth || resetAnimOn == ResetAnimEnum.onDisabled)
        {
            if (onThis.GetComponent<Interact_Animation>())
            {
                onThis.GetComponent<Interact_Animation>().ResetAnim();
            }
        }

        // Resets every InteractionScript on this object, this one included.
        foreach (InteractionScript interaction in GetComponents<InteractionScript>())
        {
            interaction.Reset();
        }
    }
}
