/*
 * Plays spoken prompts, letter and word clips, and short effects through Unity audio sources, and
 * maps a 0 to 1 value onto mixer volumes. Callers push clips into three lists (success,
 * announcement, error). Update plays them one at a time on the voice source, success first, then
 * announcement, then error, and unloads each finished clip that came from Resources. The frame of
 * the last push to each list lets a newer success or announcement drop older entries of lower
 * priority. When no queued clip starts, Update also steps a flag-driven cycle that records from
 * the microphone and plays the recording back. Start must run before any queue method, since it
 * creates the lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AudioManager : MonoBehaviourSingleton<AudioManager>
{
    /// <summary>
    /// Resources paths, relative to a Resources folder and without extension, for the clips the SFX
    /// methods load; some dialog entries here reuse assets also named in DIALOG_NAMES.
    /// </summary>
    private static readonly Dictionary<SFX, string> SFX_NAMES = new Dictionary<SFX, string>()
    {
        { SFX.PLACE_AT_FIRST, "Audio/Dialogs/Dia-FirstSlot" },
        { SFX.PLACE_AT_NEXT, "Audio/Dialogs/Dia-Blinking" },
        { SFX.BOARD_CLEAR, "Audio/Dialogs/Dia-LettersOff" },
        { SFX.INSTRUCTION, "Audio/Dialogs/Dia-Roll2" },
        { SFX.BUTTON, "Audio/SFX/Sfx-Button" },
        { SFX.PIN_FEEDBACK, "Audio/SFX/Ontap(1)" }
    };

    /// <summary>
    /// Exposed parameter names on the AudioMixer that SetVolume writes and GetVolume reads, in
    /// decibels.
    /// </summary>
    private static readonly Dictionary<VOLUME, string> VOLUME_NAMES = new Dictionary<VOLUME, string>()
    {
        { VOLUME.MASTER, "MasterVolume" },
        { VOLUME.BGM, "BGMVolume" },
        { VOLUME.SFX, "SFXVolume" },
        { VOLUME.VFX, "VFXVolume" }
    };

    /// <summary>
    /// Maps each dialog prompt to its clip path; PROMPT_FIRST and PROMPT_SLOT load the same asset.
    /// </summary>
    private static readonly Dictionary<DIALOG, string> DIALOG_NAMES = new Dictionary<DIALOG, string>()
    {
        { DIALOG.PROMPT_WELCOME, "Audio/Dialogs/Dia-Welcome" },
        { DIALOG.INFO_COCONUT, "Audio/Dialogs/Dia-Coconut" },
        { DIALOG.GREAT, "Audio/Dialogs/Dia-Great" },
        { DIALOG.INFO_ROCKS, "Audio/Dialogs/Dia-RocRoks" },
        { DIALOG.PROMPT_KNOCK, "Audio/Dialogs/Dia-Knock" },
        { DIALOG.PROMPT_KNOCK_2, "Audio/Dialogs/Dia-Knock2" },
        { DIALOG.INFO_PICTURE, "Audio/Dialogs/Dia-Picture" },
        { DIALOG.PROMPT_ROLL, "Audio/Dialogs/Dia-Roll" },
        { DIALOG.PROMPT_ROLL2, "Audio/Dialogs/Dia-Roll2" },
        { DIALOG.NICE, "Audio/Dialogs/Dia-NiceWork" },
        { DIALOG.PROMPT_FOUND, "Audio/Dialogs/Dia-Found" },
        { DIALOG.PROMPT_HIDDEN, "Audio/Dialogs/Dia-Hidden" },
        { DIALOG.PROMPT_BLINKING, "Audio/Dialogs/Dia-Blinking" },
        { DIALOG.PROMPT_BLINKING2, "Audio/Dialogs/Dia-Blinking2" },
        { DIALOG.PROMPT_FIRST, "Audio/Dialogs/Dia-FirstSlot" },
        { DIALOG.PROMPT_TRY_AGAIN, "Audio/Dialogs/Dia-TryAgain" },
        { DIALOG.PROMPT_AROUND, "Audio/Dialogs/Dia-Around" },
        { DIALOG.PROMPT_FIND, "Audio/Dialogs/Dia-Find" },
        { DIALOG.PROMPT_SLOT, "Audio/Dialogs/Dia-FirstSlot" },
        { DIALOG.PROMPT_READY, "Audio/Dialogs/Dia-Ready" },
        { DIALOG.PROMPT_REMOVE_EXTRA, "Audio/Dialogs/Dia-ExtraLetter" },
        { DIALOG.PROMPT_REMOVE_EXTRAS, "Audio/Dialogs/Dia-ExtraLetters" },
    };

    /// <summary>
    /// Pools for the GetRandomClipFor methods; each call picks one entry uniformly, so the same
    /// clip can come twice in a row.
    /// </summary>
    private static readonly List<string> IDLE_CLIPS = new List<string>()
    {
        "Audio/Dialogs/Dia-Knock",
        "Audio/Dialogs/Dia-Knock2",
        "Audio/Dialogs/Dia-Roll",
        "Audio/Dialogs/Dia-Roll2",
    };

    private static readonly List<string> PLACEMENT_CORRECT_CLIPS = new List<string>()
    {
        "Audio/Dialogs/Dia-Great",
        "Audio/Dialogs/Dia-NiceWork",
        "Audio/Dialogs/Dia-Found"
    };

    private static readonly List<string> PLACEMENT_COMPLETION_CLIPS = new List<string>()
    {
        "Audio/Dialogs/Dia-Great",
        "Audio/Dialogs/Dia-NiceWork"
    };

    private static readonly List<string> BOARD_CLEAR_CLIPS = new List<string>()
    {
        "Audio/Dialogs/Dia-Letters",
        "Audio/Dialogs/Dia-Tray",
        "Audio/Dialogs/Dia-LettersOff"
    };

    [SerializeField]
    private UnityEngine.Audio.AudioMixer m_audioMixer;

    [SerializeField]
    private AudioSource m_backgroundAudio;

    /// <summary>
    /// m_vfxSource is the one voice source that Update feeds from the three queues; the button and
    /// pin methods use only m_sfxSource, so they never interrupt it.
    /// </summary>
    [SerializeField]
    private AudioSource m_vfxSource;

    [SerializeField]
    private AudioSource m_wordSource;

    [SerializeField]
    public GameObject m_microphoneIcon;

    [SerializeField]
    private AudioSource m_sfxSource;

    /// <summary>
    /// Announcements play after success clips and before error clips; each m_last int holds the
    /// Time.frameCount of the latest push to its list.
    /// </summary>
    private List<AudioClip> m_announcementAudioQueue;

    private int m_lastAnnouncement;

    private List<AudioClip> m_successAudioQueue;

    private int m_lastSuccess;

    private List<AudioClip> m_errorAudioQueue;

    private int m_lastError;

    [SerializeField]
    private string[] m_placedLetterAudioClips;

    /// <summary>
    /// Clip returned by Microphone.Start; Update compares the finished clip against it, so the
    /// recording is released by dropping the reference instead of by Resources.UnloadAsset.
    /// </summary>
    private AudioClip m_recordingClip;

    /// <summary>
    /// Public flags stepped by Update's record cycle and by PlayEndWordAnimation, which consumes
    /// m_shouldShowVideo to set m_areLettersFalling.
    /// </summary>
    public bool m_shouldShowVideo = false;

    public bool m_shouldPlayLetters = false;

    public bool m_areLettersFalling = false;

    public bool m_shouldSayItFast = false;
    public bool m_shouldSoundItOut = false;

    public bool m_shouldRecordMessage = false;
    public bool m_shouldPlayMessage = false;

    /// <summary>
    /// Overwritten by every queue call that takes an override argument; Update stops the clip in
    /// progress once, then clears the flag when the source is idle.
    /// </summary>
    private bool m_shouldOverride = false;

	/// <summary>
	/// True while Pause holds the voice source, so Update does not take the paused clip as finished
	/// and move on.
	/// </summary>
	private bool m_isPaused = false;


    public override void Awake()
    {
        base.Awake();
    }

    // Use this for initialization
    public void Start()
    {
        Initialize();
    }

    // Update is called once per frame
    public void Update()
    {

        // Stopping here lets the block below pick the next clip in this same frame.
        if(m_shouldOverride)
        {
            if(m_vfxSource.isPlaying)
            {
                m_vfxSource.Stop();
            }
        }

        // Runs only when the voice source is idle; a paused source is skipped so its clip is kept.
        if (!m_vfxSource.isPlaying && !m_isPaused)
        {
            m_shouldOverride = false;
            // Frees the clip that just finished before the next one is picked.
            if(m_vfxSource.clip != null)
            {
                AudioClip tempClip = m_vfxSource.clip;
                m_vfxSource.clip = null;
                
                // The microphone clip is made by Microphone.Start, not loaded from Resources, so
                // only the reference is dropped; StartMicrophoneRecord makes a new one each round.
                if(tempClip.Equals(m_recordingClip))
                {
                    m_recordingClip = null;
                }
                else
                {
                    Resources.UnloadAsset(tempClip);
                }
            }

            // Success clips win over the other lists, and a success pushed in a later frame clears
            // them: an announcement at frame 100 and a success at frame 120 leave only the
            // success, while pushes in the same frame keep both because the test is strict.
            if (m_successAudioQueue.Count > 0)
            {
                AudioClip sClip = m_successAudioQueue[0];
                m_successAudioQueue.RemoveAt(0);
                m_vfxSource.clip = sClip;
                m_vfxSource.Play();

                if (m_lastSuccess > m_lastAnnouncement)
                {
                    m_announcementAudioQueue.Clear();
                }

                if (m_lastSuccess > m_lastError)
                {
                    m_errorAudioQueue.Clear();
                }
                // Returning here holds back the record cycle below until a frame in which no
                // queued clip starts.
                return;
            }
            else if (m_announcementAudioQueue.Count > 0)
            {
                // Plays only when no success is pending, and drops errors that were pushed in an
                // earlier frame.
                AudioClip aClip = m_announcementAudioQueue[0];
                m_vfxSource.clip = aClip;
                m_vfxSource.Play();
        
                m_announcementAudioQueue.RemoveAt(0);

                if (m_lastAnnouncement > m_lastError)
                {
                    m_errorAudioQueue.Clear();
                }
                return;
            }
            else if (m_errorAudioQueue.Count > 0)
            {
                // Errors play last; QueueErrorAudio keeps at most one in this list.
                AudioClip eClip = m_errorAudioQueue[0];
                m_vfxSource.clip = eClip;
                m_vfxSource.Play();
        
                m_errorAudioQueue.RemoveAt(0);
                return;
            }
        }

        // Added to play recorded message
        if (m_shouldRecordMessage && !m_vfxSource.isPlaying)
        {
            // The first round records 6 seconds, the second, faster round 4.
            int length = (m_shouldSayItFast) ? 4 : 6;

            // Start recording
            StartMicrophoneRecord(length);
            m_shouldRecordMessage = false;
            // Playback waits until Microphone.IsRecording turns false, which happens once the
            // non-looping recording reaches its length.
            m_shouldPlayMessage = true;
        }
        else if (m_shouldPlayMessage && !Microphone.IsRecording(string.Empty))
        {
            // Play recorded message
            PlayMicrophoneRecord();
            // The recording now sits in the announcement queue; the next stage waits until it has
            // finished playing.
            m_shouldPlayMessage = false;
            m_shouldSoundItOut = true;
        }
        else if (m_shouldSoundItOut && !m_vfxSource.isPlaying) 
        {
            m_shouldSoundItOut = false;

            // After the fast round the cycle ends by raising the end-word flags; after the first
            // round it records again, so a full cycle is two recordings.
            if (m_shouldSayItFast)
            {
                m_shouldSayItFast = false;

                m_shouldShowVideo = true;
                PlayEndWordAnimation();
            }
            else
            {
                QueueSayItFasterMessage();
                m_shouldSayItFast = true;
                m_shouldRecordMessage = true;
            }
        }
    }

    /// <summary>
    /// Called from Start; every queue method uses these lists, so none may run before Start.
    /// </summary>
    private void Initialize()
    {
        m_successAudioQueue = new List<AudioClip>();
        m_announcementAudioQueue = new List<AudioClip>();
        m_errorAudioQueue = new List<AudioClip>();
    }

    /// <summary>
    /// Null clips are ignored. The override flag is overwritten, not combined, so the last queue
    /// call decides whether the current clip is cut.
    /// </summary>
    public void QueueAnnouncementAudio(AudioClip aClip, bool p_shouldOverride)
    {
        Utils.Log("AudioManager: QueueAnnouncementAudio: AudioClip: " + (aClip != null ? aClip.name : "null"));

        if (aClip != null)
        {
            m_shouldOverride = p_shouldOverride;
            m_announcementAudioQueue.Add(aClip);
            m_lastAnnouncement = Time.frameCount;
        }
    }

    /// <summary>
    /// Announcements cut the current clip by default; the one-argument success and error overloads
    /// do not.
    /// </summary>
    public void QueueAnnouncementAudio(AudioClip aClip)
    {
        QueueAnnouncementAudio(aClip, true);
    }

    /// <summary>
    /// Loads by path on each call; an SFX with no entry in SFX_NAMES throws KeyNotFoundException.
    /// </summary>
    public void QueueAnnouncementAudioFor(SFX sfx)
    {
        QueueAnnouncementAudio(Resources.Load(SFX_NAMES[sfx]) as AudioClip);
    }

    public void QueueSuccessAudio(AudioClip aClip, bool p_shouldOverride)
    {
        Utils.Log("AudioManager: QueueSuccessAudio: AudioClip: " + (aClip != null ? aClip.name : "null"));

        if (aClip != null)
        {
            m_shouldOverride = p_shouldOverride;
            m_successAudioQueue.Add(aClip);
            m_lastSuccess = Time.frameCount;
        }
    }

    public void QueueSuccessAudio(AudioClip aClip)
    {
        QueueSuccessAudio(aClip, false);
    }

    /// <summary>
    /// Pushes straight onto the success list without logging and without touching m_shouldOverride,
    /// which stays as the last caller set it.
    /// </summary>
    public void QueueWordAudioForWord(AudioClip p_clip)
    {
       m_successAudioQueue.Add(p_clip);
       m_lastSuccess = Time.frameCount;
    }

    /// <summary>
    /// Clears the list first, so only the newest error is kept.
    /// </summary>
    public void QueueErrorAudio(AudioClip aClip, bool p_shouldOverride)
    {
        Utils.Log("AudioManager: QueueErrorAudio: AudioClip: " + (aClip != null ? aClip.name : "null"));

        if (aClip != null)
        {
            m_shouldOverride = p_shouldOverride;
            m_errorAudioQueue.Clear();
            m_errorAudioQueue.Add(aClip);
            m_lastError = Time.frameCount;
        }
    }

    public void QueueErrorAudio(AudioClip aClip)
    {
        QueueErrorAudio(aClip, false);
    }

    public void QueuePlacementSuccessAudioClip(bool p_shouldOverride)
    {
        Utils.Log("AudioManager: QueueSuccessAudioClip");

        AudioClip sClip = GetRandomClipForPlacementEvent();

        if (sClip != null)
        {
            QueueSuccessAudio(sClip, p_shouldOverride);
        }
    }

    public void QueuePlacementCompletionAudioClip(bool p_shouldOverride)
    {
        Utils.Log("AudioManager: QueuePlacementCompletionAudioClip");

        AudioClip sClip = GetRandomClipForCompletionEvent();
        if (sClip != null)
        {
            QueueSuccessAudio(sClip, p_shouldOverride);
        }
    }

    /// <summary>
    /// For slot 0 the first-slot prompt goes to the announcement list and the letter to the success
    /// list in the same frame; Update plays the letter first and, since the frame stamps are equal,
    /// still plays the prompt after it.
    /// </summary>
    public void QueuePlacementAudioClipForLetter(char p_letter, int p_slot)
    {
        if (p_slot == 0)
        {
            AudioClip slotClip = Resources.Load(SFX_NAMES[SFX.PLACE_AT_FIRST]) as AudioClip;
            QueueAnnouncementAudio(slotClip, true);
        }

        QueueLetterAudioForLetter(p_letter, true);
    }

    /// <summary>
    /// Loads the clip named by the char itself, e.g. 'b' gives Audio/Alphabet/b; a missing asset
    /// yields null, which QueueSuccessAudio ignores.
    /// </summary>
    public void QueueLetterAudioForLetter(char p_letter, bool p_shouldOverride)
    {
            AudioClip letter = Resources.Load("Audio/Alphabet/" + p_letter) as AudioClip;
            QueueSuccessAudio(letter, p_shouldOverride);
    }

    public void QueuePlacementAudioClips()
    {
        Utils.Log("AudioManager: QueuePlacementAudioClips");
    }

    /// <summary>
    /// Error states go to the announcement list, not the error list; a state outside the switch
    /// leaves eClip null and nothing is queued.
    /// </summary>
    public void QueuePlacementErrorAudioClip(ContinueState errorState, bool p_shouldOverride)
    {
        
        Utils.Log("AudioManager: QueuePlacementErrorAudioClip");

        AudioClip eClip = null;

        switch (errorState)
        {
            case ContinueState.IncorrectPosition:
                eClip = Resources.Load(DIALOG_NAMES[DIALOG.PROMPT_BLINKING]) as AudioClip;
                break;
            case ContinueState.UpsideDownLetter:
                eClip = Resources.Load(DIALOG_NAMES[DIALOG.PROMPT_AROUND]) as AudioClip;
                break;
            case ContinueState.IncorrectLetter:
                eClip = Resources.Load(DIALOG_NAMES[DIALOG.PROMPT_TRY_AGAIN]) as AudioClip;
                break;
        }

        QueueAnnouncementAudio(eClip, p_shouldOverride);
    }

    /// <summary>
    /// Upper-cases the blend, so "sh" loads Audio/Blends/Bld-SH.
    /// </summary>
    public AudioClip GetClipForBlend(string p_blend)
    {
        string assetPath = "Audio/Blends/Bld-";
        AudioClip clip = Resources.Load(assetPath + p_blend.ToUpper()) as AudioClip;
        return clip;
    }

    /// <summary>
    /// Reads Audio/Alphabet_Phonetics, unlike GetInfoClipForLetter and QueueLetterAudioForLetter,
    /// which read Audio/Alphabet.
    /// </summary>
    public AudioClip GetClipForLetter(char p_letter)
    {
        string assetPath = "Audio/Alphabet_Phonetics/";
        AudioClip clip = Resources.Load(assetPath + p_letter) as AudioClip;
        return clip;
    }

    public AudioClip GetInfoClipForLetter(char p_letter)
    {
        AudioClip clip = Resources.Load("Audio/Alphabet/" + p_letter) as AudioClip;
        return clip;
    }

    /// <summary>
    /// Keeps the first char as passed and lower-cases the rest, so "CAT" loads Wrd-Cat while "cat"
    /// loads Wrd-cat; the word needs at least one char. A missing clip falls back to Wrd-Zip.
    /// </summary>
    public AudioClip GetClipForWord(string p_word)
    {
        string assetPath = "Audio/Words/Wrd-";
        string word = p_word.ToLower();
        word = p_word[0] + word.Substring(1, word.Length - 1);
        AudioClip clip = Resources.Load(assetPath + word) as AudioClip;

        if(clip == null)
        {
            Utils.LogError("No audio clip for " + p_word);
            clip = Resources.Load(assetPath + "Zip") as AudioClip;
        }

        return clip;
    }

    public AudioClip GetClipForDialog(DIALOG p_dialog)
    {
        AudioClip clip = Resources.Load(DIALOG_NAMES[p_dialog]) as AudioClip;
        return clip;
    }

    /// <summary>
    /// Random.Range with int bounds excludes the upper bound, so the index runs from 0 to Count-1.
    /// </summary>
    public AudioClip GetRandomClipForIdleEvent()
    {
        AudioClip clip = Resources.Load(IDLE_CLIPS[UnityEngine.Random.Range(0, IDLE_CLIPS.Count)]) as AudioClip;
        return clip;
    }

    public AudioClip GetRandomClipForPlacementEvent()
    {
        AudioClip clip = Resources.Load(PLACEMENT_CORRECT_CLIPS[UnityEngine.Random.Range(0, PLACEMENT_CORRECT_CLIPS.Count)]) as AudioClip;
        return clip;
    }

    public AudioClip GetRandomClipForCompletionEvent()
    {
        AudioClip clip = Resources.Load(PLACEMENT_COMPLETION_CLIPS[UnityEngine.Random.Range(0, PLACEMENT_COMPLETION_CLIPS.Count)]) as AudioClip;
        return clip;
    }

    public AudioClip GetRandomClipForBoardClearEvent()
    {
        AudioClip clip = Resources.Load(BOARD_CLEAR_CLIPS[UnityEngine.Random.Range(0, BOARD_CLEAR_CLIPS.Count)]) as AudioClip;
        return clip;
    }

    public void QueueLettersFallDown()
    {
        Utils.Log("AudioManager: QueueLettersFallDown");

        QueueAnnouncementAudio(GetRandomClipForBoardClearEvent());
    }

    /// <summary>
    /// Ends the word by hand: clears the sound-it-out flag and sets m_shouldShowVideo so
    /// PlayEndWordAnimation turns it into m_areLettersFalling.
    /// </summary>
    public void QueueSayItMessage()
    {
        Utils.Log("AudioManager: QueueSayItMessage");
        AudioManager.Instance.m_shouldSoundItOut = false;

        AudioManager.Instance.m_shouldShowVideo = true;

        AudioManager.Instance.PlayEndWordAnimation();
    }

    /// <summary>
    /// Only logs; Update sets the flags for the faster round itself.
    /// </summary>
    public void QueueSayItFasterMessage()
    {
        Utils.Log("AudioManager: QueueSayItFasterMessage");
    }

    // SFX Methods

    public void QueueButtonSoundEffect()
    {
        // Replacing the clip and calling Play restarts the button sound, whereas PlayOneShot in
        // QueuePinFeedback lets pin sounds overlap.
        m_sfxSource.clip = Resources.Load(SFX_NAMES[SFX.BUTTON]) as AudioClip;
        m_sfxSource.Play();
    }

    public void QueuePinFeedback()
    {
        m_sfxSource.PlayOneShot(Resources.Load(SFX_NAMES[SFX.PIN_FEEDBACK]) as AudioClip);
    }

    public void StartMicrophoneRecord(int length)
    {
        m_recordingClip = null;
        // An empty device name selects the default microphone; the clip is non-looping at 44100
        // Hz, and the icon stays on until PlayMicrophoneRecord hides it.
        m_recordingClip = Microphone.Start(string.Empty, false, length, 44100);
        m_microphoneIcon.SetActive(true);
    }

    public void PlayMicrophoneRecord()
    {
        // The announcement overload cuts any clip in progress, so the recording plays at once.
        QueueAnnouncementAudio(m_recordingClip);
        m_microphoneIcon.SetActive(false);
    }

    public void PlayEndWordAnimation()
    {
        Utils.Log("AudioManager: PlayEndWordAnimation");

        // Does nothing unless m_shouldShowVideo was set first, so each request raises
        // m_areLettersFalling once.
        if (m_shouldShowVideo)
        {
            m_shouldShowVideo = false;
            m_areLettersFalling = true;
        }
    }

    /// <summary>
    /// Returns the live list, not a copy; changes made by the caller change what Update plays.
    /// </summary>
    public List<AudioClip> GetSuccessAudioQueue()
    {
        return m_successAudioQueue;
    }

    public void ShouldPlayBackgroundAudio(bool p_shouldPlayBackgroundAudio)
    {
        if (p_shouldPlayBackgroundAudio)
        {
            m_backgroundAudio.Play();
        }
        else
        {
            m_backgroundAudio.Stop();
        }
    }

    public AudioSource GetBackgroundAudioSource()
    {
        return m_backgroundAudio;
    }

    /// <summary>
    /// Empties every queue and stops; the stopped clip stays assigned until the next unpaused
    /// Update frees it.
    /// </summary>
    public void ForceStop()
    {
        m_announcementAudioQueue.Clear();
        m_errorAudioQueue.Clear();
        m_successAudioQueue.Clear();
        m_vfxSource.Stop();
    }

	public void Pause(bool shouldPause)
	{
		
		if(shouldPause)
        {
		    m_vfxSource.Pause();
            m_isPaused = true;
        }
        else
        {
            m_vfxSource.UnPause();
            m_isPaused = false;
        }
	}

    public bool IsPlaying()
    {
       return m_vfxSource.isPlaying;
    }

    // volume sets methods
    public void SetVolume(float value, VOLUME audioType)
    {
        // The value is squared first, so 0.5 becomes 20·log10(0.25), about -12.04 dB.
        float decibel = LinearToDecibel(value);
        m_audioMixer.SetFloat(VOLUME_NAMES[audioType], decibel);
    }

    public float GetVolume(VOLUME audioType)
    {
        float decibel;
        // Maps the mixer's current decibels back, so -12.04 dB returns 0.5.
        m_audioMixer.GetFloat(VOLUME_NAMES[audioType], out decibel);
        float value = DecibelToLinear(decibel);

        return value;
    }

    private float LinearToDecibel(float linearValue)
    {
        float decibel;

        // Squaring makes this 40·log10 of the value; 0 gives negative infinity, which is clamped
        // to -80 dB, the same result as 0.01.
        decibel = 20f * Mathf.Log10(linearValue*linearValue);

        if (float.IsInfinity(decibel))
        {
            decibel = -80f;
        }

        return decibel;
    }

    /// <summary>
    /// The inverse of LinearToDecibel, so the root is taken. For example, -80 dB gives 0.01 and
    /// 0 dB gives 1.
    /// </summary>
    private float DecibelToLinear(float decibel)
    {
        float linearValue;

        linearValue = Mathf.Sqrt(Mathf.Pow(10f, decibel / 20f));
        
        return linearValue;
    }
}
