/*
 * Plays the clips in animationOrder one after another on this GameObject's Animation, each at the
 * speed with the same index in speeds. It starts a new coroutine for each next clip. After the
 * last clip has started, it optionally loops that clip, and when allowInteractionAfterwards is set
 * it calls InteractableElement.SetInteraction(false).
 */
using UnityEngine;
using System.Collections;

public class PlayAnimationAfter : MonoBehaviour {
    public AnimationClip[] animationOrder;
    public float[] speeds;
    private Animation anim;

    public bool allowInteractionAfterwards = true;
    public bool loopLastOne = true;

    private int nr = 0;

	void Awake () {
        anim = GetComponent<Animation>();

	    if (anim != null){
            StartCoroutine(PlayAnimation());
        }
	}

    /// <summary>
    /// animationOrder and speeds are read with the same index, so speeds needs at least as many
    /// entries as animationOrder has clips.
    /// </summary>
    IEnumerator PlayAnimation() {
        anim[animationOrder[nr].name].speed = speeds[nr];

        // A negative speed plays the clip backwards, so the clip is sampled at its end instead of
        // its start. In both cases the clip is disabled after sampling, so Play starts it from
        // that pose.
        if (speeds[nr] < 0) {
            anim[(animationOrder[nr].name)].time = anim[(animationOrder[nr].name)].length;
            anim[(animationOrder[nr].name)].weight = 1f;
            anim[(animationOrder[nr].name)].enabled = true;
            anim.Sample();
            anim[(animationOrder[nr].name)].enabled = false;
        } else {
            anim[(animationOrder[nr].name)].time = 0;
            anim[(animationOrder[nr].name)].weight = 1f;
            anim[(animationOrder[nr].name)].enabled = true;
            anim.Sample();
            anim[(animationOrder[nr].name)].enabled = false;
        }


        // With loopLastOne set, the final clip loops and the coroutine does not wait for it, since
        // a looping clip keeps isPlaying true. Every other clip is waited for until nothing on the
        // Animation is playing.
        if (loopLastOne) {
            if (nr +1 == animationOrder.Length) {
                anim[(animationOrder[nr].name)].wrapMode = WrapMode.Loop;
                anim.Play(animationOrder[nr].name);
            } else {
                anim.Play(animationOrder[nr].name);
                while (anim.isPlaying) {
                    yield return null;
                }
            }
        } else {
            anim.Play(animationOrder[nr].name);
            while (anim.isPlaying) {
                yield return null;
            }
        }

        nr++;

        if (nr >= animationOrder.Length) {

            if (allowInteractionAfterwards)
                InteractableElement.SetInteraction(false);

            yield break;
        } else {
            // Each next clip runs in a new coroutine started from this one.
            StartCoroutine(PlayAnimation());
        }

    }

}
