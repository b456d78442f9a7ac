/*
 * Runs the game's modal popups, the push-notification opt-in and a full-screen curtain transition
 * as Unity coroutines. The popups share a queue: activePopups counts the open ones, and
 * popupsDelayed holds waiting tickets numbered from delayedPopupUniqueNr. popupsIncoming and
 * InteractableElement's exception list are set while a popup is up, and are restored only by a
 * popup that closes while nobody is waiting. Push opt-in runs from ShowAskForPushPopup to
 * AllowPush or DenyPush, which subscribe or unsubscribe the Firebase Messaging handlers and save
 * PPS.PushState (1 after allowing, 2 after denying or when no token arrives); tokens reach the
 * server through UploadPushToken, which waits until OnlineHandler allows a new request.
 * ShowGenericCurtainHor brings one curtain in, or waits until every popup has closed, then plays
 * the curtain backward and destroys it.
 */
using JWT;
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using UnityEngine.Networking;
using Firebase;
using Firebase.Extensions;
using Firebase.Messaging;
using System.Threading.Tasks;

public partial class OnlineData : MonoBehaviour
{
    /// <summary>
    /// Shows a text popup with one or two buttons, waits its turn behind any open popup and returns
    /// only after the popup has been closed and destroyed, so callers can yield on it. Labels are
    /// upper-cased. A non-empty yesCallback or noCallback becomes the method name that button's
    /// Interact_CallFunction calls on this object, and an empty button2 hides the second button.
    /// </summary>
    public IEnumerator ShowGenericDebugPopup(string headline, string text, string button1, string button2 = "", string yesCallback = "", string noCallback = "")
    {
        // Pausing happens at once, even while this popup is still queued; it is lifted at the end
        // only if no other popup is waiting.
        Interact_ScriptThing.isPaused = true;
        if (activePopups > 0)
        {
            // Each waiter takes a new number and is inserted at index 0, so the end of
            // popupsDelayed always holds the oldest waiter. Example: with one popup open, B gets 1
            // giving [1], then C gets 2 giving [2, 1]; when the open popup closes, B finds 1 at
            // the end, removes it and shows, while C keeps waiting.
            delayedPopupUniqueNr++;
            Debug.Log("Delay Popup " + delayedPopupUniqueNr + ". " + headline);
            int ourNr = delayedPopupUniqueNr;
            popupsDelayed.Insert(0, ourNr);
            bool weAreNext = false;

            while (!weAreNext)
            {
                while (activePopups > 0)
                {
                    yield return null;
                }
                // Only the waiter whose number is at the end may go on. No yield falls between its
                // removal here and activePopups += 1 below, so no other waiter can slip in during
                // the same frame.
                if (popupsDelayed[popupsDelayed.Count - 1] == ourNr)
                {
                    weAreNext = true;
                    popupsDelayed.RemoveAt(popupsDelayed.Count - 1);
                }
                else
                {
                    // Not this waiter's turn yet, so it checks again after a quarter second rather
                    // than every frame.
                    yield return new WaitForSeconds(0.25f);
                }
            }
        }
        DismissLoadingOverlay();

        popupsIncoming = true;

        activePopups += 1;
        Debug.Log("ShowGenericDebugPopup " + headline + ", " + text);
        GameObject popup = Instantiate(genericPopupDebugPrefab);
        popup.name = "GenericPopup";
        DontDestroyOnLoad(popup);
        popup.GetComponent<Transform>().Find("Headline").GetComponent<LocalizeThis>().ScriptInsertText(headline.ToUpper(), true, string.Empty);
        popup.GetComponent<Transform>().Find("Text").GetComponent<LocalizeThis>().ScriptInsertText(text.ToUpper(), false, string.Empty);
        popup.GetComponent<Transform>().Find("Button1/RateNowTEXT").GetComponent<TextMesh>().text = button1.ToUpper();
        popup.GetComponent<Transform>().Find("Button1/RateNowButton").GetComponent<InteractableElement>().AllowInteractionOnlyOnThisButton();
        if (yesCallback != string.Empty)
        {
            popup.GetComponent<Transform>().Find("Button1/RateNowButton").GetComponent<Interact_CallFunction>().whereToCall = gameObject;
            popup.GetComponent<Transform>().Find("Button1/RateNowButton").GetComponent<Interact_CallFunction>().whatToCall = yesCallback;
        }
        if (button2 == string.Empty)
        {
            popup.GetComponent<Transform>().Find("Button2").gameObject.SetActive(false);
        }
        else
        {
            popup.GetComponent<Transform>().Find("Button2/NoTEXT").GetComponent<TextMesh>().text = button2.ToUpper();
            popup.GetComponent<Transform>().Find("Button2/NoButton").GetComponent<InteractableElement>().AllowInteractionOnlyOnThisButton();
            if (noCallback != string.Empty)
            {
                popup.GetComponent<Transform>().Find("Button2/NoButton").GetComponent<Interact_CallFunction>().whereToCall = gameObject;
                popup.GetComponent<Transform>().Find("Button2/NoButton").GetComponent<Interact_CallFunction>().whatToCall = noCallback;
            }
        }

        // These are the only elements left clickable once RemoveAllExcept runs, so this list must
        // match the buttons that are actually active.
        List<InteractableElement> allowHere = new List<InteractableElement>();
        allowHere.Add(popup.GetComponent<Transform>().Find("Button1/RateNowButton").GetComponent<InteractableElement>());
        if (button2 != string.Empty)
        {
            allowHere.Add(popup.GetComponent<Transform>().Find("Button2/NoButton").GetComponent<InteractableElement>());
        }

        // Plays the first animation state whose name contains "_in" and waits for it to end. If no
        // state matches, the popup appears without any wait.
        Animation anim = popup.GetComponent<Animation>();
        foreach (AnimationState state in anim)
        {
            if (state.name.Contains("_in"))
            {
                anim.Play(state.name);
                while (anim.isPlaying)
                {
                    yield return null;
                }
                break;
            }
        }
        // Input is narrowed to the popup's buttons only after the intro has played.
        // EmptyRemoveExceptions below undoes this, so the two calls must stay paired around the
        // wait.
        InteractableElement.RemoveAllExcept(allowHere);
        // There is no timeout: the coroutine holds its queue slot until the popup GameObject is
        // deactivated.
        while (popup.activeSelf)
        {
            yield return null;
        }
        InteractableElement.EmptyRemoveExceptions();
        Destroy(popup);

        Debug.Log("popupsDelayed.Count = " + popupsDelayed.Count);
        // When another popup is queued, the pause, popupsIncoming and the interaction state are
        // left as they are, so the next popup takes over without a gap.
        if (popupsDelayed.Count == 0)
        {
            popupsIncoming = false;
            Interact_ScriptThing.isPaused = false;
            InteractableElement.SetInteraction(false);
        }

        // Decremented last because queued waiters spin on activePopups > 0; they start only after
        // this cleanup has run.
        activePopups -= 1;
    }

