/*
 * Turns an object with a box collider into a touch button. It projects the collider onto the
 * screen as a pixel rectangle and runs a small press state machine against finger data handed in
 * from outside. Calc builds the rectangle, CalcButtonState advances the states, and each
 * transition swaps textures, moves the visual transform and plays a sound. A completed press locks
 * the button and sets a static flag shared by every instance, then runs the configured
 * InteractionScript coroutines; buttons stay blocked until some caller clears that flag. Static
 * helpers apply recalculation, removal or input resets to every instance FindObjectsOfType
 * returns.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class InteractableElement : MonoBehaviour
{
    /// <summary>
    /// currentState moves from passive to pressed when a finger lands inside. It switches between
    /// pressed and notPressed as that finger leaves and re-enters, and goes back to passive on
    /// cancel. On release inside it becomes activated, then passive again after a short delay.
    /// </summary>
    public enum ButtonState { passive, pressed, notPressed, activated };
    /// <summary>
    /// The explicit numbers are what Unity stores for this serialized field, so changing them
    /// changes what saved scenes and prefabs load as.
    /// </summary>
    public enum DoOnButtonEnum { changeTextures = 0, changeTransform = 4, changeTexturesAndTransform = 8 };
    /// <summary>
    /// justRun starts a behaviour and moves straight on; waitForEnd holds the behaviour loop until
    /// that coroutine finishes.
    /// </summary>
    public enum HowWeDo { justRun, waitForEnd };

    /// <summary>
    /// When false, RunBehaviours releases this button's own lock once its behaviours are done;
    /// ResetScript restores the value it had in Awake.
    /// </summary>
    public bool buttonInteractableOnlyOnce = true;
	/// <summary>
	/// Only gates the Game.Interactable_CodeDependent call at the end of RunBehaviours;
	/// AllowInteractionAgain makes that call regardless.
	/// </summary>
	public bool allowUserToContinueIngame = true;

    /// <summary>
    /// One entry per behaviour, run in array order by RunBehaviours.
    /// </summary>
    [System.Serializable]
    public class InteractionBehaviour
    {
        public InteractionScript doThis;
        public HowWeDo doSo;
    }

    /// <summary>
    /// Screen-space pixel area that touches are tested against, rebuilt by Calc; Remove parks it at
    /// a zero-size rect so nothing hits it.
    /// </summary>
    private Rect rectToInteract;
    private Camera camForCast;
    public KeyCode[] buttonToPress;
    /// <summary>
    /// Per-button lock set on activation and by Disable; it is checked together with
    /// denyInteraction before any touch is handled.
    /// </summary>
    private bool onlyInteractableOnce;
	/// <summary>
	/// Copy of buttonInteractableOnlyOnce taken in Awake, so ResetScript can undo runtime changes
	/// made by AnimationEvent_AllowInteraction, Disable or Enable.
	/// </summary>
	private bool buttonInteractableOnlyOnce_reset;
    private InputManagerScript inputScript;
    private ButtonState currentState;
    /// <summary>
    /// Assigned only in ResetButtonState, and only when the first state texture exists; while it is
    /// null, every texture swap is skipped.
    /// </summary>
    private Material buttonMat;

    public DoOnButtonEnum buttonStateAnim;
    [Tooltip("3 States (passive, pressed, activated)")]
    public Texture2D[] buttonStateTextures;
    [Tooltip("3 States (pressed, canceled, activated)")]
    public AudioClip[] buttonStateSounds;
    [Tooltip("Leave empty to use its own MeshRenderer")]
    public MeshRenderer useThisButtonMr;
    public Transform useThisButtonTr;

    /// <summary>
    /// Index 0 holds the passive pose and index 1 the pressed pose. A localScale of zero in either
    /// means the position is copied and the current scale is kept.
    /// </summary>
    [Tooltip("2 States (passive, pressed)")]
    public Transform[] buttonStateTransforms;

    /// <summary>
    /// Finger id owning the current press; -1 means none.
    /// </summary>
    private int pressedID = -1;
    private float hackTimer;
	[SerializeField]
    public InteractionBehaviour[] doAllThis;

	public bool checkForOutCurtain;

	/// <summary>
	/// Buttons parked by RemoveAllExcept. Calc skips them, so their rect stays off-screen until the
	/// list is emptied and they are recalculated.
	/// </summary>
	private static List<InteractableElement> removedButtons = new List<InteractableElement>();
	/// <summary>
	/// Shared by all instances: one activation blocks every button until a caller clears it.
	/// </summary>
	private static bool denyInteraction = false;

	/// <summary>
	/// Blocks or allows all buttons at once. While OnlineData.popupsIncoming is set, the call is
	/// ignored entirely, including the notification.
	/// </summary>
	public static void SetInteraction(bool deny)
	{
		if (OnlineData.popupsIncoming)
		{
			return;
		}
		denyInteraction = deny;
		// Allowing rebuilds every found button's rect from its current collider and camera before
		// input resumes; denying leaves rects as they are.
		if (!denyInteraction)
		{
			InteractableElement[] eles = FindObjectsOfType<InteractableElement>();
			foreach (InteractableElement el in eles)
			{
				el.Calc();
			}
		}
		// InputManagerScript is told only after the flag and rects are updated.
		InputManagerScript.ChangedInteraction();
    }

	/// <summary>
	/// Same rect rebuild as an allowing SetInteraction, but it leaves denyInteraction and the input
	/// manager untouched.
	/// </summary>
	public static void RecalcWithoutInteraction()
	{
		InteractableElement[] eles = FindObjectsOfType<InteractableElement>();
		foreach (InteractableElement el in eles)
		{
			el.Calc();
		}
	}

	/// <summary>
	/// Parks every found button that is not in them, rebuilds the rects of those that are, then
	/// opens interaction. The list is emptied first, so a button parked by an earlier call is
	/// recalculated if it is now in them, and parked again if it is not. Unlike SetInteraction,
	/// this clears the flag even while popups are incoming.
	/// </summary>
	public static void RemoveAllExcept(List<InteractableElement> them)
	{
        EmptyRemoveExceptions();
        InteractableElement[] eles = FindObjectsOfType<InteractableElement>();
		foreach (InteractableElement el in eles)
		{
			if (!them.Contains(el))
			{
				el.Remove();
				removedButtons.Add(el);
			}
			else
			{
				el.Calc();
			}
		}
		denyInteraction = false;
		InputManagerScript.ChangedInteraction();
	}

	public static void EmptyRemoveExceptions()
	{
		removedButtons = new List<InteractableElement>();
	}

	/// <summary>
	/// Drops any press in progress on every found button.
	/// </summary>
	public static void WeScrolled()
	{
		InteractableElement[] eles = FindObjectsOfType<InteractableElement>();
		foreach (InteractableElement el in eles)
		{
			el.ResetInputByScrolled();
		}
	}

	/// <summary>
	/// Does exactly what WeScrolled does.
	/// </summary>
	public static void WeActivatedShareScreenAdjustments()
	{
		InteractableElement[] eles = FindObjectsOfType<InteractableElement>();
		foreach (InteractableElement el in eles)
		{
			el.ResetInputByScrolled();
		}
	}
	

	public static bool IsInteractionAllowed()
	{
		return !denyInteraction;
	}

	public static int GetAllCurrentButtons()
	{
		return FindObjectsOfType<InteractableElement>().Length;
	}

	public static int GetAllActiveButtons()
	{
		InteractableElement[] eles = FindObjectsOfType<InteractableElement>();
		int counter = 0;
		foreach (InteractableElement el in eles)
		{
			// Counts only found buttons whose component is also enabled.
			if (el.isActiveAndEnabled)
			{
				counter++;
			}
		}

		return counter;
	}

	public static int GetExceptionButtons()
	{
		return removedButtons.Count;
	}

	/// <summary>
	/// Tests a screen-pixel point against the rect from Calc; a removed button's zero-size rect
	/// never contains anything.
	/// </summary>
	public bool ContainPoint(Vector2 p)
	{
		if (rectToInteract.Contains (p)) {
			return true;
		} else {
			return false;
		}
	}

	/// <summary>
	/// False when this button's own lock is set or the shared flag blocks all buttons.
	/// </summary>
	public bool IsInteractable()
	{
        if (onlyInteractableOnce || denyInteraction)
        {
            return false;
        } else
        {
            return true;
        }

    }

    /// <summary>
    /// Besides restoring this button, it clears the shared flag, reopening every button, without
    /// notifying the input manager.
    /// </summary>
    public void ResetScript()
    {
		buttonInteractableOnlyOnce = buttonInteractableOnlyOnce_reset;
		onlyInteractableOnce = false;
		denyInteraction = false;
        ResetButtonState();
    }

	void Awake () 
	{
		// Needs an object tagged InputScript in the scene; CalcButtonState does nothing while this
		// lookup has produced no InputManagerScript.
		inputScript = GameObject.FindGameObjectWithTag ("InputScript").GetComponent<InputManagerScript> ();
		camForCast = Camera.main;

		// Without a main camera, setup stops here and all of Awake is retried after two seconds,
		// so the reset value, visuals and rect are not prepared until a camera exists.
		if (camForCast == null) {
			Debug.LogError ("MainCam == null. WHAAAT?");
			Invoke ("Awake", 2.0f);
			return;
		} else if (camForCast.name.Contains("toDelete"))
        {
			Debug.Log ("Choosen wrong cam. Fixing right now...");
			GameObject[] camCollection = GameObject.FindGameObjectsWithTag ("MainCamera");
			foreach (GameObject cam in camCollection) {
				if (!cam.name.Contains ("toDelete")) {
					camForCast = cam.GetComponent<Camera>();
					break;
				}
			}
		}

		// Captured before anything at runtime can change it.
		buttonInteractableOnlyOnce_reset = buttonInteractableOnlyOnce;
		// Both texture modes need a renderer, with the object's own MeshRenderer as the fallback.
		if (buttonStateAnim == DoOnButtonEnum.changeTextures || buttonStateAnim == DoOnButtonEnum.changeTexturesAndTransform)
		
		{
			if (useThisButtonMr == null)
			{
				useThisButtonMr = GetComponent<MeshRenderer> ();
				if (useThisButtonMr == null)
				{
					Debug.LogWarning ("useThisButtonMr on " + gameObject.name + " not assigned. ButtonManager cannot change textures in this case!");
				}
			}
		}
		if (buttonStateAnim == DoOnButtonEnum.changeTransform || buttonStateAnim == DoOnButtonEnum.changeTexturesAndTransform) 
		{
			if (useThisButtonTr == null) 
			{
				Debug.LogWarning ("useThisButtonTr on " + gameObject.name + " not assigned. ButtonManager cannot change transform components in this case!");
			}
				
		}
		// Only the pure transform mode gets defaults: both poses point at the object's own
		// transform, which is also the one moved, so presses cause no visible movement. The
		// combined mode only gets the warning.
		if (buttonStateAnim == DoOnButtonEnum.changeTransform)
		{
			if (buttonStateTransforms == null || buttonStateTransforms.Length == 0) {

				buttonStateTransforms = new Transform[2];
				buttonStateTransforms [0] = GetComponent<Transform>();
				buttonStateTransforms [1] = GetComponent<Transform>();
				useThisButtonTr = GetComponent<Transform>();
			} 
		
		}
		// ResetButtonState runs before Calc so the passive state, first texture and buttonMat are
		// in place before touches are tested.
		ResetButtonState();
		Calc ();
	}

	/// <summary>
	/// Projects the box collider onto the screen and stores the result in rectToInteract. Example:
	/// position (0,0,0), centre zero and extents (1,0.5) give corners (-1,-0.5,0) and (1,0.5,0). If
	/// the camera maps them to pixels (100,200) and (300,260), the rect becomes x 100, y 200, width
	/// 200, height 60.
	/// </summary>
	public void Calc()
    {
        if (removedButtons.Contains(this))
        {
            return;
        }

		BoxCollider coll = GetComponent<BoxCollider> ();
        Transform trans = GetComponent<Transform>();
        Vector3 pos = trans.position;

        //BoxCollSize calculated by myself because the collider is in this state enabled == false
        if (!coll.enabled)
        {
            // A disabled collider reports empty bounds, hence the temporary enable before reading
            // the extents.
            coll.enabled = true;
        }

        Vector3 size = coll.bounds.extents;
        // The centre offset is scaled by lossyScale on x and y only; rotation is not applied.
        pos.x += (coll.center.x * trans.lossyScale.x);
        pos.y += (coll.center.y * trans.lossyScale.y);
        // The collider is left disabled after every Calc, whether or not it started enabled;
        // touches go through the rect, not physics.
        coll.enabled = false;


        // Flattening both to z 0 projects the corners from the z 0 plane, whatever the button's
        // depth.
        size.z = 0;
        pos.z = 0;

        // With no camera yet, Camera.main is adopted and Calc retried once. If there is no main
        // camera either, the error is logged and the previous rect is kept.
        if (camForCast != null) {
			rectToInteract = new Rect (camForCast.WorldToScreenPoint (pos - size).x, camForCast.WorldToScreenPoint (pos - size).y, 
				(camForCast.WorldToScreenPoint (pos + size).x - camForCast.WorldToScreenPoint (pos - size).x),
				(camForCast.WorldToScreenPoint (pos + size).y - camForCast.WorldToScreenPoint (pos - size).y));
		} else if (Camera.main == null) {
			Debug.LogError ("Calc button on " + gameObject.name + " has not camForCast");
		} else {
			camForCast = Camera.main;
			Calc ();
		}

	}

	/// <summary>
	/// Moves the rect to a zero-size area off-screen. Rect.Contains is never true at zero width, so
	/// the button ignores touches until Calc runs again.
	/// </summary>
	public void Remove()
	{
		rectToInteract = new Rect(-700, -700, 0, 0);
    }

    /// <summary>
    /// buttonMat comes from Renderer.material, which gives this renderer its own material instance,
    /// so texture swaps do not affect other objects. Transforms are reset only inside the
    /// texture-mode branch, so a pure changeTransform button keeps its current pose here.
    /// </summary>
    void ResetButtonState()
    {
        currentState = ButtonState.passive;
        if (buttonStateAnim == DoOnButtonEnum.changeTextures || buttonStateAnim == DoOnButtonEnum.changeTexturesAndTransform)
        {
            if (useThisButtonMr != null && buttonStateTextures != null && buttonStateTextures.Length > 0 && buttonStateTextures[0] != null)
            {
                buttonMat = useThisButtonMr.material;
                buttonMat.mainTexture = buttonStateTextures[0];
            }
            if (useThisButtonTr != null)
            {
                // In the combined mode with useThisButtonTr set, buttonStateTransforms needs at
                // least one entry.
                useThisButtonTr.position = buttonStateTransforms[0].position;
                if (buttonStateTransforms[0].localScale != Vector3.zero)
                {
                    useThisButtonTr.localScale = buttonStateTransforms[0].localScale;
                }
            }
        }
        onlyInteractableOnce = false;
    }

    /// <summary>
    /// Called with the current finger slots and the ids already claimed, and makes at most one
    /// transition per call. Slots with fingerId -1 are empty, and only the first
    /// fingerStateStructCount entries are read.
    /// </summary>
    public void CalcButtonState(InputManagerScript.FingerState[] fingers, ref List<int> lockedIds)
    {
        if (denyInteraction)
        {
            return;
        }

		if (onlyInteractableOnce)
        {
            return;
        }

        if (inputScript == null)
        {
            return;
        }

        switch (currentState)
        {
            case ButtonState.passive:

                // A new press needs a finger that is not claimed, still down, inside the rect and
                // accepted by the input manager's ButtonPressed; the first match wins.
                for (int i = 0; i < InputManagerScript.fingerStateStructCount; i++)
                {
                    if (fingers[i].fingerId > -1)
                    {
                        if (!lockedIds.Contains(fingers[i].fingerId) && fingers[i].fingerPhase != TouchPhase.Ended && fingers[i].fingerPhase != TouchPhase.Canceled)
                        {
                            if (rectToInteract.Contains(fingers[i].fingerPosition) && inputScript.ButtonPressed(fingers[i].fingerId))
                            {
                                ButtonGotPressed(fingers[i].fingerId);
                                return;
                            }
                        }
                    }
                }
                break;
            case ButtonState.pressed:

                // Follows only the finger that started the press. Inside the rect its phase
                // decides release or cancel; outside, the button looks unpressed but keeps
                // tracking that finger.
                for (int i = 0; i < InputManagerScript.fingerStateStructCount; i++)
                {
                    if (fingers[i].fingerId == pressedID)
                    {
                        if (rectToInteract.Contains(fingers[i].fingerPosition))
                        {
                            ButtonStillPressed(fingers[i].fingerPhase);
                            return;
                        }
                        else
                        {
                            ButtonLostFocus();
                            return;
                        }
                    }
                }
                // The tracked finger is no longer in any slot, so the press is cancelled.
                ButtonGotCanceled();
                break;
            case ButtonState.notPressed:

                // Re-entering the rect restores the pressed look; ending outside cancels without
                // activating.
                for (int i = 0; i < InputManagerScript.fingerStateStructCount; i++)
                {
                    if (fingers[i].fingerId == pressedID)
                    {
                        if (rectToInteract.Contains(fingers[i].fingerPosition))
                        {
                            ButtonGainFocus();
                            return;
                        }
                        else
                        {
                            ButtonStillUnfocused(fingers[i].fingerPhase);
                            return;
                        }
                    }
                }
                ButtonGotCanceled();
                break;
            // Nothing happens here. ButtonAfterActivation returns to passive after the delay,
            // while onlyInteractableOnce and the shared flag still block new presses.
            case ButtonState.activated:

                break;
            default:
                break;
        }
    }

    public void ResetButton()
    {
        ResetButtonState();
    }

    /// <summary>
    /// Records the finger, shows texture 1 and pose 1, and plays sound 0. The transform modes
    /// expect at least two buttonStateTransforms and a set useThisButtonTr.
    /// </summary>
    void ButtonGotPressed(int id)
    {
        pressedID = id;
        currentState = ButtonState.pressed;
        switch (buttonStateAnim)
        {
            case DoOnButtonEnum.changeTextures:
                if (buttonMat != null && buttonStateTextures != null && buttonStateTextures.Length > 1 && buttonStateTextures[1] != null)
                {
                    buttonMat.mainTexture = buttonStateTextures[1];
                }
                break;
            case DoOnButtonEnum.changeTexturesAndTransform:
                if (buttonMat != null && buttonStateTextures != null && buttonStateTextures.Length > 1 && buttonStateTextures[1] != null)
                {
                    buttonMat.mainTexture = buttonStateTextures[1];
                }
                useThisButtonTr.position = buttonStateTransforms[1].position;
                if (buttonStateTransforms[1].localScale != Vector3.zero)
                {
                    useThisButtonTr.localScale = buttonStateTransforms[1].localScale;
                }
                break;
            case DoOnButtonEnum.changeTransform:
                useThisButtonTr.position = buttonStateTransforms[1].position;
                if (buttonStateTransforms[1].localScale != Vector3.zero)
                {
                    useThisButtonTr.localScale = buttonStateTransforms[1].localScale;
                }
                break;

            default:
                break;
        }
        if (buttonStateSounds != null && buttonStateSounds.Length > 0)
        {
            Sound.PlaySound(buttonStateSounds[0], true);
        }
    }

    /// <summary>
    /// Shows the passive look but keeps pressedID, so the same finger can win the button back.
    /// </summary>
    void ButtonLostFocus()
    {
        currentState = ButtonState.notPressed;
        switch (buttonStateAnim)
        {
            case DoOnButtonEnum.changeTextures:
                if (buttonMat != null && buttonStateTextures != null && buttonStateTextures.Length > 0 && buttonStateTextures[0] != null)
                {
                    buttonMat.mainTexture = buttonStateTextures[0];
                }
                break;
            case DoOnButtonEnum.changeTexturesAndTransform:
                if (buttonMat != null && buttonStateTextures != null && buttonStateTextures.Length > 0 && buttonStateTextures[0] != null)
                {
                    buttonMat.mainTexture = buttonStateTextures[0];
                }
                useThisButtonTr.position = buttonStateTransforms[0].position;
                if (buttonStateTransforms[0].localScale != Vector3.zero)
                {
                    useThisButtonTr.localScale = buttonStateTransforms[0].localScale;
                }
                break;
            case DoOnButtonEnum.changeTransform:
                useThisButtonTr.position = buttonStateTransforms[0].position;
                if (buttonStateTransforms[0].localScale != Vector3.zero)
                {
                    useThisButtonTr.localScale = buttonStateTransforms[0].localScale;
                }
                break;

            default:
                break;
        }
    }

    void ButtonGainFocus()
    {
        currentState = ButtonState.pressed;
        switch (buttonStateAnim)
        {
            case DoOnButtonEnum.changeTextures:
                if (buttonMat != null && buttonStateTextures != null && buttonStateTextures.Length > 1 && buttonStateTextures[1] != null)
                {
                    buttonMat.mainTexture = buttonStateTextures[1];
                }
                break;
            case DoOnButtonEnum.changeTexturesAndTransform:
                if (buttonMat != null && buttonStateTextures != null && buttonStateTextures.Length > 1 && buttonStateTextures[1] != null)
                {
                    buttonMat.mainTexture = buttonStateTextures[1];
                }
                useThisButtonTr.position = buttonStateTransforms[1].position;
                if (buttonStateTransforms[1].localScale != Vector3.zero)
                {
                    useThisButtonTr.localScale = buttonStateTransforms[1].localScale;
                }
                break;
            case DoOnButtonEnum.changeTransform:
                useThisButtonTr.position = buttonStateTransforms[1].position;
                if (buttonStateTransforms[1].localScale != Vector3.zero)
                {
                    useThisButtonTr.localScale = buttonStateTransforms[1].localScale;
                }
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Hands pressedID back to the input manager through UnlockButton, returns to the passive state
    /// and look, and plays sound 1 if present.
    /// </summary>
    void ButtonGotCanceled()
    {
        inputScript.UnlockButton(pressedID);
        pressedID = -1;
        currentState = ButtonState.passive;
        switch (buttonStateAnim)
        {
            case DoOnButtonEnum.changeTextures:
                if (buttonMat != null && buttonStateTextures != null && buttonStateTextures.Length > 0 && buttonStateTextures[0] != null)
                {
                    buttonMat.mainTexture = buttonStateTextures[0];
                }
                break;
            case DoOnButtonEnum.changeTexturesAndTransform:
                if (buttonMat != null && buttonStateTextures != null && buttonStateTextures.Length > 0 && buttonStateTextures[0] != null)
                {
                    buttonMat.mainTexture = buttonStateTextures[0];
                }
                useThisButtonTr.position = buttonStateTransforms[0].position;
                if (buttonStateTransforms[0].localScale != Vector3.zero)
                {
                    useThisButtonTr.localScale = buttonStateTransforms[0].localScale;
                }
                break;
            case DoOnButtonEnum.changeTransform:
                useThisButtonTr.position = buttonStateTransforms[0].position;
                if (buttonStateTransforms[0].localScale != Vector3.zero)
                {
                    useThisButtonTr.localScale = buttonStateTransforms[0].localScale;
                }
                break;

            default:
                break;
        }
        if (buttonStateSounds != null && buttonStateSounds.Length > 1)
        {
            Sound.PlaySound(buttonStateSounds[1], true);
        }
    }

    /// <summary>
    /// Only the pure texture mode shows the third texture; the combined and transform modes go
    /// straight back to the passive look. Sound 2 plays, the behaviours start, and the passive look
    /// is reapplied 0.25 seconds later.
    /// </summary>
    void ButtonGotActivated()
    {
        inputScript.UnlockButton(pressedID);
        pressedID = -1;
        currentState = ButtonState.activated;
        switch (buttonStateAnim)
        {
            case DoOnButtonEnum.changeTextures:
                if (buttonMat != null && buttonStateTextures != null && buttonStateTextures.Length > 2 && buttonStateTextures[2] != null)
                {
                    buttonMat.mainTexture = buttonStateTextures[2];
                }
                break;
            case DoOnButtonEnum.changeTexturesAndTransform:
                if (buttonMat != null && buttonStateTextures != null && buttonStateTextures.Length > 0 && buttonStateTextures[0] != null)
                {
                    buttonMat.mainTexture = buttonStateTextures[0];
                }
                useThisButtonTr.position = buttonStateTransforms[0].position;
                if (buttonStateTransforms[0].localScale != Vector3.zero)
                {
                    useThisButtonTr.localScale = buttonStateTransforms[0].localScale;
                }
                break;
            case DoOnButtonEnum.changeTransform:
                useThisButtonTr.position = buttonStateTransforms[0].position;
                if (buttonStateTransforms[0].localScale != Vector3.zero)
                {
                    useThisButtonTr.localScale = buttonStateTransforms[0].localScale;
                }
                break;

            default:

                break;
        }
        if (buttonStateSounds != null && buttonStateSounds.Length > 2)
        {
            Sound.PlaySound(buttonStateSounds[2], true);
        }
        Interact();
		Invoke ("ButtonAfterActivation", 0.25f);
	}

    /// <summary>
    /// Moved or stationary phases change nothing; only Ended activates and Canceled cancels.
    /// </summary>
    void ButtonStillPressed(TouchPhase phase)
    {
        if (phase == TouchPhase.Canceled)
        {
            ButtonGotCanceled();
        }
        else if (phase == TouchPhase.Ended)
        {
            ButtonGotActivated();
        }
    }

	/// <summary>
	/// Restores state and visuals only; both locks are untouched.
	/// </summary>
	void ButtonAfterActivation()
	{
		currentState = ButtonState.passive;
		switch (buttonStateAnim)
		{
		case DoOnButtonEnum.changeTextures:
			if (buttonMat != null && buttonStateTextures != null && buttonStateTextures.Length > 0 && buttonStateTextures[0] != null)
			{
				buttonMat.mainTexture = buttonStateTextures[0];
			}
			break;
		case DoOnButtonEnum.changeTexturesAndTransform:
			if (buttonMat != null && buttonStateTextures != null && buttonStateTextures.Length > 0 && buttonStateTextures[0] != null)
			{
				buttonMat.mainTexture = buttonStateTextures[0];
			}
			useThisButtonTr.position = buttonStateTransforms[0].position;
			if (buttonStateTransforms[0].localScale != Vector3.zero)
			{
				useThisButtonTr.localScale = buttonStateTransforms[0].localScale;
			}
			break;
		case DoOnButtonEnum.changeTransform:
			useThisButtonTr.position = buttonStateTransforms[0].position;
			if (buttonStateTransforms[0].localScale != Vector3.zero)
			{
				useThisButtonTr.localScale = buttonStateTransforms[0].localScale;
			}
			break;

		default:
			break;
		}
	}

    /// <summary>
    /// Ending outside the rect cancels rather than activates.
    /// </summary>
    void ButtonStillUnfocused(TouchPhase phase)
    {
        if (phase == TouchPhase.Canceled || phase == TouchPhase.Ended)
        {
            ButtonGotCanceled();
        }
    }

	/// <summary>
	/// Only state, lock and pressedID are reset; textures and transforms keep whatever the last
	/// transition set. With no press in progress, UnlockButton receives -1.
	/// </summary>
	public void ResetInputByScrolled(){
		inputScript.UnlockButton(pressedID);
		pressedID = -1;
		currentState = ButtonState.passive;
	}
	
	/// <summary>
	/// Sets this button's lock and the shared flag before the behaviours start, so no button reacts
	/// while they run.
	/// </summary>
	void Interact()
    {
        onlyInteractableOnce = true;
        denyInteraction = true;
        StartCoroutine(RunBehaviours());
    }

    /// <summary>
    /// If the object has an Interact_LoadLevel whose CheckSecretButton returns true, all behaviours
    /// are skipped. Instead, interaction is reopened only once no finger remains on the screen.
    /// </summary>
    IEnumerator RunBehaviours()
    {
        if (gameObject.GetComponent<Interact_LoadLevel>() != null)
        {
            Debug.Log("Found secret clicked button");
            if (gameObject.GetComponent<Interact_LoadLevel>().CheckSecretButton())
            {
                Debug.Log("Is still secret");
                while (Input.touchCount > 0)
                {
                    yield return null;
                }
                AllowInteractionAgain();
                yield break;
            }
        }

        // Example with A justRun, B waitForEnd, C justRun: A and B start in the same frame, C
        // starts only when B finishes, and A may still be running when the loop ends. The shared
        // flag is not cleared here; a behaviour, such as InteractionScript.ActionFinished with
        // switchInteractionAllowed, or another caller has to do it.
        foreach (InteractionBehaviour doThis in doAllThis)
        {
            if (doThis.doSo == HowWeDo.justRun)
            {
                StartCoroutine(doThis.doThis.RunYield(this));
            }
            else
            {
                yield return StartCoroutine(doThis.doThis.RunYield(this));
            }
        }
        // Only this button's own lock is released; once-only buttons stay locked until reset or
        // Enable.
        if (buttonInteractableOnlyOnce == false)
        {
            onlyInteractableOnce = false;
        }

        if (FindObjectOfType<Game>() && allowUserToContinueIngame)
        {
            FindObjectOfType<Game>().Interactable_CodeDependent();
        }
	}

    /// <summary>
    /// Reopens all buttons and this one, rebuilds its rect and notifies Game if one exists; the
    /// input manager is not notified here.
    /// </summary>
    public void AllowInteractionAgain()
    {
        denyInteraction = false;
        onlyInteractableOnce = false;

        Calc();

        if (FindObjectOfType<Game>() != null)
        {
            FindObjectOfType<Game>().Interactable_CodeDependent();
        }
    }

    /// <summary>
    /// Leaves the shared flag alone, so this button stays blocked while denyInteraction is set.
    /// </summary>
    public void AllowInteractionOnlyOnThisButton()
    {
        onlyInteractableOnce = false;
        Calc();
    }
    /// <summary>
    /// The button becomes reusable even when SetInteraction ignores the call during incoming
    /// popups.
    /// </summary>
    public void AnimationEvent_AllowInteraction()
    {
        buttonInteractableOnlyOnce = false;
        SetInteraction(false);
    }

    /// <summary>
    /// Runs the behaviours and sets both locks without a press, sound or visual change.
    /// </summary>
    public void InteractViaScript()
    {
        Interact();
    }

	/// <summary>
	/// Clears only the shared flag. There is no rect rebuild and no input-manager notification, and
	/// this button's own lock stays.
	/// </summary>
	public void Canceled()
	{
		denyInteraction = false;
	}

	public static void AllowAnimationAfterSceneSwitch()
    {
		denyInteraction = false;
	}

	/// <summary>
	/// With a Game present, the button is also marked once-only, so finishing behaviours will not
	/// unlock it.
	/// </summary>
	public void Disable()
	{
		onlyInteractableOnce = true;
		if (FindObjectOfType<Game> ()) {
			buttonInteractableOnlyOnce = true;
		}
	}

	/// <summary>
	/// Once-only is cleared only when an OnlineModi exists; otherwise a later activation may lock
	/// the button again.
	/// </summary>
	public void Enable()
	{
		onlyInteractableOnce = false;
		if (FindObjectOfType<OnlineModi> ()) {
			buttonInteractableOnlyOnce = false;
		}
		Calc ();
	}

}
