using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Main script handling the Music and Volume
/// </summary>
public class MusicObserver : MonoBehaviour
{

    [SerializeField]
    public List<PlayMusicClass> musicPlaylistTeam1, musicPlaylistTeam2;
    public Texture2D[] soundOffOn, musicOffOn;

    private bool isMute;

    [System.Serializable]
    /// <summary>
    /// Music settings for a track saved in the editor
    /// </summary>
    public class PlayMusicClass
    {
        public AudioClip clip;
        [Tooltip("Only use for choosing Triple")]
        public AudioClip wrongClip;
        [Tooltip("Set to yes and it will play the next index!")]
        public bool playNextAfterwards = false;
        public bool loop = true;
        public float speed = 1f;
        public float fadeInTime = 0f, fadeInToVolume = 1, fadeInFromVolume = 0;
        public float fadeOutTime = .5f, fadeOutToVolume = 0;

    }

    private List<AudioSource> currentMusicList = new List<AudioSource>();
    private List<int> currentMusicReference = new List<int>();
    private void Awake()
    {
        // Keeps the newest observer and destroys every other, including the one carried over from
        // an earlier scene by DontDestroyOnLoad, together with its tracks.
        if (FindObjectsOfType<MusicObserver>().Length > 1)
        {
            foreach (MusicObserver a in FindObjectsOfType<MusicObserver>())
            {
                if (a != this)
                {
                    foreach (AudioSource track in a.currentMusicList) { Destroy(track.gameObject); }
                    Destroy(a.gameObject);
                }
            }
        }

    }
    private void Start()
    {
        DontDestroyOnLoad(gameObject);
        // The stored value 1 means muted. Any other value, including an unset key, leaves isMute
        // as it was.
        if (PPS.GetIntWithoutPrefix(PPS.MusicIsMute) == 1)
        {
            isMute = true;
        }
        // Subscribed here and never removed, so a destroyed duplicate can still receive this
        // callback. The null checks below guard StartCoroutine on such an instance.
        SceneManager.sceneLoaded += OnLevelFinishedLoading;
    }

