/*
 * Plays the logo's intro clip and then its idle clip, either at Awake or, when a SplashScreen
 * exists, once SplashReady is called.
 */
using UnityEngine;
using System.Collections;

public class LogoAnimation : MonoBehaviour
{
	public Animation logoAnim;
	public AnimationClip logoIn;
	public AnimationClip logoIdle;

	void Awake ()
	{
		if(FindObjectOfType<SplashScreen>() != null)
		{
			return;
		}
		StartCoroutine(PlayLogoIn());
	}

	public void SplashReady ()
	{
		StartCoroutine(PlayLogoIn());
	}

	
	
	IEnumerator PlayLogoIn()
	{
		logoAnim.Play(logoIn.name);
		// Also stops waiting if the object is deactivated.
		while(logoAnim.gameObject.activeSelf && logoAnim.isPlaying)
		{
			yield return null;
		}
		logoAnim.Play(logoIdle.name);
	}
	
}
