/*
 * Sets the attached TextMesh text from the first entry matching the running platform, then
 * disables itself in every case.
 */
using UnityEngine;

public class DeviceSpecificText : MonoBehaviour {

	[System.Serializable]
	public class PlattformSpecificText{
		public RuntimePlatform platform;
		public string text;
	}
 
	[SerializeField]
	public PlattformSpecificText[] specificTexts;

	void Awake () {
		foreach (PlattformSpecificText t in specificTexts) {
			if (t.platform == Application.platform) {
				this.GetComponent<TextMesh>().text=t.text;
				enabled=false;
				break;
			}
		}
		enabled = false;
	}
}
