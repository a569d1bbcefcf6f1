/*
 * Plays and stops game audio through a growing pool of AudioSources on one persistent object. Each
 * Sound entry maps a SoundClip type to a clip and marks it as effect or music. GetSound returns
 * nothing for a type whose category is off, so PlaySound stays silent for it. The playMusic,
 * playEffects and muteAll flags feed CheckSoundsEnabled, which sets every source's volume to 1 or
 * 0. Saved settings are read in Awake, and PlaySound does nothing until Start runs.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;


/// <summary>
/// One Inspector entry: the clip for a SoundClip type, and whether it counts as an effect or as
/// music.
/// </summary>
[Serializable]
public class Sound
{
    public string name;
    public AudioClip clip;
    public SoundClip type;
    public bool effect;
}

public class SoundManager : MonoBehaviour
{
    /// <summary>
    /// Cached result of the scene search made on first use through instance.
    /// </summary>
    protected static SoundManager _instance;

    protected static SoundManager instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<SoundManager>();
            }
            return _instance;
        }
    }

    protected bool _initialized = false;
    protected bool _playMusic = false;
    protected bool _playEffects = false;
    protected bool _muteAll = false;

    /// <summary>
    /// A change re-applies volumes and starts or fades out map music; setting the current value
    /// does nothing.
    /// </summary>
    public static bool playMusic
    {
        get { return instance._playMusic; }
        set
        {
            if (_instance._playMusic != value)
            {
                instance._playMusic = value;
                instance.CheckSoundsEnabled();
                instance.ToggleMapMusic();
            }
        }
    }

    public static bool playEffects
    {
        get { return instance._playEffects; }
        set
        {
            if (_instance._playEffects != value)
            {
                instance._playEffects = value;
                instance.CheckSoundsEnabled();
            }
        }
    }

    /// <summary>
    /// Unlike the other two flags, it re-applies volumes even when the value is unchanged;
    /// AdController sets it around interstitials.
    /// </summary>
    public static bool muteAll
    {
        get { return instance._muteAll; }
        set
        {
            instance._muteAll = value;
            instance.CheckSoundsEnabled();
        }
    }

    public Sound[] sounds;

    /// <summary>
    /// Grows on demand in GetFreeSource; nothing here removes entries.
    /// </summary>
    public List<AudioSource> sources = new List<AudioSource>();

    /// <summary>
    /// Returns quietly before Start, when no source is free, or when the type has no clip or its
    /// category is off. Example: PlaySound(MapMusic, true, true, 1f) loops the clip, fading from 0
    /// to 1 over 0.5 s.
    /// </summary>
    public static void PlaySound(SoundClip type, bool loop = false, bool fade = false, float volume = 1f)
    {
        if (instance == null || !instance._initialized)
            return;
        AudioSource source = instance.GetFreeSource();
        if (source == null)
            return;

        source.loop = loop;
        AudioClip clip = instance.GetSound(type);
        if (clip != null)
        {
            // While everything is muted a new sound starts silent, as CheckSoundsEnabled leaves
            // the others.
            if (instance._muteAll)
                volume = 0f;
            source.clip = clip;
            source.volume = volume;
            if (fade)
            {
                source.volume = 0f;
                source.DOFade(volume, 0.5f);
            }
            source.Play();
        }
    }

    /// <summary>
    /// Stops only the first source playing the type's clip. With a fade, the volume is set back to
    /// 1 after the 0.5 s fade, before the source stops.
    /// </summary>
    public static void StopSound(SoundClip type, bool fade = false)
    {
        if (instance == null)
            return;
        // The clip is looked up whatever its category, so a sound still playing when its
        // category was turned off can be stopped.
        Sound sound = Array.Find(instance.sounds, s => s.type == type);
        AudioClip clip = sound != null ? sound.clip : null;
        if (clip != null)
        {
            AudioSource source = instance.GetSourcePlaying(clip);
            if (source != null)
            {
                if (fade)
                {
                    source.DOFade(0f, 0.5f).OnComplete(delegate
                    {
                        source.volume = 1f;
                        source.Stop();
                    });
                }
                else
                {
                    source.volume = 0f;
                    source.Stop();
                }
            }
        }
    }

    /// <summary>
    /// Music entries follow playMusic; effect entries follow playEffects.
    /// </summary>
    public static bool CanPlaySound(Sound s)
    {
        return (playMusic && !s.effect) || (playEffects && s.effect);
    }

    public static bool IsSoundPlaying(SoundClip s)
    {
        AudioSource source = instance.GetSourcePlaying(instance.GetSound(s));
        if (source != null && source.isPlaying)
        {
            return true;
        }
        return false;
    }

    protected AudioSource GetSourcePlaying(AudioClip clip)
    {
        foreach (AudioSource source in sources)
        {
            // Only a source still playing the clip counts; a stopped one may keep its clip.
            if (source.clip == clip && source.isPlaying)
                return source;
        }
        return null;
    }

    /// <summary>
    /// Reuses the first idle source; if all are busy, adds a new AudioSource to this object, so a
    /// sound never waits for a free source.
    /// </summary>
    protected AudioSource GetFreeSource()
    {
        AudioSource source = null;
        foreach (AudioSource src in sources)
        {
            if (!src.isPlaying)
            {
                source = src;
                break;
            }
        }
        if (source == null)
        {
            source = gameObject.AddComponent<AudioSource>();
            sources.Add(source);
        }

        return source;
    }

    /// <summary>
    /// The first entry that matches the type and passes CanPlaySound wins; null if none does.
    /// </summary>
    protected AudioClip GetSound(SoundClip type)
    {
        foreach (Sound s in sounds)
        {
            if (s.type == type && CanPlaySound(s))
            {
                return s.clip;
            }
        }
        return null;
    }

    /// <summary>
    /// Settings without a saved key default to on. Values go through the property setters, so
    /// volumes and map music are refreshed as well.
    /// </summary>
    void Awake()
    {
        if (_instance != null)
        {
            Destroy(gameObject);
        }
        _initialized = false;

        DontDestroyOnLoad(instance.gameObject);

        if (PlayerPrefs.HasKey("musicSettings"))
        {
            playMusic = PlayerPrefs.GetInt("musicSettings") > 0;
        }
        else
        {
            playMusic = true;
        }

        if (PlayerPrefs.HasKey("effectSettings"))
        {
            playEffects = PlayerPrefs.GetInt("effectSettings") > 0;
        }
        else
        {
            playEffects = true;
        }
    }

    void Start()
    {
        _initialized = true;
    }

    /// <summary>
    /// Volume is either 1 or 0, which replaces any lower volume PlaySound set. Example: with music
    /// off, music sources drop to 0 and effect sources stay at 1.
    /// </summary>
    protected void CheckSoundsEnabled()
    {
        foreach (AudioSource source in sources)
        {
            int vol = ((!muteAll && ((IsClipEffect(source.clip) && playEffects) || (!IsClipEffect(source.clip) && playMusic))) ? 1 : 0);
            source.volume = vol;
        }
    }

    /// <summary>
    /// Music restarts only while the layout manager has no current layout; turning music off fades
    /// it out regardless.
    /// </summary>
    public void ToggleMapMusic()
    {
        if (playMusic)
        {
            if (GameplayManager.instance != null && GameplayManager.instance.layoutManger != null && GameplayManager.instance.layoutManger.currentLayout == null)
            {
                SoundManager.StopSound(SoundClip.MapMusic, false);
                SoundManager.PlaySound(SoundClip.MapMusic, true, true);
            }
        }
        else
        {
            SoundManager.StopSound(SoundClip.MapMusic, true);
        }
    }

    /// <summary>
    /// A clip that matches no entry counts as an effect, so it follows playEffects.
    /// </summary>
    protected bool IsClipEffect(AudioClip clip)
    {
        foreach (Sound s in sounds)
        {
            if (s.clip == clip)
            {
                return s.effect;
            }
        }
        return true;
    }
}
