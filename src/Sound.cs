/*
 * Plays audio clips by creating a temporary GameObject at the main camera's position and giving it
 * its own AudioSource. PlaySound and PlaySoundDelayed schedule that object's destruction, while
 * JustPlaySound returns the source and leaves cleanup to the caller. PlaySoundDelayed is an
 * iterator, so it only runs when passed to StartCoroutine on some MonoBehaviour.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Sound : MonoBehaviour
{

    //this is not a singleton
    public static void PlaySound(AudioClip ac, bool dontDestroyOnLevelLoad = false)
    {
        GameObject g = new GameObject(ac.name);

        if (dontDestroyOnLevelLoad == true)
        {
            // Keeps the sound object alive through a scene load, so the clip is not cut off by a
            // level change.
            GameObject.DontDestroyOnLoad(g);
        }

        // Needs an object tagged MainCamera; without one, the next line throws.
        g.GetComponent<Transform>().position = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Transform>().position;

        AudioSource audio = g.AddComponent<AudioSource>();
        audio.clip = ac;
        audio.Play();
        // For a 2.0 s clip the object is destroyed at 2.1 s, just after playback ends.
        Destroy(g, audio.clip.length + 0.1f);
    }

    public static IEnumerator PlaySoundDelayed(float delay, AudioClip ac)
    {
        yield return new WaitForSeconds(delay);
        // This path has no scene-persistence option, so a scene load during the delay or playback
        // removes the object.
        GameObject g = new GameObject(ac.name);

        g.GetComponent<Transform>().position = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Transform>().position;

        AudioSource audio = g.AddComponent<AudioSource>();
        audio.clip = ac;
        audio.Play();
        Destroy(g, audio.clip.length + 0.1f);

    }

    public static AudioSource JustPlaySound(AudioClip ac, bool dontDestroyOnLevelLoad = false)
    {
        GameObject g = new GameObject(ac.name);

        if (dontDestroyOnLevelLoad == true)
        {
            GameObject.DontDestroyOnLoad(g);
        }

        g.GetComponent<Transform>().position = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Transform>().position;

       AudioSource audio = g.AddComponent<AudioSource>();
        audio.clip = ac;
        audio.Play();
        // Nothing here destroys this object, so the caller must remove it.
        return audio;
    }

}
