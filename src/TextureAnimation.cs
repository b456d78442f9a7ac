/*
 * Flipbook animation that swaps a MeshRenderer's main texture through toAnimate. aniTimer grows by
 * deltaTime times animationSpeed and triggers a step at 1, so speed 4 gives one frame every 0.25
 * s. Animation events, Pause and ScriptChangeTexture control when it steps.
 */
using UnityEngine;
using System.Collections;


public class TextureAnimation : MonoBehaviour
{
    public Texture2D[] toAnimate;
    public bool animateOnStart = false;
    public float startDelay = 1f;
    public bool animateOnUpdate = true;
    public float animationSpeed = 4f;
    public bool loop = true;

    private int currentTextureNr = 0;
    private float aniTimer = 0f;
    private bool paused = false;

    void Start()
    {
        if (animateOnStart)
        {
            // Holds automatic stepping until startDelay has passed.
            animateOnUpdate = false;
            StartCoroutine(StartDelay());
        }
    }

    IEnumerator StartDelay()
    {
        yield return new WaitForSeconds(startDelay);
        animateOnUpdate = true;
    }

    void Update()
    {
        if (paused)
        {
            return;
        }

        // The timer keeps growing while stepping is off. AE_StartUpdateAnim resets it so the first
        // step is not immediate.
        aniTimer += Time.deltaTime * animationSpeed;

        if (aniTimer >= 1f && animateOnUpdate)
        {
            ChangeTexture();
        }
    }

    void ChangeTexture()
    {
        Material mat = GetComponent<MeshRenderer>().material;
        // toAnimate needs at least one texture. Without loop, wrapping back to 0 disables the
        // component and leaves the last frame shown.
        currentTextureNr = (currentTextureNr + 1) % toAnimate.Length;

        if (!loop && currentTextureNr == 0)
        {
            enabled = false;
        }
        else
        {
            mat.mainTexture = toAnimate[currentTextureNr];
            aniTimer = 0f;
        }
    }

    public void AE_StartUpdateAnim()
    {
        aniTimer = 0f;
        animateOnUpdate = true;
        enabled = true;
    }

    public void AE_StopAnim()
    {
        aniTimer = 0f;
        animateOnUpdate = false;
    }

    public void Pause(bool setPausedTo)
    {
        paused = setPausedTo;
    }

    public void ScriptChangeTexture()
    {
        // Steps exactly one frame by hand: automatic stepping is paused, looping is forced so the
        // step cannot disable the component, and the object is activated first.
        paused = true;
        loop = true;
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
        ChangeTexture();
    }
}
