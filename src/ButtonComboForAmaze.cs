/*
 * Runs key combos that restart the app, step the audio volume or toggle a static printing flag,
 * and keeps one instance alive across scene loads. Each frame Update records which of the three
 * keys went down and feeds that into every combo's state: started, the step reached and the
 * elapsed time. A combo starts when its first key is pressed. It advances one step per frame on
 * the expected key and ignores other keys. If its time runs out it resets. After its final step it
 * calls Execute.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ButtonComboForAmaze : MonoBehaviour {

	public static bool allowPrinting=true;

	public enum FunctionForCombo{
		Restart_Application,
		ChangeSound,
		SwitchPrinting
	};

	[System.Serializable]
	public class ButtonComboClass{
		[Range(0,2)]
		public int[] comboToFullfill;

		/// <summary>
		/// Seconds allowed from the first key to the last before the combo resets.
		/// </summary>
		public float timeToFullfill;


		public FunctionForCombo functionToExecute;
		[HideInInspector]
		public bool started, executed;
		[HideInInspector]
		public int currentComboProgress;
		[HideInInspector]
		public float timer;
	}

	public KeyCode button1, button2, button3;
	[SerializeField]
	public ButtonComboClass[] buttonCombo;

	//intern stuff
	private bool[] buttonPressed=new bool[3];

	void Awake () {
		// The object survives only if it is the only instance; a later copy from a reloaded scene
		// destroys itself.
		ButtonComboForAmaze[] s = FindObjectsOfType<ButtonComboForAmaze>();
		if(s.Length == 1 ) {
			DontDestroyOnLoad(gameObject);
		} else {
			Destroy(gameObject);
			return;
		}
	}

	void Update () {
		//preCalc
		buttonPressed[0] = buttonPressed[1] = buttonPressed[2] = false;
		if (Input.GetKeyDown (button1)) {
			buttonPressed [0] = true;
		}
		if (Input.GetKeyDown (button2)) {
			buttonPressed [1] = true;
		}
		if (Input.GetKeyDown (button3)) {
			buttonPressed [2] = true;
		}

		//calc
		foreach (ButtonComboClass b in buttonCombo) {
			// Starting does not consume the press: the block below sees the same key and moves to
			// step 1 in this frame, so a one-key combo fires at once.
			if(!b.started){
				if(buttonPressed[b.comboToFullfill[0]]){
					b.started=true;
					b.executed=false;
					b.timer=0;
					b.currentComboProgress=0;
				}
			}
			if(b.started){
				b.timer+=Time.deltaTime;
				// For example, with timeToFullfill 2, a combo [0,1,2] must be finished within 2
				// seconds of pressing button1.
				if(b.timer>b.timeToFullfill){
					b.started=false;
					b.executed=false;
					b.timer=0;
					b.currentComboProgress=0;
					continue;
				}
				// A wrong key neither resets nor advances the combo; only the timeout clears
				// progress.
				if(buttonPressed[b.comboToFullfill[b.currentComboProgress]]){
					b.currentComboProgress++;
					if(b.currentComboProgress==b.comboToFullfill.Length){
						b.executed=true;
						b.started=false;
						b.timer=0;
						b.currentComboProgress=0;
						Execute(b.functionToExecute);
					}
				}
			}
		}
	}

	void Execute(FunctionForCombo function){
		switch(function){
		case FunctionForCombo.Restart_Application:
			// Loads the scene at build index 0.
			SceneManager.LoadScene (0);
			break;
		case FunctionForCombo.ChangeSound:
			// Each combo lowers the volume by 0.2 from 1, reaching about zero after five steps (float
			// rounding may leave a little above zero); the next one restores full volume.
			if (AudioListener.volume < 0.1f) {
				AudioListener.volume=1;
			} else {
				AudioListener.volume-=0.2f;
			}
			break;
		case FunctionForCombo.SwitchPrinting:
			// Static, so every instance shares one flag.
			allowPrinting=!allowPrinting;
			break;
		}
	}

}
