/*
 * Plays game audio through pools of AudioSource components that Awake adds to this object, one
 * pool per ChannelType, each routed to the mixer group at the same index as the channel. Each Play
 * call takes the next source in a pool's ring, so a new sound can cut off an older one when the
 * ring comes back round to it. Music and sound on/off states are kept in PlayerPrefs and applied
 * by setting exposed mixer volumes; switching back on restores the volumes read at startup. Music
 * changes cross-fade between the music pool's two sources with coroutines. Entering combat adds a
 * looping battle stream and a mixer snapshot transition, and leaving it stops that stream.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections.Generic;
using System.Collections;

public class NanoAudio : MonoBehaviour
{
    /// <summary>
    /// The integer values index mixerGroups, so the inspector array must list groups in this order:
    /// Music, Ui, Fx, FxStream.
    /// </summary>
    public enum ChannelType
    {
        Music,
        Ui,
        Fx,
        FxStream
    }

    public Music music;
    public Ui ui;
    public Fx fx;
    public FxStream fxStream;
    public Snapshots snapshots;

    [Space(8)]
    public AudioMixer masterMixer;
    public AudioMixerGroup[] mixerGroups;

    [Space(8)]
    public AudioClip[] ingameSongs;

    public bool isMusicOn { get; private set; }
    public bool isFxOn { get; private set; }
    private static string musicPrefKey = "nano_music";
    private static string soundsPrefKey = "nano_sounds";

    private int currentMapSong;

    /// <summary>
    /// Awake fills this with one Channel per enum value, and every other method indexes into it, so
    /// nothing here works before Awake has run.
    /// </summary>
    private Dictionary<ChannelType, Channel> channelGroups;

    void Awake ()
    {
        // Missing keys default to 1, so music and sounds are both on for a first run.
        isMusicOn = PlayerPrefs.GetInt (musicPrefKey, 1) > 0;
        isFxOn = PlayerPrefs.GetInt (soundsPrefKey, 1) > 0;

        channelGroups = new Dictionary<ChannelType, Channel> ();
        foreach (var value in System.Enum.GetValues(typeof(ChannelType)))
        {
            channelGroups.Add ((ChannelType)value, new Channel ());
        }

        foreach (var item in channelGroups)
        {
            // Ui keeps the default of three sources. Fx gets six, so a playing effect is only
            // taken over after six more Play calls on that channel.
            int sourceCount = 3;
            if (item.Key == ChannelType.Music)
            {
                sourceCount = 2;
            }
            else if (item.Key == ChannelType.Fx)
            {
                sourceCount = 6;
            }
            else if (item.Key == ChannelType.FxStream)
            {
                sourceCount = 2;
            }

            item.Value.sources = new AudioSource[sourceCount];
            for (int i = 0; i < item.Value.sources.Length; i++)
            {
                item.Value.sources[i] = gameObject.AddComponent<AudioSource> ();
                item.Value.sources[i].outputAudioMixerGroup = mixerGroups [(int)item.Key];
            }
        }

        // The exposed volumes are read before the SetMaster calls below, which may overwrite them
        // with -80. The stored values are what switching back on restores. FxStream has no stored
        // volume and is not muted by either switch.
        masterMixer.GetFloat ("MusicVolume", out channelGroups [ChannelType.Music].originalVolume);
        masterMixer.GetFloat ("FXVolume", out channelGroups [ChannelType.Fx].originalVolume);
        masterMixer.GetFloat ("UIVolume", out channelGroups [ChannelType.Ui].originalVolume);

        SetMasterMusicActive (isMusicOn);
        SetMasterSoundsActive (isFxOn);
    }

    public void SetMasterMusicActive (bool isMusicOn)
    {
        if (NanoMeta.debugLogging)
        {
            Debug.Log ("SetMasterMusicActive to " + isMusicOn);
        }
        // -80 dB serves as silence. Prefs are written only when the state changes, so the Awake
        // call that reapplies the saved state does not save again.
        masterMixer.SetFloat ("MusicVolume", (isMusicOn) ? channelGroups[ChannelType.Music].originalVolume : -80f);
        if (isMusicOn != this.isMusicOn)
        {
            this.isMusicOn = isMusicOn;
            PlayerPrefs.SetInt (musicPrefKey, (isMusicOn) ? 1 : 0);
            PlayerPrefs.Save ();
        }
    }

    public void SetMasterSoundsActive (bool isSoundsOn)
    {
        if (NanoMeta.debugLogging)
        {
            Debug.Log ("SetMasterMusicActive to " + isSoundsOn);
        }
        // One sounds switch silences both the effects and UI groups.
        masterMixer.SetFloat ("FXVolume", (isSoundsOn) ? channelGroups[ChannelType.Fx].originalVolume : -80f);
        masterMixer.SetFloat ("UIVolume", (isSoundsOn) ? channelGroups[ChannelType.Ui].originalVolume : -80f);
        if (isSoundsOn != isFxOn)
        {
            isFxOn = isSoundsOn;
            PlayerPrefs.SetInt (soundsPrefKey, (isFxOn) ? 1 : 0);
            PlayerPrefs.Save ();
        }
    }

    public void Play (AudioClip clip, ChannelType group, bool loop = false)
    {
        // Takes the next source in the ring without checking whether it is still playing, so it
        // may replace a sound that is in progress.
        var source = channelGroups [group].GetNewSource ();
        source.loop = loop;
        source.clip = clip;
        source.Play ();
    }

    public void Play (AudioClip[] clipArray, ChannelType group, bool loop = false)
    {
        var source = channelGroups [group].GetNewSource ();
        source.loop = loop;
        // Random.Range with int arguments excludes the upper bound, so any element can be chosen.
        // The array must not be empty.
        source.clip = clipArray [Random.Range (0, clipArray.Length)];
        source.Play ();
    }

    public void Stop (AudioClip clip, ChannelType group)
    {
        // Only the first source that holds this clip is stopped. Clearing its clip keeps later
        // lookups from finding it.
        var source = GetAudioClipSource (clip, group);
        if (source != null)
        {
            source.Stop ();
            source.clip = null;
        }
    }

    public void GetOutOfCombat ()
    {
        Stop (fxStream.backgroundBattle, ChannelType.FxStream);

        snapshots.battle.TransitionTo (1f);
    }

    public void FadeInMusic (AudioClip musicClip)
    {
        // The fade-out starts on the source that is playing now. Play then advances the ring, so
        // the fade-in below targets the next source. With two music sources, old and new songs
        // alternate between them.
        StartCoroutine (FadeOutSource (channelGroups [ChannelType.Music].GetCurrentSource (), 2f));
        Play (musicClip, ChannelType.Music, true);
        StartCoroutine (FadeInSource (channelGroups [ChannelType.Music].GetCurrentSource (), 3f));
    }

    public void StartCombatMusic (int mapNo)
    {
        // Wraps the map number into the song list. For example, map 7 with three songs plays song
        // 1.
        currentMapSong = mapNo % ingameSongs.Length;
        StartCoroutine (FadeOutSource (channelGroups [ChannelType.Music].GetCurrentSource (), 1f));
        Play (ingameSongs [currentMapSong], ChannelType.Music, true);

        StartCoroutine (FadeInSource (channelGroups [ChannelType.Music].GetCurrentSource (), 1f));

        // The battle loop plays on the stream channel, where GetOutOfCombat later finds and stops
        // it by its clip.
        Play (fxStream.backgroundBattle, ChannelType.FxStream, true);

        snapshots.battle.TransitionTo (1f);
    }

    public void ButtonClicked (bool uselessClick = false)
    {
        Play (ui.buttonTapped, ChannelType.Ui);
    }

    IEnumerator FadeInSource (AudioSource source, float time)
    {
        // Volume climbs from 0 in steps of the starting volume divided by the number of 0.2 s
        // steps in time. From a starting volume of 1 over 3 s, that is 15 steps of about 0.067.
        var initialVol = source.volume;
        source.volume = 0f;
        var refreshTime = .2f;

        while (source.volume < 1f)
        {
            source.volume = Mathf.Min (1f, source.volume + initialVol / (time / refreshTime));
            yield return new WaitForSeconds (refreshTime);
        }
    }

    IEnumerator FadeOutSource (AudioSource source, float time)
    {
        // Volume falls by the starting volume divided by time/0.2 steps. From full volume over 2
        // s, that is ten steps of 0.1.
        var refreshTime = .2f;
        var initialVol = source.volume;
        while (source.volume > 0f)
        {
            source.volume = Mathf.Max (0f, source.volume - initialVol / (time / refreshTime));
            yield return new WaitForSeconds (refreshTime);
            // A new song that took this source over meanwhile (the ring came round to it) keeps it,
            // at full volume.
            if (source == channelGroups [ChannelType.Music].GetCurrentSource ())
            {
                source.volume = 1f;
                yield break;
            }
        }

        // Volume goes back to 1 so the source can be heard when the ring hands it out again.
        source.Stop ();
        source.clip = null;
        source.volume = 1f;
    }

    AudioSource GetAudioClipSource (AudioClip clip, ChannelType channelType)
    {
        // Returns null when no source in the channel holds this clip.
        foreach (var source in channelGroups[channelType].sources)
        {
            if (source.clip == clip)
            {
                return source;
            }
        }
        return null;
    }

    [System.Serializable]
    public class Music
    {
        public AudioClip planning;
        public AudioClip menuAmbient;
    }

    [System.Serializable]
    public class Ui
    {
        public AudioClip buttonTapped;
        public AudioClip tabSelected;
        public AudioClip openFullScreen;
        public AudioClip openPopup;
        public AudioClip closePopup;
        public AudioClip evolve;
        public AudioClip losing;
        public AudioClip equip;
        public AudioClip gameLost;
        public AudioClip gameWon;
    }

    [System.Serializable]
    public class Fx
    {
        public AudioClip[] botDies;
        public AudioClip[] baseDies;
        public AudioClip[] titanDeploy;
        public AudioClip[] aboutToTitanDeploy;
        public AudioClip[] titanSpecialActivation;
        public AudioClip[] baseDeploy;
        public AudioClip[] titanDeath;
        public AudioClip bonusBuildingDeparts;
    }

    [System.Serializable]
    public class FxStream
    {
        public AudioClip backgroundBattle;
        public AudioClip hangarAmbience;
    }

    [System.Serializable]
    public class Snapshots
    {
        public AudioMixerSnapshot paused;
        public AudioMixerSnapshot battle;
    }

    [System.Serializable]
    public class Channel
    {
        /// <summary>
        /// This starts at 0, so the first GetNewSource call hands out index 1, and index 0 is
        /// reached only after the ring wraps.
        /// </summary>
        public int currentSource = 0;
        public AudioSource[] sources;
        public float originalVolume;

        /// <summary>
        /// Returns the source handed out most recently. FadeOutSource compares against it to tell
        /// whether a new song has reclaimed the source it is fading.
        /// </summary>
        public AudioSource GetCurrentSource ()
        {
            return sources [currentSource];
        }

        public AudioSource GetNewSource ()
        {
            currentSource = (currentSource + 1) % sources.Length;
            return sources [currentSource];
        }
    }
}
