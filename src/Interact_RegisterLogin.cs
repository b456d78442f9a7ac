/*
 * Drives the buttons of a register/login popup: each instance has a buttonType, and when its
 * interaction fires, EnableObject runs the flow for that type and then reports ActionFinished. For
 * nickname entry, a touch keyboard is opened and OnGUI copies its filtered, uppercased text into a
 * TextMesh, shrinking the font to fit and switching button sets as the name crosses three
 * characters. Register and relogin flows await OnlineData coroutines, which receive this script
 * and report an HTTP status through SetCallOutcome; that status then picks an error popup, the hub
 * load or the existing-account path. Static fields carry the nickname and the chosen provider
 * between the popup's separate button instances. Each network flow sets
 * InteractableElement.SetInteraction(true) before its calls and false afterwards; after a refusal,
 * input is limited to elements under this object's root.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using System.Net;

/// <summary>
/// One component per popup button; which of the flows below it runs depends only on buttonType.
/// </summary>
public class Interact_RegisterLogin : InteractionScript
{
    //
    // PUBLIC PROPERTIES
    //
    public enum RegisterLoginEnum
    {
        /// <summary>
        /// The shown code only compares these members by name and never uses their numeric values.
        /// </summary>
        abort = 2,
        // register via fb button (its popup)
        registerViaFB = 10,
        // register via fb fake
        registerViaFakeFB = 11,
        // register via google
        registerViaGoogle = 12,
        // register via mac id
        registerViaDevice = 13,
        // change your nick button
        changeNick = 20,
        // register and continue button
        chooseNick = 21,
        // relogin and continue button
        relogin = 30,
        // visit our AGB
        visitAGB = 100,
    }
    /// <summary>
    /// Picks the EnableObject branch. OnEnable reacts only to changeNick, and PlayPopupAnimation
    /// only to registerViaFB.
    /// </summary>
    public RegisterLoginEnum buttonType;

    // change nick stuff
    public TextMesh nicknameTm;
    public GameObject previewNickTextToDisable;
    /// <summary>
    /// The entries of both arrays go through SetTheseButtons when the nickname reaches three
    /// characters. Each entry's own activate flag decides whether it is enabled or disabled, and
    /// the reverse pass flips that when the name drops back below three.
    /// </summary>
    public Interact_ScriptThing.ButtonToEnableClass[] enableTheseButtons;
    public Interact_ScriptThing.ButtonToEnableClass[] disableTheseButtons;
    /// <summary>
    /// Hidden at the end of TryToRegister on every path that reaches its last line.
    /// </summary>
    public GameObject checkingNicknameOverlay;

    // login check if we are logged in already
    public GameObject checkingReloginOverlay;


    //
    // PRIVATE PROPERTIES
    //
    // register stuff
    private TouchScreenKeyboard keyboard;
    /// <summary>
    /// Static so the changeNick instance that writes it from the keyboard and the chooseNick
    /// instance that sends it share one value. OnEnable of changeNick clears the initial value, and
    /// the fake register path overwrites it.
    /// </summary>
    private static string nicknameToEdit = "MN";
    /// <summary>
    /// Becomes true the first time the nickname has three characters. While it is false,
    /// UpdateNicknameText wipes earlier input on each keyboard opening; the 202 outcome and
    /// OnEnable set it back to false.
    /// </summary>
    private bool nicknameOnceChanged = false;
    /// <summary>
    /// Set by the register branches: 0 for Facebook, 1 for device. TryRelogin uses it to pick the
    /// relogin call, and with -1 it falls back to stored ids.
    /// </summary>
    private static int registerButtonPressedType = -1; // 0 fb, 1 device
    private static bool ReLoginSuccess = false;
    private static bool FacebookAccessGained = false;


    // misc variables
    public Animation popupAnimation;
    public AnimationClip playThisPopupClip;
    public GameObject enableBeforehand;
    public GameObject disableAfterwards;
    public GameObject inputCorrect;
    public GameObject inputWrong;
    public GameObject weAlreadyRegistered;
    public InteractableElement chooseNickButton;

    /// <summary>
    /// Gates OnGUI. UpdateNicknameText sets it only after all touches have lifted, and it is
    /// cleared when CheckCloseKeyboard closes the keyboard.
    /// </summary>
    private bool useGuiForKeyboard = false;
    private MeshRenderer onguiNickMr;
    /// <summary>
    /// Width limit for the rendered nickname, taken from the TextMesh's BoxCollider in
    /// UpdateNicknameText.
    /// </summary>
    private float nickMaxSize = 200;
    /// <summary>
    /// Zero means the original font size has not been captured yet. Once captured, each OnGUI pass
    /// starts from that size before shrinking.
    /// </summary>
    private int nickFontSize;
    /// <summary>
    /// Tracks whether the three-character button state is currently applied, so OnGUI switches the
    /// buttons once per crossing rather than on every GUI event.
    /// </summary>
    private bool guiNickLongEnough = false;

    // result
    private HttpStatusCode callOutcome = HttpStatusCode.Unused;


    public GameObject loadingViz;

    //
    // PUBLIC INTERFACES
    //
    public void SetCallOutcome(HttpStatusCode _callOutcome)
    {
        callOutcome = _callOutcome;
    }

    /// <summary>
    /// Fire and forget. RunYield below lets a caller wait until EnableObject, including its
    /// ActionFinished, is done.
    /// </summary>
    public override void Do(InteractableElement i)
    {
        StartCoroutine(EnableObject());
    }

    public override IEnumerator RunYield(InteractableElement i)
    {
        yield return StartCoroutine(EnableObject());
    }


    //
    // PRIVATE METHODS
    //
    void OnEnable()
    {
        if (buttonType == RegisterLoginEnum.changeNick)
        {
            nicknameTm.text = nicknameToEdit.ToUpper();
            this.nicknameOnceChanged = false;
            this.nicknameTm.text = string.Empty;
            nicknameToEdit = string.Empty;
            if (keyboard != null)
            {
                keyboard.text = string.Empty;
            }
            StartCoroutine(DoDisable());
        }
    }

    /// <summary>
    /// Started from OnEnable for changeNick and at the end of PlayPopupAnimation for registerViaFB.
    /// After three frame ends it polls every frame until IsInteractionAllowed is true, and only
    /// then disables chooseNickButton.
    /// </summary>
    IEnumerator DoDisable()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        while (!InteractableElement.IsInteractionAllowed())
        {
            yield return null;
        }
        this.chooseNickButton.Disable();
    }
    
    /// <summary>
    /// Single dispatcher for all button types. No branch leaves early, so every press, including a
    /// chooseNick press with too short a name, ends in ActionFinished.
    /// </summary>
    IEnumerator EnableObject()
    {
        // If no object carries the tag, the chained GetComponent call throws before any branch
        // runs.
        OnlineData od = GameObject.FindGameObjectWithTag("OnlineTag").GetComponent<OnlineData>();
        switch (buttonType)
        {
            case RegisterLoginEnum.changeNick:
                // Opens a keyboard only when none is active, so repeated taps do not start a
                // second UpdateNicknameText.
                if (keyboard == null || !keyboard.active)
                {
                    // Hides the platform's own input field above the keyboard, so the TextMesh is
                    // the only place the text shows.
                    TouchScreenKeyboard.hideInput = true;
                    keyboard = TouchScreenKeyboard.Open(nicknameToEdit, TouchScreenKeyboardType.Default, false, false, false, false);
                    StartCoroutine(UpdateNicknameText());
                }
                yield return null;
                break;
            case RegisterLoginEnum.chooseNick:
                // Needs at least three characters: "AB" does nothing, while "ABC" is uppercased
                // and sent.
                if (nicknameToEdit.Length > 2)
                {
                    nicknameToEdit = nicknameToEdit.ToUpper();
                    yield return StartCoroutine(TryToRegister());
                }
                break;
            case RegisterLoginEnum.registerViaFB:
                // Remembered so a later TryRelogin asks the Facebook relogin first.
                registerButtonPressedType = 0;
                // The keyboard is closed one frame before the reference is dropped.
                if (keyboard != null && keyboard.active)
                {
                    keyboard.active = false;
                    yield return null;
                    keyboard = null;
                }
                // Not awaited, so the loading animation runs alongside the access call. The
                // animated dismissal below is also not awaited.
                StartCoroutine(ShowLoadingAnim(loadingViz));
                od.Logout();
                od.inRegistrationProcess = true;
                InteractableElement.SetInteraction(true);
                yield return StartCoroutine(od.GainFacebookAccess(true));    // use fb script
                StartCoroutine(DismissLoadingAnim(loadingViz));
                // On success the popup animation moves on to the next screen without being
                // awaited. On failure the localized popup is awaited before interaction is
                // released.
                if (od.FacebookAccessGained())
                {
                    OnlineData.LogSumAvg("Register", "fbAccessGained");
                    StartCoroutine(PlayPopupAnimation());
                }
                else
                {
                    OnlineData.LogSumAvg("Register", "fbAccessFailed");
                    yield return StartCoroutine(od.ShowLocalizedPopup(330, 331, 227));
                }
                InteractableElement.SetInteraction(false);
                break;
            case RegisterLoginEnum.registerViaGoogle:
                // Google registration only releases interaction here.
                InteractableElement.SetInteraction(false);
                break;
            case RegisterLoginEnum.registerViaDevice:
                // Mirrors the Facebook branch, but with device access and logging.
                registerButtonPressedType = 1;
                if (keyboard != null && keyboard.active)
                {
                    keyboard.active = false;
                    yield return null;
                    keyboard = null;
                }
                StartCoroutine(ShowLoadingAnim(loadingViz));
                od.Logout();
                od.inRegistrationProcess = true;
                InteractableElement.SetInteraction(true);
                yield return StartCoroutine(od.GainDeviceAccess(true));
                StartCoroutine(DismissLoadingAnim(loadingViz));
                if (od.DeviceLoginAccessGained())
                {
                    OnlineData.LogSumAvg("Register", "dvAccessGained");
                    StartCoroutine(PlayPopupAnimation());
                }
                else
                {
                    OnlineData.LogSumAvg("Register", "dvAccessFailed");
                    yield return StartCoroutine(od.ShowLocalizedPopup(330, 331, 227));
                }
                InteractableElement.SetInteraction(false);
                break;
            case RegisterLoginEnum.registerViaFakeFB:
                // Test path: it clears the existing user data, fakes Facebook access and registers
                // straight away without the nickname screen.
                od.GetUserScript().DeleteExisting();
                od.inRegistrationProcess = true;
                InteractableElement.SetInteraction(true);
                od.GainFacebookAccessFake();
                // Random.Range with ints excludes the upper bound, so the number is 99999 to
                // 199998; the result is the fake prefix followed by, for example, 123456.
                nicknameToEdit = OnlineData.FakeUserPrefix + Random.Range(99999, 199999);
                yield return StartCoroutine(TryToRegister(true));
                break;
            
            // relogin and continue button
            case RegisterLoginEnum.relogin:
                // Here the keyboard is dropped without the one-frame wait the register branches
                // use.
                if (keyboard != null && keyboard.active)
                {
                    keyboard.active = false;
                    keyboard = null;
                }
                yield return StartCoroutine(TryRelogin());
                break;

            // Waits for the popup animation, clears the remove exceptions and untags this object,
            // so later tag lookups no longer find it.
            case RegisterLoginEnum.abort:
                OnlineData.LogSumAvg("Register", "abort");
                yield return StartCoroutine(PlayPopupAnimation());
                InteractableElement.EmptyRemoveExceptions();
                gameObject.tag = "Untagged";
                break;

            case RegisterLoginEnum.visitAGB:
                OnlineData.LogSumAvg("Register", "visitedAgb");
                // Opens the external terms page and waits one frame end.
                Application.OpenURL("http://privacy.example");
                yield return new WaitForEndOfFrame();
                break;

        }
        // Every branch passes one more frame before the action is reported finished.
        yield return null;
        ActionFinished();
    }

    /// <summary>
    /// Prepares the TextMesh for editing and clears old input only until a valid nickname has
    /// existed once. It waits until every finger has lifted before enabling OnGUI, because
    /// CheckCloseKeyboard treats any touch as a request to close; the tap that opened the keyboard
    /// would otherwise close it at once.
    /// </summary>
    IEnumerator UpdateNicknameText()
    {
        if (!nicknameOnceChanged)
        {
            nicknameTm.text = string.Empty;
            nicknameToEdit = string.Empty;
            if (keyboard != null)
            {
                keyboard.text = string.Empty;
            }
            chooseNickButton.Disable();
        }

        previewNickTextToDisable.SetActive(false);
        nicknameTm.gameObject.SetActive(true);
        guiNickLongEnough = false;
        onguiNickMr = nicknameTm.GetComponent<MeshRenderer>();
        // GetBoundSize falls back to 200 when the collider reports a zero size.
        nickMaxSize = GetBoundSize(nicknameTm.GetComponent<BoxCollider>()).x;
        if (nickFontSize == 0) nickFontSize = nicknameTm.fontSize;
        while (Input.touchCount > 0)
        {
            yield return null;
        }
        useGuiForKeyboard = true;

    }

    /// <summary>
    /// Unity may call OnGUI several times per frame, once per GUI event. Each pass checks for
    /// closing, filters the text, fits it and updates the buttons.
    /// </summary>
    void OnGUI()
    {
        if (!useGuiForKeyboard)
        {
            return;
        }
        if (keyboard != null && keyboard.active)
        {
            // Any touch on the screen closes the keyboard and ends nickname processing until the
            // keyboard is opened again.
            if (CheckCloseKeyboard())
            {
                useGuiForKeyboard = false;
                return;
            }

            // The filtered text is written back into the keyboard, so replaced characters show
            // there too; "ab-c" becomes "AB_C".
            keyboard.text = TakeCareOfNicknameInput(keyboard.text).ToUpper();
            nicknameToEdit = keyboard.text;


            nicknameTm.text = nicknameToEdit;
            // The font is reset to its original size and then lowered one point at a time while
            // the rendered width is above nickMaxSize.
            nicknameTm.fontSize = nickFontSize;
            if (onguiNickMr.bounds.size.x > nickMaxSize)
            {
                while (onguiNickMr.bounds.size.x > nickMaxSize)
                {
                    nicknameTm.fontSize--;
                }
            }



            // Trace: "A" and "AB" change nothing. "ABC" takes this first branch and sets both
            // flags. Deleting back to "AB" takes the second branch and reverses the buttons.
            // Typing "ABC" again takes the third branch.
            if (!guiNickLongEnough && !nicknameOnceChanged && nicknameToEdit.Length > 2)
            {
                Debug.Log("nicknameOnceChanged to continue");
                nicknameOnceChanged = true;
                guiNickLongEnough = true;
                SetTheseButtons(enableTheseButtons);
                SetTheseButtons(disableTheseButtons);
                chooseNickButton.AllowInteractionOnlyOnThisButton();

            }
            else if (guiNickLongEnough && nicknameOnceChanged && nicknameToEdit.Length < 3)
            {
                SetTheseButtons(enableTheseButtons, true);
                SetTheseButtons(disableTheseButtons, true);
                chooseNickButton.Disable();
                guiNickLongEnough = false;
            }
            else if (!guiNickLongEnough && nicknameOnceChanged && nicknameToEdit.Length > 2)
            {
                SetTheseButtons(enableTheseButtons);
                SetTheseButtons(disableTheseButtons);
                guiNickLongEnough = true;
                chooseNickButton.AllowInteractionOnlyOnThisButton();
            }
        }
    }

    /// <summary>
    /// Closes the keyboard on any active touch and tells OnGUI to stop.
    /// </summary>
    bool CheckCloseKeyboard()
    {
        if (Input.touchCount > 0 && keyboard != null)
        {
            keyboard.active = false;
            keyboard = null;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Registers nicknameToEdit through OnlineData, or with the fake flag for the test path, then
    /// reacts to the reported status. Only OK leads on to the hub, and every path releases
    /// interaction at the end.
    /// </summary>
    IEnumerator TryToRegister(bool useFake = false)
    {
        StartCoroutine(ShowLoadingAnim(loadingViz));
        InteractableElement.SetInteraction(true);
        OnlineData od = GameObject.FindGameObjectWithTag("OnlineTag").GetComponent<OnlineData>();
        // Reset before the call. If no outcome is reported back, the Unused branch treats the
        // attempt as having received no answer.
        callOutcome = HttpStatusCode.Unused;
        if (!useFake)
        {
            yield return StartCoroutine(od.TryToRegister(nicknameToEdit, this));
        }
        else
        {
            yield return StartCoroutine(od.TryToRegister(nicknameToEdit, this, true));
        }
        switch (callOutcome)
        {
            case HttpStatusCode.Unauthorized://401:
                StartCoroutine(DismissLoadingAnim(loadingViz, true));
                // The 401, 405 and 412 outcomes each show an error popup with their own error
                // code.
                yield return StartCoroutine(od.ShowLocalizedPopup(368, 321, 227, 0, string.Empty, string.Empty, ErrorCodes.REGISTERsecret));
                break;

            case HttpStatusCode.MethodNotAllowed://405:
                StartCoroutine(DismissLoadingAnim(loadingViz, true));
                yield return StartCoroutine(od.ShowLocalizedPopup(351, 350, 227, 0, string.Empty, string.Empty, ErrorCodes.REGISTERdbError));
                break;

            case HttpStatusCode.PreconditionFailed://412:
                StartCoroutine(DismissLoadingAnim(loadingViz, true));
                yield return StartCoroutine(od.ShowLocalizedPopup(351, 350, 227, 0, string.Empty, string.Empty, ErrorCodes.REGISTERprecon));
                break;

            case HttpStatusCode.OK://200:
                // call successfull
                PPS.SaveValuePlainWithoutPrefix(PPS.Nickname, nicknameToEdit);
                this.inputCorrect.SetActive(true);
                this.inputWrong.SetActive(false);
                yield return StartCoroutine(od.LoadFriendsAfterRegistration()); 
                // lets load the hub
                // and place our token-vars

                StartCoroutine(DismissLoadingAnim(loadingViz, true));
                yield return StartCoroutine(od.ShowGenericCurtainHor(false));
                yield return StartCoroutine(od.CheckToVerifyPremium());
                // Not awaited, so the lines after the switch still run while LoadHub carries on.
                StartCoroutine(LoadHub());

                break;

            case HttpStatusCode.Accepted://202:
                // an account was still existing
                this.inputCorrect.SetActive(false);
                // An account already exists: the notice is shown, and the reset flag makes the
                // next keyboard opening start empty before OnlineData logs in the existing user.
                this.weAlreadyRegistered.SetActive(true);
                this.nicknameOnceChanged = false;
                StartCoroutine(DismissLoadingAnim(loadingViz, true));
                yield return StartCoroutine(od.ShowGenericCurtainHor(false));
                od.LoginExistingUserCallback(); // let the fb object login
                break;

            case HttpStatusCode.Unused://306:
                StartCoroutine(DismissLoadingAnim(loadingViz, true));
                // No outcome at all: with no network the offline popup is shown. Otherwise the
                // popup also gets the name of this class's PingLonger method.
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    yield return StartCoroutine(od.ShowLocalizedPopup(334, 335, 271));
                }
                else
                {
                    yield return StartCoroutine(od.ShowLocalizedPopup(336, 337, 274, 315, "PingLonger"));
                }
                break;

            default:
                StartCoroutine(DismissLoadingAnim(loadingViz, true));
                yield return StartCoroutine(od.ShowLocalizedPopup(334, 335, 271));
                break;
        }
        InteractableElement.SetInteraction(false);
        // After a refusal the popup is still open: only its own buttons take input.
        if (callOutcome != HttpStatusCode.OK)
        {
            // The true argument also collects inactive elements, so buttons that are hidden right
            // now stay allowed.
            InteractableElement.RemoveAllExcept(new List<InteractableElement>(GetComponent<Transform>().root.GetComponentsInChildren<InteractableElement>(true)));
        }
        checkingNicknameOverlay.SetActive(false);
    }

    /// <summary>
    /// Public, and its name is the string passed to the no-answer popups.
    /// </summary>
    public void PingLonger()
    {
        OnlineHandler.IncreasePing();

    }


    IEnumerator LoadingRotateThis(Transform tr, float speed)
    {
        tr.gameObject.SetActive(true);
        while (tr.gameObject.activeInHierarchy)
        {
            tr.Rotate(Vector3.forward * speed * Time.deltaTime);
            yield return null;
        }
    }

    /// <summary>
    /// Public entry that starts TryRelogin without waiting for it.
    /// </summary>
    public void ScriptLoginExistingUser()
    {
        StartCoroutine(TryRelogin());
    }

    /// <summary>
    /// The calls parameter counts retries: a 203 outcome requests a new token and tries once more
    /// with calls set to 1.
    /// </summary>
    IEnumerator TryRelogin(int calls = 0)
    {
        InteractableElement.SetInteraction(true);
        StartCoroutine(ShowLoadingAnim(loadingViz));
        OnlineData od = GameObject.FindGameObjectWithTag("OnlineTag").GetComponent<OnlineData>();
        
        callOutcome = HttpStatusCode.Unused;
        // if we pressed relogin on a popup
        bool foundAndCheckedViaPP = false;
        // Provider order: a pressed Facebook or device button wins. Otherwise a stored device id
        // is tried first, then a stored Facebook id.
        if (registerButtonPressedType == 0)
        {
            foundAndCheckedViaPP = true;
            yield return StartCoroutine(od.ReloginFacebookUser(this));

        }
        else if(registerButtonPressedType == 1)
        {
            foundAndCheckedViaPP = true;
            yield return StartCoroutine(od.ReloginDeviceUser(this));
        }
        else
        {
            // pop init login process
            if (PPS.HasKey(PPS.DvId))
            {
                foundAndCheckedViaPP = true;
                yield return StartCoroutine(od.ReloginDeviceUser(this));
            }
            if(!foundAndCheckedViaPP && PPS.HasKey(PPS.FbId))
            {
                foundAndCheckedViaPP = true;
                yield return StartCoroutine(od.ReloginFacebookUser(this));
            }
            // if both keys aren't registered, then don't bother without popup
            
        }
        // With no button pressed and no stored id, device relogin is tried, then Facebook. If both
        // fail, the method shows a popup, limits input and returns early without running the
        // common tail.
        if(!foundAndCheckedViaPP) // on startup it must have a regKey
        {
            // on startup
            yield return StartCoroutine(od.ReloginDeviceUser(this));
            if (!od.DeviceLoginAccessGained())
            {
                yield return StartCoroutine(od.ReloginFacebookUser(this));
                if (!od.FacebookAccessGained())
                {
                    StartCoroutine(DismissLoadingAnim(loadingViz, true));
                    yield return StartCoroutine(od.ShowLocalizedPopup(338, 339, 227));
                    OnlineHandler.CleanRequest();

                    InteractableElement.SetInteraction(false);
                    InteractableElement.RemoveAllExcept(new List<InteractableElement>(GetComponent<Transform>().root.GetComponentsInChildren<InteractableElement>(true)));
                    yield break;
                }
            }
        }
        // Any one provider with access is enough to go on to the status switch.
        if (!od.FacebookAccessGained() && !od.GoogleLoginAccessGained() && !od.DeviceLoginAccessGained())
        {
            StartCoroutine(DismissLoadingAnim(loadingViz, true));
            yield return StartCoroutine(od.ShowLocalizedPopup(330, 331, 227));
            OnlineHandler.CleanRequest();

            InteractableElement.SetInteraction(false);
            InteractableElement.RemoveAllExcept(new List<InteractableElement>(GetComponent<Transform>().root.GetComponentsInChildren<InteractableElement>(true)));
            yield break;
        }

        switch (callOutcome)
        {
            case HttpStatusCode.NotModified://304:
                List<string> data = new List<string>(OnlineHandler.ReturnOnlineRequestReturn().Split(';'));
                if (data == null || data.Count < 2)
                {
                    data = new List<string> { string.Empty, "..." };
                }

                StartCoroutine(DismissLoadingAnim(loadingViz, true));
                // Instead of loading the hub here, the rest is handed to the sibling element named
                // "Abort" through InteractViaScript. If that sibling is missing, Find returns null
                // and the chain throws.
                gameObject.transform.parent.Find("Abort").GetComponent<InteractableElement>().InteractViaScript();
                break;

            case HttpStatusCode.Unauthorized://401:
                StartCoroutine(DismissLoadingAnim(loadingViz, true));
                yield return StartCoroutine(od.ShowLocalizedPopup(368, 321, 227, 0, string.Empty, string.Empty, ErrorCodes.RELOGINsecret));
                break;

            case HttpStatusCode.MethodNotAllowed://405:
                StartCoroutine(DismissLoadingAnim(loadingViz, true));
                yield return StartCoroutine(od.ShowLocalizedPopup(340, 341, 227, 0, string.Empty, string.Empty, ErrorCodes.RELOGINdberror));
                break;

            case HttpStatusCode.Conflict://409:
                StartCoroutine(DismissLoadingAnim(loadingViz, true));
                // The same popup as when no relogin provider succeeds.
                yield return StartCoroutine(od.ShowLocalizedPopup(338, 339, 227));
                break;

            case HttpStatusCode.OK://200:
                // lets load the hub and place our token-vars
                StartCoroutine(DismissLoadingAnim(loadingViz, true));
                yield return StartCoroutine(od.CheckToVerifyPremium());
                StartCoroutine(LoadHub());

                break;

            case HttpStatusCode.Unused://306:
                StartCoroutine(DismissLoadingAnim(loadingViz, true));
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    yield return StartCoroutine(od.ShowLocalizedPopup(334, 335, 271));
                }
                else
                {
                    yield return StartCoroutine(od.ShowLocalizedPopup(336, 337, 274, 315, "PingLonger"));
                }
                break;

            case HttpStatusCode.NonAuthoritativeInformation://203:
                // just reset the auth header (either use the 500 token or appleID/ device id)
                if (calls == 0)
                {
                    // The first 203 clears the request and asks for a new token. On success the
                    // nested call runs the whole relogin, including its own tail, so yield break
                    // keeps the tail from running twice here.
                    OnlineHandler.CleanRequest();
                    yield return StartCoroutine(od.RequestNewJWT());
                    if (OnlineHandler.ReturnOnlineRequestSuccess())
                    {
                        yield return StartCoroutine(TryRelogin(calls + 1));
                        yield break;
                    }
                    else
                    {
                        StartCoroutine(DismissLoadingAnim(loadingViz, true));
                        yield return StartCoroutine(od.ShowLocalizedPopup(368, 321, 227));
                        od.ResetDueNoInternet();
                    }
                }
                else
                {
                    // A second 203 in a row, or a failed token request, ends in a popup and
                    // ResetDueNoInternet.
                    StartCoroutine(DismissLoadingAnim(loadingViz, true));
                    yield return StartCoroutine(od.ShowLocalizedPopup(368, 321, 227));
                    od.ResetDueNoInternet();
                }

                break;

            default:
                StartCoroutine(DismissLoadingAnim(loadingViz, true));
                yield return StartCoroutine(od.ShowLocalizedPopup(340, 341, 227, 0, string.Empty, string.Empty, ErrorCodes.RELOGINdefault));
                break;

        }
        // The request state is cleared and interaction is released on every path that reaches the
        // end; after a refusal popup only the register popup's own buttons take input.
        OnlineHandler.CleanRequest();
        InteractableElement.SetInteraction(false);
        // After OK or NotModified the input is not limited, since the flow moves on to the hub or
        // to the Abort element.
        if (callOutcome != HttpStatusCode.OK && callOutcome != HttpStatusCode.NotModified)
        {
            InteractableElement.RemoveAllExcept(new List<InteractableElement>(GetComponent<Transform>().root.GetComponentsInChildren<InteractableElement>(true)));
        }
    }


    /// <summary>
    /// For each entry its activate flag picks Enable plus SetActive(true), or Disable plus
    /// SetActive(false); null parts are skipped. With reverse the flag is flipped for the call and
    /// then flipped back, so an entry with activate true is disabled and keeps true.
    /// </summary>
    void SetTheseButtons(Interact_ScriptThing.ButtonToEnableClass[] buttons, bool reverse = false)
    {
        foreach (Interact_ScriptThing.ButtonToEnableClass button in buttons)
        {
            if (reverse)
            {
                button.activate = !button.activate;
            }
            if (button.activate)
            {
                if (button.interactionScript != null)
                {
                    button.interactionScript.Enable();
                }
                if (button.changeThisObject != null)
                {
                    button.changeThisObject.SetActive(true);
                }
            }
            else
            {
                if (button.interactionScript != null)
                {
                    button.interactionScript.Disable();
                }
                if (button.changeThisObject != null)
                {
                    button.changeThisObject.SetActive(false);
                }
            }

            if (reverse)
            {
                button.activate = !button.activate;
            }
        }
    }

    /// <summary>
    /// Turns on the next screen, plays the clip and waits for it. It stops early if the Animation
    /// was destroyed meanwhile. After that it disables the old screen's buttons, enables the new
    /// ones and limits input to the new root.
    /// </summary>
    IEnumerator PlayPopupAnimation()
    {
        if (enableBeforehand)
        {
            enableBeforehand.SetActive(true);
        }
        popupAnimation.Play(playThisPopupClip.name);
        while (popupAnimation != null && popupAnimation.isPlaying)
        {
            yield return null;
        }
        if (this.popupAnimation == null)
        {
            yield break;
        }
        Debug.Log("PlayPopupAnimation " + playThisPopupClip.name + " finished Playing");

        if (disableAfterwards)
        {
            InteractableElement[] popUpScreenButtons = disableAfterwards.GetComponentsInChildren<InteractableElement>();
            foreach (InteractableElement i in popUpScreenButtons)
            {
                i.Disable();
            }
        }
        if (enableBeforehand)
        {
            InteractableElement[] popUpScreenButtons = enableBeforehand.GetComponentsInChildren<InteractableElement>();
            foreach (InteractableElement i in popUpScreenButtons)
            {
                i.Enable();
            }
        }

        // In this branch the deactivated object holds this script, and deactivating it stops the
        // coroutine. So input is limited to the new screen, with one frame passing, before
        // SetActive(false).
        if (disableAfterwards && new List<Interact_RegisterLogin>(disableAfterwards.GetComponentsInChildren<Interact_RegisterLogin>()).Contains(this))
        {
            InteractableElement.SetInteraction(false);
            InteractableElement[] newPopupScreenButtons = enableBeforehand.GetComponent<Transform>().root.GetComponentsInChildren<InteractableElement>(true);
            InteractableElement.RemoveAllExcept(new List<InteractableElement>(newPopupScreenButtons));
            Debug.LogWarning("we disable ourself too in 'PlayPopupAnimation'");
            yield return null;
            if (disableAfterwards)
            {
                disableAfterwards.SetActive(false);
            }
        }
        else
        {
            if (disableAfterwards)
            {
                disableAfterwards.SetActive(false);
            }
            InteractableElement.SetInteraction(false);
            if (enableBeforehand)
            {
                InteractableElement[] newPopupScreenButtons = enableBeforehand.GetComponent<Transform>().root.GetComponentsInChildren<InteractableElement>(true);
                InteractableElement.RemoveAllExcept(new List<InteractableElement>(newPopupScreenButtons));
            }
        }

        // For the Facebook button, the choose-nick button is disabled again once interaction is
        // allowed.
        if (buttonType == RegisterLoginEnum.registerViaFB)
        {
            StartCoroutine(DoDisable());
        }
    }

    /// <summary>
    /// Runs while the old scene unloads. It closes the curtain, loads scene build index 9, waits
    /// until OnlineHub reports it is set up, opens the curtain and then destroys the popup root.
    /// </summary>
    IEnumerator LoadHub()
    {
        Debug.Log("LoadHub");
        // Without this, LoadScene would destroy the root and stop this coroutine before the hub
        // curtain opens.
        DontDestroyOnLoad(this.GetComponent<Transform>().root.gameObject);
        StartCoroutine(PlayPopupAnimation());
        yield return StartCoroutine(GameObject.FindGameObjectWithTag("OnlineTag").GetComponent<OnlineData>().ShowGenericCurtainHor(false));
        // LoadScene finishes on a later frame, hence the frame waits and the poll on
        // OnlineHub.hubIsInited.
        SceneManager.LoadScene(9);

        // wait a few frames to make sure everything is with the new "start"
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        while (!OnlineHub.hubIsInited)
        {
            yield return null;
        }


        yield return StartCoroutine(GameObject.FindGameObjectWithTag("OnlineTag").GetComponent<OnlineData>().ShowGenericCurtainHor(true));
        InteractableElement.EmptyRemoveExceptions();
        InteractableElement.SetInteraction(false);
        // The root is destroyed 0.1 seconds later, which ends this coroutine as well.
        Destroy(this.GetComponent<Transform>().root.gameObject, 0.1f);
    }

    /// <summary>
    /// First cuts the string to UserProfile.NickMaxLength characters. Replace swaps every
    /// occurrence of a character, so each bad character is fixed the first time the loop meets it,
    /// and the length stays the same: "a b!" becomes "a_b_". The caller uppercases the result.
    /// </summary>
    string TakeCareOfNicknameInput(string s)
    {
        s = s.Substring(0, Mathf.Clamp(s.Length, 0, UserProfile.NickMaxLength));
        for (int i = 0; i < s.Length; i++)
        {
            if (!char.IsLetterOrDigit(s[i]))
            {
                s = s.Replace(s[i], '_');
            }
        }
        return s;
    }

    /// <summary>
    /// A disabled collider reports empty bounds, so it is switched on to measure and then left
    /// disabled, whatever its earlier state. A zero size becomes 200 on each axis.
    /// </summary>
    private Vector3 GetBoundSize(BoxCollider bc)
    {
        bc.enabled = true;
        Vector3 v = bc.bounds.size;
        if (v == Vector3.zero)
        {
            v = Vector3.one * 200;
        }
        bc.enabled = false;
        return v;
    }


    

    /// <summary>
    /// A null target does nothing. Otherwise it plays "LoadingIn" on the first Animation in the
    /// children; callers do not wait for it.
    /// </summary>
    IEnumerator ShowLoadingAnim(GameObject go)
    {
        if (go == null)
        {
            yield break;
        }
        go.SetActive(true);
        Animation go_anim = go.GetComponentInChildren<Animation>();
        go_anim.Play("LoadingIn");
        while (go_anim.isPlaying)
        {
            yield return null;
        }
    }

    /// <summary>
    /// With instant, the object is hidden at once, which every network result path uses. The
    /// animated "LoadingOut" is used only by the register branches and re-checks for null because
    /// the object may be destroyed while it plays.
    /// </summary>
    IEnumerator DismissLoadingAnim(GameObject go, bool instant = false)
    {
        if (go == null)
        {
            yield break;
        }
        if (instant)
        {
            go.SetActive(false);
            yield break;
        }
        Animation go_anim = go.GetComponentInChildren<Animation>();
        go_anim.Play("LoadingOut");
        while (go_anim != null && go_anim.isPlaying)
        {
            yield return null;
        }
        if (go != null) 
        { 
            go.SetActive(false);
        }
    }
}
