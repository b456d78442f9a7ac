/*
 * Watches its own Animation. Each time that Animation goes from playing to stopped, it alternately
 * starts and stops tapWhenReadyClip on every Animation in this object and its children that
 * contains that clip.
 */
using UnityEngine;

[RequireComponent (typeof(Animation))]
public class PlayTapWhenReady : MonoBehaviour {
	public AnimationClip tapWhenReadyClip;
	private Animation anim;
    private bool wasPlaying = false;

    private bool blinkedOnce = false;

	void Awake () {
		anim = GetComponent<Animation> ();
    }

    /// <summary>
    /// Detects the falling edge: wasPlaying records that playback was seen, and the frame in which
    /// playback ends triggers one toggle.
    /// </summary>
    void LateUpdate() {
        if (anim.isPlaying && !wasPlaying) {
            wasPlaying = true;
        } else if (wasPlaying && !anim.isPlaying) {
            wasPlaying = false;
            EnableTapWhenReadyObjects();
        }
	}

    void EnableTapWhenReadyObjects() {

        if (!blinkedOnce) {
            // GetComponentsInChildren also returns this object's own Animation. The loop variable
            // hides the field of the same name.
            Animation[] childAnims = GetComponent<Transform>().GetComponentsInChildren<Animation>();
            foreach (Animation anim in childAnims) {
                foreach (AnimationState state in anim) {
                    if (state.name == tapWhenReadyClip.name) {
                        anim.Play(tapWhenReadyClip.name);
                    }
                }
            }
            blinkedOnce = true;
        } else {
            Animation[] childAnims = GetComponent<Transform>().GetComponentsInChildren<Animation>();
            foreach (Animation anim in childAnims) {
                foreach (AnimationState state in anim) {
                    if (state.name == tapWhenReadyClip.name) {
                        // Stop with no argument halts every clip on that Animation, not only the
                        // tap clip.
                        anim.Stop();
                    }
                }
            }
            wasPlaying = false;
            blinkedOnce = false;
        }
    }

}