    /// <summary>
    /// Same queue and lifecycle as ShowGenericDebugPopup, but the headline, text and button labels
    /// are ids looked up through loka.GetString and are not upper-cased. A button2 of 0 hides the
    /// second button, and errorCode travels with the body text.
    /// </summary>
    public IEnumerator ShowLocalizedPopup(int headline, int text, int button1, int button2 = 0, string yesCallback = "", string noCallback = "", string errorCode = "")
    {
        Interact_ScriptThing.isPaused = true;

        if (activePopups > 0)
        {
            delayedPopupUniqueNr++;

            int ourNr = delayedPopupUniqueNr;
            popupsDelayed.Insert(0, ourNr);
            bool weAreNext = false;

            while (!weAreNext)
            {
                while (activePopups > 0)
                {
                    yield return null;
                }
                if (popupsDelayed[popupsDelayed.Count - 1] == ourNr)
                {
                    weAreNext = true;
                    popupsDelayed.RemoveAt(popupsDelayed.Count - 1);
                }
                else
                {
                    yield return new WaitForSeconds(0.25f);
                }
            }
        }
        DismissLoadingOverlay();
        
        popupsIncoming = true;

        activePopups += 1;

        GameObject popup = Instantiate(genericPopupDebugPrefab);
        popup.name = "GenericPopup";
        DontDestroyOnLoad(popup);
        popup.GetComponent<Transform>().Find("Headline").GetComponent<LocalizeThis>().ScriptInsertText(loka.GetString((uint)headline, -1f, string.Empty), true, string.Empty);
        popup.GetComponent<Transform>().Find("Text").GetComponent<LocalizeThis>().ScriptInsertText(loka.GetString((uint)text, -1f, string.Empty), false, errorCode);
        popup.GetComponent<Transform>().Find("Button1/RateNowTEXT").GetComponent<TextMesh>().text = loka.GetString((uint)button1, -1f, string.Empty);
        popup.GetComponent<Transform>().Find("Button1/RateNowButton").GetComponent<InteractableElement>().AllowInteractionOnlyOnThisButton();
        if (yesCallback != string.Empty)
        {
            popup.GetComponent<Transform>().Find("Button1/RateNowButton").GetComponent<Interact_CallFunction>().whereToCall = gameObject;
            popup.GetComponent<Transform>().Find("Button1/RateNowButton").GetComponent<Interact_CallFunction>().whatToCall = yesCallback;
        }
        if (button2 == 0)
        {
            popup.GetComponent<Transform>().Find("Button2").gameObject.SetActive(false);
        }
        else
        {
            popup.GetComponent<Transform>().Find("Button2/NoTEXT").GetComponent<TextMesh>().text = loka.GetString((uint)button2, -1f, string.Empty);
            popup.GetComponent<Transform>().Find("Button2/NoButton").GetComponent<InteractableElement>().AllowInteractionOnlyOnThisButton();
            if (noCallback != string.Empty)
            {
                popup.GetComponent<Transform>().Find("Button2/NoButton").GetComponent<Interact_CallFunction>().whereToCall = gameObject;
                popup.GetComponent<Transform>().Find("Button2/NoButton").GetComponent<Interact_CallFunction>().whatToCall = noCallback;
            }
        }

        List<InteractableElement> allowHere = new List<InteractableElement>();
        allowHere.Add(popup.GetComponent<Transform>().Find("Button1/RateNowButton").GetComponent<InteractableElement>());
        if (button2 != 0)
        {
            allowHere.Add(popup.GetComponent<Transform>().Find("Button2/NoButton").GetComponent<InteractableElement>());
        }

        Animation anim = popup.GetComponent<Animation>();
        foreach (AnimationState state in anim)
        {
            if (state.name.Contains("_in"))
            {
                anim.Play(state.name);
                while (anim.isPlaying)
                {
                    yield return null;
                }
                break;
            }
        }
        InteractableElement.RemoveAllExcept(allowHere);
        while (popup.activeSelf)
        {
            yield return null;
        }
        InteractableElement.EmptyRemoveExceptions();
        Destroy(popup);

        Debug.Log("popupsDelayed.Count = " + popupsDelayed.Count);
        if (popupsDelayed.Count == 0)
        {
            popupsIncoming = false;
            Interact_ScriptThing.isPaused = false;
            InteractableElement.SetInteraction(false);
        }

        activePopups -= 1;
    }

