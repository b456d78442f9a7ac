/*
 * After an optional delay, plays correctSound or incorrectSound at the main camera on an object
 * that survives scene loads, and reports completion when it stops. The choice depends only on
 * whether this GameObject's name equals Game.correctPicGameObjectName.
 */
using System.Collections;
using UnityEngine;

public class Interact_SoundRightWrong : InteractionScript
{
    [Range(0, 1)]
    public float vol;
    public float delay;
    public AudioClip correctSound, incorrectSound;

    public override void Do(InteractableElement i)
    {
        StartCoroutine(PlaySound());
    }

	public override IEnumerator RunYield (InteractableElement i)
	{
		yield return StartCoroutine(PlaySound ());
	}

    IEnumerator PlaySound()
    {
        // A delay of 0 skips the wait, so the sound starts in the same frame.
        if (delay != 0)
        {
            yield return new WaitForSeconds(delay);
        }

        GameObject g = new GameObject("RightWrongSound");
        DontDestroyOnLoad(g);
        g.GetComponent<Transform>().position = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Transform>().position;
        AudioSource audioSource = g.AddComponent<AudioSource>();
        if (gameObject.name == Game.correctPicGameObjectName)
        {
            audioSource.clip = correctSound;
        }
        else
        {
            audioSource.clip = incorrectSound;
        }
        audioSource.volume = vol;
        audioSource.loop = false;
        audioSource.Play();
        // Destroyed after the clip also when a scene change stops this coroutine first.
        Destroy(g, audioSource.clip.length + 0.1f);
        while (audioSource.isPlaying)
        {
            yield return null;
        }
        ActionFinished();
        Destroy(g, 0.1f);
    }
}
