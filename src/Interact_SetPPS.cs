/*
 * Saves ppsValue under ppsString through PPS.SaveValue when run, then reports completion one frame
 * later.
 */
using System.Collections;
using UnityEngine;

public class Interact_SetPPS : InteractionScript
{
    public string ppsString = "";
    public int ppsValue = -1;

	public override void Do(InteractableElement i)
    {
        StartCoroutine(StoreValue());
    }

	public override IEnumerator RunYield (InteractableElement i)
	{
		yield return StartCoroutine(StoreValue ());
	}

    IEnumerator StoreValue()
    {
        PPS.SaveValue(ppsString, ppsValue);
        yield return null;
        ActionFinished();
    }
}
