using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.SceneManagement;

public class LoadSceneScript : MonoBehaviour {
    public int sceneToLoad;
    public Animation playThisAnimationBefore;

    private bool loadingInitiated = false;

	// Update is called once per frame
	void Update () {
        // The flag stops a second Space press from starting another load during the animation.
        if (!loadingInitiated && Input.GetKeyDown(KeyCode.Space))
        {
            loadingInitiated = true;
            StartCoroutine(LoadScene());
        }
	}
    IEnumerator LoadScene()
    {
        if (playThisAnimationBefore != null)
        {
            playThisAnimationBefore.Play();
            while (playThisAnimationBefore.isPlaying)
            {
                yield return null;
            }
        }
        // LoadScene takes effect at the end of the frame, so the next frame is waited for before
        // LevelLoaded. The load destroys the objects of this scene and so would stop this
        // coroutine: this object is kept through it and destroyed afterwards.
        transform.parent = null;
        DontDestroyOnLoad(gameObject);
        SceneManager.LoadScene(sceneToLoad);

        yield return null;
        InputManagerScript.LevelLoaded();
        Destroy(gameObject);
        
    }
}
