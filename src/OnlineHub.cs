/*
 * Runs the online hub screen. On start it loads our social picture, refreshes user data through
 * OnlineData, and lays out one button per coop game, with our-turn games placed above waiting
 * ones. After that it polls for fresh data every 20 seconds while the hub is idle. A second coop
 * view lists friends and friend requests for starting a new coop game; the two views swap through
 * paired out/in animations, and the friend and request buttons are rebuilt under new root objects
 * on each entry. Most of the flow runs as coroutines that share fields such as coopGameList,
 * allFriendsTogether, frequests and callOutcome, and that set and clear the static
 * InteractableElement interaction flag around their work.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Net;

/// <summary>
/// Expects an object tagged OnlineTag that carries OnlineData, and a SocialPicLoader on this same
/// object.
/// </summary>
public class OnlineHub : MonoBehaviour {

    /// <summary>
    /// Vertical spacing between coop game rows, in local units: row n sits at ourTurnStartPos moved
    /// down by n * buttonHeight.
    /// </summary>
    public float buttonHeight = 1;
    public Transform globalGameButton;
    public GameObject globalGameButtonWaitingOverlay;
    public Transform scrollableParent;
    /// <summary>
    /// Local position, under scrollableParent, of the first coop game row; both groups of rows are
    /// measured from it.
    /// </summary>
    public Vector3 ourTurnStartPos;

    public GameObject disableFriendsText;
    public InteractableElement avatarButton;
    public TextMesh updateTimer;
    public GameObject loadingDataCurtain;

    public GameObject noFbFriendsPermissionText;
    public GameObject noFbFriendsAvailable;

    /// <summary>
    /// The OnlineData component looked up by tag in Awake; every network, profile and popup call in
    /// this class goes through it.
    /// </summary>
    OnlineData od;

    public GameObject creatingCoopGameloadingViz;
    public GameObject refreshingHubLoadingViz;

    /// <summary>
    /// Static, so other scripts can read it; it is false from Awake until Init has finished its
    /// whole startup sequence.
    /// </summary>
    public static bool hubIsInited;
    /// <summary>
    /// Makes DoWeHaveSocialAccess report true only the first time it finds access on this instance.
    /// </summary>
    bool socialAccessAlreadyGot;

    /// <summary>
    /// Seconds AutoRefresh waits between polls.
    /// </summary>
    int autoRefresh = 20;
    /// <summary>
    /// Minimum number of seconds between manual network refreshes, checked against the stored
    /// LastHubRefresh timestamp.
    /// </summary>
    int manualRefreshTimer = 10;
    /// <summary>
    /// Seconds counted toward the next poll. UpdateHub sets it back to zero when it starts a
    /// network update, so any refresh pushes the next automatic one back by the full interval.
    /// </summary>
    float autoRefreshTimer;

    public GameObject startNewCoopGameButton;
    public GameObject returnToHubButton;

    /// <summary>
    /// One-shot flag: the next UpdateHub call clears it and rebuilds the list from cached coop
    /// data, with no network request.
    /// </summary>
    public static bool doNotUpdateHubNextTime = false;

    public GameObject scrollableGames;
    public GameObject scrollableFriends;
    public Transform scrollableFriendsStart;
    public GameObject coopChooseCoopGamePrefab;
    public GameObject coopFriendToChoosePrefab;

    Transform coopFriendsRoot;
    /// <summary>
    /// Triples built by UpdateFriendAndRequestLists. Index 0 is the key matched against coop
    /// partners and request ids; indices 1 and 2 are passed on to SetNewFriendToChoose.
    /// </summary>
    List<string[]> allFriendsTogether;

    Transform coopFriendRequestsRoot;
    List<GameObject> ourWaitingRequests;
    List<GameObject> newRequests;
    List<GameObject> ourAcceptedRequests;

    /// <summary>
    /// Every coop game button currently shown. ShowAllCoopGames destroys and rebuilds it, and
    /// GetRunningCoopGames returns its count.
    /// </summary>
    List<GameObject> coopGameList;
    public GameObject friendRequestPrefab;

    public GameObject hubView;
    public GameObject coopView;

    /// <summary>
    /// Friend requests from the user profile, minus any whose id equals a friend key in
    /// allFriendsTogether.
    /// </summary>
    List<UserProfile.FriendRequest> frequests;

    /// <summary>
    /// CreateNewCoopGame waits each frame while this still equals NotImplemented, so storing any
    /// other code through SetCallOutcome ends that wait.
    /// </summary>
    HttpStatusCode callOutcome = HttpStatusCode.NotImplemented;

    /// <summary>
    /// Static fields keep their values across scene loads, so the two static flags are cleared here
    /// each time the hub object wakes.
    /// </summary>
    void Awake() {

        od = GameObject.FindGameObjectWithTag("OnlineTag").GetComponent<OnlineData>();
        hubIsInited = false;
        UserProfile.NewCoopFriendsAvailable = false;
    }

    // Use this for initialization
    void Start() {
        StartCoroutine(Init());
    }


    /// <summary>
    /// Reloads our picture from the current social id and nickname, with the same call Init makes
    /// at startup.
    /// </summary>
    public void UpdateOurSocialIcon() {
        GetComponent<SocialPicLoader>().Load(od.GetOurSocialId(), UserProfile.GetCurrentNickname(), true, true);
    }


    /// <summary>
    /// Startup order matters: picture load, a full refresh, the ad, the global game state, then
    /// od.HubLoaded, the curtain pose and the polling loop. hubIsInited is set only after all of
    /// these.
    /// </summary>
    IEnumerator Init() {

        // The unload runs in the background; it is never awaited, and its state is only logged
        // further down.
        AsyncOperation asy = Resources.UnloadUnusedAssets();

        GetComponent<SocialPicLoader>().Load(od.GetOurSocialId(), UserProfile.GetCurrentNickname(), true, true);
        yield return new WaitForSeconds(0.2f);

        // Passing true takes the manual path, so if the last refresh was less than 10 seconds ago
        // the hub is filled from cached data.
        yield return StartCoroutine(UpdateHub(true));
        yield return StartCoroutine(od.ShowAdOnInitedHub());

        yield return new WaitForSeconds(0.2f);


        if (asy != null) {
            if (asy.isDone == false) {
                Debug.Log("asy.progress " + asy.progress);
            } else {
                Debug.Log("async done");
            }
        }

        // Runs again after the ad has been shown, so the global game button reflects the latest
        // profile state.
        SetGlobalGame();
        // *******************************
        // hub is finished loading
        // *******************************
        od.HubLoaded();
        LoadingDataInit(true);
        // The polling loop is started only here, once per hub load, and runs until this component
        // is destroyed.
        StartCoroutine(AutoRefresh());

        hubIsInited = true;
    }


    /// <summary>
    /// Do we have access to our facebook friends or our google friends?
    /// </summary>
    /// <returns><c>true</c>, if we do, <c>false</c> otherwise.</returns>
    private bool DoWeHaveSocialAccess() {
        // True comes back only on the first call that finds any of the three access sources. That
        // call also saves SocialAccess as 1; socialAccessAlreadyGot then makes every later call
        // return false.
        if (od.GoogleLoginAccessGained() || od.FacebookAccessGained() || od.SocialAccessOnlineSet()) {
            if (socialAccessAlreadyGot) {
                return false;
            } else {
                socialAccessAlreadyGot = true;
                PPS.SaveValue(PPS.SocialAccess, 1);
                return true;
            }

        } else {
            return false;
        }
    }

    /// <summary>
    /// Poses the curtain by sampling its single clip at one frame. True jumps to the clip's end
    /// (normalizedTime 1); false jumps to its start (0) and then hides the curtain. With no
    /// Animation component, true leaves the curtain active and false hides it.
    /// </summary>
    void LoadingDataInit(bool closed) {

        Animation a = loadingDataCurtain.GetComponent<Animation>();
        loadingDataCurtain.SetActive(true);

        if (!a) {
            if (!closed)
                loadingDataCurtain.SetActive(false);
            return;
        }

        if (closed) {

            // The state is enabled with full weight only for the Sample call, which applies the
            // pose, and is then disabled so the clip does not play on from there.
            a[a.clip.name].enabled = true;
            a[a.clip.name].weight = 1;
            a[a.clip.name].normalizedTime = 1;
            a.Sample();
            a[a.clip.name].enabled = false;

        } else {


            a[a.clip.name].enabled = true;
            a[a.clip.name].weight = 1;
            a[a.clip.name].normalizedTime = 0;
            a.Sample();
            a[a.clip.name].enabled = false;
            loadingDataCurtain.SetActive(false);
        }


    }

    /// <summary>
    /// Time is counted with deltaTime into autoRefreshTimer, not with WaitForSeconds, so the reset
    /// inside UpdateHub can restart the countdown mid-wait.
    /// </summary>
    IEnumerator AutoRefresh() {
        while (true) {

            autoRefreshTimer = 0;
            while (autoRefreshTimer < autoRefresh) {
                autoRefreshTimer += Time.deltaTime;
                yield return null;
            }

            // A leftOrRightArrow of -1 on AvatarMenu_button counts as the avatar menu being open,
            // which blocks this poll.
            GameObject avatar = GameObject.Find("OnlineHUB_Avatar");
            bool avatarMenuOpen = false;
            if (avatar != null) {
                if (avatar.GetComponent<Transform>().Find("AvatarMenu_button").GetComponent<Interact_ScriptThing>().leftOrRightArrow == -1)
                    avatarMenuOpen = true;
            }

            // A poll runs only with no touches, interaction allowed, the coop view hidden, the
            // game list active and the avatar menu closed. Otherwise it is skipped and a new
            // 20-second wait begins.
            if (Input.touchCount == 0 && InteractableElement.IsInteractionAllowed() && !coopView.activeInHierarchy && scrollableParent.gameObject.activeSelf && !avatarMenuOpen) {
                InteractableElement.SetInteraction(true);
                yield return StartCoroutine(UpdateHub(false));
                InteractableElement.EmptyRemoveExceptions();
                InteractableElement.SetInteraction(false);
            }
            // Reset again because the update may have taken time, and there is a short pause
            // before the next countdown starts.
            autoRefreshTimer = 0;
            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// Every path ends the same way: the scroller is reset, SetGlobalGame runs, and
    /// ShowAllCoopGames rebuilds from od.GetCoopOverview. Automatic calls (false) skip the throttle
    /// and do not store a LastHubRefresh time.
    /// </summary>
    IEnumerator UpdateHub(bool manualRefresh) {
        // This holds whole seconds since the Unix epoch, so manualRefreshTimer
        // (10) throttles manual refreshes to one per 10 seconds. Example: last saved 1000, now
        // 1005, 1005 < 1010, so no network update.
        int elapsedSeconds = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds;

        if (manualRefresh) {
            // When no LastHubRefresh key exists, the HasKey test fails and the refresh goes ahead,
            // whatever the comparison gave.
            if (elapsedSeconds < PPS.GetInt(PPS.LastHubRefresh) + manualRefreshTimer && PPS.HasKey(PPS.LastHubRefresh)) {
                Debug.LogWarning("NOT UPDATING: " + elapsedSeconds + " < " + (PPS.GetInt(PPS.LastHubRefresh) + manualRefreshTimer));
                // The one-shot skip after a coop upload is used up here too, so the next real update (after a
                // logout, the next user's) goes ahead.
                doNotUpdateHubNextTime = false;
                scrollableGames.GetComponent<ScrollableElement>().ResetToStart();
                SetGlobalGame();
                ShowAllCoopGames(od.GetCoopOverview());
                yield break;
            }

            Debug.Log("Manual refresh Hub!");
            // Recomputed and stored, so the 10-second window counts from this refresh.
            elapsedSeconds = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds;
            PPS.SaveValue(PPS.LastHubRefresh, elapsedSeconds);
        }

        // Checked after the throttle, so both manual and automatic calls use up the one-shot skip.
        if (doNotUpdateHubNextTime) {
            doNotUpdateHubNextTime = false;
            scrollableGames.GetComponent<ScrollableElement>().ResetToStart();
            SetGlobalGame();
            ShowAllCoopGames(od.GetCoopOverview());
            yield break;
        }

        // Started without waiting, so the loading overlay plays while the network update runs.
        StartCoroutine(ShowLoadingAnim(refreshingHubLoadingViz));
        autoRefreshTimer = 0;
        yield return StartCoroutine(od.UpdateUserByHub());

        scrollableGames.GetComponent<ScrollableElement>().ResetToStart();

        SetGlobalGame();
        ShowAllCoopGames(od.GetCoopOverview());
        // Awaited, so callers that wait on UpdateHub continue only after the overlay has gone.
        yield return StartCoroutine(DismissLoadingAnim(refreshingHubLoadingViz));
    }

    /// <summary>
    /// Always a manual refresh. Afterwards it re-enables scrolling on the given element, if any,
    /// and clears the interaction flag.
    /// </summary>
    public IEnumerator Refresh(ScrollableElement se) {
        yield return StartCoroutine(UpdateHub(true));
        if (se != null)
            se.EnableScroll();
        InteractableElement.SetInteraction(false);
    }

    /// <summary>
    /// Uses the same guards as the polling loop except the touch count, and runs as an automatic
    /// refresh, so there is no 10-second throttle.
    /// </summary>
    public IEnumerator RefreshViaPush() {
        if (!InteractableElement.IsInteractionAllowed())
            yield break;

        GameObject avatar = GameObject.Find("OnlineHUB_Avatar");
        bool avatarMenuOpen = false;
        if (avatar != null) {
            if (avatar.GetComponent<Transform>().Find("AvatarMenu_button").GetComponent<Interact_ScriptThing>().leftOrRightArrow == -1)
                avatarMenuOpen = true;
        }

        if (InteractableElement.IsInteractionAllowed() && !coopView.activeInHierarchy && scrollableParent.gameObject.activeSelf && !avatarMenuOpen) {
            InteractableElement.SetInteraction(true);

            //wait for end of Frame so we wont show not inited Hub stuff
            yield return new WaitForEndOfFrame();

            yield return StartCoroutine(UpdateHub(false));
            InteractableElement.SetInteraction(false);
        }
    }

    /// <summary>
    /// With the flag cleared, later SetGlobalGame calls no longer switch on the start button's
    /// inputCorrect marker; a marker already shown is not switched off here.
    /// </summary>
    public void FromCoopViewBackToHub() {
        UserProfile.NewCoopFriendsAvailable = false;
        StartCoroutine(TransitionCoopViewToHub());
    }

    /// <summary>
    /// Each view's ScrollableElement stays disabled while its animation plays. The friend and
    /// request roots are destroyed only once the hub is back in place, and a manual refresh
    /// follows.
    /// </summary>
    IEnumerator TransitionCoopViewToHub() {

        coopView.GetComponent<ScrollableElement>().enabled = false;
        Animation a = coopView.GetComponent<Animation>();
        a.Play("CoopToHubOut");
        while (a.isPlaying)
            yield return null;

        if (noFbFriendsPermissionText != null) {
            noFbFriendsPermissionText.SetActive(false);
        }
        if (noFbFriendsAvailable != null) {
            noFbFriendsAvailable.SetActive(false);
        }

        coopView.SetActive(false);
        hubView.SetActive(true);

        hubView.GetComponent<ScrollableElement>().enabled = false;
        a = hubView.GetComponent<Animation>();
        a.Play("CoopToHubIn");
        while (a.isPlaying)
            yield return null;

        hubView.GetComponent<ScrollableElement>().enabled = true;

        if (coopFriendsRoot)
            Destroy(coopFriendsRoot.gameObject);

        if (coopFriendRequestsRoot)
            Destroy(coopFriendRequestsRoot.gameObject);
        InteractableElement.SetInteraction(false);

        // Manual path: within 10 seconds of the last refresh, this only redraws from cached data.
        StartCoroutine(Refresh(hubView.GetComponent<ScrollableElement>()));
    }

    /// <summary>
    /// Changes the state of the global game which can be waiting, or our turn.
    /// </summary>
    public void ChangeGlobalGameReady() {

        Interact_Online_GlobalMode iog = globalGameButton.GetComponentInChildren<Interact_Online_GlobalMode>();
        globalGameButtonWaitingOverlay.SetActive(false);
        iog.SetOurTurn();

    }

    /// <summary>
    /// Turns globalGameState and globalGameLatestResult into the button look. Example: notSet with
    /// a result of -1 shows the waiting overlay, while guessedAll with a result of 0 shows our
    /// turn. States not listed leave the button unchanged, but both buttons are activated on every
    /// call.
    /// </summary>
    private void SetGlobalGame() {
        Debug.Log("SetGlobalGame " + od.GetUserScript().globalGameState);
        globalGameButton.gameObject.SetActive(true);
        startNewCoopGameButton.gameObject.SetActive(true);

        if (UserProfile.NewCoopFriendsAvailable) {
            startNewCoopGameButton.GetComponent<Interact_ScriptThing>().inputCorrect.SetActive(true);
        }

        Interact_Online_GlobalMode iog = globalGameButton.GetComponentInChildren<Interact_Online_GlobalMode>();
        switch (od.GetUserScript().globalGameState) {
            case UserProfile.GlobalStateEnum.notSet:
                if (od.GetUserScript().globalGameLatestResult < 0) {// not guessed yet!
                    Debug.Log("GlobalGame waiting");
                    globalGameButtonWaitingOverlay.SetActive(true);
                    iog.SetWaitingTurn();
                } else {
                    Debug.Log("Its our GlobalGame turn (not played yet)");
                    globalGameButtonWaitingOverlay.SetActive(false);
                    iog.SetOurTurn();
                }
                break;
            case UserProfile.GlobalStateEnum.mimicUploaded:
            case UserProfile.GlobalStateEnum.guessedSome:
            case UserProfile.GlobalStateEnum.seenResult:
                Debug.Log("Its our GlobalGame turn");
                iog.SetOurTurn();
                globalGameButtonWaitingOverlay.SetActive(false);
                break;
            case UserProfile.GlobalStateEnum.guessedAll:
                if (od.GetUserScript().globalGameLatestResult > -1) {
                    Debug.Log("Its our GlobalGame turn (pic got guessed)");
                    globalGameButtonWaitingOverlay.SetActive(false);
                    iog.SetOurTurn();
                } else {
                    Debug.Log("GlobalGame waiting (not guessed yet)");
                    globalGameButtonWaitingOverlay.SetActive(true);
                    iog.SetWaitingTurn();
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Rebuilds the list from scratch. Each group is first numbered from row 0 in its own column,
    /// then the waiting rows are shifted below the our-turn rows. Example: games A (ours), B
    /// (waiting), C (ours) give A row 0, C row 1, and B row 0 plus an offset of 2, so B ends on row
    /// 2.
    /// </summary>
    void ShowAllCoopGames(List<UserProfile.CoopGameFriend> coopFriendsgames) {

        // A null or empty list becomes an empty one, so the loops run zero times and maxFriends is
        // -1.
        if (coopFriendsgames == null || coopFriendsgames.Count == 0) {
            Debug.Log("No CoopGames started yet.");
            coopFriendsgames = new List<UserProfile.CoopGameFriend>();
        }
        if (coopGameList != null)
        foreach (GameObject g in coopGameList) {
                Destroy(g);
            }
        coopGameList = new List<GameObject>();

        List<Transform> ourTurnList = new List<Transform>();
        List<Transform> waitingTurnList = new List<Transform>();

        Debug.Log("Show All CoopGames");

        int coopViewCounter = 0;
        int counter = 0;
        // Starts at -1 so that the first pre-increment gives 0. It then numbers the buttons in
        // display order across both groups, and this number drives both the slide-in cut-off and
        // the lastOne choice.
        int fakeCounter = -1;
        // Index of the last button; the button whose fakeCounter equals it does the end-of-layout
        // cleanup.
        int maxFriends = coopFriendsgames.Count - 1;

        scrollableParent.gameObject.SetActive(true);

        foreach (UserProfile.CoopGameFriend game in coopFriendsgames) {

            GameObject go = Instantiate(coopChooseCoopGamePrefab);
            go.SetActive(true);
            coopGameList.Add(go);
            // A true return from SetNewCoopGame puts the game in the upper, our-turn group.
            if (go.GetComponent<Interact_Online_Coop>().SetNewCoopGame(game, od.GetSocialData(game.friend))) {
                go.GetComponent<Transform>().parent = scrollableParent;
                go.GetComponent<Transform>().localPosition = ourTurnStartPos + Vector3.down * buttonHeight * (float)counter;
                ourTurnList.Add(go.GetComponent<Transform>());
                counter++;
            } else {
                go.GetComponent<Transform>().parent = scrollableParent;
                go.GetComponent<Transform>().localPosition = ourTurnStartPos + Vector3.down * buttonHeight * (float)coopViewCounter;
                waitingTurnList.Add(go.GetComponent<Transform>());
                coopViewCounter++;
            }
        }
        // counter is recounted here, so after this loop it holds the number of our-turn rows,
        // which sets the offset below.
        coopViewCounter = 0;
        counter = 0;
        foreach (Transform tr in ourTurnList) {
            counter++;
            fakeCounter++;
            if (fakeCounter == maxFriends) {
                StartCoroutine(DoCoopGameHubLerpIn(tr, fakeCounter, true));
            } else {
                StartCoroutine(DoCoopGameHubLerpIn(tr, fakeCounter, false));
            }
        }

        // Example: two our-turn rows give an offset of 2 * buttonHeight downward for every waiting
        // row.
        Vector3 offset = Vector3.down * buttonHeight * (float)counter;

        // With zero games there is no lastOne slide to clear the interaction flag, so it is
        // cleared here; with one game it is cleared here and again when that slide ends.
        if (maxFriends <= 0) {
            InteractableElement.SetInteraction(false);
        }

        foreach (Transform tr in waitingTurnList) {
            coopViewCounter++;
            fakeCounter++;

            // Shifted before the slide starts, because DoCoopGameHubLerpIn takes the current
            // position as its end point.
            tr.localPosition += offset;

            if (fakeCounter == maxFriends) {
                StartCoroutine(DoCoopGameHubLerpIn(tr.GetComponent<Transform>(), fakeCounter, true));
            } else {
                StartCoroutine(DoCoopGameHubLerpIn(tr.GetComponent<Transform>(), fakeCounter, false));
            }
        }
        if (fakeCounter != maxFriends) {
            scrollableGames.GetComponent<ScrollableElement>().RemoveOutOfScreenStuff();
            InteractableElement.SetInteraction(false);
        }

        // The scroller's limit is the total number of rows in both groups.
        scrollableGames.GetComponent<ScrollableElement>().SetMax(coopViewCounter + counter);
    }

    /// <summary>
    /// Only buttons 0 to 4 slide in, rising from 20 units below their place. The speed eases from 3
    /// to 0.2 as t grows, which works out to about one second per slide (the integral of 1/(3 -
    /// 2.8t) from 0 to 1 is ln 15 / 2.8 ≈ 0.97). Later buttons stay in place, but if one of them is
    /// the last it still runs the cleanup.
    /// </summary>
    IEnumerator DoCoopGameHubLerpIn(Transform tr, int nr, bool lastOne) {
        Debug.Log("DoCoop GameHubLerpIn " + nr + ", last ? " + lastOne);
        if (nr > 4) {
            if (lastOne) {
                InteractableElement.SetInteraction(false);
                scrollableGames.GetComponent<ScrollableElement>().RemoveOutOfScreenStuff();
                avatarButton.Calc();
                Debug.Log("Avatar Calced");
            }
            yield break;
        }
        Vector3 localEnd = tr.localPosition;
        Vector3 localStart = localEnd + Vector3.down * 20;

        float speed = 1f;
        float speedStart = 3f;
        float speedEnd = 0.2f;

        float t = 0f;
        // The null check stops the loop if the button is destroyed mid-slide, for example when a
        // new ShowAllCoopGames destroys the old list.
        while (t < 1 && tr != null) {
            speed = Mathf.Lerp(speedStart, speedEnd, t);
            t += Time.deltaTime * speed;
            tr.localPosition = Vector3.Lerp(localStart, localEnd, t);

            yield return null;
        }

        // Runs only for the last button: it clears the interaction flag, culls rows outside the
        // visible area and recalculates the avatar button.
        if (lastOne) {
            InteractableElement.SetInteraction(false);
            scrollableGames.GetComponent<ScrollableElement>().RemoveOutOfScreenStuff();
            avatarButton.Calc();
            Debug.Log("Avatar Calced");
        }
    }

    /// <summary>
    /// Hides the global game button, the start button and the game list at once, then waits one
    /// frame.
    /// </summary>
    IEnumerator DoCoopGameHubLerpOut() {
        globalGameButton.gameObject.SetActive(false);
        startNewCoopGameButton.gameObject.SetActive(false);
        scrollableParent.gameObject.SetActive(false);
        yield return null;
    }

    /// <summary>
    /// Counts the buttons from the last ShowAllCoopGames, or 0 before the first one.
    /// </summary>
    public int GetRunningCoopGames() {
        if (coopGameList == null)
            return 0;
        return coopGameList.Count;
    }

    public void StartNewCoopGame() {
        StartCoroutine(TransitionHubToCoopView());
    }

    /// <summary>
    /// Old roots and lists are dropped before the animation. The lists are rebuilt only after the
    /// coop view is fully in, and the two display coroutines start together without being awaited.
    /// </summary>
    IEnumerator TransitionHubToCoopView() {

        Debug.Log("In:TransitionHubToCoopView. Show Friends");
        if (coopFriendsRoot) {
            allFriendsTogether = null;
            Destroy(coopFriendsRoot.gameObject);
        }
        if (coopFriendRequestsRoot) {
            Destroy(coopFriendRequestsRoot.gameObject);
            ourWaitingRequests = null;
            ourAcceptedRequests = null;
            newRequests = null;
        }

        hubView.GetComponent<ScrollableElement>().enabled = false;
        Animation a = hubView.GetComponent<Animation>();
        a.Play("HubToCoopOut");
        while (a.isPlaying)
            yield return null;

        hubView.SetActive(false);

        coopView.GetComponent<ScrollableElement>().enabled = false;
        coopView.SetActive(true);
        a = coopView.GetComponent<Animation>();
        a.Play("HubToCoopIn");
        while (a.isPlaying)
            yield return null;

        coopView.GetComponent<ScrollableElement>().enabled = true;

        int ExceptionCount = UpdateFriendAndRequestLists();
        Debug.Log("Removed " + ExceptionCount + " friends since we already started a coop game with them.");

        StartCoroutine(ShowFriendRequests(frequests));
        // The friend list is shifted down one unit per entry left in frequests after filtering.
        StartCoroutine(ShowAllFriends(allFriendsTogether, frequests.Count));
    }

    /// <summary>
    /// Rebuilds the friend and request buttons in place, without any view transition.
    /// </summary>
    public void UpdateFriendsShow() {
        int ExceptionCount = UpdateFriendAndRequestLists();
        Debug.Log("Removed " + ExceptionCount + " friends since we already started a coop game with them.");

        if (coopFriendsRoot) {
            Destroy(coopFriendsRoot.gameObject);
        }
        if (coopFriendRequestsRoot) {
            Destroy(coopFriendRequestsRoot.gameObject);
        }

        StartCoroutine(ShowFriendRequests(frequests));
        StartCoroutine(ShowAllFriends(allFriendsTogether, frequests.Count));

    }

    /// <summary>
    /// Merges partner-circle, Facebook and Google friends into triples. A 3-element entry is
    /// reordered as [2], [0], [1]; a shorter non-empty one keeps only [0], padded with empty
    /// strings; an empty array is dropped. Friends who already share a coop game are removed, and
    /// that removal count is returned. Friend requests whose id matches a remaining friend key are
    /// filtered out of frequests.
    /// </summary>
    private int UpdateFriendAndRequestLists() {

        List<string[]> facebookFriends = new List<string[]>();
        List<string[]> googleFriends = new List<string[]>();
        List<string> partnerCircleFriends = new List<string>();

        // The out parameters replace the empty lists made just above.
        od.GetAllFriends(out facebookFriends, out partnerCircleFriends, out googleFriends);

        allFriendsTogether = new List<string[]>();
        foreach (string friendNick in partnerCircleFriends) {
            allFriendsTogether.Add(new string[] { friendNick, string.Empty, string.Empty });
        }
        foreach (string[] s in facebookFriends) {
            if (s.Length == 3) {
                allFriendsTogether.Add(new string[] { s[2], s[0], s[1] });
            } else if (s.Length > 0) {
                allFriendsTogether.Add(new string[] { s[0], string.Empty, string.Empty });
            }
        }
        foreach (string[] s in googleFriends) {
            if (s.Length == 3) {
                allFriendsTogether.Add(new string[] { s[2], s[0], s[1] });
            } else if (s.Length > 0) {
                allFriendsTogether.Add(new string[] { s[0], string.Empty, string.Empty });
            }
        }

        // check if we have started a game with a friend and remove him/her
        List<string[]> matchingFriends = new List<string[]>();
        List<UserProfile.CoopGameFriend> userCoops = od.GetUserScript().GetCoops();
        foreach (UserProfile.CoopGameFriend game in userCoops) {
            if (game.friend != null) {
                foreach (string[] s in allFriendsTogether) {
                    if (s.Length > 0 && game.friend == s[0]) {
                        matchingFriends.Add(s);
                        // Only the first entry with a matching key is taken per coop game; later
                        // duplicates of that key stay in the list.
                        break;
                    }
                }
            }
        }

        int exceptionCount = 0;
        foreach (string[] s in matchingFriends) {
            // Removal is by reference. If two coop games match the same array, the second Remove
            // returns false and is not counted.
            if (allFriendsTogether.Remove(s)) {
                exceptionCount++;
            }
        }

        // An empty list shows either the missing-Facebook-permission text or the no-friends text,
        // depending on od.DoWeHaveFbFriendsPermission.
        if (allFriendsTogether.Count == 0) {

            if (od.DoWeHaveFbFriendsPermission() == false) {
                if (noFbFriendsPermissionText != null) {
                    noFbFriendsPermissionText.SetActive(true);
                }
            } else {
                if (noFbFriendsAvailable != null) {
                    noFbFriendsAvailable.SetActive(true);
                }
            }
        }

        frequests = od.GetUserScript().GetFriendRequests();
        foreach (string[] s in allFriendsTogether) {
            foreach (UserProfile.FriendRequest r in frequests) {
                if (s[0] == r.id) {
                    frequests.Remove(r);
                    // The break right after Remove matters: advancing a List enumerator after the
                    // list changes throws InvalidOperationException. It also means at most one
                    // request is removed per friend.
                    break;
                }
            }
        }
        return exceptionCount;
    }

    public void OpenCoopGame(UserProfile.CoopGameFriend game) {
        StartCoroutine(CurtainForCoopGame(game));
    }

    /// <summary>
    /// The curtain is fully shown before the game is opened and scene index 11 is loaded.
    /// </summary>
    IEnumerator CurtainForCoopGame(UserProfile.CoopGameFriend game) {
        yield return StartCoroutine(od.ShowGenericCurtainHor(false));
        od.OpenCoopGame(game);
        UnityEngine.SceneManagement.SceneManager.LoadScene(11);
    }


    /// <summary>
    /// State 0 goes to ourWaitingRequests unless a WaitingFriendRequestRemoved key exists for its
    /// id; state 1 goes to newRequests and state 4 to ourAcceptedRequests. Every other state gets
    /// no button. The buttons are laid out as new, then accepted, then waiting, each 0.9 units
    /// below the previous one.
    /// </summary>
    IEnumerator ShowFriendRequests(List<UserProfile.FriendRequest> requests) {
        Debug.Log("Show All FriendRequests");

        // A fresh root on each call, parented under scrollableFriends, so destroying it removes
        // every request button at once.
        coopFriendRequestsRoot = new GameObject("New FriendRequest to Show (Scripted)").GetComponent<Transform>();
        coopFriendRequestsRoot.parent = scrollableFriends.GetComponent<Transform>();

        int friendNr = 0;

        ourWaitingRequests = new List<GameObject>();
        newRequests = new List<GameObject>();
        ourAcceptedRequests = new List<GameObject>();
        foreach (UserProfile.FriendRequest r in requests) {
            switch (r.state) {
                case 0: // => we made the request, it's still in process
                    if (!PPS.HasKey(PPS.WaitingFriendRequestRemoved + r.id)) {
                        ourWaitingRequests.Add(Instantiate(friendRequestPrefab));
                        ourWaitingRequests[ourWaitingRequests.Count - 1].GetComponent<FriendRequest>().SetNewRequest(r.id, r.state);
                    }
                    break;
                case 1:

                    newRequests.Add(Instantiate(friendRequestPrefab));
                    newRequests[newRequests.Count - 1].GetComponent<FriendRequest>().SetNewRequest(r.id, r.state);
                    break;
                case 2:
                    break;
                case 3:
                    break;
                case 4:
                    ourAcceptedRequests.Add(Instantiate(friendRequestPrefab));
                    ourAcceptedRequests[ourAcceptedRequests.Count - 1].GetComponent<FriendRequest>().SetNewRequest(r.id, r.state);

                    break;
                default:
                    break;
            }
        }
        float requestSpace = 0.9f;
        foreach (GameObject friendButton in newRequests) {
            friendButton.SetActive(true);
            // The world position is set before parenting, and assigning Transform.parent keeps
            // that world position. Example: friendNr 2 lands 1.8 units below
            // scrollableFriendsStart.
            friendButton.GetComponent<Transform>().position = scrollableFriendsStart.position + Vector3.down * requestSpace * (float)friendNr;
            friendButton.GetComponent<Transform>().parent = coopFriendRequestsRoot;
            friendNr++;
            // The first five buttons each cost one frame; from the sixth on, the rest are placed
            // without yielding.
            if (friendNr < 6)
                yield return null;
        }

        foreach (GameObject friendButton in ourAcceptedRequests) {
            friendButton.SetActive(true);
            friendButton.GetComponent<Transform>().position = scrollableFriendsStart.position + Vector3.down * requestSpace * (float)friendNr;
            friendButton.GetComponent<Transform>().parent = coopFriendRequestsRoot;
            friendNr++;
            if (friendNr < 6)
                yield return null;
        }

        foreach (GameObject friendButton in ourWaitingRequests) {
            friendButton.SetActive(true);
            friendButton.GetComponent<Transform>().position = scrollableFriendsStart.position + Vector3.down * requestSpace * (float)friendNr;
            friendButton.GetComponent<Transform>().parent = coopFriendRequestsRoot;
            friendNr++;
            if (friendNr < 6)
                yield return null;
        }

        InteractableElement.SetInteraction(false);
    }

    //* also changes position of friends, and removes off screen friends after repositioning
    public IEnumerator RepositionFriendRequests() {

        int friendNr = 0;

        float requestSpace = 0.9f;
        foreach (GameObject friendButton in newRequests) {
            friendButton.SetActive(true);
            friendButton.GetComponent<Transform>().position = scrollableFriendsStart.position + Vector3.down * requestSpace * (float)friendNr;
            friendButton.GetComponent<Transform>().parent = coopFriendRequestsRoot;
            friendNr++;
            if (friendNr < 6)
                yield return null;
        }

        foreach (GameObject friendButton in ourAcceptedRequests) {
            friendButton.SetActive(true);
            friendButton.GetComponent<Transform>().position = scrollableFriendsStart.position + Vector3.down * requestSpace * (float)friendNr;
            friendButton.GetComponent<Transform>().parent = coopFriendRequestsRoot;
            friendNr++;
            if (friendNr < 6)
                yield return null;
        }

        foreach (GameObject friendButton in ourWaitingRequests) {
            friendButton.SetActive(true);
            friendButton.GetComponent<Transform>().position = scrollableFriendsStart.position + Vector3.down * requestSpace * (float)friendNr;
            friendButton.GetComponent<Transform>().parent = coopFriendRequestsRoot;
            friendNr++;
            if (friendNr < 6)
                yield return null;
        }
        if (coopFriendsRoot)
            Destroy(coopFriendsRoot.gameObject);

        yield return StartCoroutine(ShowAllFriends(allFriendsTogether, friendNr));
    }

    /// <summary>
    /// Drops the reference from the first list that holds it; it neither destroys the object nor
    /// moves the other buttons.
    /// </summary>
    public void RemoveFriendRequest(GameObject g) {
        if (!newRequests.Remove(g))
            if (!ourAcceptedRequests.Remove(g))
                ourWaitingRequests.Remove(g);
    }


    /// <summary>
    /// Each friend is placed 1 unit below the previous one, after an offset of
    /// requestCountForOffset units. Example: with 2 requests, friend 0 sits 2 units and friend 1
    /// sits 3 units below scrollableFriendsStart. Entries with fewer than three parts are skipped,
    /// but they still count toward the yield check.
    /// </summary>
    IEnumerator ShowAllFriends(List<string[]> nonCoopFriends, int requestCountForOffset) {
        Debug.Log("Show All Friends");

        coopFriendsRoot = new GameObject("New Coop Game Friends to Choose From (Scripted)").GetComponent<Transform>();
        coopFriendsRoot.parent = scrollableFriends.GetComponent<Transform>();
        Vector3 requestOffset = Vector3.down * requestCountForOffset;
        int friendNr = 0;
        foreach (string[] friend in nonCoopFriends) {
            if (friend == null || friend.Length < 3) {
                Debug.Log("### Cannot show Friend, since we do not have all data!");
            } else {
                GameObject newFriend = Instantiate(coopFriendToChoosePrefab);
                newFriend.SetActive(true);
                newFriend.GetComponent<Transform>().position = scrollableFriendsStart.position + requestOffset + Vector3.down * 1 * (float)friendNr;
                newFriend.GetComponent<Transform>().parent = coopFriendsRoot;
                newFriend.GetComponent<Interact_Online_Friend>().SetNewFriendToChoose(friend[0], friend[1], friend[2]);
                friendNr++;
            }
            if (friendNr < 6)
                yield return null;
        }
        // disableFriendsText is active only when at least one friend button exists.
        if (friendNr == 0) {
            disableFriendsText.SetActive(false);
        } else {
            disableFriendsText.SetActive(true);
        }

        scrollableFriends.GetComponent<ScrollableElement>().SetMax(friendNr + requestCountForOffset);
        scrollableFriends.GetComponent<ScrollableElement>().RemoveOutOfScreenStuff();
        InteractableElement.SetInteraction(false);
    }

    /// <summary>
    /// Only adds the entry to the list; it appears the next time ShowAllFriends runs on this list,
    /// as RepositionFriendRequests does.
    /// </summary>
    public void AddAcceptedFriend(string nick) {
        allFriendsTogether.Add(new string[] { nick, string.Empty, string.Empty });

    }
    /// <summary>
    /// Adds a state-0 button unless a WaitingFriendRequestRemoved key exists for this nick, then
    /// re-lays out all requests and rebuilds the friend list below them.
    /// </summary>
    public void AddMadeFriendRequest(string nick) {
        UserProfile.FriendRequest r = new UserProfile.FriendRequest();
        r.id = nick;
        r.state = 0;
        if (!PPS.HasKey(PPS.WaitingFriendRequestRemoved + r.id)) {
            ourWaitingRequests.Add(Instantiate(friendRequestPrefab));
            ourWaitingRequests[ourWaitingRequests.Count - 1].GetComponent<FriendRequest>().SetNewRequest(r.id, r.state);
        }
        StartCoroutine(RepositionFriendRequests());

    }

    public void SetCallOutcome(HttpStatusCode _callOutcome) {
        callOutcome = _callOutcome;
    }

    /// <summary>
    /// When NewOnlineGameAllowed is false, a localized popup with the BuyPremiumCallback callback
    /// is shown, except when viaNickSearch is true, in which case nothing happens.
    /// </summary>
    public void ChoosenCoopFriend(string friendUid, bool viaNickSearch = false) {
        if (od.GetUserScript().NewOnlineGameAllowed())
            StartCoroutine(CreateNewCoopGame(friendUid));
        else {
            if (!viaNickSearch)
                StartCoroutine(od.ShowLocalizedPopup(388, 389, 243, 271, "BuyPremiumCallback", "", ""));
        }
    }

    /// <summary>
    /// Waits for SetCallOutcome to deliver the result. Codes 405, 406 and 417 each pass their own
    /// error code to the popup, and every other code falls to the default popup. The friend list is
    /// hidden for the whole wait and restored only after the popup coroutine ends.
    /// </summary>
    IEnumerator CreateNewCoopGame(string friendUid) {
        scrollableFriends.SetActive(false);
        StartCoroutine(ShowLoadingAnim(creatingCoopGameloadingViz));


        // Reset before the request, so an outcome left over from an earlier attempt cannot end the
        // wait at once.
        callOutcome = HttpStatusCode.NotImplemented; // 501
        od.CreateNewCoopGame(friendUid);

        // There is no time limit: the wait lasts until SetCallOutcome stores a code other than
        // NotImplemented.
        while (callOutcome == HttpStatusCode.NotImplemented)
            yield return null;


        switch (callOutcome) {
            case HttpStatusCode.MethodNotAllowed: // 405
                yield return StartCoroutine(od.ShowLocalizedPopup(340, 341, 227, 0, "", "", ErrorCodes.COOPalreadyexist));
                break;
            case HttpStatusCode.NotAcceptable: // 406
                yield return StartCoroutine(od.ShowLocalizedPopup(340, 341, 227, 0, "", "", ErrorCodes.COOPinsertError));
                break;
            case HttpStatusCode.ExpectationFailed: // 417
                yield return StartCoroutine(od.ShowLocalizedPopup(374, 375, 227, 0, "", "", ErrorCodes.COOPdbError));
                break;
            default:
                yield return StartCoroutine(od.ShowLocalizedPopup(340, 341, 227, 0, "", "", ErrorCodes.COOPnotCatched));
                break;
        }

        scrollableFriends.SetActive(true);
        InteractableElement.SetInteraction(false);
        StartCoroutine(DismissLoadingAnim(creatingCoopGameloadingViz));
    }

    public void ShowLoading() {
        StartCoroutine(ShowLoadingAnim(creatingCoopGameloadingViz));
    }

    public void DismissLoading() {
        StartCoroutine(DismissLoadingAnim(creatingCoopGameloadingViz));
    }

    /// <summary>
    /// A null viz is ignored. The viz is moved to a fixed world z of -6.65, keeping its x and y,
    /// before LoadingIn plays.
    /// </summary>
    IEnumerator ShowLoadingAnim(GameObject loadingViz) {
        if (loadingViz == null)
            yield break;

        loadingViz.SetActive(true);
        Vector3 posInFrontOfStartHubCurtain = loadingViz.GetComponent<Transform>().position;
        posInFrontOfStartHubCurtain.z = -6.65f;
        loadingViz.GetComponent<Transform>().position = posInFrontOfStartHubCurtain;
        Animation a = loadingViz.GetComponentInChildren<Animation>();
        a.Play("LoadingIn");
        while (a.isPlaying)
            yield return null;
    }

    /// <summary>
    /// Also true while LoadingOut plays, because DismissLoadingAnim deactivates the object only
    /// after the clip ends.
    /// </summary>
    public bool LoadingAnimIsShown() {
        return creatingCoopGameloadingViz.activeInHierarchy || refreshingHubLoadingViz.activeInHierarchy;
    }

    /// <summary>
    /// With instant set, the viz is hidden without playing anything; otherwise LoadingOut plays to
    /// the end before the object is deactivated.
    /// </summary>
    IEnumerator DismissLoadingAnim(GameObject loadingViz, bool instant = false) {
        if (loadingViz == null)
            yield break;

        if (instant) {
            loadingViz.SetActive(false);
            yield break;
        }
        Animation a = loadingViz.GetComponentInChildren<Animation>();
        a.Play("LoadingOut");
        while (a.isPlaying)
            yield return null;
        loadingViz.SetActive(false);
    }
}
