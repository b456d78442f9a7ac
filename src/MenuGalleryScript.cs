/*
 * Shows saved screenshots as pages of six thumbnails, with up to three page objects alive at once:
 * the page on screen and the pages before and after it. Each page is spawned from one prefab and
 * filled ahead of time, so a swipe only has to animate. Open builds a newest-first list of picture
 * files that still exist, and UpdateGallery then fills the first page. SwipedFwd and SwipedBack
 * either rotate pages through UpdateGallery or, while a tapped picture is enlarged, step one
 * picture at a time and rotate pages only when a page border is crossed. Each page keeps its range
 * of list indices and how many of its slots were hidden, and the arrow coroutines fade the two
 * swipe arrows in or out to match. Close destroys every spawned object and texture and resets the
 * state so Open can run again.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

public class MenuGalleryScript : MonoBehaviour
{
    /// <summary>
    /// Number of picture slots on one page; every range, slot index and padding count below is
    /// based on it.
    /// </summary>
    public const int galleryPicsShown = 6;
    /// <summary>
    /// Name marker of the slots that get pictures: children whose lowercase name contains it are
    /// kept as slots, and the number after it in the name is the slot index.
    /// </summary>
    public const string mrToChangePic = "pic_";

    [Header("----------PAGE NR SETTINGS----------")]

    [Header("----------UNITY OBJECT REFERENCES----------")]
    public UnityEngine.Transform galleryParent = null;
    /// <summary>
    /// Prefab of one page; its MeshRenderer children named with the marker are the picture slots,
    /// and its local scale and rotation are copied onto every spawned page.
    /// </summary>
    public GameObject galleryPicsPrefab = null;
    /// <summary>
    /// Prefab of the enlarged picture, spawned once per shown picture and destroyed after the next
    /// one has taken its place.
    /// </summary>
    public GameObject bigPicPrefab = null;
    public Transform nextGalleryArrow = null;
    public Transform prevGalleryArrow = null;

    [Header("----------UNITY ANIMATION REFERENCES----------")]
    public AnimationClip currentGoLeftClip = null;
    public AnimationClip currentGoRightClip = null;
    public AnimationClip prevGoCenterClip = null;
    public AnimationClip nextGoCenterClip = null;
    /// <summary>
    /// Overlay behind an enlarged picture whose alpha fades between 0 and 0.251; it is disabled
    /// while no picture is enlarged.
    /// </summary>
    public MeshRenderer bigPicLightener = null;
    public AnimationClip picFwdClip = null;
    public AnimationClip picBackClip = null;
    public AnimationClip nextToCenterPicClip = null;
    public AnimationClip prevToCenterPicClip = null;


    [Header("----------INFO PANELS REFERENCES----------")]
    public GameObject loadingGalleryPics = null;
    public GameObject noGalleryPicAvailable = null;


    [Header("----------GALLERY DATA----------")]
    Transform galleryCurrentTr, galleryPrevTr, galleryNextTr;
    /// <summary>
    /// Slot renderers of the three pages, sorted so that index N holds the slot named with the
    /// marker plus N.
    /// </summary>
    List<MeshRenderer> galleryPics, galleryPrevPics, galleryNextPics;
    List<bool> picsLoaded;
    /// <summary>
    /// Slot index, within the current page, of the enlarged picture; it only has meaning while
    /// bigPicActive is set.
    /// </summary>
    int currentPicNr = 0;
    /// <summary>
    /// Index range into allPicPaths shown by each page, x inclusive and y exclusive, stored as
    /// floats. With 15 paths the pages cover 0 to 6, 6 to 12 and 12 to 15.
    /// </summary>
    Vector2 currentGalleryFromTo, nextGalleryFromTo, prevGalleryFromTo;
    /// <summary>
    /// With 15 paths the third page loads 3 pictures and hides 3 slots, so its count is 3.
    /// </summary>
    int previousGalleryNotFoundPics, currentGalleryNotFoundPics, nextGalleryNotFoundPics; //tells us how many pics are still not found/shown

    [Header("----------OTHERS----------")]
    private bool firstGallery = true;
    /// <summary>
    /// Set once a page turns out to have a hidden slot or to load nothing, meaning no later page
    /// exists.
    /// </summary>
    private bool lastGallery = false;
    /// <summary>
    /// Zero-based number of the page on screen, raised and lowered by the swipe cases of
    /// UpdateGallery.
    /// </summary>
    int galleryNr = 0;

    GameObject bigPic;
    /// <summary>
    /// Set while AllowSwipingBack and AllowSwipingFwd run; UpdateGallery waits for both to clear
    /// before it ends.
    /// </summary>
    bool swipeButtonLeftIsAnimating = false;
    bool swipeButtonRightIsAnimating = false;
    /// <summary>
    /// Set for the frame in which VizPressedArrow shrinks the arrows; the big picture step
    /// coroutines wait until it clears.
    /// </summary>
    bool vizPressedArrowAnimating = false;
    /// <summary>
    /// True between MaximizePicture and MinimizePicture. It switches swipes from page steps to
    /// single picture steps and keeps the grid arrow rules from overriding the big picture arrow
    /// rules.
    /// </summary>
    bool bigPicActive = false;


    /// <summary>
    /// Kind of step UpdateGallery performs: the first page build, or a page swipe in either
    /// direction.
    /// </summary>
    private enum ChangeGallery
    {
        swipedFwd,
        swipedBack,
        firstInit
    };

    /// <summary>
    /// Arrow fades raise t by delta time times this value, so each fade lasts about a quarter
    /// second.
    /// </summary>
    private const float ArrowAnimSpeed = 4f;
    private const float arrowLerpSpeed = 8f;
    /// <summary>
    /// Full arrow size, read once from the forward arrow on the first Open and shared by every
    /// instance; both arrows grow back to it after a press.
    /// </summary>
    private static Vector3 arrowEndScale = Vector3.zero;

    /// <summary>
    /// Paths of existing picture files, newest first after RemoveEmptyPicReferences; Close keeps it
    /// so later opens can reuse it.
    /// </summary>
    List<string> allPicPaths = null;
    /// <summary>
    /// Parallel to allPicPaths: at each index, the imitated PicClass of that picture, or null when
    /// none was stored or found.
    /// </summary>
    List<PicClass> mimicPath = null;

    public void Open()
    {
        // Zero marks the scale as not yet read. VizPressedArrow later sets the arrows to zero
        // scale, so the scale has to be read before any swipe.
        if (arrowEndScale == Vector3.zero)
        {
            arrowEndScale = nextGalleryArrow.localScale;
        }

        // Both arrows start hidden; the arrow coroutines started by UpdateGallery activate them
        // again when they fade in or out.
        nextGalleryArrow.gameObject.SetActive(false);
        prevGalleryArrow.gameObject.SetActive(false);

        StartCoroutine(UpdateGallery(ChangeGallery.firstInit));
    }

    public void Close()
    {
        // Stopping coroutines first keeps a running load or swipe from touching pages that are
        // destroyed below.
        StopAllCoroutines();
        loadingGalleryPics.SetActive(false);
        noGalleryPicAvailable.SetActive(false);

        if (galleryCurrentTr != null)
        {
            // Textures made at runtime are objects separate from the slots, so each slot's texture
            // is destroyed along with the slot.
            Destroy(galleryCurrentTr.gameObject);

            foreach (MeshRenderer m in galleryPics)
            {
                Destroy(m.sharedMaterial.mainTexture);
                Destroy(m.gameObject);
            }
        }

        if (galleryPrevTr != null)
        {
            Destroy(galleryPrevTr.gameObject);
            foreach (MeshRenderer m in galleryPrevPics)
            {
                Destroy(m.sharedMaterial.mainTexture);
                Destroy(m.gameObject);
            }
        }

        if (galleryNextTr != null)
        {
            Destroy(galleryNextTr.gameObject);
            foreach (MeshRenderer m in galleryNextPics)
            {
                Destroy(m.sharedMaterial.mainTexture);
                Destroy(m.gameObject);
            }
        }

        // Null lists mark the pages as gone; the forward case of UpdateGallery treats a null next
        // list as no next page.
        galleryPics = null;
        galleryPrevPics = null;
        galleryNextPics = null;

        // Arrow alphas go back to zero so the next fade-in starts from invisible.
        MeshRenderer arrow = prevGalleryArrow.GetComponentInChildren<MeshRenderer>();
        if (arrow != null)
        {
            Color c = arrow.material.color;
            c.a = 0;
            arrow.material.color = c;
        }

        arrow = nextGalleryArrow.GetComponentInChildren<MeshRenderer>();
        if (arrow != null)
        {
            Color c = arrow.material.color;
            c.a = 0;
            arrow.material.color = c;
        }

        {
            // The overlay is reset as well, in case the gallery closes while a picture is enlarged
            // or shrinking.
            Color c = bigPicLightener.material.color;
            c.a = 0f;
            bigPicLightener.material.color = c;
            bigPicLightener.enabled = false;
        }

        if (bigPicActive == true)
        {
            bigPicActive = false;
            Destroy(bigPic);
            bigPic = null;
        }

        // Page flags return to the first page state. allPicPaths and mimicPath are left as they
        // are, so the next Open can reuse them.
        lastGallery = false;

        firstGallery = true;
        galleryNr = 0;
        swipeButtonLeftIsAnimating = false;
        swipeButtonRightIsAnimating = false;
        vizPressedArrowAnimating = false;

        // Forces a collection after the textures and objects above have been destroyed.
        System.GC.Collect();
    }

    //asdg8azjk2_ //saved paths
    //asfasfxx //random UID of pic, at the same index. -1 if no such pic has been found
    //ascvihadj64kgfs //index of the last saved pic, -1 if none
    void RemoveEmptyPicReferences()
    {
        // The path list is built only once. Later opens reuse it as long as it holds at least one
        // path and the saved count still matches (deleteIngamePhotos empties the gallery meanwhile).
        if (allPicPaths != null && allPicPaths.Count != 0 && allPicPaths.Count == PicFunctions.GetSavedPicturesCount())
        {
            return;
        }


        // Both lists are rebuilt together, so one index always refers to the same picture in each.
        allPicPaths = new List<string>();
        mimicPath = new List<PicClass>();

        // Saved slots are read from 0 up to the stored count. For each kept path, addedFrom
        // records which slot it came from.
        int all = PicFunctions.GetSavedPicturesCount();
        int added = 0;
        List<int> addedFrom = new List<int>();
        for (int i = 0; i < all; i++)
        {
            // A slot is kept only if its path is non-empty and the file still exists on disk;
            // otherwise its path key is deleted.
            string path = PPS.GetStringWithOutPrefix(PPS.IngameGalleryPicPath + i);
            if (path != string.Empty && File.Exists(path) == true)
            {
                allPicPaths.Add(path);
                addedFrom.Add(i);

                // A stored id of -1 means the picture imitates nothing; any other id is looked up
                // in the three categories.
                int uid = PPS.GetIntWithoutPrefix(PPS.MimicedSavedPicTripleID + i);
                if (uid != -1)
                {
                    // The stored index is the picture's slot on screen, which the riddle shuffles: the imitated
                    // picture is the one of the category with the stored path.
                    PicClass found = null;
                    // FrontendTriples is looked up again for each kept picture that has an id, and
                    // the category loop keeps the last match.
                    FrontendTriples triples = FindObjectOfType<FrontendTriples>();
                    string mimickedPath = PPS.GetStringWithOutPrefix(PPS.MimicedSavedPicPath + i);
                    for (int k = 0; k < 3; k++) { PicClass p = triples.FindByUID(uid, k); if (p != null && p.path == mimickedPath) { found = p; } }
                    // An id whose picture is not found still adds null, so mimicPath stays the
                    // same length as allPicPaths.
                    if (found != null)
                    {
                        mimicPath.Add(found);
                    }
                    else
                    {
                        mimicPath.Add(null);
                    }
                }
                else
                {
                    mimicPath.Add(null);
                }

                added++;
            }
            else
            {
                // Only the path key is removed here; the packing below rewrites the other keys for
                // indices below the kept count.
                PPS.DeleteKeyPlain(PPS.IngameGalleryPicPath + i); //Does not have prefix - is plain key
            }
        }

        // When entries were dropped, the survivors are written back packed at indices 0..added-1
        // with their picture ids, and the stored last index is lowered. For example, if 2 of 10
        // files are missing, indices 0..7 are rewritten and the last index becomes 7.
        if (added != all)
        {
            for (int i = 0; i < added; i++)
            {
                PPS.SaveValueWithoutPrefix(PPS.IngameGalleryPicPath + i, allPicPaths[i]);
                PPS.SaveValueWithoutPrefix(PPS.MimicedSavedPicTripleID + i, PPS.GetIntWithoutPrefix(PPS.MimicedSavedPicTripleID + addedFrom[i]));
                PPS.SaveValueWithoutPrefix(PPS.MimicedSavedPicTripleCorrect + i, PPS.GetIntWithoutPrefix(PPS.MimicedSavedPicTripleCorrect + addedFrom[i]));
                PPS.SaveValueWithoutPrefix(PPS.MimicedSavedPicPath + i, PPS.GetStringWithOutPrefix(PPS.MimicedSavedPicPath + addedFrom[i]));
            }
            // When no file is left, added is 0 and the stored last index becomes -1.
            PPS.SaveValueWithoutPrefix(PPS.IngameGalleryPicsSavedNr, added - 1);

            Debug.Log("Deleted "+(all-added)+" not found gallery pics from "+all);
        }

        allPicPaths.Reverse(); //newest first
        // mimicPath is reversed as well, so its indices keep matching allPicPaths.
        mimicPath.Reverse();
    }

    /// <summary>
    /// Runs one gallery step: building the first page, or finishing a forward or backward page
    /// swipe. It is bracketed by SetInteraction(true) and SetInteraction(false), and each early
    /// exit also makes the false call. Pages are swapped only after their move clips finish, and
    /// the neighbouring page is refilled before the step ends.
    /// </summary>
    IEnumerator UpdateGallery(ChangeGallery cg)
    {
        InteractableElement.SetInteraction(true);

        switch (cg)
        {
            case ChangeGallery.firstInit:
                // Refreshes the path list before any range is computed from its count.
                RemoveEmptyPicReferences();

                // A zero range marks that no page lies before the first one.
                prevGalleryFromTo = Vector2.zero;

                firstGallery = true;
                galleryNr = 0;
                //spawn first page
                galleryCurrentTr = Instantiate(galleryPicsPrefab).GetComponent<Transform>();
                galleryCurrentTr.parent = galleryParent;
                galleryCurrentTr.localScale = galleryPicsPrefab.GetComponent<Transform>().localScale;
                galleryCurrentTr.localEulerAngles = galleryPicsPrefab.GetComponent<Transform>().localEulerAngles;
                // The page starts 20 units to the right of the prefab position, and the clip
                // played further down moves it in.
                galleryCurrentTr.localPosition = galleryPicsPrefab.GetComponent<Transform>().localPosition + Vector3.right * 20;
                galleryPics = new List<MeshRenderer>(galleryCurrentTr.GetComponentsInChildren<MeshRenderer>());

                //filter pictures with the right name
                {
                    int length = galleryPics.Count;
                    for (int i = 0; i < length; i++)
                    {
                        if (galleryPics[i].gameObject.name.ToLower().Contains(mrToChangePic) == false)
                        {
                            // Removing an item shifts the rest left, so i steps back and the
                            // length drops to recheck the same index.
                            galleryPics.RemoveAt(i);
                            length--;
                            i--;
                        }
                    }
                }
                Debug.Log("Found " + galleryPics.Count + " MeshRenderer in Gallery (have to be " + galleryPicsShown + ")");

                // After sorting, galleryPics[n] is slot n, which the loading loop relies on.
                SortMrsThroughName(ref galleryPics);
                currentPicNr = 0;

                if (allPicPaths == null)
                {
                    noGalleryPicAvailable.SetActive(true);

                    StartCoroutine(DenySwipingFwd()); //unfortunately this MUST be set here - if not nothing will work for later on
                    yield return StartCoroutine(DenySwipingBack());
                    InteractableElement.SetInteraction(false);
                    yield break;
                }

                loadingGalleryPics.SetActive(true);

                // Clamp keeps the end between the start and the start plus six: with 4 paths the
                // range is 0 to 4, and with 15 paths it is 0 to 6.
                currentGalleryFromTo.x = currentPicNr; currentGalleryFromTo.y = Mathf.Clamp(allPicPaths.Count, currentPicNr, currentPicNr + galleryPicsShown);

                int picsLoaded = 0;
                if (currentGalleryFromTo.x < allPicPaths.Count)
                {
                    currentGalleryNotFoundPics = 0;
                    // Picture i goes into the next free slot, so slots fill from 0 upward, and
                    // each load takes at least one frame.
                    for (int i = (int)currentGalleryFromTo.x; i < (int)currentGalleryFromTo.y; i++)
                    {
                        yield return StartCoroutine(LoadThisPicture(galleryPics[picsLoaded], i));
                        picsLoaded++;
                    }
                    // Leftover slots are hidden from the last one down: with 4 pictures, slots 5
                    // and 4 are hidden and the count becomes 2. A short page is also the last
                    // page.
                    if (picsLoaded < galleryPicsShown)
                    {
                        for (int i = 1; i <= galleryPicsShown - picsLoaded; i++)
                        {
                            Debug.Log("Pic not found, so deactivate nr " + (galleryPicsShown - i));
                            galleryPics[galleryPicsShown - i].gameObject.SetActive(false);
                            currentGalleryNotFoundPics++;

                            lastGallery = true;
                        }
                    }
                }


                // With no path at all nothing loads, so the empty notice replaces the loading
                // notice and no page moves in.
                if (picsLoaded == 0)
                {
                    lastGallery = true;
                    loadingGalleryPics.SetActive(false);
                    noGalleryPicAvailable.SetActive(true);
                }
                else
                {
                    loadingGalleryPics.SetActive(false);

                    //play animation gallery into middle view
                    Animation currentGallery = galleryCurrentTr.GetComponent<Animation>();
                    // Waits for the page to reach the centre before the next page is prepared.
                    currentGallery.Play(nextGoCenterClip.name);
                    while (currentGallery.isPlaying)
                    {
                        yield return null;
                    }
                }
                // A full first page may have a successor, so that page is filled ahead; otherwise
                // the forward arrow fades out.
                if (lastGallery == false)
                {
                    yield return StartCoroutine(LoadNextGallery());
                }
                else
                {
                    StartCoroutine(DenySwipingFwd());
                }

                break;
            case ChangeGallery.swipedFwd:
                // Both arrows shrink to zero at once to show the press, and the fade-in coroutines
                // grow them back.
                StartCoroutine(VizPressedArrow());

                //just to be sure
                if (galleryNextPics == null || galleryNextPics.Count == 0)
                {
                    StartCoroutine(DenySwipingFwd());
                    StartCoroutine(AllowSwipingBack());
                    InteractableElement.SetInteraction(false);
                    yield break;
                }

                // The page number rises before the move; firstGallery is cleared once the pages
                // have been swapped.
                galleryNr++;

                //first current to left, and next to center immediately
                Animation currentGoLeft = galleryCurrentTr.GetComponent<Animation>();
                currentGoLeft.Play(currentGoLeftClip.name);
                Animation nextGoCenter = null;
                if (galleryNextTr != null)
                {
                    nextGoCenter = galleryNextTr.GetComponent<Animation>();
                    nextGoCenter.Play(nextGoCenterClip.name);
                }

                // The next page may be null, so only the current page's clip has to finish.
                while (currentGoLeft.isPlaying || (nextGoCenter != null && nextGoCenter.isPlaying))
                {
                    yield return null;
                }

                // The old previous page is destroyed before the references shift; otherwise its
                // objects and textures would stay in the scene with nothing pointing at them.
                yield return StartCoroutine(RemovePreviousPics());

                // Pages shift one step left: current becomes previous, next becomes current, and
                // next is left empty for LoadNextGallery.
                galleryPrevTr = galleryCurrentTr;
                galleryPrevPics = galleryPics;

                galleryCurrentTr = galleryNextTr;
                galleryPics = galleryNextPics;

                galleryNextTr = null;
                galleryNextPics = null;

                // A hidden slot on the new current page means the paths ended inside it, so no
                // later page exists.
                foreach (MeshRenderer mr in galleryPics)
                {
                    if (mr.gameObject.activeSelf == false)
                    {
                        lastGallery = true;
                    }
                }

                // Ranges and hidden counts shift with the pages, so each still describes its own
                // page.
                prevGalleryFromTo = currentGalleryFromTo;
                currentGalleryFromTo = nextGalleryFromTo;
                previousGalleryNotFoundPics = currentGalleryNotFoundPics;
                currentGalleryNotFoundPics = nextGalleryNotFoundPics;

                firstGallery = false;

                if (lastGallery == false)
                {
                    yield return StartCoroutine(LoadNextGallery());
                }
                else
                {
                    // On the last page in grid view, the forward arrow is denied once slot index
                    // plus page start plus hidden slots reaches the page end; while a picture is
                    // enlarged it is allowed here instead.
                    if (bigPicActive == false && currentPicNr + (int)currentGalleryFromTo.x + currentGalleryNotFoundPics >= (int)currentGalleryFromTo.y)
                        StartCoroutine(DenySwipingFwd());
                    else
                        StartCoroutine(AllowSwipingFwd());
                }
                // In grid view a page now lies behind, so the back arrow fades in; in big picture
                // mode the step coroutines handle it.
                if (bigPicActive == false)
                {
                    yield return StartCoroutine(AllowSwipingBack());
                }

                break;
            case ChangeGallery.swipedBack:
                StartCoroutine(VizPressedArrow());

                // Mirrors the forward case: the page number falls before the move, and
                // firstGallery is set again when it reaches 0.
                galleryNr--;

                //first current to right, and previous to center immediately
                Animation currentGoRight = galleryCurrentTr.GetComponent<Animation>();
                currentGoRight.Play(currentGoRightClip.name);
                // galleryPrevTr is used without a null check, so this case expects a previous page
                // to exist.
                Animation prevGoCenter = galleryPrevTr.GetComponent<Animation>();
                prevGoCenter.Play(prevGoCenterClip.name);

                while (currentGoRight.isPlaying || prevGoCenter.isPlaying)
                {
                    yield return null;
                }
                // The old next page is destroyed before the current page takes its place.
                yield return StartCoroutine(RemoveNextPics());

                // Pages shift one step right: current becomes next, previous becomes current, and
                // previous is left empty for LoadPrevGallery.
                galleryNextTr = galleryCurrentTr;
                galleryNextPics = galleryPics;

                galleryCurrentTr = galleryPrevTr;
                galleryPics = galleryPrevPics;

                galleryPrevTr = null;
                galleryPrevPics = null;

                // Stepping back always leaves a page after the current one, so lastGallery is
                // cleared.
                lastGallery = false;

                // Ranges and hidden counts shift right along with the pages.
                nextGalleryFromTo = currentGalleryFromTo;
                currentGalleryFromTo = prevGalleryFromTo;
                nextGalleryNotFoundPics = currentGalleryNotFoundPics;
                currentGalleryNotFoundPics = previousGalleryNotFoundPics;

                lastGallery = false;
                if (galleryNr == 0)
                {
                    firstGallery = true;
                }

                // No page is ever built before the first one; on the first page the back arrow
                // fades out in grid view.
                if (firstGallery == false)
                {
                    yield return StartCoroutine(LoadPrevGallery());
                }
                else
                {
                    if (bigPicActive == false)
                        StartCoroutine(DenySwipingBack());
                    else
                        StartCoroutine(AllowSwipingBack());
                }
                if (bigPicActive == false)
                {
                    yield return StartCoroutine(AllowSwipingFwd());
                }
                break;
        }

        // Waits for the arrow fade-ins started above, so the closing SetInteraction call comes
        // only after the arrow buttons are set up.
        while (swipeButtonLeftIsAnimating == true || swipeButtonRightIsAnimating == true)
        {
            yield return null;
        }

        InteractableElement.SetInteraction(false);
    }

    /// <summary>
    /// Spawns and fills the page after the current one, off screen to the right, and sets the
    /// forward arrow by whether that page got any picture. Its range starts where the current range
    /// ends.
    /// </summary>
    IEnumerator LoadNextGallery()
    {
        galleryNextTr = Instantiate(galleryPicsPrefab).GetComponent<Transform>();
        // The shift is applied to the world position before parenting; Transform.parent keeps the
        // world position, so the page stays 20 units to the right.
        galleryNextTr.position += Vector3.right * 20;
        galleryNextTr.parent = galleryParent;
        galleryNextTr.localScale = galleryPicsPrefab.GetComponent<Transform>().localScale;
        galleryNextTr.localEulerAngles = galleryPicsPrefab.GetComponent<Transform>().localEulerAngles;
        galleryNextPics = new List<MeshRenderer>(galleryNextTr.GetComponentsInChildren<MeshRenderer>());

        //filter pictures with the right name
        {
            int length = galleryNextPics.Count;
            for (int i = 0; i < length; i++)
            {
                if (galleryNextPics[i].gameObject.name.ToLower().Contains(mrToChangePic) == false)
                {
                    galleryNextPics.RemoveAt(i);
                    length--;
                    i--;
                }
            }
        }

        SortMrsThroughName(ref galleryNextPics);

        // With 15 paths and a current range of 6 to 12, the next range is 12 to 15; with exactly
        // 12 paths it is 12 to 12 and nothing loads.
        nextGalleryFromTo.x = currentGalleryFromTo.y; nextGalleryFromTo.y = Mathf.Clamp(allPicPaths.Count, (int)currentGalleryFromTo.y, (int)currentGalleryFromTo.y + galleryPicsShown);

        int picsLoaded = 0;
        if (nextGalleryFromTo.x < allPicPaths.Count)
        {
            nextGalleryNotFoundPics = 0;
            for (int i = (int)nextGalleryFromTo.x; i < (int)nextGalleryFromTo.y; i++)
            {
                // The slot check keeps the fill within the slots this page actually has.
                if (picsLoaded < galleryNextPics.Count)
                {
                    yield return StartCoroutine(LoadThisPicture(galleryNextPics[picsLoaded], i));
                    picsLoaded++;
                }
            }

            if (picsLoaded < galleryPicsShown)
            {
                for (int i = 1; i <= galleryPicsShown - picsLoaded; i++)
                {
                    // Slots are hidden and counted only where such a slot exists; with 3 pictures
                    // loaded, slots 5, 4 and 3 are hidden.
                    if (galleryPicsShown - i < galleryNextPics.Count && galleryPicsShown - i >= 0)
                    {
                        galleryNextPics[galleryPicsShown - i].gameObject.SetActive(false);
                        nextGalleryNotFoundPics++;
                    }
                }
            }
        }


        // No picture for the next page marks the current page as the last; in big picture mode the
        // step coroutines set the forward arrow instead.
        if (picsLoaded == 0)
        {
            lastGallery = true;
            if (bigPicActive == false)
            {
                StartCoroutine(DenySwipingFwd());
            }
        }
        else
        {
            StartCoroutine(AllowSwipingFwd());
        }
    }

    /// <summary>
    /// Spawns and fills the page before the current one, off screen to the left; its range ends
    /// where the current range starts.
    /// </summary>
    IEnumerator LoadPrevGallery()
    {
        galleryPrevTr = Instantiate(galleryPicsPrefab).GetComponent<Transform>();
        galleryPrevTr.position -= Vector3.right * 20;
        galleryPrevTr.parent = galleryParent;
        galleryPrevTr.localScale = galleryPicsPrefab.GetComponent<Transform>().localScale;
        galleryPrevTr.localEulerAngles = galleryPicsPrefab.GetComponent<Transform>().localEulerAngles;
        galleryPrevPics = new List<MeshRenderer>(galleryPrevTr.GetComponentsInChildren<MeshRenderer>());

        //filter pictures with the right name
       {
            int length = galleryPrevPics.Count;
            for (int i = 0; i < length; i++)
            {
                if (galleryPrevPics[i].gameObject.name.ToLower().Contains(mrToChangePic) == false)
                {
                    galleryPrevPics.RemoveAt(i);
                    length--;
                    i--;
                }
            }
        }

        SortMrsThroughName(ref galleryPrevPics);

        // With a current range of 12 to 15, the previous range is 6 to 12. The clamp keeps the
        // start at 0 or above, so a current start of 0 gives an empty range.
        prevGalleryFromTo.x = Mathf.Clamp((int)currentGalleryFromTo.x - galleryPicsShown, 0, (int)currentGalleryFromTo.x); prevGalleryFromTo.y = (int)currentGalleryFromTo.x;

        previousGalleryNotFoundPics = 0;
        int picsLoaded = 0;
        // The range is at most six wide, so it fits the six sorted slots a page is expected to
        // have.
        for (int i = (int)prevGalleryFromTo.x; i < (int)prevGalleryFromTo.y; i++)
        {
            yield return StartCoroutine(LoadThisPicture(galleryPrevPics[picsLoaded], i));
            picsLoaded++;
        }

        // An empty range means the current page is the first; otherwise the back arrow fades in.
        if (picsLoaded == 0)
        {
            firstGallery = true;
            if (bigPicActive == false)
            {
                StartCoroutine(DenySwipingBack());
            }
        }
        else
        {
            StartCoroutine(AllowSwipingBack());
        }

        // Slots beyond the loaded ones are hidden from the top down, as on the other pages.
        if (picsLoaded < galleryPicsShown)
        {
            for (int i = 1; i <= galleryPicsShown - picsLoaded; i++)
            {
                previousGalleryNotFoundPics++;
                galleryPrevPics[galleryPicsShown - i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Destroys the next page one slot per frame: each slot's texture and renderer, then the page
    /// root with its children. Does nothing when no next page exists.
    /// </summary>
    IEnumerator RemoveNextPics()
    {
        if (galleryNextTr != null)
        {
            foreach (MeshRenderer mr in galleryNextPics)
            {
                Destroy(mr.sharedMaterial.mainTexture);
                Destroy(mr);
                yield return null;
            }
            Destroy(galleryNextTr.gameObject);
        }
        else
        {
            yield break;
        }
    }

    /// <summary>
    /// Same as RemoveNextPics for the previous page.
    /// </summary>
    IEnumerator RemovePreviousPics()
    {
        if (galleryPrevTr != null)
        {
            foreach (MeshRenderer mr in galleryPrevPics)
            {
                Destroy(mr.sharedMaterial.mainTexture);
                Destroy(mr);
                yield return null;
            }
            Destroy(galleryPrevTr.gameObject);
        }
        else
        {
            yield break;
        }
    }

    /// <summary>
    /// Reads the picture file at list index nr into slot mr. Before reading, it passes the slot's
    /// imitated picture and index to the slot's Interact_ScriptThing. One frame passes between
    /// reading and decoding.
    /// </summary>
    IEnumerator LoadThisPicture(MeshRenderer mr, int nr)
    {
        byte[] bytes = PicFunctions.GetGalleryPic(allPicPaths[nr]);
        mr.GetComponent<Interact_ScriptThing>().EnableMimicSwitch(mimicPath[nr], nr);

        yield return null;

        // Fewer than 16 bytes is treated as an unreadable picture. The slot gets the not-available
        // texture and still receives GalleryPicLoaded.
        if (bytes.Length < 16)
        {
            Debug.Log("Gallery-Pic not found!");

            mr.GetComponent<Interact_ScriptThing>().GalleryPicNotFound();

            mr.GetComponent<Interact_ScriptThing>().GalleryPicLoaded();

            yield break;
        }
        // LoadImage replaces the 2x2 size with the size of the decoded image, so the starting size
        // does not matter.
        Texture2D newPic = new Texture2D(2, 2, TextureFormat.RGB24, false);
        newPic.LoadImage(bytes);

        // Assigning through material gives the slot its own material instance, so the prefab's
        // shared material keeps its texture.
        mr.material.mainTexture = newPic;

        mr.GetComponent<Interact_ScriptThing>().GalleryPicLoaded();
        Debug.Log("Done loading and connecting");
    }

    //without extending script, the only way to sort childObjects = meshrenderers through a name syntax
    void SortMrsThroughName(ref List<MeshRenderer> mrs)
    {
        // original is a copy of mrs, so the slots are read before they are rewritten. The goal is
        // that the slot named with marker plus N ends at index N. A name without exactly one marker
        // keeps the index of the slot before it.
        List<MeshRenderer> original = new List<MeshRenderer>(mrs);
        int currentIndex = 0; //Should {nothing} go wrong = be similar to i in the for loop
        int length = mrs.Count;
        string[] separator = new string[] { mrToChangePic };
        for (int i = 0; i < length; i++)
        {
            string[] nameParts = original[i].gameObject.name.Split(separator, System.StringSplitOptions.None);
            if (nameParts == null || nameParts.Length != 2)
            {
                Debug.Log("SortMrsThroughName: Did not found name to know which picture nr in gallery we need");
            }
            else
            {
                // The text after the marker is parsed: pic_3 gives 3, and a suffix that is not a
                // number throws a FormatException.
                currentIndex = int.Parse(nameParts[1]);
            }
            // With slots ordered pic_2, pic_0, pic_1, the writes go to indices 2, 0 and 1, which
            // gives pic_0, pic_1, pic_2.
            if (currentIndex != i)
            {
                mrs[currentIndex] = original[i];
            }
        }
        Debug.Log("SortMrsThroughName done. We have " + mrs.Count + " MeshRenderer");
    }

    /// <summary>
    /// Shrinks both arrows to zero scale as press feedback and keeps vizPressedArrowAnimating set
    /// until the end of that frame; AllowSwipingFwd and AllowSwipingBack grow the arrows back from
    /// whatever scale they find.
    /// </summary>
    IEnumerator VizPressedArrow()
    {
        vizPressedArrowAnimating = true;
        nextGalleryArrow.localScale = Vector3.zero;
        prevGalleryArrow.localScale = Vector3.zero;

        yield return new WaitForEndOfFrame();

        vizPressedArrowAnimating = false;
    }


    /// <summary>
    /// Disables the forward arrow's button at once, then fades its alpha from the current value to
    /// 0 in about a quarter second; the scale is left unchanged.
    /// </summary>
    IEnumerator DenySwipingFwd()
    {
        nextGalleryArrow.GetComponent<InteractableElement>().Disable();

        float t = 0;
        // The object is activated first, since Open leaves it inactive; the fade then takes it to
        // transparent instead.
        nextGalleryArrow.gameObject.SetActive(true);
        Material m = nextGalleryArrow.GetComponentInChildren<MeshRenderer>().material;
        Color c = m.color;
        float start = c.a;
        while (t < 1)
        {
            t += Time.deltaTime * ArrowAnimSpeed;
            c.a = Mathf.Lerp(start, 0f, t);
            m.color = c;

            yield return null;
        }
    }

    /// <summary>
    /// Same as DenySwipingFwd for the back arrow.
    /// </summary>
    IEnumerator DenySwipingBack()
    {
        prevGalleryArrow.GetComponent<InteractableElement>().Disable();

        float t = 0;
        prevGalleryArrow.gameObject.SetActive(true);
        Material m = prevGalleryArrow.GetComponentInChildren<MeshRenderer>().material;
        Color c = m.color;
        float start = c.a;
        while (t < 1)
        {
            t += Time.deltaTime * ArrowAnimSpeed;
            c.a = Mathf.Lerp(start, 0f, t);
            m.color = c;

            yield return null;
        }
    }

    //this is done with lerping. Animation doesnt work here, if the object is set inactive
    IEnumerator AllowSwipingFwd()
    {
        swipeButtonRightIsAnimating = true;
        float t = 0;
        nextGalleryArrow.gameObject.SetActive(true);
        Material m = nextGalleryArrow.GetComponentInChildren<MeshRenderer>().material;
        Color c = m.color;
        float start = c.a;
        Vector3 startScale = nextGalleryArrow.localScale;
        // t may pass 1 on the last frame; Lerp clamps t, so the end values still come out exact.
        while (t < 1)
        {
            t += Time.deltaTime * ArrowAnimSpeed;
            c.a = Mathf.Lerp(start, 1f, t);
            nextGalleryArrow.localScale = Vector3.Lerp(startScale, arrowEndScale, t);
            m.color = c;

            yield return null;
        }

        nextGalleryArrow.GetComponent<InteractableElement>().AllowInteractionOnlyOnThisButton();
        
        swipeButtonRightIsAnimating = false;
    }

    /// <summary>
    /// Mirror of AllowSwipingFwd for the back arrow, tracked by swipeButtonLeftIsAnimating.
    /// </summary>
    IEnumerator AllowSwipingBack()
    {
        swipeButtonLeftIsAnimating = true;
        float t = 0;
        prevGalleryArrow.gameObject.SetActive(true);
        Material m = prevGalleryArrow.GetComponentInChildren<MeshRenderer>().material;
        Color c = m.color;
        float start = c.a;
        Vector3 startScale = prevGalleryArrow.localScale;
        while (t < 1)
        {
            t += Time.deltaTime * ArrowAnimSpeed;
            c.a = Mathf.Lerp(start, 1f, t);
            prevGalleryArrow.localScale = Vector3.Lerp(startScale, arrowEndScale, t);
            m.color = c;

            yield return null;
        }

        prevGalleryArrow.GetComponent<InteractableElement>().AllowInteractionOnlyOnThisButton();

        swipeButtonLeftIsAnimating = false;
    }


    /// <summary>
    /// The BigPic does ALL the pic loading work. The gallery only gets updated when swiping over a gallery page border while a big picture is shown
    /// </summary>
    /// <param name="cg"></param>
    void UpdateGalleryOnBigPic(ChangeGallery cg)
    {
        // Only the two swipe cases start a page step; firstInit is ignored here.
        switch (cg)
        {
            case ChangeGallery.swipedBack:
                {
                    StartCoroutine(UpdateGallery(cg));
                    break;
                }
            case ChangeGallery.swipedFwd:
                {
                    StartCoroutine(UpdateGallery(cg));
                    break;
                }
        }   
    }

    void SetPic(MeshRenderer bigPicMr, Texture2D useThisTexture)
    {
        // The big picture's material gets the same Texture2D object as the slot, so no image is
        // decoded again.
        bigPicMr.material.mainTexture = useThisTexture;
        useThisTexture = null;
    }

    /// <summary>
    /// Grows the enlarged picture out of the thumbnail animFrom while the overlay fades in to 0.251
    /// alpha. The end pose is whatever bigPic holds when the coroutine starts.
    /// </summary>
    IEnumerator MaximizePic(Transform animFrom)
    {
        Transform tr = bigPic.GetComponent<Transform>();
        Vector3 endPos = tr.localPosition;
        Vector3 endScale = tr.localScale;

        // animFrom is moved under bigPic's parent only to read its local pose in that space, then
        // put back; the parent setter keeps its world pose, so it does not visibly move.
        Transform animFromParentWas = animFrom.parent;
        animFrom.parent = tr.parent;
        Vector3 startPos = animFrom.localPosition;
        Vector3 startScale = animFrom.localScale;
        animFrom.parent = animFromParentWas;

        // Only x and y come from the thumbnail; the depth stays at the big picture's z.
        startPos.z = endPos.z;

        tr.position = startPos;
        tr.localScale = startScale;

        Material lightenerMat = bigPicLightener.material;
        Color startColor = lightenerMat.color;

        float alphaStart = 0f;
        float alphaEnd;
        {
            bigPicLightener.enabled = true;
            alphaEnd = 0.251f;
        }

        float t = 0;
        while(t < 1)
        {
            // t rises by three times delta time, so the grow takes about a third of a second, and
            // Lerp clamps any overshoot.
            t += Time.deltaTime*3;
            startColor.a = Mathf.Lerp(alphaStart, alphaEnd, t);
            lightenerMat.color = startColor;

            tr.localPosition = Vector3.Lerp(startPos, endPos, t);
            tr.localScale = Vector3.Lerp(startScale, endScale, t);

            yield return null;
        }
        
        InteractableElement.SetInteraction(false);
    }

    /// <summary>
    /// Reverses MaximizePic: t runs from 1 down to 0, so the picture goes from its current pose
    /// back to the thumbnail and the overlay from 0.251 to 0 alpha. Afterwards the overlay is
    /// disabled and the big picture destroyed.
    /// </summary>
    IEnumerator MinimizePic(Transform animTo)
    {
        Transform tr = bigPic.GetComponent<Transform>();
        Vector3 endPos = tr.localPosition;
        Vector3 endScale = tr.localScale;

        Transform animToParentWas = animTo.parent;
        animTo.parent = tr.parent;
        Vector3 startPos = animTo.localPosition;
        Vector3 startScale = animTo.localScale;
        animTo.parent = animToParentWas;

        tr.position = startPos;
        tr.localScale = startScale;

        Material lightenerMat = bigPicLightener.material;
        Color startColor = lightenerMat.color;

        float alphaEnd, alphaStart = 0f;
        alphaEnd = 0.251f;

        float t = 1;
        while (t > 0)
        {
            t -= Time.deltaTime * 3;
            startColor.a = Mathf.Lerp(alphaStart, alphaEnd, t);
            lightenerMat.color = startColor;

            tr.localPosition = Vector3.Lerp(startPos, endPos, t);
            tr.localScale = Vector3.Lerp(startScale, endScale, t);

            yield return null;
        }

        bigPicLightener.enabled = false;
        Destroy(bigPic);
        yield return null;
        
        InteractableElement.SetInteraction(false);
    }

    /// <summary>
    /// Moves to the next enlarged picture: the shown one plays picFwdClip while a new big picture
    /// showing useThis plays nextToCenterPicClip. Once both clips and the press frame finish, the
    /// old picture is destroyed and the new one becomes bigPic. setInteractable is false when a
    /// page step runs alongside, because UpdateGallery then makes the closing SetInteraction call.
    /// </summary>
    IEnumerator BigPicFwd(Texture2D useThis, bool setInteractable = true)
    {
        StartCoroutine(VizPressedArrow());
        Animation currentPicGoLeft = bigPic.GetComponent<Animation>();
        currentPicGoLeft.Play(picFwdClip.name);

        GameObject nextPic = Instantiate(bigPicPrefab);
        nextPic.GetComponent<Transform>().parent = galleryParent;
        nextPic.GetComponent<Transform>().localScale = bigPicPrefab.GetComponent<Transform>().localScale;
        nextPic.GetComponent<Transform>().localEulerAngles = bigPicPrefab.GetComponent<Transform>().localEulerAngles;

        SetPic(nextPic.GetComponent<MeshRenderer>(), useThis);

        Animation nextPicToCenter = nextPic.GetComponent<Animation>();
        nextPicToCenter.Play(nextToCenterPicClip.name);

        while (currentPicGoLeft.isPlaying || nextPicToCenter.isPlaying || vizPressedArrowAnimating)
        {
            yield return null;
        }

        StartCoroutine(AllowSwipingBack());

        // The forward arrow stays shrunk only on the very last picture: with 15 paths, a page
        // starting at 12 and slot 2, 2 plus 12 plus 1 reaches 15.
        if (lastGallery && currentPicNr + (int)currentGalleryFromTo.x + 1 >= allPicPaths.Count)
        { }
        else
        {
            StartCoroutine(AllowSwipingFwd());
        }

        // Destroying the object leaves its texture alone; that texture belongs to a gallery slot.
        Destroy(bigPic);
        yield return null;
        bigPic = nextPic;

        if (setInteractable)
        {
            InteractableElement.SetInteraction(false);
        }
    }


    /// <summary>
    /// Mirror of BigPicFwd for the previous picture.
    /// </summary>
    IEnumerator BigPicBack(Texture2D useThis, bool setInteractable = true)
    {
        StartCoroutine(VizPressedArrow());
        Animation currentPicGoRight = bigPic.GetComponent<Animation>();
        currentPicGoRight.Play(picBackClip.name);

        GameObject prevPic = Instantiate(bigPicPrefab);
        prevPic.GetComponent<Transform>().parent = galleryParent;
        prevPic.GetComponent<Transform>().localScale = bigPicPrefab.GetComponent<Transform>().localScale;
        prevPic.GetComponent<Transform>().localEulerAngles = bigPicPrefab.GetComponent<Transform>().localEulerAngles;

        SetPic(prevPic.GetComponent<MeshRenderer>(), useThis);

        Animation prevPicToCenter = prevPic.GetComponent<Animation>();
        prevPicToCenter.Play(prevToCenterPicClip.name);

        while (currentPicGoRight.isPlaying || prevPicToCenter.isPlaying || vizPressedArrowAnimating)
        {
            yield return null;
        }

        StartCoroutine(AllowSwipingFwd());

        // The back arrow stays shrunk on the very first picture: first page, with a slot equal to
        // the page start, which there is 0.
        if (firstGallery == true && currentPicNr == (int)currentGalleryFromTo.x)
        {

        }
        else
        {
            StartCoroutine(AllowSwipingBack());
        }

        Destroy(bigPic);
        yield return null;
        bigPic = prevPic;

        if (setInteractable)
        {
            InteractableElement.SetInteraction(false);
        }
    }

    /// <summary>
    /// Enlarges the tapped thumbnail: it finds the slot index from the name, sets both arrows for
    /// that position, spawns the big picture at the prefab pose with the slot's texture and starts
    /// the grow. A renderer not on the current page, or with a name that has no readable index,
    /// falls back to slot 0.
    /// </summary>
    public void MaximizePicture(MeshRenderer maxThis)
    {
        bigPicActive = true;

        //search for nr which we need to be.
        int useIndex = 0;
        string[] separator = new string[] { mrToChangePic };
        foreach(MeshRenderer mr in galleryPics)
        {
            if (mr == maxThis)
            {
                string[] nameParts = mr.gameObject.name.Split(separator, System.StringSplitOptions.None);
                if (nameParts == null || nameParts.Length != 2)
                {
                    Debug.Log("MaximizePicture: Did not found name to know which picture nr in gallery we need");
                }
                else
                {
                    useIndex = int.Parse(nameParts[1]);
                    Debug.Log("Found it. We are at Pic in this screen nr "+useIndex);
                }
            }
        }

        currentPicNr = useIndex;
        if (currentPicNr > 0)
        {
            StartCoroutine(AllowSwipingBack());
        }
        // On the last page, forward is denied when the slot holds the page's last picture: a page
        // of 12 to 15 and slot 2 give 2 plus 12 plus 1, which reaches 15.
        if (lastGallery && currentPicNr + (int)currentGalleryFromTo.x + 1 >= (int)currentGalleryFromTo.y)
        {
            StartCoroutine(DenySwipingFwd());
        }
        else if(currentPicNr < (int)currentGalleryFromTo.y-1)
        {
            StartCoroutine(AllowSwipingFwd());
        }

        //Create object and spawn on current 
        bigPic = Instantiate(bigPicPrefab);
        bigPic.GetComponent<Transform>().parent = galleryParent;
        bigPic.GetComponent<Transform>().localPosition = bigPicPrefab.GetComponent<Transform>().localPosition;
        bigPic.GetComponent<Transform>().localScale = bigPicPrefab.GetComponent<Transform>().localScale;
        bigPic.GetComponent<Transform>().localEulerAngles = bigPicPrefab.GetComponent<Transform>().localEulerAngles;
            
        SetPic(bigPic.GetComponent<MeshRenderer>(), galleryPics[currentPicNr].sharedMaterial.mainTexture as Texture2D);

        //animate Scale
        StartCoroutine(MaximizePic(galleryPics[currentPicNr].GetComponent<Transform>()));
    }

    /// <summary>
    /// Shrinks the big picture back into the slot it now shows, which after big picture swipes may
    /// differ from the tapped one. Arrows that grid view cannot use on the first or last page fade
    /// out.
    /// </summary>
    public void MinimizePicture()
    {
        bigPicActive = false;
        StartCoroutine(MinimizePic(galleryPics[currentPicNr].GetComponent<Transform>()));

        if (firstGallery == true)
        {
            StartCoroutine(DenySwipingBack());
        }
        if (lastGallery == true)
        {
            StartCoroutine(DenySwipingFwd());
        }
    }

    public bool IsBigPicOpen()
    {
        return bigPicActive;
    }

    /// <summary>
    /// In grid view a forward swipe starts a page step. With a picture enlarged, it steps one
    /// picture, and also starts a page step when the next picture lies on the next page.
    /// </summary>
    public void SwipedFwd()
    {
        InteractableElement.SetInteraction(true);
        if (bigPicActive)
        {
            bool updateGalleryNow = false;

            // With 15 paths, page 0 to 6, no hidden slots and slot 5: 0 plus 5 plus 1 gives 6,
            // which reaches the page end and is below 15, so slot 0 of the next page is shown.
            int trueGalleryPicNr = (int)currentGalleryFromTo.x + currentPicNr + 1 + currentGalleryNotFoundPics;

            if (trueGalleryPicNr >= (int)currentGalleryFromTo.y && trueGalleryPicNr < allPicPaths.Count)
            {
                Debug.Log("SwipePicFwd, updateGallery! (" + ((int)currentGalleryFromTo.x + currentPicNr + 1 + currentGalleryNotFoundPics) + " >= " + currentGalleryFromTo.y + ")");
                Debug.Log("currentGalleryFromTo " + (int)currentGalleryFromTo.x);
                Debug.Log("currentPicNr " + currentPicNr);
                Debug.Log("currentGalleryNotFoundPics " + currentGalleryNotFoundPics);
                currentPicNr = 0;
                updateGalleryNow = true;
            }
            else
            {
                currentPicNr++;
            }

            if (updateGalleryNow == true)
            {
                UpdateGalleryOnBigPic(ChangeGallery.swipedFwd);
                // The texture is read from galleryNextPics before the page step just started swaps
                // the lists; that step swaps them only after its move clips have played.
                StartCoroutine(BigPicFwd(galleryNextPics[currentPicNr].sharedMaterial.mainTexture as Texture2D, false));
            }
            else
            {
                StartCoroutine(BigPicFwd(galleryPics[currentPicNr].sharedMaterial.mainTexture as Texture2D));
            }
        }
        else
        {
            StartCoroutine(UpdateGallery(ChangeGallery.swipedFwd));
        }
    }

    /// <summary>
    /// Mirror of SwipedFwd for backward swipes.
    /// </summary>
    public void SwipedBack()
    {
        InteractableElement.SetInteraction(true);
        if (bigPicActive)
        {
            bool updateGalleryNow = false;

            // The test reduces to a slot index of 0 or less: the first slot steps to the last slot
            // of the previous page, normally slot 5.
            if ((int)currentGalleryFromTo.x + currentPicNr <= (int)currentGalleryFromTo.x)
            {
                Debug.Log("SwipePicBack, updateGallery! (" + ((int)currentGalleryFromTo.x + currentPicNr) + " == " + currentGalleryFromTo.y + ")");
                currentPicNr = galleryPrevPics.Count - 1;
                updateGalleryNow = true;
            }
            else
            {
                currentPicNr--;
            }

            if (updateGalleryNow == true)
            {
                UpdateGalleryOnBigPic(ChangeGallery.swipedBack);
                // As in SwipedFwd, galleryPrevPics is read before the page step turns it into the
                // current page.
                StartCoroutine(BigPicBack(galleryPrevPics[currentPicNr].sharedMaterial.mainTexture as Texture2D, false));
            }
            else
            {
                StartCoroutine(BigPicBack(galleryPics[currentPicNr].sharedMaterial.mainTexture as Texture2D));
            }
        }
        else
        {
            StartCoroutine(UpdateGallery(ChangeGallery.swipedBack));
        }
    }
}
