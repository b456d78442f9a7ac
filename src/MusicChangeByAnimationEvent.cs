using UnityEngine;

/// <summary>
/// Script called by animation events to let the MusicObserver play or switch music
/// </summary>
public class MusicChangeByAnimationEvent : MonoBehaviour
{

    /// <summary>
    /// When set, the first animation event call of either method is swallowed and the flag clears,
    /// so only later calls change music. It is shared by both methods.
    /// </summary>
    public bool dontPlayTheFirstTime;
    /// <summary>
    /// Plays Music track from playlist
    /// </summary>
    /// <param name="i">Index of track to play</param>
    public void ChangeToMusicNr(int i)
    {
        if (dontPlayTheFirstTime)
        {
            dontPlayTheFirstTime = false;
            return;
        }

        // Throws if no MusicObserver exists in the scene, since the lookup result is used without
        // a check.
        FindObjectOfType<MusicObserver>().PlayMusicNr(i);
    }
    /// <summary>
    /// Plays a Wrong/Right music track
    /// </summary>
    /// <param name="i">Index of track to play</param>
    public void ChangeToWrongRightMusicNr(int i)
    {

        if (dontPlayTheFirstTime)
        {
            dontPlayTheFirstTime = false;
            return;
        }
        FindObjectOfType<MusicObserver>().PlayMusicWrongRightNr(i);
    }
}
