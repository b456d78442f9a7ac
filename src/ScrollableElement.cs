/*
 * Scrolls a root transform vertically from the first touch, turning finger movement into world
 * units through dpi and scrollSpeed. In spring mode, pulling below minY slows the motion and, if
 * held far enough for timeToRefresh seconds, arms a hub refresh. On release it eases out and culls
 * off-screen children. If a refresh is armed, it also snaps back to the start, disables input and
 * runs OnlineHub.Refresh. wasScrolling, doRefreshWhenReleased and allowInput carry this state
 * between frames and coroutines.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ScrollableElement : MonoBehaviour
{

    public Transform scrollableRootElement;
    public float minY, maxY, easeOutTime = 0.25f, scrollSpeed;

    public bool springLike;
    /// <summary>
    /// Speed factor from 1 down to 0, based on how far the content has been pulled past minY.
    /// </summary>
    float speedDecreaser = 0;
    const int ScreenDivisorForScroll = 15;

    public float springDistance = 1;
    public float timeToRefresh = 1;
    float refreshTimer;

    public bool refreshHub;

    bool allowInput;
    float scrollingDelta, scrollingTimeDelta;
    float rawScreenDistMoved;
    bool wasScrolling;

    /// <summary>
    /// Raw pixel distance a touch must cover before scrolling begins; Start replaces the default of
    /// 1.
    /// </summary>
    int minScrollMove = 1;

    /// <summary>
    /// Set once an overscroll pull has lasted long enough; it is acted on when the finger lifts.
    /// </summary>
    bool doRefreshWhenReleased;

    Vector3 startPos = Vector3.zero;

    float pressedTime, pressedDist;

    public GameObject hubRefreshIcon;
    public GameObject hubDragDownIcon;

    public bool removeOutOfScreenCoops, removeOutOfScreenFriends;

    public Transform removeGlobalOOS;
    public Transform removeHubOOS;

    void Start()
    {
        allowInput = true;
        startPos = scrollableRootElement.position;
        // Integer division of the screen height: 1920 / 15 = 128 pixels of dead zone.
        minScrollMove = Mathf.FloorToInt(Screen.height/ScreenDivisorForScroll);
    }

    void Update()
    {
        if (!allowInput || OnlineData.popupsIncoming)
            return;

        if (Input.touchCount == 0)
        {     
            rawScreenDistMoved = 0;

            // Snaps back to startPos and leaves allowInput false; only Start or EnableScroll set
            // it true again.
            if (doRefreshWhenReleased)
            {
                scrollableRootElement.position = startPos;

                doRefreshWhenReleased = false;

                if (wasScrolling)
                    StartCoroutine(EaseOut());

                RevertIcons();

                wasScrolling = false;
                allowInput = false;

                pressedDist = 0;

                StartCoroutine(FindObjectOfType<OnlineHub>().Refresh(this));                
            }
            else
            {
                pressedTime = 0;

                if (wasScrolling)
                    StartCoroutine(EaseOut());

                wasScrolling = false;
                refreshTimer = 0;
                speedDecreaser = 0;
                pressedDist = 0;
            }

            return;
        }
        else
        if (Input.touchCount > 0)
        {
            // The first frame of a touch is skipped, so its delta never moves the content.
            if (Input.touches[0].phase == TouchPhase.Began)
                return;

            scrollingDelta = Input.touches[0].deltaPosition.y;
            scrollingTimeDelta = Input.touches[0].deltaTime;

            // Guards the division below by treating a missing or zero sample time as 1.
            if (float.IsNaN(scrollingTimeDelta) || float.IsInfinity(scrollingTimeDelta) || scrollingTimeDelta == 0)
                scrollingTimeDelta = 1;

            rawScreenDistMoved += Mathf.Abs(Input.touches[0].deltaPosition.y);

            pressedTime += Time.deltaTime;

            // Rescales the touch sample to this frame: 30 px over 0.02 s with a 0.016 s frame
            // gives 24.
            scrollingDelta = scrollingDelta * (Time.deltaTime / scrollingTimeDelta);

            pressedDist += Mathf.Abs(scrollingDelta);

            
            // Pixels become inches, with dpi clamped to 1..1000 in case it is reported as 0. For
            // example, 24 / 400 = 0.06, and scrollSpeed 10 turns that into 0.6 units.
            scrollingDelta /= Mathf.Clamp(Screen.dpi, 1, 1000);
            scrollingDelta *= scrollSpeed;

            // Until the dead zone is passed nothing moves; once wasScrolling is set, every later
            // delta applies.
            if (!wasScrolling && rawScreenDistMoved < minScrollMove)
                return;

            InteractableElement.SetInteraction(true);
            InteractableElement.WeScrolled();
        }

        if (float.IsNaN(scrollingDelta) || float.IsInfinity(scrollingDelta))
            return;

        wasScrolling = true;

        if (!springLike)
        {
            Vector3 newPos = scrollableRootElement.position + (Vector3.up * scrollingDelta);
            newPos.y = Mathf.Clamp(newPos.y , minY, maxY);

            scrollableRootElement.position = newPos;
        }else
        {
            Vector3 newPos = scrollableRootElement.position + (Vector3.up * scrollingDelta);

            float t = 0;

            if(newPos.y < minY)
            {
                if (scrollingDelta < 0)
                {
                    // With minY 0 and springDistance 1, t equals the depth below 0, so at 0.3
                    // below the speed factor is 0.7. Lerp clamps t, so the factor stays between 0
                    // and 1.
                    t = newPos.y / (minY - springDistance);

                    speedDecreaser = Mathf.Lerp(1, 0, t);

                    newPos = scrollableRootElement.position + (Vector3.up * scrollingDelta * speedDecreaser);
                }
                else
                {
                    t = 0;
                    newPos = scrollableRootElement.position + (Vector3.up * scrollingDelta);
                }
            }

            // Limits overscroll to springDistance below minY; scrolling back up is never slowed.
            newPos.y = Mathf.Clamp(newPos.y, minY-springDistance, maxY);

            scrollableRootElement.position = newPos;

            if (t > 0.5f)
            {
                // Accumulates while t stays above 0.5 and is not reduced when t drops again.
                refreshTimer = refreshTimer + Time.deltaTime;

                if(refreshTimer > timeToRefresh && !doRefreshWhenReleased)
                {
                    StartCoroutine(ChangeIcons());
                    doRefreshWhenReleased = true;
                }
            }
        }
    }

    public void SetMax(float f)
    {
        maxY = f;
    }

    IEnumerator EaseOut()
    {
        wasScrolling = false;
        InteractableElement.SetInteraction(false);

        // Culling waits until three frames have ended.
        yield return new WaitForEndOfFrame();

        yield return new WaitForEndOfFrame();

        yield return new WaitForEndOfFrame();

        RemoveOutOfScreenStuff();
    }

    public void RemoveOutOfScreenStuff()
    {
        // Coop culling takes precedence over friend culling, so only one list is processed.
        if (removeOutOfScreenCoops)
        {
            Interact_Online_Coop[] coops = GetComponentsInChildren<Interact_Online_Coop>();

            foreach(Interact_Online_Coop c in coops)
            {
                c.RemoveOutOfSceen();
            }
        }else
        if (removeOutOfScreenFriends)
        {
            Interact_Online_Friend[] friends = GetComponentsInChildren<Interact_Online_Friend>();

            foreach (Interact_Online_Friend c in friends)
            {
                c.RemoveOutOfSceen();
            }
        }

        if(removeGlobalOOS != null)
        {
            // World-space y limits: 3.3 and -2.4 here, 4.5 and -2.4 for the hub element.
            if(removeGlobalOOS.position.y > 3.3f || removeGlobalOOS.position.y < -2.4f)
            {
                removeGlobalOOS.GetComponent<InteractableElement>().Disable();
            }
        }

        if (removeHubOOS != null)
        {
            if (removeHubOOS.position.y > 4.5f || removeHubOOS.position.y < -2.4f)
            {
                removeHubOOS.GetComponent<InteractableElement>().Disable();
            }
        }
    }

    IEnumerator LerpToBeginning()
    {
        float t = 0;
        
        while(t < 1f)
        {
            t += Time.deltaTime * 3;
            // Each frame lerps from the current position, so the motion slows as it nears startPos
            // and lands exactly at t >= 1, after about a third of a second.
            scrollableRootElement.position = Vector3.Lerp(scrollableRootElement.position, startPos, t);

            yield return null;
        }
    }

    public void DisableScroll()
    {
        allowInput = false;
    }

    public void EnableScroll()
    {
        allowInput = true;
    }

    public void ResetToStart()
    {
        RevertIcons();

        // startPos remains Vector3.zero until Start has run, and in that case the position is left
        // alone.
        if (startPos != Vector3.zero)
        {
            scrollableRootElement.position = startPos;
        }
    }

    IEnumerator ChangeIcons()
    {
        if (hubRefreshIcon == null || hubDragDownIcon == null)
            yield break;

        hubRefreshIcon.SetActive(true);

        float t = 0;

        Transform refreshIconTr = hubRefreshIcon.GetComponent<Transform>();
        Transform dragDownIconTr = hubDragDownIcon.GetComponent<Transform>();

        Vector3 endScale = new Vector3(28.5f, 26.41f, 1);
        Vector3 start = dragDownIconTr.localScale;

        // At 8 per second the swap takes about 0.125 s and stops early if RevertIcons deactivates
        // the refresh icon.
        while(t < 1 && hubRefreshIcon.activeInHierarchy)
        {
            t += Time.deltaTime * 8;

            refreshIconTr.localScale = Vector3.Lerp(Vector3.zero, endScale, t);
            dragDownIconTr.localScale = Vector3.Lerp(start, Vector3.zero, t);

            yield return null;
        }

        // Once RevertIcons has hidden the refresh icon, the drag icon it showed again stays.
        if (hubRefreshIcon.activeSelf)
            hubDragDownIcon.SetActive(false);
    }

    void RevertIcons()
    {
        if (hubRefreshIcon == null || hubDragDownIcon == null)
            return;

        // Restores both icons to full scale, since ChangeIcons shrinks the drag icon to zero and
        // always grows the refresh icon from zero.
        hubRefreshIcon.GetComponent<Transform>().localScale = new Vector3(28.5f, 26.41f, 1);
        hubDragDownIcon.GetComponent<Transform>().localScale = new Vector3(25.8f, 29, 1);

        hubRefreshIcon.SetActive(false);
        hubDragDownIcon.SetActive(true);
    }
}
