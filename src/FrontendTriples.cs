/*
 * Holds the category list in one persistent object. The newest instance destroys the others on
 * Awake. Other code gets copies of the list or looks up single pictures.
 */
using UnityEngine;
using System.Collections.Generic;

public class FrontendTriples : MonoBehaviour {

	[SerializeField]
	private List<CategoryClass> SerializedCategories;

	void Awake () {
		if (FindObjectsOfType<FrontendTriples> ().Length > 1) {
			foreach(FrontendTriples f in FindObjectsOfType<FrontendTriples>()){
				if(f!=this){
					Destroy(f.gameObject);
				}
			}
		}
	}

	public List<CategoryClass> GetSerializedCategories(){
		Debug.Log ("GetSerializedCategories (" + SerializedCategories.Count + ")");
		// A new list with the same element references, so callers can reorder it without touching
		// the stored one.
		return new List<CategoryClass> (SerializedCategories);
	}

	// Use this for initialization
	void Start () {
		DontDestroyOnLoad (this.gameObject);
	}

	/// <summary>
	/// Returns pics[correct] of the first category whose udid matches, or null if none does.
	/// </summary>
	public PicClass FindByUID(int uid, int correct){
		foreach (CategoryClass c in SerializedCategories) {
			if(c.udid==uid){
				return c.pics[correct];
			}
		}
		return null;
	}

}
