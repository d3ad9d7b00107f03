/*
 * Keeps one persistent audio object that the rest of the game reaches through static methods. Each
 * method does nothing when there is no instance or the clip it needs is unassigned. One-shot
 * sounds (clicks, mask moves, gold, and the finish stings) all go through the non-looping UI
 * source, so they can overlap. The dice-roll and scoring loops share one looping source, so
 * starting one replaces the other. Background music has its own looping source and starts once the
 * instance's Start runs.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance { get; private set; }

    [Header("Sources")]
    [SerializeField] private AudioSource uiSource;
    [SerializeField] private AudioSource loopSource;
    [SerializeField] private AudioSource bgmSource;

    [Header("Volume")]
    [Range(0f, 1f)]
    [SerializeField] private float uiVolume = 1f;
    [Range(0f, 1f)]
    [SerializeField] private float loopVolume = 1f;
    /// <summary>
    /// Unlike the two volumes above, this one has no slider range in the Inspector; it is applied
    /// in Awake and again every time PlayBGM starts the clip.
    /// </summary>
    [SerializeField] private float bgmVolume = 0.5f;

    [Header("Audio Clips")]
    [SerializeField] private AudioClip uiClick;
    [SerializeField] private AudioClip diceRollLoop;
    [SerializeField] private AudioClip diceRollFinish;
    [SerializeField] private AudioClip maskMove;
    [SerializeField] private AudioClip goldAdd;
    [SerializeField] private AudioClip scoringLoop;
    [SerializeField] private AudioClip scoringFinish;
    [SerializeField] private AudioClip bgmClip;

    private void Awake()
    {
        // Any later copy destroys its whole GameObject and returns before touching Instance, so
        // the first copy survives scene loads and keeps its sources.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        // A source left empty in the Inspector is created on this object; each source, assigned or
        // created, is then forced to 2D (spatialBlend 0) and to not play on awake.
        if (uiSource == null)
        {
            uiSource = gameObject.AddComponent<AudioSource>();
        }
        uiSource.playOnAwake = false;
        uiSource.loop = false;
        uiSource.spatialBlend = 0f;

        if (loopSource == null)
        {
            loopSource = gameObject.AddComponent<AudioSource>();
        }
        loopSource.playOnAwake = false;
        // Looping stays on, so a loop clip repeats until one of the Stop methods is called.
        loopSource.loop = true;
        loopSource.spatialBlend = 0f;

        if (bgmSource == null)
        {
            bgmSource = gameObject.AddComponent<AudioSource>();
        }
        bgmSource.playOnAwake = false;
        bgmSource.loop = true;
        bgmSource.spatialBlend = 0f;
        bgmSource.volume = bgmVolume;
    }

    private void Start()
    {
        // Music starts in Start rather than Awake, and by then Awake has already set Instance,
        // which PlayBGM reads.
        PlayBGM();
    }

    public static void PlayBGM()
    {
        if (Instance == null || Instance.bgmClip == null)
        {
            return;
        }
        var src = Instance.bgmSource;
        // Calling this again while the same clip is playing does nothing, so the music does not
        // restart from the beginning.
        if (src.isPlaying && src.clip == Instance.bgmClip)
        {
            return;
        }
        src.clip = Instance.bgmClip;
        src.volume = Instance.bgmVolume;
        src.Play();
    }

    public static void PlayClick()
    {
        if (Instance == null || Instance.uiClick == null)
        {
            return;
        }
        // PlayOneShot layers overlapping clicks instead of cutting the previous one off, and
        // uiVolume scales each of them.
        Instance.uiSource.PlayOneShot(Instance.uiClick, Instance.uiVolume);
    }

    public static void PlayMaskMove()
    {
        if (Instance == null || Instance.maskMove == null)
        {
            return;
        }
        Instance.uiSource.PlayOneShot(Instance.maskMove, Instance.uiVolume);
    }

    public static void PlayGoldAdd()
    {
        if (Instance == null || Instance.goldAdd == null)
        {
            return;
        }
        Instance.uiSource.PlayOneShot(Instance.goldAdd, Instance.uiVolume);
    }

    public static void StartDiceRollLoop()
    {
        if (Instance == null || Instance.diceRollLoop == null)
        {
            return;
        }
        // The dice-roll and scoring loops share loopSource, so starting the roll while scoring is
        // looping swaps the clip and restarts from the beginning.
        var src = Instance.loopSource;
        if (src.isPlaying && src.clip == Instance.diceRollLoop)
        {
            return;
        }
        src.clip = Instance.diceRollLoop;
        src.volume = Instance.loopVolume;
        src.Play();
    }

    public static void StopDiceRollLoop(bool playFinish = true)
    {
        if (Instance == null)
        {
            return;
        }
        var src = Instance.loopSource;
        // Stops whatever loopSource is playing, even the scoring loop, and clears its clip so a
        // later Start call does not mistake a stale clip for a playing one.
        if (src.isPlaying)
        {
            src.Stop();
        }
        src.clip = null;

        // The finish sting plays even when no loop was running.
        if (playFinish && Instance.diceRollFinish != null)
        {
            Instance.uiSource.PlayOneShot(Instance.diceRollFinish, Instance.uiVolume);
        }
    }

    public static void StartScoringLoop()
    {
        if (Instance == null || Instance.scoringLoop == null)
        {
            return;
        }
        var src = Instance.loopSource;
        if (src.isPlaying && src.clip == Instance.scoringLoop)
        {
            return;
        }
        src.clip = Instance.scoringLoop;
        src.volume = Instance.loopVolume;
        src.Play();
    }

    public static void StopScoringLoop(bool playFinish = true)
    {
        if (Instance == null)
        {
            return;
        }
        var src = Instance.loopSource;
        // Unlike the dice stop, this stops and clears the source only when it holds the scoring
        // clip, so a running dice loop keeps going; the finish sting still plays either way.
        if (src.isPlaying && src.clip == Instance.scoringLoop)
        {
            src.Stop();
        }
        if (src.clip == Instance.scoringLoop)
        {
            src.clip = null;
        }

        if (playFinish && Instance.scoringFinish != null)
        {
            Instance.uiSource.PlayOneShot(Instance.scoringFinish, Instance.uiVolume);
        }
    }
}