    /// <summary>
    /// Public wrapper so outside callers can yield on the whole push-permission flow.
    /// </summary>
    public IEnumerator AskForPush()
    {
        yield return StartCoroutine(ShowAskForPushPopup());
    }    

    /// <summary>
    /// Queues and cleans up like the other popups, but it never touches
    /// Interact_ScriptThing.isPaused, and every InteractableElement inside the prefab stays
    /// clickable.
    /// </summary>
    IEnumerator ShowRateApp(GameObject rateAppPrefab)
    {
        if (activePopups > 0)
        {
            delayedPopupUniqueNr++;
            Debug.Log("Delay RateApp");
            int ourNr = delayedPopupUniqueNr;
            popupsDelayed.Insert(0, ourNr);
            bool weAreNext = false;

            while (!weAreNext)
            {
                while (activePopups > 0)
                {
                    yield return null;
                }
                if (popupsDelayed[popupsDelayed.Count - 1] == ourNr)
                {
                    weAreNext = true;
                    popupsDelayed.RemoveAt(popupsDelayed.Count - 1);
                }
                else
                {
                    yield return new WaitForSeconds(0.25f);
                }
            }
        }
        DismissLoadingOverlay();
        
        popupsIncoming = true;

        activePopups += 1;
        Debug.Log("Show RateApp");
        GameObject popup = Instantiate(rateAppPrefab);
        List<InteractableElement> allowHere = new List<InteractableElement>(popup.GetComponentsInChildren<InteractableElement>());

        Animation anim = popup.GetComponent<Animation>();

        foreach (AnimationState state in anim)
        {
            if (state.name.Contains("_in"))
            {
                anim.Play(state.name);
                while (anim.isPlaying)
                {
                    yield return null;
                }
                break;
            }
        }
        InteractableElement.RemoveAllExcept(allowHere);
        while (popup.activeSelf)
        {
            yield return null;
        }
        InteractableElement.EmptyRemoveExceptions();
        Destroy(popup);

        Debug.Log("popupsDelayed.Count = " + popupsDelayed.Count);
        if (popupsDelayed.Count == 0)
        {
            popupsIncoming = false;
            InteractableElement.SetInteraction(false);
        }

        activePopups -= 1;
    }

