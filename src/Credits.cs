/*
 * Scrolls a credits root vertically by touch after an intro animation, then eases it to a fixed
 * height once the outro clip plays. OnEnable blocks input until WaitForAnimToEnd sees the
 * animation stop. Update then turns the first touch's vertical delta into a clamped position
 * change. When the outro starts, input is blocked again and LerpOutro takes over the position.
 */
using UnityEngine;
using System.Collections;

public class Credits : MonoBehaviour {

	public Transform scrollableRootElement;
	public float minY, maxY;
	public float scrollSpeed;

	public Animation anim;
	public AnimationClip outroClip;
	public float outroPosToLerp, outroLerpTime;

	public float easeOutTime = 0.5f;

	private bool allowInput;

	// Use this for initialization
	void OnEnable () {
		allowInput = false;
		StartCoroutine (WaitForAnimToEnd (0.5f));

		// Logs the screen height in inches, clamped to 2..50.
		Debug.Log(Mathf.Clamp(Screen.height / Mathf.Clamp(Screen.dpi, 1f, 1000f), 2f, 50f));
		Debug.Log (Screen.dpi);
		Debug.Log (Screen.height);
	}
	
	// Update is called once per frame
	void Update () {
		if (!allowInput) {
			return;
		}
		// Input stays off after this until the next OnEnable.
		if (anim.IsPlaying (outroClip.name)) {
			allowInput=false;
			StartCoroutine(LerpOutro());
			return;
		}
		if (Input.touchCount == 0) {
			if (wasScrolling) {
				StartCoroutine(EaseOut());
			}
			pressedTime = 0;
			wasScrolling = false;
			pressedDist = 0;
			return;
		} else if (Input.touchCount > 0) {
			scrollingDelta = Input.touches[0].deltaPosition.y;
			scrollingTimeDelta = Input.touches[0].deltaTime;
			// A zero or invalid touch time is replaced by 1 so the division below stays finite.
			if (float.IsNaN(scrollingTimeDelta) || float.IsInfinity(scrollingTimeDelta) || scrollingTimeDelta == 0f) {
				scrollingTimeDelta = 1f;
			}
			// This converts the touch delta to frame time and then to inches. For example, 30 px
			// in a 0.016 s touch frame at 0.016 s deltaTime and 300 dpi gives 0.1, and with
			// scrollSpeed 5 that is 0.5 units.
			scrollingDelta = scrollingDelta * (Time.deltaTime / scrollingTimeDelta);
			scrollingDelta /= Mathf.Clamp(Screen.dpi, 1, 1000);
			scrollingDelta *= scrollSpeed;
		}
		
		wasScrolling = true;
		
		Vector3 newPos = scrollableRootElement.position + Vector3.up * scrollingDelta;
		// Keeps the root inside minY..maxY.
		newPos.y = Mathf.Clamp (newPos.y, minY, maxY);
		scrollableRootElement.position = newPos;
	}

	private float scrollingDelta;
	private bool wasScrolling;
	private float pressedTime, pressedDist;
	private float scrollingTimeDelta=1;

	IEnumerator EaseOut()
	{
		wasScrolling = false;
		yield break;
	}

	IEnumerator WaitForAnimToEnd(float initialWait){
		yield return new WaitForSeconds (initialWait);
		while(anim.isPlaying){
			yield return null;
		}
		allowInput = true;
	}

	IEnumerator LerpOutro(){
		Vector3 start = scrollableRootElement.position;
		Vector3 end = start;
		end.y = outroPosToLerp;
		float t = 0;
		// Vector3.Lerp clamps t, so a final step past 1 still lands exactly on end.
		while (t < 1) {
			t+=Time.deltaTime/outroLerpTime;
			scrollableRootElement.position = Vector3.Lerp (start, end, t);
			yield return null;
		}
	}

}
