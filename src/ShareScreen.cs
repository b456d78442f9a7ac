/*
 * Builds and cycles the share card shown after a round, captures it into a texture for an Android
 * share intent, and drives the exits back to the menu or into a revenge round. Init or InitGlobal
 * fill shareScreenList and start Randomize, which instantiates a fresh root, picks a layout
 * through GetRandomShareLayout, fills its photos, plays its intro animation and recalculates input
 * elements. BackToMenu and Revenge follow one order: slide the card away, play the out clip, keep
 * objects alive with DontDestroyOnLoad, run TriumphScreenOut, hide renderers, save pictures, load
 * the scene, open the curtain and destroy the carried objects after a short delay. DoShare and
 * OnApplicationFocus share the darkener fade through one flag.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class ShareScreen : MonoBehaviour
{

    /// <summary>
    /// Build index passed to SceneManager.LoadScene by BackToMenu.
    /// </summary>
    public int menuSceneToLoad = 1;
    private const string SharePrefabName = "SharePrefab";
    public GameObject shareRootElementPrefab;
    /// <summary>
    /// Layouts appended after the unlocked ones in Init, with their slot count taken from their
    /// ShareScreenPhotoConnection children; InitGlobal gives each of them a slot count of one.
    /// </summary>
    public GameObject[] sharePrefabList;
    /// <summary>
    /// Index into shareScreenList of the layout last shown; -1 means none yet, so no candidate is
    /// excluded on the first pick.
    /// </summary>
    private int wePickPrevious = -1;

    public GameObject savePicAnimationPrefab;
    // for rate app
    [Header("For Rate-App")]
    public GameObject rateItSharePrefab;
    /// <summary>
    /// Cleared and destroyed by DismissShareScreen; once destroyed it compares equal to null, so
    /// later dismiss calls return early.
    /// </summary>
    public LocalizeThis shareScreenText;
    public uint shareToRateLokaID;
    /// <summary>
    /// Localisation id of the message text handed to the share intent in DoShare.
    /// </summary>
    public uint withinShareTextLocaID = 207;
    public MeshRenderer shareIcon;
    public MeshRenderer rateIcon;
    /// <summary>
    /// Overlay whose material alpha FadeInShareDarkener and FadeOutShareDarkener animate while a
    /// share is in progress.
    /// </summary>
    public MeshRenderer shareDarkener;

    // scene name where the revenge button directs to
    [Header("Scenes (Revenge & Menu/Hub)")]
    public int revengeSceneToLoad;

    /// <summary>
    /// Set only in Init. It stays null on the InitGlobal path, and GetRandomShareLayout and
    /// RandomizePics branch on that.
    /// </summary>
    private TriumphScreen triumphScript;

    /// <summary>
    /// Card currently shown. Randomize replaces it, and RemoveOldShare receives the old reference,
    /// so reassigning this field does not stop that card's removal.
    /// </summary>
    private GameObject newRootShare;
    private Transform newShare;

    /// <summary>
    /// Candidate layouts; every index from GetRandomShareLayout and wePickPrevious points into this
    /// list.
    /// </summary>
    private List<UserProfile.ShareScreenPrefabClass> shareScreenList;

    // to save picture to external gallery
    public Camera cam;
    private Vector2 textureSize;
    private RenderTexture camRT;
    private Texture2D shareTexture;
    private Rect rect;
    private bool popupClosed = true;

    public AnimationClip shareScreenOut;
    /// <summary>
    /// Set false by each fade-in and true by the first fade-out, so DoShare's own fade-out and the
    /// one from OnApplicationFocus run only once between them.
    /// </summary>
    bool shareDarkenerOffCalled;

    [SerializeField]
    public List<Texture2D> triplesRedForEditor;
    public List<Texture2D> triplesBlueForEditor;

    public void Init()
    {
        // Needed before Randomize: its presence selects the picture-count filter in
        // GetRandomShareLayout and the picture source in RandomizePics.
        triumphScript = FindObjectOfType<TriumphScreen>();

        // we transfer the ad_number to the next mod here
        PPS.SaveValueWithoutPrefix(PPS.AdPoints, GameObject.FindGameObjectWithTag("OnlineTag").GetComponent<OnlineData>().GetAdNumber());
        // Must run before the loop below, because it creates shareScreenList anew; the loop then
        // appends to that list.
        ConnectUnlockedShareScreens();

        foreach (GameObject go in sharePrefabList)
        {
            UserProfile.ShareScreenPrefabClass tempClass = new UserProfile.ShareScreenPrefabClass();
            tempClass.screen = go;
            // Number of photo slots in the layout, compared against the number of pictures taken
            // when a layout is picked.
            tempClass.userCount = go.GetComponentsInChildren<ShareScreenPhotoConnection>().Length;
            shareScreenList.Add(tempClass);
        }

        // A stored value above zero replaces the inspector revenge scene once; writing -1 consumes
        // it. For example, a stored 12 makes revengeSceneToLoad 12, and the stored value becomes
        // -1.
        if (PPS.GetInt(PPS.RevengeSceneOverwrite)>0)
        {
            revengeSceneToLoad = PPS.GetInt(PPS.RevengeSceneOverwrite);
            PPS.SaveValue(PPS.RevengeSceneOverwrite,-1);
        }

        StartCoroutine(Randomize());
    }

    // used when ShareScreen is used outside of a single level (like the DIGNITY Screen)

    public void InitGlobal()
    {
        // Ignores unlock state and uses every prefab. Because triumphScript is not set here,
        // layout picking falls back to single-slot layouts whenever it is still null.
        shareScreenList = new List<UserProfile.ShareScreenPrefabClass>();

        foreach (GameObject go in sharePrefabList)
        {
            UserProfile.ShareScreenPrefabClass tempClass = new UserProfile.ShareScreenPrefabClass();
            tempClass.screen = go;
            tempClass.userCount = 1; // only unlock elements with one photo
            shareScreenList.Add(tempClass);
        }

        StartCoroutine(Randomize());
    }

    /// <summary>
    /// Destroys the current card at once, with no slide-out, unlike RemoveLatestGlobal.
    /// </summary>
    public void RemoveOldGlobal()
    {
        if(newRootShare == null)
        {
            return;
        }

        Destroy(newRootShare);
    }

    public void RemoveLatestGlobal()
    {
        if (newRootShare == null)
        {
            return;
        }

        // Slides the current card away through RemoveOldShare but leaves newRootShare pointing at
        // it until the next Randomize.
        StartCoroutine(RemoveOldShare(newRootShare));
    }

    public IEnumerator Randomize()
    {
        if (newRootShare != null)
        {
            // The old card animates out on its own coroutine while the new one is built at the
            // same time.
            StartCoroutine(RemoveOldShare(newRootShare));
        }

        // The new root is parented under this object at the local origin and takes the prefab's
        // rotation.
        GameObject tempRootShare = Instantiate(shareRootElementPrefab);
        tempRootShare.GetComponent<Transform>().parent = GetComponent<Transform>();
        tempRootShare.GetComponent<Transform>().localPosition = new Vector3(0.0f, 0.0f, 0.0f);
        tempRootShare.GetComponent<Transform>().localEulerAngles = shareRootElementPrefab.GetComponent<Transform>().localEulerAngles;

        // The root is kept inactive while the layout and pictures are set up, so the animation
        // started below plays on a finished card.
        tempRootShare.SetActive(false);

        newRootShare = tempRootShare;

        // some Randomize magic involved
        int wePick = GetRandomShareLayout();
        // Stored before instantiation so the next call can exclude this layout.
        wePickPrevious = wePick;
        Vector3 localEulAng = shareScreenList[wePick].screen.GetComponent<Transform>().eulerAngles;

        newShare = Instantiate(shareScreenList[wePick].screen).GetComponent<Transform>();
        newShare.parent = newRootShare.GetComponent<Transform>();
        // The prefab's world position is reused as the local position under the new root.
        newShare.localPosition = shareScreenList[wePick].screen.GetComponent<Transform>().position;
        newShare.localEulerAngles = localEulAng;
        newShare.localScale = shareScreenList[wePick].screen.GetComponent<Transform>().localScale;

        newRootShare.name = shareRootElementPrefab.name;

        // Requires newShare to be assigned, because it initialises that object's photo connection.
        RandomizePics();
        
        newRootShare.SetActive(true);

        // get animation ready
        Animation anim = newRootShare.GetComponentInChildren<Animation>();

        // Plays the first Animation found under the root and waits until it stops before AnimReady
        // and Wiggle run.
        anim.Play();

        while (anim.isPlaying == true)
            yield return null;

        newShare.GetComponent<ShareFaceAdjustments>().AnimReady();

        newShare.GetComponent<ShareScreenPhotoConnection>().Wiggle();

        // recalculate the interactable elements

        foreach (InteractableElement ie in newRootShare.GetComponent<Transform>().root.GetComponentsInChildren<InteractableElement>())
        {
            // Recalculates every InteractableElement in the whole hierarchy above the card,
            // because the new card adds buttons; InputManagerScript is notified afterwards.
            ie.Calc();
        }
        InputManagerScript.ChangedInteraction();

    }

    public void DismissShareScreen()
    {
        if (shareScreenText != null)
        {
            // Resets the text through localisation id 0, removes the text component and shows a
            // new card.
            shareScreenText.ScriptLocalisation(0, -1);
        }
        else
        {
            return;
        }
        Destroy(shareScreenText);

        StartCoroutine(Randomize());
    }

    private void ConnectUnlockedShareScreens()
    {
        // Builds the list from userLevelCaps, keeping entries whose layout has at least one slot
        // and whose XP threshold is strictly below the user's XP. With 500 XP, a cap of 400 is
        // kept and a cap of 500 is not.
        shareScreenList = new List<UserProfile.ShareScreenPrefabClass>();

        int iUserXP = FindObjectOfType<UserProfile>().GetUserXP();

        foreach (UserProfile.UserUnlocksClass tempClass in FindObjectOfType<UserProfile>().userLevelCaps)
        {
            if (tempClass.isShare.userCount > 0 && tempClass.xp < iUserXP)
            {
                shareScreenList.Add(tempClass.isShare);
            }
        }
    }

    void SetShareScreen()
    {
        // Switches the share text to the id in shareToRateLokaID.
        shareScreenText.ScriptLocalisation(shareToRateLokaID, -1);
    }

    // ULTRA IMPORTANT - FOR DIGNITY SCREEN and RateItScreens - to work flawlessly

    private int GetRandomShareLayout()
    {
        // When a triumph script exists but has no triples, any layout may be picked. Otherwise the
        // layouts are filtered by the pictures taken: 1 keeps only single-slot layouts, 2 keeps
        // layouts with up to two slots, 3 keeps layouts with up to three, and any other count
        // picks at random. Without a triumph script, only single-slot layouts are kept. An empty
        // filter falls back to a random pick, and the previous pick is dropped when more than one
        // candidate is left. Example: slot counts [1,2,3,1], two pictures and previous pick 0 give
        // [0,1,3], then [1,3].
        if(triumphScript!=null && triumphScript.GetAllTriples() == null) // replay & co
        {
            // The integer overload of Random.Range excludes its maximum, so the result lies in
            // 0..Count-1.
            return UnityEngine.Random.Range(0, shareScreenList.Count);
        }

        List<int> use_indices = new List<int>();
        int counter = 0;

        // we sort by picCount; 1 -> 3
        if (triumphScript!=null)
        {
            int picCount = triumphScript.GetPicCountTaken();

            switch (picCount)
            {
                case 1:
                    foreach (UserProfile.ShareScreenPrefabClass item in shareScreenList)
                    {
                        if (item.userCount == 1)
                        {
                            use_indices.Add(counter);
                        }
                        counter++;
                    }
                    break; // indicesFor1Player
                case 2:
                    foreach (UserProfile.ShareScreenPrefabClass item in shareScreenList)
                    {
                        if (item.userCount <= 2)
                        {
                            use_indices.Add(counter);
                        }
                        counter++;
                    }
                    break; // indicesFor2Player
                case 3:
                    foreach (UserProfile.ShareScreenPrefabClass item in shareScreenList)
                    {
                        if (item.userCount <= 3)
                        {
                            use_indices.Add(counter);
                        }
                        counter++;
                    }
                    break; // indicesFor3Player
                default:
                int res = UnityEngine.Random.Range(0, shareScreenList.Count);

                    // Steps past the previous pick. With Count 4 and previous 3, a roll of 3
                    // becomes (3+1)%4 = 0. With Count 1 the result stays 0, so a single layout can
                    // repeat.
                    if (res == wePickPrevious)
                    {
                        res = (res + 1) % shareScreenList.Count;
                    }

                    return res;
            }
        }
        else
        {
            // fallback - these screens are given a player for EVERY layout, got added for the DIGNITY screen

            foreach (UserProfile.ShareScreenPrefabClass item in shareScreenList)
            {
                if (item.userCount == 1)
                {
                    use_indices.Add(counter);
                }
                counter++;
            }
        }

        if(use_indices.Count == 0)
        {
            int res = UnityEngine.Random.Range(0, shareScreenList.Count);

            if (res == wePickPrevious)
            {
                res = (res + 1) % shareScreenList.Count;
            }

            return res;
        }


        // IMPORTANT: if more than one candidate: always remove the previous one from the list
        // so we avoid picking exactly the same entry as the previous one
        if (use_indices.Count > 1)
        {
            // Removes by value, which matches here because the list holds indices. If the previous
            // pick is not among the candidates, nothing is removed.
            use_indices.Remove(wePickPrevious);
        }


        // A single remaining candidate is returned even if it equals the previous pick.
        return use_indices[UnityEngine.Random.Range(0, use_indices.Count)];
    }

    // public for the RateApp class
    public void RandomizePic(Material mat)
    {
        // Lets the triumph script fill the given material with a picture; without a triumph script
        // the material is left unchanged.
        if (triumphScript != null)
        {
            triumphScript.GetPicForShare(mat, null);
        }
    }

    /// <summary>
    /// The darkener fades in first. The share-card camera then renders once into a 512x512 target,
    /// the result is copied into shareTexture, and the share intent is started. The coroutine waits
    /// a few frames and a quarter second before fading out.
    /// </summary>
    public IEnumerator DoShare()
    {

        // activate share screen darkener
        yield return StartCoroutine(FadeInShareDarkener());
        // share screen darkener activated

        bool isOnline = FindObjectOfType<OnlineModi>() != null;
        // These flags choose the analytics label; the checks run in order, so the first matching
        // mode object decides the label.
        bool isOnlineCoopOrTeamVs = FindObjectOfType<OnlineCoop>() != null;
        bool isTeamVsOr2Player = FindObjectOfType<TeamModi_Versus>() != null;

        if (isOnline)
            OnlineData.LogSumAvg("Share", "global");
        else if (isOnlineCoopOrTeamVs)
            OnlineData.LogSumAvg("Share", "onlinecoop");
        else if (isTeamVsOr2Player) // - also: TeamModi_vs
        {
            if (FindObjectOfType<TeamModi_Versus>().isTwoPlayer == true)
                OnlineData.LogSumAvg("Share", "teamvs");
            else
                OnlineData.LogSumAvg("Share", "localcoop");
        }

        cam.gameObject.SetActive(true);

        // some math magic for the recalcution of the camera size
        BoxCollider bc = cam.GetComponent<BoxCollider>();
        float aspect = bc.bounds.extents.x / bc.bounds.extents.y;

        // Size is fixed, so the previous render target and texture are destroyed before new ones
        // replace them on each share.
        textureSize = new Vector2(512, 512);
        Destroy(camRT);
        // 24-bit depth buffer with ARGB32 colour, and no multisampling.
        camRT = new RenderTexture((int)textureSize.x, (int)textureSize.y, 24, RenderTextureFormat.ARGB32);
        camRT.antiAliasing = 1;
        cam.targetTexture = camRT;

        rect = new Rect(0, 0, textureSize.x, textureSize.y);
        Destroy(shareTexture);
        shareTexture = new Texture2D((int)textureSize.x, (int)textureSize.y, TextureFormat.RGB24, false);

        // Renders manually into camRT instead of waiting for the normal frame render.
        cam.Render();

        // ReadPixels copies from RenderTexture.active, so the target must be active during the
        // read and is reset afterwards; Apply uploads the copied pixels.
        RenderTexture.active = camRT;
        shareTexture.ReadPixels(rect, 0, 0);
        RenderTexture.active = null;
        shareTexture.Apply();

        cam.gameObject.SetActive(false);

        yield return null;

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        string localizedShareText = FindObjectOfType<Localisation>().GetString(withinShareTextLocaID, -1, string.Empty);

        // Sends the localised text together with the captured card texture.
        AndroidSocialGate.StartShareIntent("Mimics", localizedShareText, shareTexture, string.Empty);

        // Mandatory! (in other case, its a  mess after you Share...)
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        // After the intent returns, the darkener fades out; if OnApplicationFocus already started
        // that fade, the flag makes this one return at once.
        yield return new WaitForSeconds(0.25f);
        // wait a little until we get the intent back....

        yield return StartCoroutine(FadeOutShareDarkener());
    }

    /// <summary>
    /// Returning focus, as after the share sheet, starts the darkener fade-out; it does nothing if
    /// the darkener is off or already fading.
    /// </summary>
    void OnApplicationFocus(bool focusStatus)
    {
        if (focusStatus == true)
        {
            StartCoroutine(FadeOutShareDarkener());
        }
    }

    public IEnumerator BackToMenu()
    {
        // remove while backend is active
        if (newRootShare != null)
        {
            // Leaving for the menu: the card slides out while the screen's out clip plays. Then
            // this object survives the load so the coroutine continues, pictures are saved, the
            // menu scene loads, the curtain opens and everything carried is destroyed after 0.1
            // seconds.
            StartCoroutine(RemoveOldShare(newRootShare));
        }

        // used to save to camera roll
        if (!PicFunctions.ChoosenWhereToSave())
        {
            Debug.Log("ChoosenWhereToSave not set!");
            // When no save location has been chosen yet, 0 is stored as the location before
            // pictures are saved.
            PPS.SaveValueWithoutPrefix(PPS.WhereToSavePics, 0);
            popupClosed = true;
            while (!popupClosed)
            {
                yield return null;
            }
        }

        Animation anim = gameObject.GetComponent<Animation>();
        // The out clip must finish before input is recalculated and the triumph screen leaves.
        anim.Play(shareScreenOut.name);

        while (anim.isPlaying)
            yield return null;

        InteractableElement.RecalcWithoutInteraction();

        // Revenge Variables Reset!
        if(PPS.GetInt(PPS.IsBurstCoop) == 2) // we were playing online revenge
        {
            // A value of 2 marks an online revenge round; leaving to the menu resets it to 0,
            // while Revenge instead sets it to 1.
            PPS.SaveValue(PPS.IsBurstCoop, 0);
        }

        // Without this, LoadScene would destroy the object and stop this coroutine part-way.
        DontDestroyOnLoad(gameObject);
        yield return StartCoroutine(triumphScript.TriumphScreenOut());

        // Renderers are hidden instead of the object being destroyed, because the object must stay
        // alive until the end of the coroutine.
        MeshRenderer[] mrs = GetComponentsInChildren<MeshRenderer>();
        int l = mrs.Length;
        for (int i = 0; i < l; ++i)
        {
            mrs[i].enabled = false;
        }

        bool onlineMode = false;
        // Scenes with a build index above 9 count as online. Only offline exits wait for an ad and
        // a premium popup.
        if (SceneManager.GetActiveScene().buildIndex > 9)
        {
            onlineMode = true;
        }

        // save pics for online mode as well!
        yield return StartCoroutine(SaveTakenPictures());

        // Both team lists are nulled after saving, so the triples do not follow into the menu
        // scene.
        if (triumphScript.GetAllTriples() != null)
        {
            triumphScript.GetAllTriples()[0] = null;
            triumphScript.GetAllTriples()[1] = null;
        }

        gameObject.name = gameObject.name + "toDelete";

        // The curtain object must also survive the load, because OpenCurtainInMainScreen uses it
        // in the new scene.
        DontDestroyOnLoad(triumphScript.triumphPrevCurtain);

        SceneManager.LoadScene(menuSceneToLoad);

        // Gives the scene load, which completes at the end of the frame, time to finish before the
        // new scene is used.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        if (!onlineMode)
        {
            OnlineData.UseIngameCurtain = true;

            yield return StartCoroutine(GameObject.FindGameObjectWithTag("OnlineTag").GetComponent<OnlineData>().WillShowAd(false));
            // just to be sure the popup has the time to show up
            yield return null;
            yield return null;
            // are we in a premium popup?
            bool preWasActive = OnlineData.premiumPopupActive;
            // The popup state is sampled a few frames after the ad check. If a popup was up, the
            // code waits for it to close after the curtain opens.
            yield return null;
            yield return null;

            yield return StartCoroutine(triumphScript.OpenCurtainInMainScreen());
            if (preWasActive) // - to avoid flickering...
            {
                // wait until the premium popup is closed
                while (OnlineData.premiumPopupActive)
                    yield return null;
            }
            // Set only for the duration of the ad and curtain sequence.
            OnlineData.UseIngameCurtain = false;
        }
        else
        {
            yield return StartCoroutine(triumphScript.OpenCurtainInMainScreen());
        }

        InputManagerScript.LevelLoaded();
        InteractableElement.SetInteraction(false);

        // The delay lets the final frame finish before the curtain, the triumph screen and this
        // object are removed.
        Destroy(triumphScript.triumphPrevCurtain, 0.1f);
        Destroy(triumphScript.gameObject, 0.1f);
        Destroy(this.gameObject,0.1f);
    }

    public IEnumerator Revenge()
    {
        // remove while backend is active
        if (newRootShare != null)
        {
            StartCoroutine(RemoveOldShare(newRootShare));
        }

        // Same exit order as BackToMenu. In addition, the triumph screen, its curtain and the main
        // camera are carried into the revenge scene.
        Animation anim = gameObject.GetComponent<Animation>();
        anim.Play(shareScreenOut.name);

        while (anim.isPlaying)
            yield return null;

        InteractableElement.RecalcWithoutInteraction();

        DontDestroyOnLoad(this.gameObject);

        DontDestroyOnLoad(triumphScript.gameObject);

        DontDestroyOnLoad(triumphScript.triumphPrevCurtain);

        yield return StartCoroutine(triumphScript.TriumphScreenOut());

        MeshRenderer[] mrs = GetComponentsInChildren<MeshRenderer>();
        int l = mrs.Length;
        for (int i = 0; i < l; ++i)
        {
            mrs[i].enabled = false;
        }

        // SAVE
        yield return StartCoroutine(SaveTakenPictures());

        GameObject mainCam = Camera.main.gameObject;
        // The carried camera's listener is turned off, because the revenge scene brings its own
        // listener and Unity expects only one.
        mainCam.GetComponent<AudioListener>().enabled = false;
        DontDestroyOnLoad(mainCam);

        GameObject.FindGameObjectWithTag("OnlineTag").GetComponent<OnlineData>().ResetCoopGameForRevanche();

        // Asset unloading starts here and is awaited only after the ad and popup, so the two
        // overlap.
        AsyncOperation asy = Resources.UnloadUnusedAssets();

        yield return StartCoroutine(GameObject.FindGameObjectWithTag("OnlineTag").GetComponent<OnlineData>().WillShowAd(false));

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        while(OnlineData.premiumPopupActive)
        {
            yield return null;
        }

        while(!asy.isDone)
        {
            yield return null;
        }

        // online revenge is starting now
        if (PPS.GetInt(PPS.IsBurstCoop) == 2)
        {
            // Changes the online revenge marker from 2 to 1 just before the revenge scene loads.
            PPS.SaveValue(PPS.IsBurstCoop, 1);
        }

        SceneManager.LoadScene(revengeSceneToLoad);

        // After the curtain opens in the new scene, the carried camera, curtain and triumph screen
        // are destroyed.
        yield return StartCoroutine(triumphScript.OpenCurtainInMainScreen());
        InputManagerScript.LevelLoaded();
        InteractableElement.SetInteraction(false);

        Destroy(mainCam);
        Destroy(triumphScript.triumphPrevCurtain);
        Destroy(triumphScript.gameObject);
        Destroy(this.gameObject,0.1f);
    }

    public IEnumerator OnlineRevenge()
    {
        OnlineData od = GameObject.FindGameObjectWithTag("OnlineTag").GetComponent<OnlineData>();

        // A value of 1 means this device asks for the revenge. It waits until the upload state
        // leaves uploading and then returns to the menu, whatever revenge state comes back.
        if (PPS.GetInt(PPS.CurrentCoopGameRevenge) == 1) // IS PLAYER ONE - 1v1
        {
            od.AskForCoopRevenge();
            // Polls every frame until the upload state leaves uploading.
            while(od.GetCoopTripleUploadState() == OnlineData.UploadState.uploading)
            {
                yield return null;
            }
            
            if(od.GetCoopTripleUploadState() == OnlineData.UploadState.failed)
            {
            }

            // 1) Yes
            // 2) No, but opponent did choose yes
            // 3) No, and opponent didn't either

            switch (od.GetCoopRevengeState())
            {
                case 1:
                    break;
                case 2:
                    break;
                case 3:
                    break;
            }

            StartCoroutine(BackToMenu());
        }
        else // IS PLAYER TWO - 1v1
        {
            // The other player starts the revenge. A failed upload returns to the menu, and only
            // revenge state 4 enters Revenge.
            od.StartCoopRevenge();

            while(od.GetCoopTripleUploadState() == OnlineData.UploadState.uploading)
            {
                yield return null;
            }

            if(od.GetCoopTripleUploadState() == OnlineData.UploadState.failed)
            {
                StartCoroutine(BackToMenu());
                yield break;
            }

            // 1) Yes - 4
            int res = od.GetCoopRevengeState();

            if(res == 4)
            {
                StartCoroutine(Revenge());
            }
            else
            {
                StartCoroutine(BackToMenu());
            }
        }
    }

    public IEnumerator NoRevengeToHub()
    {
        // Only when the stored value is 0 is the shared game marked finished and deleted; the menu
        // follows after the upload settles.
        if (PPS.GetInt(PPS.CurrentCoopGameRevenge) == 0) // NO REVENGE - 1v1
        {
            OnlineData od = GameObject.FindGameObjectWithTag("OnlineTag").GetComponent<OnlineData>();
            od.UpdateGuessedCoopTriple_GameFinishedAndDelete();
            while(od.GetCoopTripleUploadState() == OnlineData.UploadState.uploading)
            {
                yield return null;
            }
            
            if(od.GetCoopTripleUploadState() == OnlineData.UploadState.failed)
            {
            }
        }

        StartCoroutine(BackToMenu());
    }

    private IEnumerator SaveTakenPictures()
    {
        // When true, pictures are counted and animated but not written, and one frame is yielded
        // per picture instead.
        bool dontSaveAgain = triumphScript.DontSaveCoopPics();

        int[] tripleCounts;

        // Revenge / Replay
        if (triumphScript.GetAllTriples() == null)
        {
            // Revenge or replay rounds have no triples, so both counts are zero and the method
            // returns at the sum check below.
            tripleCounts = new int[2] { 0, 0 };
        } 
        else
        {
            tripleCounts = new int[2] { triumphScript.GetAllTriples()[0].Count, triumphScript.GetAllTriples()[1].Count };
        }

        // Clamped to 0..3. The value 2 means no saving, so the taken pictures are only replaced
        // with placeholders.
        int saveTo = Mathf.Clamp(PicFunctions.WhereToSave(), 0, 3);

        Debug.Log("Save Taken Pictures at " + saveTo);

        if(saveTo == 2) // dont save pictures
        {
            for (int i = 0; i < 2; ++i)
            {
                for (int j = 0; j < tripleCounts[i]; ++j)
                {
                    if (triumphScript.GetAllTriples() != null && triumphScript.GetAllTriples().Length > i && triumphScript.GetAllTriples()[i] != null)
                    {
                        if (j < triumphScript.GetAllTriples()[i].Count)
                        {
                            // Placeholder entries, whose first path contains "pseudoEmptyTriple",
                            // and entries without a picture are skipped.
                            if (triumphScript.GetAllTriples()[i][j].picPaths[0].Contains("pseudoEmptyTriple") == false
                                && triumphScript.GetAllTriples()[i][j].mimicedPic != null)
                            {
                                // Swaps the picture for a 2x2 texture, so the full-size capture is
                                // no longer held there.
                                triumphScript.GetAllTriples()[i][j].mimicedPic = new Texture2D(2,2,TextureFormat.RGB24,false);
                            }
                        }
                    }
                }
            }

            yield break;
        }

        // With no pictures from either team, nothing is shown and nothing is saved.
        if ((tripleCounts[0] + tripleCounts[1]) == 0)
        {
            yield break; // theoretically tripleCounts[0] could be 0 if solely player one played
        }

        // as mimics is *fast* we take some time normally for dramatic purposes
        float timer = Time.realtimeSinceStartup;

        // The saving animation is placed at the prefab's world position and scale, and it is
        // destroyed once saving is done.
        GameObject savePic = Instantiate(savePicAnimationPrefab);
        savePic.GetComponent<Transform>().position = savePicAnimationPrefab.GetComponent<Transform>().position;
        savePic.GetComponent<Transform>().localScale = savePicAnimationPrefab.GetComponent<Transform>().localScale;

        TextureAnimation[] currentTextAnim = savePic.GetComponentsInChildren<TextureAnimation>();

        // The PicFunctions component added below lives on this object, so this object must outlast
        // the scene changes during saving.
        DontDestroyOnLoad(this.gameObject);

        PicFunctions instance = this.gameObject.AddComponent<PicFunctions>();
        // Path numbers are set up before saving and written back after each picture, so its ids
        // below land on its own index.
        instance.SetupCurrentPathNrs();

        for (int teamIndex = 0; teamIndex < 2; ++teamIndex)
        {
            for (int i = 0; i < tripleCounts[teamIndex]; ++i)
            {
                if(triumphScript.GetAllTriples()!=null && triumphScript.GetAllTriples().Length>teamIndex && triumphScript.GetAllTriples()[teamIndex] != null)
                {
                    if (i < triumphScript.GetAllTriples()[teamIndex].Count)
                    {
                        if(triumphScript.GetAllTriples()[teamIndex][i].picPaths[0].Contains("pseudoEmptyTriple")==false
                            && triumphScript.GetAllTriples()[teamIndex][i].mimicedPic != null)
                        {
                            // Each saved picture advances every texture animation by one step.
                            Debug.Log("Save Picture " + i + " for team " + teamIndex);

                            foreach (TextureAnimation ca in currentTextAnim)
                                ca.ScriptChangeTexture();

                            if (dontSaveAgain==false)
                            {
                                // Saves the picture under the path chosen by correctTexture, the
                                // index into picPaths, to the location given by saveTo.
                                yield return StartCoroutine(
                                    instance.SavePic_Android(
                                        triumphScript.GetAllTriples()[teamIndex][i].mimicedPic, 
                                        triumphScript.GetAllTriples()[teamIndex][i].picPaths[triumphScript.GetAllTriples()[teamIndex][i].correctTexture],
                                        saveTo,
                                        null
                                        )
                                    );

                                // adding the same pathname to the save state triples for the mode in-depth
                                instance.SaveCurrentPathNrs();
                                // Read after SaveCurrentPathNrs, so the triple id and the correct
                                // index are stored under keys that end with the latest saved
                                // picture number.
                                int latestPicNr = PPS.GetIntWithoutPrefix(PPS.IngameGalleryPicsSavedNr);

                                // The ids go with an in-game file (0) only: a device-gallery save (1) adds no
                                // path, so its ids would land on the last in-game photo.
                                if (saveTo == 0) PPS.SaveValueWithoutPrefix(PPS.MimicedSavedPicTripleID + latestPicNr, (int)triumphScript.GetAllTriples()[teamIndex][i].uid);

                                if (saveTo == 0) PPS.SaveValueWithoutPrefix(PPS.MimicedSavedPicTripleCorrect + latestPicNr, triumphScript.GetAllTriples()[teamIndex][i].correctTexture);
                            }
                            else
                            {
                                yield return null;
                            }

                            // Every handled picture, saved or not, is replaced with a 2x2 texture.
                            triumphScript.GetAllTriples()[teamIndex][i].mimicedPic =new Texture2D(2, 2);
                        }
                    }
                }
            }
        }

        // do it at least for one second
        while (Time.realtimeSinceStartup - timer < 1.0f)
            yield return null;

        // The loop above keeps the animation on screen for at least one second. If saving took 0.3
        // seconds, it waits about 0.7 seconds more.
        Destroy(savePic);

        // Writes the path numbers once more after the last picture.
        instance.SaveCurrentPathNrs();

        yield return null;
    }

    // Local & Online
    private void RandomizePics()
    {
        // The card's photos come from the triumph screen when one exists, and from the online mode
        // object otherwise.
        if(triumphScript!=null)
        {
            newShare.GetComponent<ShareScreenPhotoConnection>().Init(triumphScript);
        }
        else
        { // Online Mode
            newShare.GetComponent<ShareScreenPhotoConnection>().Init(FindObjectOfType<OnlineModi>());
        }
    }

    private IEnumerator RemoveOldShare(GameObject oldRootShare)
    {
        // Waits until the end of the frame. The card may have been destroyed in the meantime, for
        // example by RemoveOldGlobal, hence the null check.
        yield return new WaitForEndOfFrame();

        if (oldRootShare == null)
        {
            yield break;
        }

        oldRootShare.name = "OldRootShare";

        Transform tempRootTransform = oldRootShare.GetComponent<Transform>();

        // Elements are disabled first, so the departing card cannot be clicked while it moves.
        foreach (InteractableElement ie in oldRootShare.GetComponentsInChildren<InteractableElement>())
        {
            ie.Disable();
        }

        float timer = 0;

        while (timer < 1)
        {
            timer += Time.deltaTime;
            // Moves the card right at 30 units per second for about one second, roughly 30 units,
            // before destroying it.
            tempRootTransform.position += Vector3.right * Time.deltaTime * 30f;
            yield return null;
        }

        Destroy(oldRootShare);
    }

    private IEnumerator FadeInShareDarkener()
    {
        // Clears the flag so that the next fade-out is allowed to run.
        shareDarkenerOffCalled = false;

        shareDarkener.gameObject.SetActive(true);

        float timer = 0;
        Material mat = shareDarkener.material;
        Color col = mat.color;
        float aStart = col.a;
        // Target alpha 125/255, about 0.49, reached from whatever alpha the material currently
        // has.
        float aEnd = 125.0f / 255.0f;

        while (timer < 1f)
        {
            // Time runs five times faster, so the fade takes about 0.2 seconds; Lerp clamps t, so
            // the last step lands exactly on the target.
            timer += Time.deltaTime * 5f;
            col.a = Mathf.Lerp(aStart, aEnd, timer);
            mat.color = col;
            yield return null;
        }
    }

    private IEnumerator FadeOutShareDarkener()
    {
        // Returns at once if the darkener is already off or a fade-out has already begun.
        if (shareDarkener.gameObject.activeSelf == false || shareDarkenerOffCalled == true)
        {
            yield break;
        }

        shareDarkenerOffCalled = true;

        float timer = 0;
        Material mat = shareDarkener.material;
        Color col = mat.color;
        float aStart = col.a;

        while (timer < 1f)
        {
            timer += Time.deltaTime * 5f;
            col.a = Mathf.Lerp(aStart, 0.0f, timer);
            mat.color = col;
            yield return null;
        }

        // Deactivated only after the alpha has reached 0, so the next fade-in starts from a
        // transparent overlay.
        shareDarkener.gameObject.SetActive(false);
    }

    void OnPopupClosed()
    {
        // Sets popupClosed, the flag that the wait loop in BackToMenu checks.
        popupClosed = true;
    }
}