    /// <summary>
    /// Waits one second, then subscribes the token and message handlers, but only if Firebase
    /// reports its dependencies available. androidPushNotifAdded keeps the handlers from being
    /// added twice, which would make each event run them twice. If dependencies are missing,
    /// nothing happens and there is no retry here.
    /// </summary>
    IEnumerator CheckPushNotifSetup()
    {
        yield return new WaitForSeconds(1f);
        if (FirebaseApp.CheckDependencies() == DependencyStatus.Available && androidPushNotifAdded == false)
        {
            calledViaHubInit = true;
            FirebaseMessaging.TokenReceived += OnTokenReceived;
            FirebaseMessaging.MessageReceived += OnMessageReceived;
            androidPushNotifAdded = true;
        }
    }

    /// <summary>
    /// Chooses by PPS.PushState. A value below 1 shows the ask popup, 1 starts CheckPushToken, and
    /// any other value only runs the cleanup. It queues like the other popups but polls every half
    /// second and does not dismiss the loading overlay.
    /// </summary>
    IEnumerator ShowAskForPushPopup()
    {
        if (activePopups > 0)
        {
            delayedPopupUniqueNr++;

            int ourNr = delayedPopupUniqueNr;
            popupsDelayed.Insert(0, ourNr);
            bool weAreNext = false;

            while (!weAreNext)
            {
                while (activePopups > 0)
                {
                    yield return null;
                }
                if (popupsDelayed[popupsDelayed.Count - 1] == ourNr)
                {
                    weAreNext = true;
                    popupsDelayed.RemoveAt(popupsDelayed.Count - 1);
                }
                else
                {
                    yield return new WaitForSeconds(0.5f);
                }
            }
        }
        popupsIncoming = true;

        activePopups += 1;

        int pushState = PPS.GetInt(PPS.PushState);
        if (pushState < 1)
        {
            DependencyStatus dependencyStatus = FirebaseApp.CheckDependencies();
            if (dependencyStatus != DependencyStatus.Available)
            {
                // The fix's result is handled on Unity's main thread, and abortPushAsk below is read
                // only once that has run.
                Task fixTask = FirebaseApp.FixDependenciesAsync().ContinueWithOnMainThread(task =>
                {
                    dependencyStatus = FirebaseApp.CheckDependencies();
                    if (dependencyStatus == DependencyStatus.Available)
                    {
                        abortPushAsk = false;
                    }
                    else
                    {
                        // This error popup starts while this coroutine still counts in
                        // activePopups, so it queues. The abort branch below then finds
                        // popupsDelayed non-empty and leaves popupsIncoming set for the error
                        // popup to clear.
                        StartCoroutine(ShowLocalizedPopup(353, 354, 350));
                        abortPushAsk = true;
                    }
                });
                while (!fixTask.IsCompleted)
                {
                    yield return null;
                }
            }
            else
            {
                abortPushAsk = false;
            }

            // Mirrors the cleanup at the end of the method, because yield break skips it.
            if (abortPushAsk)
            {
                if (popupsDelayed.Count == 0)
                {
                    popupsIncoming = false;
                    InteractableElement.SetInteraction(false);
                }
                activePopups -= 1;
                yield break;
            }

            GameObject popup = Instantiate(aksForPushPopup);

            // The buttons call AllowPush and DenyPush on this object by name, so renaming those
            // methods silently breaks the popup.
            Interact_CallFunction script = popup.GetComponent<Transform>().Find("Button - I Want Push/Action").GetComponent<Interact_CallFunction>();
            script.whereToCall = gameObject;
            script.whatToCall = "AllowPush";
            script = popup.GetComponent<Transform>().Find("Button - No thanks/Action").GetComponent<Interact_CallFunction>();
            script.whereToCall = gameObject;
            script.whatToCall = "DenyPush";

            Animation pushAnim = popup.GetComponent<Animation>();
            if (pushAnim != null)
            {
                string toPlay = string.Empty;
                // Takes the first state whose name contains "in" in any case, a looser match than
                // the "_in" test the other popups use. The state is enabled at full weight before
                // playing.
                foreach (AnimationState state in pushAnim)
                {
                    if (state.name.ToLower().Contains("in"))
                    {
                        toPlay = state.name;
                        break;
                    }
                }
                if (toPlay != string.Empty)
                {
                    pushAnim[toPlay].enabled = true;
                    pushAnim[toPlay].weight = 1;
                    pushAnim.Play(toPlay);
                    while (pushAnim.isPlaying)
                    {
                        yield return null;
                    }
                }
            }

            List<InteractableElement> ourButtons = new List<InteractableElement>(popup.GetComponentsInChildren<InteractableElement>());
            InteractableElement.RemoveAllExcept(ourButtons);
            while (popup.activeSelf)
            {
                yield return null;
            }
            // Waits one more frame after deactivation before the exceptions are cleared and the
            // popup destroyed.
            yield return null;

            InteractableElement.EmptyRemoveExceptions();
            Destroy(popup);
        }
        else if (pushState == 1)
        {
            // Started without waiting, so the cleanup below runs at once.
            StartCoroutine(CheckPushToken());
        }

        if (popupsDelayed.Count == 0)
        {
            popupsIncoming = false;
            InteractableElement.SetInteraction(false);
        }

        activePopups -= 1;
    }

