/*
 * Returns the app to a start scene after a period without input. Only one active instance is kept,
 * and it persists across loads. The timer runs only in scenes with a build index of at least
 * dontResetBeforeSceneNr. HadInput restarts the timer, and DoReset forces a reset at once.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ExhibitionReset : MonoBehaviour {

	public bool active;

	public float resetAfterNoInput=60;
	public int dontResetBeforeSceneNr=2;
	public int levelToLoadForReset=1;

	void Start () {
		if(!active){
			// An inactive instance removes itself and never registers as the persistent one.
			Destroy(gameObject, 0.1f);
			return;
		}
		ExhibitionReset[] all = FindObjectsOfType<ExhibitionReset>();
		foreach(ExhibitionReset a in all){
			if(a!=this){
				Destroy(a.gameObject);
			}
		}
		DontDestroyOnLoad(gameObject);
	}

	private float currentTimer;
	void Update () {
		if (SceneManager.GetActiveScene ().buildIndex < dontResetBeforeSceneNr) {
			return;
		}
		currentTimer += Time.deltaTime;
		if (currentTimer > resetAfterNoInput) {
			Load ();
		}
	}

	void Load(){
		currentTimer = 0;
		// With a Game present, the game resets and everything else is cleared. Otherwise, if the
		// "Continue_Faker" object exists, it is triggered and nothing is reloaded.
		Game game = FindObjectOfType<Game> ();
		if (game != null) {
			game.ResetForExhibition ();
		} else {
			GameObject continueButton = GameObject.Find("Continue_Faker");
			if(continueButton!=null){
				continueButton.GetComponent<InteractableElement>().InteractViaScript();
				return;
			}
		}
		// Every other GameObject, including ones kept with DontDestroyOnLoad, is destroyed before
		// the load so nothing carries over.
		GameObject[] gos = FindObjectsOfType<GameObject> ();
		foreach(GameObject g in gos){
			if(g!=gameObject){
				Destroy(g);
			}
		}
		SceneManager.LoadScene (levelToLoadForReset);
		InputManagerScript.LevelLoaded ();
	}

	public void DoReset(){
		Load ();
	}

	public void HadInput(){
		currentTimer = 0;
	}

}
