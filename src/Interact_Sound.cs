/*
 * Plays one clip at the main camera's position on a new object that survives scene loads, and
 * reports completion when the clip stops. With no clip, it reports completion without playing
 * anything.
 */
using System.Collections;
using UnityEngine;

public class Interact_Sound : InteractionScript
{
    public AudioClip ac;
    [Range(0,1)]
    public float vol;

    public override void Do(InteractableElement i)
    {
        if(ac != null)
        {
            StartCoroutine(PlaySound());
        }
        else
        {
            // Without a clip, Do finishes immediately, while RunYield waits one frame first.
            ActionFinished();
        }
    }

    public override IEnumerator RunYield(InteractableElement i)
    {
        if (ac != null)
        {
            yield return StartCoroutine(PlaySound());
        }
        else
        {
            yield return null;
            ActionFinished();
        }
    }

    IEnumerator PlaySound()
    {
        GameObject g = new GameObject(ac.name);
        DontDestroyOnLoad(g);
        // Needs an object tagged MainCamera in the scene.
        g.GetComponent<Transform>().position = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Transform>().position;
        AudioSource audioSource = g.AddComponent<AudioSource>();
        audioSource.clip = ac;
        audioSource.volume = vol;
        audioSource.loop = false;
        audioSource.Play();
        // Destroyed after the clip also when a scene change stops this coroutine first.
        Destroy(g, ac.length + 0.1f);
        while (audioSource.isPlaying)
        {
            yield return null;
        }
        ActionFinished();
        Destroy(g,0.1f);
    }
}