    /// <summary>
    /// Clears newPushTokenReceived before starting GetPushToken, so only a token that
    /// OnTokenReceived handles after this point counts as new. State 1 is saved right away, before
    /// any token exists. "allowed" is logged only when this call is the one that subscribes the
    /// handlers.
    /// </summary>
    public void AllowPush()
    {
        newPushTokenReceived = false;
        StartCoroutine(GetPushToken());
        PPS.SaveValue(PPS.PushState, 1);
        if (!androidPushNotifAdded)
        {
            calledViaHubInit = false;
            FirebaseMessaging.TokenReceived += OnTokenReceived;
            FirebaseMessaging.MessageReceived += OnMessageReceived;
            androidPushNotifAdded = true;
            LogSumAvg("Push", "allowed");
        }
    }

    /// <summary>
    /// Unsubscribes only if subscribed, uploads an empty token and saves state 2. GetPushToken
    /// saves the same state when no token arrives, and ShowAskForPushPopup asks again only for
    /// values below 1.
    /// </summary>
    public void DenyPush()
    {
        newPushTokenReceived = false;

        if (androidPushNotifAdded)
        {
            FirebaseMessaging.TokenReceived -= OnTokenReceived;
            FirebaseMessaging.MessageReceived -= OnMessageReceived;
            androidPushNotifAdded = false;
        }

        LogSumAvg("Push", "denied");
        StartCoroutine(UploadPushToken(string.Empty));
        PPS.SaveValue(PPS.PushState, 2);
    }

    /// <summary>
    /// Firebase token callback. Only a token that differs from the user's stored one is uploaded
    /// and stored; that case sets newPushTokenReceived, which GetPushToken reads later.
    /// </summary>
    public void OnTokenReceived(object sender, TokenReceivedEventArgs token)
    {
        Debug.Log("OT Received");
        if (token == null)
        {
            Debug.Log(" is null");
        }

        if (token.Token != user.GetPushToken())
        {
            StartCoroutine(UploadPushToken(token.Token));
            newPushTokenReceived = true;
            user.SetPushToken(token.Token);
        }
        else
        {
            newPushTokenReceived = false;
        }
        GameObject avatar = GameObject.Find("OnlineHUB_Avatar");
        if (avatar)
        {
            // Runs only when the avatar object exists in the current scene.
            GameObject.Find("OnlineHUB_Avatar/PushMessage").GetComponent<Interact_ScriptThing>().ResetState();
        }
    }

