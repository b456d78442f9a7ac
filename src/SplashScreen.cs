using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

/// <summary>
/// The splash of scene 0. It stays across the load (DontDestroyOnLoad) and loads scene 1 at once,
/// covering it while it starts; while it exists, scene 1 counts as "came from the splash"
/// (OnlineData, InputManagerScript) and LogoAnimation waits. After splashDuration seconds it calls
/// LogoAnimation.SplashReady and removes itself.
/// </summary>
public class SplashScreen : MonoBehaviour
{
	public float splashDuration = 2f;
	public int sceneToLoad = 1;

	void Start()
	{
		DontDestroyOnLoad(gameObject);
		StartCoroutine(Splash());
	}

	IEnumerator Splash()
	{
		// One frame first, so every object of scene 0 has run its Start (several keep themselves
		// across loads there).
		yield return null;
		SceneManager.LoadScene(sceneToLoad);
		yield return new WaitForSeconds(splashDuration);
		LogoAnimation logo = FindObjectOfType<LogoAnimation>();
		if (logo != null)
		{
			logo.SplashReady();
		}
		Destroy(gameObject);
	}
}
