/*
 * Persistent single instance that copies touches into a static FingerState array each frame and
 * hands it, with the locked finger ids, to every InteractableElement found in the scene. Buttons
 * are rescanned on scene load, by LevelLoaded and by ChangedInteraction, and finger states are
 * reset on focus or pause changes. A button claims a finger through ButtonPressed; the id stays
 * locked until UnlockButton runs or no touches remain.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

public class InputManagerScript : MonoBehaviour {

	/// <summary>
	/// Only this many touches are tracked; with 1, any extra fingers are ignored.
	/// </summary>
	public const int fingerStateStructCount = 1;

	public class FingerState {
		public int fingerId = -1;
		public Vector2 fingerPosition = Vector2.zero;
		public TouchPhase fingerPhase = TouchPhase.Ended;
		public bool locked;

		public FingerState () {
			fingerId = -1;
			fingerPosition = Vector2.zero;
			fingerPhase = TouchPhase.Ended;
			locked = false;
		}
	}

	/// <summary>
	/// The array slots are null until ResetInputs fills them, which Awake does before the first
	/// Update.
	/// </summary>
	private static FingerState[] fingerStates = new FingerState[fingerStateStructCount];
	private static List<InteractableElement> allButtons = new List<InteractableElement>();

	private static int buttonLength = 0;

	private static bool levelLoadedCalled = false;

	private int nr = 0;
	private List<int> lockedIDs = new List<int>();

	void Awake () {
		DontDestroyOnLoad(this.gameObject);

		// The instance now waking survives, and every other one is destroyed.
		if(FindObjectsOfType<InputManagerScript>().Length > 1)
			foreach(InputManagerScript ims in FindObjectsOfType<InputManagerScript>())
				if(ims != this)
					ims.DestroyItself();
		
		ResetInputs();
		LoadButtons(false);

		SceneManager.sceneLoaded += OnSceneLoaded;
	}

	public void DestroyItself () {
		SceneManager.sceneLoaded -= OnSceneLoaded;

		Destroy(gameObject);
	}

	void OnApplicationFocus (bool hasFocus) {
		ResetInputs();
	}

	void OnApplicationPause (bool pauseStatus) {
		ResetInputs();
	}

	void Update () {
		// nr counts filled slots, and locked is rebuilt from lockedIDs each frame.
		nr = 0;
		foreach(Touch finger in Input.touches) {
			fingerStates[nr].fingerId = finger.fingerId;
			fingerStates[nr].fingerPosition = finger.position;
			fingerStates[nr].fingerPhase = finger.phase;
			fingerStates[nr].locked = false;
			foreach(int lockedId in lockedIDs) {
				if(lockedId == fingerStates[nr].fingerId)
					fingerStates[nr].locked = true;
			}

			nr++;
			if(nr >= fingerStateStructCount)
				break;
		}
		
		// Unused slots go back to id -1, so a lifted finger does not linger.
		for(int i = nr; i < fingerStateStructCount; i++) {
			fingerStates[i].fingerId = -1;
			fingerStates[i].fingerPosition = Vector2.zero;
			fingerStates[i].fingerPhase = TouchPhase.Ended;
			fingerStates[i].locked = false;
		}

		if(Input.touchCount == 0)
			lockedIDs.Clear();

		UpdateInputs();
	}

	private void UpdateInputs () {
		for(int i = 0; i < buttonLength; i++) {
			if(allButtons[i] != null)
				allButtons[i].CalcButtonState(fingerStates, ref lockedIDs);
		}	
	}

	void OnSceneLoaded (Scene cur, LoadSceneMode loadMode) {
		Debug.Log("InputManager OnLevelWasLoaded");
		Debug.Log(cur.buildIndex + " loaded");
		// Nothing is done for build index 0, nor for index 1 while a SplashScreen exists.
		if(cur.buildIndex == 0 || (cur.buildIndex == 1 && FindObjectOfType<SplashScreen>())) {
			Debug.Log("... from Splash");
			return;
		}

		// For 0.5 seconds, LevelLoaded skips its own rescan so the buttons are not loaded twice.
		levelLoadedCalled = true;
		LoadButtons(false);
		ResetInputs();
		StartCoroutine(ResetLevelLoaded());
		Debug.Log("InputManager Reseted");
	}

	IEnumerator ResetLevelLoaded () {
		yield return new WaitForSeconds(0.5f);
		levelLoadedCalled = false;
	}

	public static void LevelLoaded () {
		Debug.Log("LevelLoaded called (levelLoadedCalled = " +levelLoadedCalled+")");
		if(!levelLoadedCalled) {
			LoadButtons(true);
			ResetInputs();
		}
	}

	public static void ChangedInteraction () {
		LoadButtons(true);
		ResetInputs();
	}

	/// <summary>
	/// With resetButtons, the old buttons are reset before the list is replaced by the elements now
	/// found.
	/// </summary>
	private static void LoadButtons (bool resetButtons) {
		if(resetButtons){
			foreach(InteractableElement ie in allButtons)
				ie.ResetButton();
		}
		allButtons = new List<InteractableElement>(FindObjectsOfType<InteractableElement>());
		if(allButtons != null)
			buttonLength = allButtons.Count;
		else
			buttonLength = 0;
	}
	
	private static void ResetInputs () {
		for(int i = 0; i < fingerStateStructCount; i++)
			fingerStates[i] = new FingerState();
	}
	
	/// <summary>
	/// Locks the id if a tracked slot holds it. Repeated calls add duplicates, and UnlockButton
	/// removes only one occurrence.
	/// </summary>
	public bool ButtonPressed (int id) {
		for(int i = 0; i < fingerStateStructCount; i++) {
			if(fingerStates[i].fingerId == id){
				fingerStates[i].locked = true;
				lockedIDs.Add(id);
				return true;
			}
		}
		
		return false;
	}
	
	public void UnlockButton (int id) {
		lockedIDs.Remove(id);
	}
}