    /// <summary>
    /// Firebase message callback. A null message or one with a non-empty Error is logged and
    /// dropped before its data is read.
    /// </summary>
    public void OnMessageReceived(object sender, MessageReceivedEventArgs e)
    {
        Debug.Log("Received F PushMsg");
        List<string> keys = new List<string>();
        string s = "received ";
        if (e.Message == null)
        {
            Debug.Log("Received Empty Message!");
            return;
        }

        if (e.Message.Error != string.Empty)
        {
            Debug.Log("Received Error Message: " + e.Message.Error);
            return;
        }
        // Flattens Data into one list of alternating key and value entries, so a key's value sits
        // at IndexOf(key) + 1. Example: data {cp: "1", f: "x"} gives [cp, 1, f, x], and f's value
        // is keys[2 + 1] = "x". Because values share the list, Contains matches a value as well as
        // a key.
        foreach (KeyValuePair<string, string> kvp in e.Message.Data)
        {
            s += kvp.Key + ", " + kvp.Value + ";";
            keys.Add(kvp.Key);
            keys.Add(kvp.Value);
        }
        Debug.Log("Keys added");
        // Pushes are acted on only when the active scene has build index 9; in any other scene
        // they are only logged.
        int sceneIndex = SceneManager.GetActiveScene().buildIndex;
        if (sceneIndex == 9)
        {
            // "cp" and "gb" lead to the same refresh, and only while interaction is allowed.
            // Otherwise the push is logged and dropped, not retried.
            if (keys.Contains("cp"))
            {
                string friendsName = "A friend";
                if (keys.Contains("f"))
                {
                    friendsName = keys[keys.IndexOf("f") + 1];
                }
                if (InteractableElement.IsInteractionAllowed())
                {
                    RefreshHubViaPush();
                }
                else
                {
                    Debug.Log("Received refresh push. No interaction allowed");
                }
            }
            else if (keys.Contains("gb"))
            {
                if (InteractableElement.IsInteractionAllowed())
                {
                    RefreshHubViaPush();
                }
                else
                {
                    Debug.Log("Received refresh push. No interaction allowed");
                }
            }
            else
            {
                Debug.Log("Received push without containments: " + s);
            }
        }
        else
        {
            Debug.Log("Received Push outside of Hub: " + s);
        }
    }

    /// <summary>
    /// Runs the hub's RefreshViaPush as a coroutine owned by this object, and it needs an OnlineHub
    /// in the loaded scene.
    /// </summary>
    public void RefreshHubViaPush()
    {
        StartCoroutine(FindObjectOfType<OnlineHub>().RefreshViaPush());
    }

    /// <summary>
    /// Started by AllowPush. Waits through two end-of-frame points, a fixed update and one second
    /// before it starts looking for a token.
    /// </summary>
    IEnumerator GetPushToken()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForFixedUpdate();
        yield return new WaitForEndOfFrame();
        yield return new WaitForSeconds(1f);
        bool tokenSent = false;
        string pushToken = string.Empty;
        // The user's token is polled once a second for up to 5 seconds. After that the value saved
        // under "pas7" is tried.
        float maxWaitingTime = 5f;
        float timer = 0f;

        while (!tokenSent && timer < maxWaitingTime)
        {
            // A stored token counts only when it is longer than five characters.
            if (user.GetPushToken() != string.Empty && user.GetPushToken().Length > 5)
            {
                pushToken = user.GetPushToken();
                tokenSent = true;
                break;
            }

            yield return new WaitForSeconds(1f);
            timer += 1;
        }

        // Falls back to the token saved in PPS when the user object never got one in time.
        if (!tokenSent)
        {
            pushToken = PPS.GetString(PPS.PushToken);
            if (pushToken != string.Empty)
            {
                tokenSent = true;
            }
        }

