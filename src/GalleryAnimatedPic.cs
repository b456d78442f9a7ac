/*
 * Moves a gallery picture leftward each frame and wraps it behind another picture when it passes
 * leftBorder. It lazily loads a saved image file the first time it becomes visible. LateUpdate and
 * Moved share the wrap rule via MoveBack, and LateUpdate then calls Calc on the
 * InteractableElement.
 */
using UnityEngine;
using System.Collections;
using System.IO;

public class GalleryAnimatedPic : MonoBehaviour {

	public float speed=1;

	public float leftBorder;
	public Transform picToGoBehind;
	public float xSpace;

	private Transform tr;
	private InteractableElement ie;

	// Use this for initialization
	void Start () {
		tr = this.GetComponent<Transform>();
		ie = GetComponent<InteractableElement> ();
	}
	
	// Update is called once per frame
	void LateUpdate () {
		tr.position += Vector3.left * speed * Time.deltaTime;
		if (tr.localPosition.x < leftBorder) {
			MoveBack ();
		}
		ie.Calc ();
	}

	void MoveBack(){
		Vector3 newPos = tr.localPosition;
		// Puts this picture xSpace left of picToGoBehind, keeping the other local coordinates.
		newPos.x = picToGoBehind.localPosition.x - xSpace;
		tr.localPosition = newPos;
	}

	public void Moved(float delta){
		// Extra movement scaled by delta on top of the per-frame scroll.
		tr.position += Vector3.left * speed * Time.deltaTime * delta;
		if (tr.localPosition.x < leftBorder) {
			MoveBack ();
		}
	}

	void OnBecameVisible(){
		if (!loaded) {
			StartCoroutine (LoadRandomPic ());
		}
	}

	private bool loaded;
	IEnumerator LoadRandomPic(){
		Debug.Log ("LoadRandomPic");
		// Set before loading, so a failed search is not retried on later visibility.
		loaded = true;
		byte[] bytes = new byte[0];
		// Picks an index from 0 to 8, then steps through the next ones cyclically. Starting at 7,
		// it checks 7, 8, 0, 1 and so on.
		int nr = Random.Range (0, 9);
		string path = PPS.GetStringWithOutPrefix (PPS.IngameGalleryPicPath + nr);
		int tries = 0;
		while (!File.Exists (path) && tries<11) {
			nr = (nr+1)%9;
			path = PPS.GetStringWithOutPrefix (PPS.IngameGalleryPicPath + nr);
			Debug.Log ("try loading at " + path);
			yield return new WaitForSeconds(0.1f);
			tries++;
		}
		// Gives up after 11 misses, 0.1 s apart.
		if (tries == 11) {
			yield break;
		}
		Debug.Log ("Found Pic (" + nr + ")");
		bytes = File.ReadAllBytes (path);
		yield return new WaitForEndOfFrame ();
		// The 2x2 size is only a placeholder; LoadImage resizes the texture to the decoded image.
		Texture2D newPic = new Texture2D (2, 2, TextureFormat.RGB24, false);
		newPic.LoadImage (bytes);
		newPic.Compress (false);
		// The material accessor returns this renderer's own material instance, so other pictures
		// keep their textures.
		GetComponent<MeshRenderer> ().material.mainTexture = newPic;
		yield return new WaitForEndOfFrame ();
		System.GC.Collect ();
	}
}