    void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode)
    {
        if (isMute)
        {
            AudioListener.volume = 0;
        }
        else
        {
            AudioListener.volume = 1;
        }

        // Scene with build index 0 fades out and removes the current track, if there is one.
        if (scene.buildIndex == 0)
        {
            if (this != null && gameObject != null && currentMusicList.Count > 0)
            {
                StartCoroutine(StopMyMusic());
            }
        }


    }
    /// <summary>
    /// Switches globally the sound options
    /// </summary>
    /// <param name="isMusic">isMusic or IsSound</param>
    public Texture2D ChangeAudio(bool isMusic)
    {
        // Music and sound share one mute flag and the global listener volume, so toggling either
        // one toggles both.
        if (isMute)
        {
            isMute = false;
            AudioListener.volume = 1;
            PPS.SaveValueWithoutPrefix(PPS.MusicIsMute, 0);
        }
        else
        {
            isMute = true;
            AudioListener.volume = 0;
            PPS.SaveValueWithoutPrefix(PPS.MusicIsMute, 1);
        }
        if (isMusic)
        {
            if (isMute)
            {
                // Index 0 is the off texture and index 1 the on texture, for both arrays.
                return musicOffOn[0];
            }
            else
            {
                return musicOffOn[1];
            }
        }
        else
        {
            if (isMute)
            {
                return soundOffOn[0];
            }
            else
            {
                return soundOffOn[1];
            }
        }
    }
    /// <summary>
    /// Loads the saved mute setting and returns the matching texture
    /// </summary>
    /// <param name="isMusic">IsMusic or IsSound</param>
    public Texture2D GetAudioTextures(bool isMusic)
    {

        // Can only switch mute on. A stored 0 does not clear a mute already set.
        if (PPS.GetIntWithoutPrefix(PPS.MusicIsMute) == 1)
        {
            isMute = true;
        }
        if (isMusic)
        {
            if (isMute)
            {
                return musicOffOn[0];
            }
            else
            {
                return musicOffOn[1];
            }
        }
        else
        {
            if (isMute)
            {
                return soundOffOn[0];
            }
            else
            {
                return soundOffOn[1];
            }
        }
    }
    /// <summary>
    /// May needed for disable in game audio or similar
    /// </summary>
    public bool IsMute()
    {
        return isMute;
    }

    /// <summary>
    /// Plays music track from playlist
    /// </summary>
    /// <param name="musicListNr">Index of track to play</param>
    public void PlayMusicNr(int musicListNr)
    {
        if (currentMusicList == null || currentMusicList.Count < 1)
        {
            currentMusicList = new List<AudioSource>();
            currentMusicReference = new List<int>();
            SetMyMusic(musicListNr);
        }
        else
        {
            // The old track fades out in its coroutine while the new one is created at once.
            // During the fade both are in the lists, and the new one is last.
            StartCoroutine(StopMyMusic());
            SetMyMusic(musicListNr);
        }
    }
    /// <summary>
    /// Plays Wrong/Right music track
    /// </summary>
    /// <param name="wrongRightMusicListNr">Index of track to play</param>
    public void PlayMusicWrongRightNr(int wrongRightMusicListNr)
    {
        // Throws if no Game object is in the scene.
        bool playCorrect = FindObjectOfType<Game>().DoWePlayCorrectSound();

        if (currentMusicList == null || currentMusicList.Count < 1)
        {
            currentMusicList = new List<AudioSource>();
            currentMusicReference = new List<int>();
            if (playCorrect)
            {
                SetMyMusic(wrongRightMusicListNr, GetReferenceByRound(wrongRightMusicListNr).clip);
                Debug.Log("PlayRightClip");
            }
            else
            {
                SetMyMusic(wrongRightMusicListNr, GetReferenceByRound(wrongRightMusicListNr).wrongClip);
                Debug.Log("PlayWrongClip");
            }
        }
        else
        {
            // In online mode, a repeat request for the clip already playing last is ignored, so
            // the same answer track does not restart.
            if (FindObjectOfType<OnlineModi>())
            {
                AudioClip lastPlayedClip = currentMusicList[currentMusicList.Count - 1].clip;

                if (playCorrect)
                {
                    if (lastPlayedClip == GetReferenceByRound(wrongRightMusicListNr).clip)
                    {
                        return;
                    }
                }
                else
                {
                    if (lastPlayedClip == GetReferenceByRound(wrongRightMusicListNr).wrongClip)
                    {
                        return;
                    }
                }
            }
            StartCoroutine(StopMyMusic());
            if (playCorrect)
            {
                SetMyMusic(wrongRightMusicListNr, GetReferenceByRound(wrongRightMusicListNr).clip);
                Debug.Log("PlayRightClip");
            }
            else
            {
                SetMyMusic(wrongRightMusicListNr, GetReferenceByRound(wrongRightMusicListNr).wrongClip);
                Debug.Log("PlayWrongClip");
            }
        }

    }
    /// <summary>
    /// Picks from referance by round
    /// </summary>
    /// <param name="nr">Index from referece</param>
    PlayMusicClass GetReferenceByRound(int nr)
    {
        bool team1Picked = true;

        // Even rounds, including 0, use team 1's list. Odd rounds use team 2's list. Indexes must
        // be valid for both lists.
        if (Game.recentRound % 2 != 0)
        {
            team1Picked = false;
        }

        if (team1Picked)
        {
            return musicPlaylistTeam1[nr];
        }
        else
        {
            return musicPlaylistTeam2[nr];
        }
    }
    /// <summary>
    /// Sets all the music up
    /// </summary>
    /// <param name="musicListNr">Index of track to play</param>
    /// <param name="wrongRightOverwrite">wrong clip last index</param>
    void SetMyMusic(int musicListNr, AudioClip wrongRightOverwrite = null)
    {
        GameObject music = new GameObject("MusikNr" + musicListNr);
        // Each track gets its own persistent object, so music keeps playing across scene loads
        // until StopMyMusic destroys it.
        DontDestroyOnLoad(music);
        AudioSource myNewSong = music.AddComponent<AudioSource>();
        var fillWithMusicClass = GetReferenceByRound(musicListNr);
        myNewSong.loop = fillWithMusicClass.loop;
        if (wrongRightOverwrite == null)
        {
            myNewSong.clip = fillWithMusicClass.clip;
        }
        else
        {
            myNewSong.clip = wrongRightOverwrite;
        }
        myNewSong.pitch = fillWithMusicClass.speed;
        myNewSong.volume = fillWithMusicClass.fadeInFromVolume;
        // The two lists stay parallel. Position k of the reference list is the playlist index of
        // the source at position k.
        currentMusicReference.Add(musicListNr);
        currentMusicList.Add(myNewSong);
        // PlayMyMusic takes the last list entry, so the source must be added before this call.
        StartCoroutine(PlayMyMusic(fillWithMusicClass));

    }
    /// <summary>
    /// Plays music track
    /// </summary>
    /// <param name="referenceMusicClass">music track</param>
    IEnumerator PlayMyMusic(PlayMusicClass referenceMusicClass)
    {
        AudioSource myNewTrack = currentMusicList[currentMusicList.Count - 1];
        yield return StartCoroutine(FadeInMusic(myNewTrack, referenceMusicClass));
        if (referenceMusicClass.playNextAfterwards)
        {
            // Chains to the next playlist index, for example 3 to 4. The round is read again at
            // this point, and the index must exist.
            StartCoroutine(PlayAfterwards(myNewTrack, GetReferenceByRound(currentMusicReference[currentMusicReference.Count - 1] + 1)));
        }
    }
    IEnumerator FadeInMusic(AudioSource a, PlayMusicClass referenceMusicClass)
    {
        if (referenceMusicClass.fadeInTime == 0)
        {
            a.volume = referenceMusicClass.fadeInToVolume;
            a.Play();
        }
        else
        {
            a.Play();
            float t = 0;
            float speed = referenceMusicClass.fadeInTime;
            // The fade stops early once a newer source becomes the last in the list. For example,
            // fadeInTime 2 reaches full volume after about 2 seconds.
            while (t < 1 && a == currentMusicList[currentMusicList.Count - 1])
            {
                t += Time.deltaTime / speed;
                a.volume = Mathf.Lerp(referenceMusicClass.fadeInFromVolume, referenceMusicClass.fadeInToVolume, t);
                yield return null;
            }
        }

    }
    IEnumerator FadeOutMusic(AudioSource a, PlayMusicClass referenceMusicClass)
    {
        // Zero time mutes the track at once, ignoring fadeOutToVolume.
        if (referenceMusicClass.fadeOutTime == 0)
        {
            a.volume = 0;
        }
        else
        {
            float t = 0;
            float speed = referenceMusicClass.fadeOutTime;
            float startVolWas = a.volume;
            while (t < 1)
            {
                t += Time.deltaTime / speed;
                a.volume = Mathf.Lerp(startVolWas, referenceMusicClass.fadeOutToVolume, t);
                yield return null;
            }
        }

    }
    /// <summary>
    /// The chained clip reuses the same source once playback ends. A looping previous track never
    /// ends, so the chain never fires, and neither does a track that was stopped or followed by a
    /// newer one.
    /// </summary>
    IEnumerator PlayAfterwards(AudioSource previousA, PlayMusicClass childConnectedClass)
    {
        while (previousA.isPlaying)
        {
            yield return null;
        }
        if (currentMusicList.Count == 0 || previousA != currentMusicList[currentMusicList.Count - 1])
        {
            yield break;
        }
       
        previousA.loop = childConnectedClass.loop;
        previousA.clip = childConnectedClass.clip;
        previousA.pitch = childConnectedClass.speed;
        previousA.volume = childConnectedClass.fadeInFromVolume;
        // The source now plays the next playlist index, so a further chain goes on from there.
        currentMusicReference[currentMusicReference.Count - 1]++;
        StartCoroutine(PlayMyMusic(childConnectedClass));
    }
    IEnumerator StopMyMusic()
    {
        // Captured before the fade, so tracks added during the fade are not touched. The entry is
        // removed by value, which takes the first equal playlist index.
        AudioSource lastPlayedTrack = currentMusicList[currentMusicList.Count - 1];
        int listNr = currentMusicReference[currentMusicReference.Count - 1];
        var reference = GetReferenceByRound(listNr);
        yield return StartCoroutine(FadeOutMusic(lastPlayedTrack, reference));
        lastPlayedTrack.Stop();
        // The object is destroyed half a second after the source has already stopped.
        Destroy(lastPlayedTrack.gameObject, .5f);
        currentMusicList.Remove(lastPlayedTrack);
        currentMusicReference.Remove(listNr);
    }
    /// <summary>
    /// Set Audio Filter in Pause Menu
    /// </summary>
    public void SetPauseFilter(AudioSource a)
    {
        AudioLowPassFilter lowFilter = a.gameObject.GetComponent<AudioLowPassFilter>();

        if (lowFilter)
        {
            lowFilter.cutoffFrequency = 1000;
        }
        else
        {
            lowFilter = a.gameObject.AddComponent<AudioLowPassFilter>();
            lowFilter.cutoffFrequency = 1000;
        }
    }
    /// <summary>
    /// Removes Filter When leaving Pause Menu
    /// </summary>
    public void RemovePauseFilter(AudioSource a)
    {
        if (a.GetComponent<AudioLowPassFilter>())
        {
            Destroy(a.GetComponent<AudioLowPassFilter>());
        }
    }
    AudioSource[] beforeLevelUpAudios;
    float[] audioVolBefore;

    /// <summary>
    /// Fades Out all music before a level up menu start
    /// </summary>
    public IEnumerator FadeOutMusicForLevelUp()
    {

        // Covers every AudioSource, not only music, and stores their volumes so
        // FadeInMusicForLevelUp can restore them.
        beforeLevelUpAudios = FindObjectsOfType<AudioSource>();

        audioVolBefore = new float[beforeLevelUpAudios.Length];
        int i = 0;
        foreach (AudioSource a in beforeLevelUpAudios)
        {
            if (a != null)
            {
                audioVolBefore[i] = a.volume;
            }
            i++;
        }

        float t = 1;
        while (t > 0)
        {
            // A factor of 4 means the fade lasts about 0.25 seconds.
            t -= Time.deltaTime * 4;

            i = 0;
            foreach (AudioSource a in beforeLevelUpAudios)
            {
                if (a != null)
                {
                    // A negative t clamps to 0 in Lerp, ending at silence.
                    a.volume = Mathf.Lerp(0, audioVolBefore[i], t);
                }
                i++;
            }
            yield return null;
        }
    }
    /// <summary>
    /// Fades All Music after pause menu do resume. Only overwrites LevelUp fade out as it operates on the old list
    /// </summary>
    public IEnumerator FadeInMusicForLevelUp()
    {
        float t = 0;

        int i = 0;
        while (t < 1)
        {
            t += Time.deltaTime * 4;

            i = 0;
            // Uses the arrays saved by FadeOutMusicForLevelUp. This throws if that method has not
            // run first.
            foreach (AudioSource a in beforeLevelUpAudios)
            {
                if (a != null)
                {
                    a.volume = Mathf.Lerp(0, audioVolBefore[i], t);
                }
                i++;
            }
            yield return null;
        }
        // Emptied so a second fade-in without a new fade-out changes nothing.
        beforeLevelUpAudios = new AudioSource[0];
        audioVolBefore = new float[0];
    }

}