        // With no token at all, it uploads an empty one and saves state 2, the same outcome as
        // DenyPush, and resets the avatar's push element.
        if (!tokenSent)
        {
            StartCoroutine(UploadPushToken(string.Empty));
            PPS.SaveValue(PPS.PushState, 2);
            Debug.LogWarning("We did not received the Push Token.");
            GameObject avatar = GameObject.Find("OnlineHUB_Avatar");
            if (avatar)
            {
                GameObject.Find("OnlineHUB_Avatar/PushMessage").GetComponent<Interact_ScriptThing>().ResetState();
            }
        }
        else
        {
            // A found token is uploaded only if OnTokenReceived marked it as new after AllowPush
            // cleared the flag.
            if (newPushTokenReceived)
            {
                StartCoroutine(UploadPushToken(pushToken));
            }
        }
    }

    /// <summary>
    /// Waits about ten seconds of frame time, then uploads pushToken only if tokenSent is set and
    /// it differs from the user's stored token.
    /// </summary>
    IEnumerator CheckPushToken()
    {
        bool tokenSent = false;
        string pushToken = string.Empty;
        float maxWaitingTime = 10f;
        float timer = 0f;

        while (!tokenSent && timer < maxWaitingTime)
        {
            yield return null;
            timer += Time.deltaTime;
        }
        if (tokenSent && pushToken != user.GetPushToken())
        {
            StartCoroutine(UploadPushToken(pushToken));
        }
    }

    /// <summary>
    /// Sends the device's push token to urlUpdPush and, on OK, stores it on the user. DenyPush and
    /// GetPushToken call it with an empty string.
    /// </summary>
    IEnumerator UploadPushToken(string pushToken)
    {
        // Polls once a second until OnlineHandler allows a new request, so it never overlaps
        // another request.
        if (!OnlineHandler.NewRequestAllowed())
        {
            while (!OnlineHandler.NewRequestAllowed())
            {
                Debug.Log("UploadPushToken:: no new REQUEST allowed " + Time.time);
                yield return new WaitForSeconds(1);
            }
        }

        // The payload is a flat array: the JWT fields first, then name/value pairs for the token,
        // the device type and the language, in that order.
        List<string> dataToSend = new List<string>();
        JsonWebToken.AddJWTData(ref dataToSend);
        dataToSend.Add(postPushToken);
        dataToSend.Add(pushToken);
        dataToSend.Add(postDeviceType);
        string deviceType = "0";

        // The device type is always sent as "1".
        deviceType = "1";

        dataToSend.Add(deviceType);
        dataToSend.Add(postUserLanguage);
        dataToSend.Add(Localisation.LanguageToInt().ToString());

        // standardTimeOut is passed to OnlineRequestCoroutine along with the URL and fields.
        yield return StartCoroutine(OnlineRequestCoroutine(urlUpdPush, standardTimeOut, dataToSend.ToArray()));

        // The response is split on ';' and vetted by CheckServerMessages. If that fails, the
        // request is cleaned up and nothing is stored.
        string[] returnedMessages = OnlineHandler.ReturnOnlineRequestReturn().Split(';');

        if (!CheckServerMessages(returnedMessages))
        {
            OnlineHandler.CleanRequest();
            yield break;
        }

        HttpStatusCode statusCode = OnlineHandler.ReturnOnlineRequestStatusCode();

        // OK stores the token locally and MethodNotAllowed is ignored. Unused shows one of two
        // connection popups chosen by reachability, and any other status falls through to cleanup.
        switch (statusCode)
        {
            case HttpStatusCode.MethodNotAllowed: break;
            case HttpStatusCode.OK:
                user.SetPushToken(pushToken);
                break;
            case HttpStatusCode.Unused:
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    yield return StartCoroutine(ShowLocalizedPopup(334, 335, 227));
                }
                else
                {
                    yield return StartCoroutine(ShowLocalizedPopup(336, 337, 227));
                }
                break;
        }
        // CleanRequest runs on every path after the request, so the next request can start.
        OnlineHandler.CleanRequest();
    }

    public void PingLonger()
    {
        OnlineHandler.IncreasePing();
    }

    /// <summary>
    /// Builds the same request shape as UploadPushToken but posts to urlTestPush under the literal
    /// field name "pushID". On OK nothing is stored, and MethodNotAllowed shows an error popup.
    /// </summary>
    public IEnumerator SendTestPush(string pushToken)
    {
        if (!OnlineHandler.NewRequestAllowed())
        {
            while (!OnlineHandler.NewRequestAllowed())
            {
                Debug.Log("SendTestPush:: no new REQUEST allowed " + Time.time);
                yield return new WaitForSeconds(1);
            }
        }

        List<string> dataToSend = new List<string>();
        JsonWebToken.AddJWTData(ref dataToSend);
        dataToSend.Add("pushID");
        dataToSend.Add(pushToken);
        dataToSend.Add(postDeviceType);
        string deviceType = "0";

        deviceType = "1";

        dataToSend.Add(deviceType);
        dataToSend.Add(postUserLanguage);
        dataToSend.Add(Localisation.LanguageToInt().ToString());

        yield return StartCoroutine(OnlineRequestCoroutine(urlTestPush, standardTimeOut, dataToSend.ToArray()));

        string[] returnedMessages = OnlineHandler.ReturnOnlineRequestReturn().Split(';');

        if (!CheckServerMessages(returnedMessages))
        {
            OnlineHandler.CleanRequest();
            yield break;
        }

        HttpStatusCode statusCode = OnlineHandler.ReturnOnlineRequestStatusCode();

        switch (statusCode)
        {
            case HttpStatusCode.MethodNotAllowed:
                yield return StartCoroutine(ShowLocalizedPopup(368, 321, 227));
                break;
            case HttpStatusCode.OK:
                break;
            case HttpStatusCode.Unused:
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    yield return StartCoroutine(ShowLocalizedPopup(334, 335, 227));
                }
                else
                {
                    yield return StartCoroutine(ShowLocalizedPopup(336, 337, 227));
                }
                break;
        }
        OnlineHandler.CleanRequest();
    }

    /// <summary>
    /// Destroys the curtain at once, with no out-animation.
    /// </summary>
    public void DeleteCodedCurtain()
    {
        Destroy(activeCodedCurtain);
    }

    /// <summary>
    /// Only one curtain may exist. goDown false spawns and plays it in, and a second spawn while
    /// one exists is refused. goDown true plays the existing one backward and destroys it; with no
    /// curtain it only waits for popups to finish.
    /// </summary>
    public IEnumerator ShowGenericCurtainHor(bool goDown)
    {
        if (activeCodedCurtain != null && !goDown)
        {
            Debug.Log("No two coded curtains allowed to go in!");
            yield break;
        }

        Animation anim;
        if (activeCodedCurtain != null && goDown)
        {
            anim = activeCodedCurtain.GetComponentInChildren<Animation>();
            // Lets a running in-animation finish before reversing it.
            while (anim.isPlaying)
            {
                yield return null;
            }
            // The curtain stays up until no popup is open or queued.
            while (popupsDelayed.Count > 0 || activePopups > 0)
            {
                yield return new WaitForEndOfFrame();
                yield return null;
            }
            // Reverse playback: starting at normalizedTime 1 with speed -1 runs the clip from its
            // end back to its start, and Sample applies that end pose before Play.
            anim[anim.clip.name].enabled = true;
            anim[anim.clip.name].weight = 1;
            anim[anim.clip.name].normalizedTime = 1;
            anim[anim.clip.name].speed = -1;
            anim.Sample();
            anim.Play();
            // The curtain may be destroyed elsewhere, for example by DeleteCodedCurtain. Unity's
            // null check turns true for destroyed objects, which ends the loop.
            while ((anim != null && activeCodedCurtain!=null) && anim.isPlaying)
            {
                yield return null;
            }
            if(anim != null && activeCodedCurtain != null)
            {
                Destroy(activeCodedCurtain, 0.05f);
            }
        }
        else if (activeCodedCurtain == null && !goDown)
        {
            // The new curtain survives scene loads, so it can cover a level change.
            activeCodedCurtain = Instantiate(genericCurtainVerticalPrefab);
            DontDestroyOnLoad(activeCodedCurtain);
            if (Camera.main != null)
            {
                // While parented, localPosition is in camera space, which puts the curtain on the
                // camera's forward axis at nearClipPlane + nearest_third. Example: 0.3 + 0.1 gives
                // 0.4 units ahead. Unparenting keeps that world position, so the curtain stays
                // where the camera was and does not follow it.
                activeCodedCurtain.GetComponent<Transform>().parent = Camera.main.GetComponent<Transform>();
                activeCodedCurtain.GetComponent<Transform>().localPosition = Vector3.zero + Vector3.forward * (Camera.main.nearClipPlane + nearest_third);
                activeCodedCurtain.GetComponent<Transform>().parent = null;
            }
            anim = activeCodedCurtain.GetComponentInChildren<Animation>();
            // Plays forward from the clip's start.
            anim[anim.clip.name].enabled = true;
            anim[anim.clip.name].weight = 1;
            anim[anim.clip.name].normalizedTime = 0;
            anim[anim.clip.name].speed = 1;
            anim.Sample();
            anim.Play();
            while (anim.isPlaying)
            {
                yield return null;
            }
        }
        else if (activeCodedCurtain == null && goDown)
        {
            Debug.Log("No active curtains available to go down!");
            // Even with nothing to close, it waits for the popups, so callers yielding on it see
            // the same timing either way.
            while (popupsDelayed.Count > 0 || activePopups > 0)
            {
                yield return null;
            }
            yield break;
        }
    }

    /// <summary>
    /// Only sets closeCurtainAfterLevelLoaded; no curtain moves here.
    /// </summary>
    public void CloseCurtainAfterLoadLevel()
    {
        closeCurtainAfterLevelLoaded = true;   
    }

    /// <summary>
    /// Starts the close after the delay without waiting for it to finish.
    /// </summary>
    private IEnumerator CloseCurtainAfterLoadLevel_Delayed(float wait)
    {
        yield return new WaitForSeconds(wait);
        StartCoroutine(ShowGenericCurtainHor(true));
    }
}
