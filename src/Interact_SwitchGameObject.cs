using System.Collections;
using UnityEngine;

/// <summary>
/// Activates one object and optionally deactivates this one, with enable timing and animation
/// resets set per instance.
/// </summary>
public class Interact_SwitchGameObject : InteractionScript
{
	public GameObject toEnable;
    public bool disableThis = true;
    public bool disableInstantly = false;
    public bool enableInstantly = true;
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
        // enableInstantly enables before any wait, otherwise only after the other actions
        // finished.
        if (enableInstantly)
        {
            Enable(toEnable);
        }
        // disableInstantly deactivates this object before any wait. That stops the coroutines
        // running on it, so only the steps below that follow without a wait still run.
        if (disableThis && disableInstantly)
        {
            Disable(gameObject);
        }
        if(waitForOthersToFinish)//so usually this is instant enable but wait for others to be disabled
        {
            yield return StartCoroutine(WaitForOthers());
        }
        if (!enableInstantly)
        {
            Enable(toEnable);
        }
        // Signals completion before this object is deactivated, because deactivation stops
        // coroutines running on it.
        ActionFinished();
        // Without disableInstantly, this object is deactivated last.
        if (disableThis && !disableInstantly)
        {
            Disable(gameObject);
        }
    }

    void Enable(GameObject onThis)
    {
        // toEnable must be set; a null value throws here.
        onThis.SetActive(true);
        if (resetAnimOn == ResetAnimEnum.onBoth || resetAnimOn == ResetAnimEnum.onEnabled)
        {
            if (onThis.GetComponent<Interact_Animation>())
            {
                onThis.GetComponent<Interact_Animation>().ResetAnim();
            }
        }
    }
    void Disable(GameObject onThis)
    {
        onThis.SetActive(false);
        if(resetAnimOn==ResetAnimEnum.onBoth || resetAnimOn==ResetAnimEnum.onDisabled)
        {
            if (onThis.GetComponent<Interact_Animation>())
            {
                onThis.GetComponent<Interact_Animation>().ResetAnim();
            }
        }

        // Resets all interaction scripts on this object so the sequence can run again once it is
        // reactivated.
        foreach (InteractionScript interaction in GetComponents<InteractionScript>())
        {
            interaction.Reset();
        }
    }
}
