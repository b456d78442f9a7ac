/*
 * Drives a nickname friend-search popup in which each instance is one button, and its buttonType
 * picks a step in EnableObject: opening the popup and typing a name, an online search, a friend or
 * coop request, or resetting and closing. Typing uses a mobile on-screen keyboard with its input
 * field hidden. UpdateNicknameText arms OnGUI, which on each GUI event sanitises the keyboard
 * text, mirrors it into nicknameTm, shrinks the font to fit and toggles the configured buttons as
 * the name crosses three characters. The keyboard and the typed name are static, so all instances
 * share them. The ask and coop steps read the first search hit, so a search must run before them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Interact_SearchNick : InteractionScript
{
    /// <summary>
    /// Shared by all instances. CheckCloseKeyboard sets it to null whenever it closes, so the next
    /// open step creates a fresh keyboard.
    /// </summary>
    static TouchScreenKeyboard keyboard;
    /// <summary>
    /// Becomes true the first time the name reaches three characters and is cleared by
    /// ResetNicknameSearch(true). While it is false, UpdateNicknameText empties the name each time
    /// the keyboard opens.
    /// </summary>
    bool nicknameOnceChanged;
    /// <summary>
    /// The name being typed and later searched. It is static so the search buttons see what the
    /// enter buttons typed. ResetNicknameSearch(true) empties it, and so does UpdateNicknameText
    /// before a first change.
    /// </summary>
    static string nicknameToEdit = "MN";
    /// <summary>
    /// Unity stores the chosen member as its integer, so the explicit start at 10 fixes the later
    /// members at 12 to 16, and renumbering changes what existing buttons do.
    /// </summary>
    public enum SearchButtonType { openNicknameFriendSearch = 10, enterNicknameForSearch = 11, requestNicknameSearch, askNicknameForFriendship, startNewNicknameSearch, abort, friendAsNewCoop};
    public SearchButtonType buttonType;
    public GameObject nicknameSearchPopup;
    public InteractableElement searchForGameObject;
    public GameObject searchForVisuals;
    public GameObject searchAgainObject;
    public GameObject previewNickTextToDisable;
    public GameObject loadingViz;
    /// <summary>
    /// SetTheseButtons applies these with each entry's own activate flag when a name becomes long
    /// enough, and inverts them when it becomes too short again.
    /// </summary>
    public Interact_ScriptThing.ButtonToEnableClass[] enableTheseButtons;
    public Interact_ScriptThing.ButtonToEnableClass[] disableTheseButtons;
    /// <summary>
    /// Gate for OnGUI. UpdateNicknameText sets it once no finger touches the screen, and it is
    /// cleared when the keyboard closes or goes inactive.
    /// </summary>
    bool useGuiForKeyboard;
    public TextMesh nicknameTm;
    public GameObject nicknameFoundObjects;
    public GameObject askForFriendship;
    public GameObject askForFriendshipVisuals;
    public GameObject noHitObjects;
    public GameObject friendshipRequestSuccessful;
    public GameObject friendshipRequestFailed;
    public GameObject alreadyOpenCoopGame;
    public GameObject requestAlreadySent;
    public GameObject alreadyBefriended;
    MeshRenderer onguiNickMr;
    /// <summary>
    /// Records whether the buttons are in the long-enough state, so OnGUI applies each transition
    /// once rather than on every GUI event.
    /// </summary>
    bool guiNickLongEnough;
    /// <summary>
    /// The widest the name text may render. UpdateNicknameText replaces it with the collider's x
    /// size.
    /// </summary>
    float nickMaxSize = 200;
    /// <summary>
    /// Base font size, captured from nicknameTm on first use (0 means not yet captured) and
    /// restored before each shrink.
    /// </summary>
    int nickFontSize;

	/// <summary>
	/// Starts the step without waiting. EnableObject itself calls ActionFinished when it is done.
	/// </summary>
	public override void Do(InteractableElement i)
    {
        StartCoroutine(EnableObject());
    }

	/// <summary>
	/// Runs the same step, but the caller's coroutine waits until it ends.
	/// </summary>
	public override IEnumerator RunYield (InteractableElement i)
	{
		yield return StartCoroutine(EnableObject ());
	}

    IEnumerator EnableObject()
    {
        // Looked up by tag on every run, and every online step below goes through this component.
        OnlineData od = GameObject.FindGameObjectWithTag("OnlineTag").GetComponent<OnlineData>();
        Animation a;
        switch (buttonType)
        {
            case (SearchButtonType.openNicknameFriendSearch):
                nicknameSearchPopup.SetActive(true);
                // Clears any earlier name and result visuals before the popup animates in.
                ResetNicknameSearch(true);
                a = nicknameSearchPopup.GetComponent<Animation>();
                a.Play("FriendsearchIn");
                while(a.isPlaying)
                {
                    yield return null;
                }
                // Opens a keyboard only when no shared keyboard is active. hideInput hides the
                // platform's text field above the keyboard, so nicknameTm is the only view of the
                // text.
                if (keyboard == null || keyboard.active == false)
                {
                    TouchScreenKeyboard.hideInput = true;
                    // The arguments are the starting text and the default layout, then no
                    // autocorrection, no multiline, no secure entry and no alert style.
                    keyboard = TouchScreenKeyboard.Open(nicknameToEdit, TouchScreenKeyboardType.Default, false, false, false, false);
                    searchForGameObject.Enable();
                    StartCoroutine(UpdateNicknameText());
                }
                searchForGameObject.gameObject.SetActive(true);
                searchForGameObject.Enable();
                OnlineData.LogSumAvg("FriendSearch", "opened");
                InteractableElement.SetInteraction(false);
                // GetComponentsInChildren without an argument skips inactive objects, so
                // RemoveAllExcept receives only the popup's currently active InteractableElements.
                InteractableElement.RemoveAllExcept(new List<InteractableElement>(nicknameSearchPopup.GetComponentsInChildren<InteractableElement>()));
                break;
            case (SearchButtonType.enterNicknameForSearch):
                // Reopens the keyboard without clearing the visuals' name, since
                // ResetNicknameSearch(false) only resets visuals and buttons. The typed name still
                // survives only if it had already reached three characters, because
                // UpdateNicknameText clears it otherwise.
                if (keyboard == null || keyboard.active == false)
                {
                    TouchScreenKeyboard.hideInput = true;
                    keyboard = TouchScreenKeyboard.Open(nicknameToEdit, TouchScreenKeyboardType.Default, false, false, false, false);
                    ResetNicknameSearch(false);
                    searchForGameObject.Enable();
                    searchForGameObject.gameObject.SetActive(true);
                    StartCoroutine(UpdateNicknameText());
                }
                break;
            case (SearchButtonType.requestNicknameSearch):
                // Started without waiting, so the LoadingIn animation plays while the search
                // request runs.
                StartCoroutine(ShowLoadingAnim(loadingViz));
                noHitObjects.SetActive(false);
                searchForVisuals.gameObject.SetActive(false);

                InteractableElement.SetInteraction(true);
                // Waits for the online search. Its hits stay in OnlineData, and the ask and coop
                // steps read entry 0.
                yield return StartCoroutine(od.SearchForNickname(nicknameToEdit));
                bool hit = true;
                if (od.GetNicknameSearchHits().Count > 0)
                {
                    askForFriendship.SetActive(true);
                    askForFriendshipVisuals.SetActive(true);
                    askForFriendship.GetComponent<InteractableElement>().Enable();
                    searchForGameObject.Disable();
                    nicknameFoundObjects.SetActive(true);

                    OnlineData.LogSumAvg("FriendSearch", "searchSuccess");
                }
                else
                {
                    hit = false;
                    noHitObjects.SetActive(true);
                    searchForVisuals.gameObject.SetActive(true);
                    searchForGameObject.Enable();

                    OnlineData.LogSumAvg("FriendSearch", "searchFail");
                }
                // Awaited so the overlay is gone before interaction is restricted again.
                yield return StartCoroutine(DismissLoadingAnim(loadingViz));
                InteractableElement.RemoveAllExcept(new List<InteractableElement>(nicknameSearchPopup.GetComponentsInChildren<InteractableElement>()));

                if (hit)
                {
                    searchForGameObject.gameObject.SetActive(false);//do this after remove exceptions XD
                }
                break;
            case (SearchButtonType.askNicknameForFriendship):
                StartCoroutine(ShowLoadingAnim(loadingViz));
                nicknameFoundObjects.SetActive(false);
                friendshipRequestSuccessful.SetActive(false);
                friendshipRequestFailed.SetActive(false);
                searchAgainObject.SetActive(true);
                searchForGameObject.gameObject.SetActive(false);
                InteractableElement.SetInteraction(true);
                // Needs at least one hit from a prior search, because entry 0 is read directly.
                yield return StartCoroutine(od.AskForFriendship(od.GetNicknameSearchHits()[0]));

                if (od.GetFriendshipOutcome())
                {
                    friendshipRequestSuccessful.SetActive(true);
                    askForFriendshipVisuals.SetActive(false);
                    askForFriendship.GetComponent<InteractableElement>().Disable();
                    FindObjectOfType<OnlineHub>().AddMadeFriendRequest(od.GetNicknameSearchHits()[0]);
                    //friend Request registered

                    OnlineData.LogSumAvg("FriendSearch", "requestSuccess");
                }
                else
                {
                    //friend not Request registered

                    OnlineData.LogSumAvg("FriendSearch", "requestFail");
                }
                // Not awaited here, so ActionFinished can run while LoadingOut is still playing.
                StartCoroutine(DismissLoadingAnim(loadingViz));
                InteractableElement.RemoveAllExcept(new List<InteractableElement>(nicknameSearchPopup.GetComponentsInChildren<InteractableElement>()));
                break;
            case (SearchButtonType.friendAsNewCoop):
                // If a new online game is not allowed, the else branch shows a localized popup and
                // closes the search popup instead.
                if (od.GetUserScript().NewOnlineGameAllowed())
                {
                    StartCoroutine(ShowLoadingAnim(loadingViz));
                    nicknameFoundObjects.SetActive(false);
                    friendshipRequestSuccessful.SetActive(false);
                    friendshipRequestFailed.SetActive(false);
                    searchForVisuals.gameObject.SetActive(false);
                    searchAgainObject.SetActive(false);
                    searchForGameObject.gameObject.SetActive(false);
                    alreadyOpenCoopGame.SetActive(false);
                    requestAlreadySent.SetActive(false);
                    alreadyBefriended.SetActive(false);
                    InteractableElement.SetInteraction(true);
                    InteractableElement.EmptyRemoveExceptions();
                    // Passes the whole hit list. The outcome code read below selects which result
                    // object appears.
                    yield return StartCoroutine(od.MakeCoopFriendship(od.GetNicknameSearchHits()));

                    InteractableElement.RemoveAllExcept(new List<InteractableElement>(nicknameSearchPopup.GetComponentsInChildren<InteractableElement>()));

                    // -1 shows the failure text, and 0 picks the first hit as coop friend. 1, 2
                    // and 3 show the already-befriended, request-already-sent and already-in-coop
                    // objects. Every case except 0 brings the search field back and hides the
                    // search-again object.
                    switch (od.GetCoopFriendshipOutcome())
                    {
                        case (-1):
                            friendshipRequestFailed.SetActive(true);

                            OnlineData.LogSumAvg("FriendSearch", "coopFail");

                            askForFriendshipVisuals.SetActive(false);
                            askForFriendship.GetComponent<InteractableElement>().Disable();
                            searchForVisuals.gameObject.SetActive(true);
                            searchForGameObject.gameObject.SetActive(true);
                            searchAgainObject.SetActive(false);
                            break;

                        case 0:
                            OnlineData.LogSumAvg("FriendSearch", "coopSuccess");
                            // Runs only when a second hit exists with at least two characters, its
                            // first character is not 'd', 'v' or 'g', and its second is not 'g'.
                            // The length check keeps the [1][1] read in range.
                            if (od.GetNicknameSearchHits().Count>1 && od.GetNicknameSearchHits()[1].Length > 1 && od.GetNicknameSearchHits()[1][0] != 'd' && od.GetNicknameSearchHits()[1][0] != 'v' && od.GetNicknameSearchHits()[1][0] != 'g' && od.GetNicknameSearchHits()[1][1] != 'g')
                            {
                                UserProfile userProf = od.GetUserScript();
                                List<string> idsToAdd = new List<string>() { od.GetNicknameSearchHits()[0] };
                                userProf.SetFacebookFriends(idsToAdd, new List<string>() { od.GetNicknameSearchHits()[1] });
                                // Pauses two seconds before the popup state below is set and
                                // ChoosenCoopFriend runs.
                                yield return new WaitForSeconds(2);
                            }
                            askForFriendship.SetActive(true);
                            askForFriendshipVisuals.SetActive(true);
                            friendshipRequestSuccessful.SetActive(true);
                            InteractableElement.EmptyRemoveExceptions();
                            FindObjectOfType<OnlineHub>().ChoosenCoopFriend(od.GetNicknameSearchHits()[0]);
                            
                            InteractableElement.RemoveAllExcept(new List<InteractableElement>(nicknameSearchPopup.GetComponentsInChildren<InteractableElement>()));
                            break;

                        case (1):
                            alreadyBefriended.SetActive(true);

                            OnlineData.LogSumAvg("FriendSearch", "alreadyBefriended");

                            askForFriendshipVisuals.SetActive(false);
                            askForFriendship.GetComponent<InteractableElement>().Disable();
                            searchForVisuals.gameObject.SetActive(true);
                            searchForGameObject.gameObject.SetActive(true);
                            searchAgainObject.SetActive(false);
                            break;

                        case (2):
                            requestAlreadySent.SetActive(true);

                            OnlineData.LogSumAvg("FriendSearch", "pendingRequest");

                            askForFriendshipVisuals.SetActive(false);
                            askForFriendship.GetComponent<InteractableElement>().Disable();
                            searchForVisuals.gameObject.SetActive(true);
                            searchForGameObject.gameObject.SetActive(true);
                            searchAgainObject.SetActive(false);
                            break;

                        case (3):
                            alreadyOpenCoopGame.SetActive(true);

                            OnlineData.LogSumAvg("FriendSearch", "alreadyCoop");

                            askForFriendshipVisuals.SetActive(false);
                            askForFriendship.GetComponent<InteractableElement>().Disable();
                            searchForVisuals.gameObject.SetActive(true);
                            searchForGameObject.gameObject.SetActive(true);
                            searchAgainObject.SetActive(false);
                            break;
                    }

                    yield return StartCoroutine(DismissLoadingAnim(loadingViz));
                    // Runs for every outcome, so the ask visuals that case 0 just re-showed are
                    // hidden again once the overlay is gone.
                    askForFriendshipVisuals.SetActive(false);
                    askForFriendship.GetComponent<InteractableElement>().Disable();
                    InteractableElement.RemoveAllExcept(new List<InteractableElement>(nicknameSearchPopup.GetComponentsInChildren<InteractableElement>()));
                }
                else
                {
                    // Started without waiting; the search popup animates out behind it and is then
                    // reset.
                    StartCoroutine(od.ShowLocalizedPopup(388, 389, 243, 271, "BuyPremiumCallback"));
                    yield return null;
                    a = nicknameSearchPopup.GetComponent<Animation>();
                    a.Play("FriendsearchOut");
                    while (a.isPlaying)
                    {
                        yield return null;
                    }
                    // The default argument clears the typed name as well.
                    ResetNicknameSearch();
                }
                break;

            case (SearchButtonType.startNewNicknameSearch):
                ResetNicknameSearch();
                break;

            case (SearchButtonType.abort):
                // Waits for FriendsearchOut to finish while the popup is still active, then resets
                // and hides it.
                a = nicknameSearchPopup.GetComponent<Animation>();
                a.Play("FriendsearchOut");
                while (a.isPlaying)
                {
                    yield return null;
                }
                ResetNicknameSearch();
                InteractableElement.EmptyRemoveExceptions();
                nicknameSearchPopup.SetActive(false);
                InteractableElement.EmptyRemoveExceptions();
                break;
        }
        // Every branch reaches this point once its own waits have ended.
        ActionFinished();
        yield return null;
    }

    /// <summary>
    /// Returns the popup to its empty search state. Result, ask and already-* objects are switched
    /// off, the search field is switched on, and the placeholder is shown instead of nicknameTm.
    /// Both button arrays are set to their configured flags.
    /// </summary>
    void ResetNicknameSearch(bool resetName=true)
    {
        // When resetName is true, this text is overwritten with an empty string a few lines below.
        nicknameTm.text = nicknameToEdit.ToUpper(); //Resets Nickname text

        if (resetName)
        {
            nicknameOnceChanged = false;
            nicknameTm.text = "";
            nicknameToEdit = "";
            if (keyboard != null)
            {
                // Clearing the keyboard text as well stops OnGUI from writing the old name back
                // into nicknameToEdit.
                keyboard.text = "";
            }
        }

        searchAgainObject.SetActive(false);
        searchForGameObject.gameObject.SetActive(true);
        searchForVisuals.gameObject.SetActive(true);

        nicknameFoundObjects.SetActive(false);
        noHitObjects.SetActive(false);
        friendshipRequestSuccessful.SetActive(false);
        friendshipRequestFailed.SetActive(false);
        searchAgainObject.SetActive(false);
        previewNickTextToDisable.SetActive(true);
        nicknameTm.gameObject.SetActive(false);
        askForFriendshipVisuals.SetActive(false);
        askForFriendship.SetActive(false);
        alreadyOpenCoopGame.SetActive(false);
        requestAlreadySent.SetActive(false);
        alreadyBefriended.SetActive(false);

        // Without reverse, each entry is applied as configured, which matches the state OnGUI sets
        // when a name becomes long enough.
        SetTheseButtons(enableTheseButtons);
        SetTheseButtons(disableTheseButtons);

        StartCoroutine(DismissLoadingAnim(loadingViz));
    }
    
    /// <summary>
    /// Prepares nicknameTm for live input and arms OnGUI once no touches remain on the screen.
    /// </summary>
    IEnumerator UpdateNicknameText()
    {
        if (!nicknameOnceChanged)
        {
            nicknameTm.text = "";
            nicknameToEdit = "";
            if (keyboard != null)
            {
                keyboard.text = "";
            }
            // The search button stays disabled until OnGUI sees at least three characters.
            searchForGameObject.Disable();
        }
        nicknameTm.gameObject.SetActive(true);
        guiNickLongEnough = false;
        onguiNickMr = nicknameTm.GetComponent<MeshRenderer>();
        // The text may grow only to the width of nicknameTm's BoxCollider.
        nickMaxSize = GetBoundSize(nicknameTm.GetComponent<BoxCollider>()).x;
        if (nickFontSize == 0) nickFontSize = nicknameTm.fontSize;
        // Waits until every finger has lifted. Otherwise the touch that opened the keyboard would
        // make CheckCloseKeyboard close it on the first GUI event.
        while (Input.touchCount > 0)
        {
            yield return null;
        }
        useGuiForKeyboard = true;
    }

    /// <summary>
    /// Unity can call this several times per frame, once per GUI event, so each call re-reads and
    /// rewrites the keyboard text.
    /// </summary>
    void OnGUI()
    {
        if (!useGuiForKeyboard)
        {
            return;
        }

        if (keyboard != null && keyboard.active)//Text edit
        {
            if (CheckCloseKeyboard())
            {
                useGuiForKeyboard = false;
                return;
            }
            // Writing the sanitised upper-case text back to the keyboard keeps the keyboard,
            // nicknameToEdit and nicknameTm identical.
            keyboard.text = TakeCareOfNicknameInput(keyboard.text).ToUpper();
            nicknameToEdit = keyboard.text;
            nicknameTm.text = nicknameToEdit;
            // The font size is restored first, so a shorter name grows back before the shrink loop
            // runs.
            nicknameTm.fontSize = nickFontSize;
            if (onguiNickMr.bounds.size.x > nickMaxSize)
            {
                while (onguiNickMr.bounds.size.x > nickMaxSize)
                {
                    nicknameTm.fontSize--;
                }
            }
            if(previewNickTextToDisable.activeSelf && nicknameToEdit.Length>0)
            {
                previewNickTextToDisable.SetActive(false);
            }

            // Example: typing "AB" changes nothing. At "ABC" this branch applies the buttons and
            // leaves only the search button usable. Deleting back to "AB" takes the next branch,
            // which inverts the buttons and disables search. Typing "ABC" again takes the last
            // branch.
            if (!guiNickLongEnough && !nicknameOnceChanged && nicknameToEdit.Length > 2)
            {
                Debug.Log("nicknameOnceChanged to continue");
                nicknameOnceChanged = true;
                guiNickLongEnough = true;
                SetTheseButtons(enableTheseButtons);
                SetTheseButtons(disableTheseButtons);
                searchForGameObject.AllowInteractionOnlyOnThisButton();
            }
            else if (guiNickLongEnough && nicknameOnceChanged && nicknameToEdit.Length < 3)
            {
                SetTheseButtons(enableTheseButtons, true);
                SetTheseButtons(disableTheseButtons, true);
                searchForGameObject.Disable();
                guiNickLongEnough = false;
            }
            else if (!guiNickLongEnough && nicknameOnceChanged && nicknameToEdit.Length > 2)
            {
                SetTheseButtons(enableTheseButtons);
                SetTheseButtons(disableTheseButtons);
                guiNickLongEnough = true;
                searchForGameObject.AllowInteractionOnlyOnThisButton();
            }
        }
        else
        {
            useGuiForKeyboard = false;
        }
    }

    /// <summary>
    /// Returns true when the keyboard should close: on any touch, Return, Escape or keypad Enter. A
    /// touch counts only while a keyboard exists, but the keys return true even when it is already
    /// null. Every close drops the shared reference.
    /// </summary>
    bool CheckCloseKeyboard()
    {
        if (Input.touchCount > 0 && keyboard != null)
        {
            keyboard.active = false;
            keyboard = null;
            return true;
        }

        if (Input.GetKeyDown(KeyCode.Return)) // done
        {
            if (keyboard != null)
            {
                keyboard.active = false;
                keyboard = null;
            }
            return true;
        }
        if (Input.GetKeyDown(KeyCode.Escape))  // cancel
        {
            if (keyboard != null)
            {
                keyboard.active = false;
                keyboard = null;
            }
            return true;
        }
        if (Input.GetKeyDown(KeyCode.KeypadEnter))  //KP Enter also done
        {
            if (keyboard != null)
            {
                keyboard.active = false;
                keyboard = null;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Cuts the text to UserProfile.NickMaxLength characters and turns each character that is not a
    /// letter or digit into '_'. Replace changes all copies of that character at once, so "A B!"
    /// becomes "A_B!" at index 1 and "A_B_" at index 3.
    /// </summary>
    string TakeCareOfNicknameInput(string s)
    {
        s = s.Substring(0, Mathf.Clamp(s.Length, 0, UserProfile.NickMaxLength));

        for (int i = 0; i < s.Length; i++)
        {
            if (char.IsLetterOrDigit(s[i]))
            {
                continue;
            }
            s = s.Replace(s[i], '_');
        }
        return s;
    }

    /// <summary>
    /// A disabled collider reports empty bounds, so it is enabled just long enough to measure. A
    /// zero result falls back to 200 on each axis. The collider is left disabled afterwards,
    /// whatever its earlier state.
    /// </summary>
    Vector3 GetBoundSize(BoxCollider bc)
    {
        bc.enabled = true;
        Vector3 size = bc.bounds.size;
        if (size == Vector3.zero)
        {
            size = Vector3.one * 200f;
        }
        bc.enabled = false;
        return size;
    }

    /// <summary>
    /// Activates the overlay and waits for LoadingIn to finish. A null overlay makes it return at
    /// once.
    /// </summary>
    IEnumerator ShowLoadingAnim(GameObject go)
    {
        if (go == null)
        {
            yield break;
        }

        go.SetActive(true);
        Animation a = go.GetComponentInChildren<Animation>();
        a.Play("LoadingIn");
        while (a.isPlaying)
        {
            yield return null;
        }
    }

    IEnumerator DismissLoadingAnim(GameObject go, bool instant = false)
    {
        // ResetNicknameSearch also dismisses the overlay while it is hidden, where GetComponentInChildren finds no
        // Animation to play.
        if (go == null || !go.activeInHierarchy)
        {
            yield break;
        }

        // instant hides the overlay without playing LoadingOut. Every caller here uses the default
        // false.
        if (instant)
        {
            go.SetActive(false);
            yield break;
        }

        Animation a = go.GetComponentInChildren<Animation>();
        a.Play("LoadingOut");
        // The null checks let the wait end if the overlay is destroyed mid-animation.
        while (a != null && a.isPlaying)
        {
            yield return null;
        }
        if (go != null)
        {
            go.SetActive(false);
        }
    }

    /// <summary>
    /// Switches each entry's interactionScript and changeThisObject on or off by its activate flag.
    /// reverse inverts the flag only while applying it and restores it afterwards, so the stored
    /// configuration never changes. Example: an entry with activate true under reverse gets its
    /// script disabled and its object hidden.
    /// </summary>
    void SetTheseButtons(Interact_ScriptThing.ButtonToEnableClass[] buttons, bool reverse=false)
    {
        foreach (var item in buttons)
        {
            if (reverse)
            {
                item.activate= !item.activate;
            }

            if (item.activate)
            {
                if (item.interactionScript!=null)
                {
                    item.interactionScript.Enable();
                }
                if (item.changeThisObject != null)
                {
                    item.changeThisObject.SetActive(true);
                }
            }
            else
            {
                if (item.interactionScript != null)
                {
                    item.interactionScript.Disable();
                }
                if (item.changeThisObject != null)
                {
                    item.changeThisObject.SetActive(false);
                }
            }

            if (reverse)
            {
                item.activate = !item.activate;
            }
        }
    }
}
