/*
 * Plays one looping music track and one-shot effects on two sources added in Awake, scaling
 * volumes by the User settings. Music volume is the User value times musicFade, which
 * FadeMusicVolTo moves over fadeDuration. Effect clips are loaded from Resources once and cached.
 * Looping effects get a fresh source that the caller owns.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Music and effects, at the volumes kept in the User's settings.
public class SoundManager : PrefabSingleton<SoundManager>
{
	public float fadeDuration = 0.5f;

	private AudioSource musicSource;
	private AudioSource fxSource;
	private bool hasTrack = false;
	private soundTrack currentTrack;
	/// <summary>
	/// The share, 0..1, of the user's music volume that fades apply on top.
	/// </summary>
	private float musicFade = 1f;
	private Coroutine fading;
	private Dictionary<soundFX, AudioClip> clips = new Dictionary<soundFX, AudioClip>();

	void Awake()
	{
		musicSource = gameObject.AddComponent<AudioSource>();
		musicSource.loop = true;
		fxSource = gameObject.AddComponent<AudioSource>();
	}

	public float SFXVolume
	{
		get { return User.GetSFXVolume(); }
		set { User.SetSFXVolume(value); }
	}

	public float MusicVolume
	{
		get { return User.GetMusicVolume(); }
		set
		{
			User.SetMusicVolume(value);
			ApplyMusicVolume();
		}
	}

	public float getSFXVol()
	{
		return User.GetSFXVolume(true);
	}

	private void ApplyMusicVolume()
	{
		musicSource.volume = User.GetMusicVolume(true) * musicFade;
	}

	#region Music
	public void playMusic(soundTrack track)
	{
		// Asking again for the track already playing keeps it running instead of restarting it.
		if (hasTrack && track == currentTrack && musicSource.isPlaying)
			return;
		hasTrack = true;
		currentTrack = track;
		musicSource.Stop();
		musicSource.clip = Resources.Load<AudioClip>("Sounds/Music/" + track);
		ApplyMusicVolume();
		musicSource.Play();
	}

	public soundTrack GetLastSoundTrack()
	{
		return currentTrack;
	}

	public void restartMusic()
	{
		musicSource.Stop();
		musicSource.Play();
	}

	// fades the music to this part of its volume
	public void FadeMusicVolTo(float to)
	{
		if (fading != null)
			StopCoroutine(fading);
		fading = StartCoroutine(Fade(to));
	}

	private IEnumerator Fade(float to)
	{
		float from = musicFade;
		// Steps once per frame; with fadeDuration 0 the loop is skipped and the target is set at
		// once.
		for (float t = 0f; t < fadeDuration; t += Time.deltaTime)
		{
			musicFade = Mathf.Lerp(from, to, t / fadeDuration);
			ApplyMusicVolume();
			yield return null;
		}
		musicFade = to;
		ApplyMusicVolume();
		fading = null;
	}
	#endregion

	#region Effects
	public AudioClip GetAudioClip(soundFX fx)
	{
		AudioClip clip;
		if (!clips.TryGetValue(fx, out clip))
		{
			clip = Resources.Load<AudioClip>("Sounds/FX/" + fx);
			// A clip that fails to load is cached as null too, so Resources is not searched for it
			// again.
			clips[fx] = clip;
		}
		return clip;
	}

	public static void playFX(soundFX fx, float volume = 1f)
	{
		if (fx == soundFX.NONE)
			return;
		SoundManager sm = Instance;
		// The given factor times the user's effect volume, so 0.5 × 0.8 plays at 0.4.
		sm.fxSource.PlayOneShot(sm.GetAudioClip(fx), volume * sm.getSFXVol());
	}

	public static void playDelayedFX(soundFX fx, float delay)
	{
		Instance.StartCoroutine(DelayedFX(fx, delay));
	}

	private static IEnumerator DelayedFX(soundFX fx, float delay)
	{
		yield return new WaitForSeconds(delay);
		playFX(fx);
	}

	// the caller stops or destroys the source it gets
	public static AudioSource playFXLoop(soundFX fx)
	{
		SoundManager sm = Instance;
		AudioSource source = sm.gameObject.AddComponent<AudioSource>();
		source.clip = sm.GetAudioClip(fx);
		source.loop = true;
		source.volume = sm.getSFXVol();
		source.Play();
		return source;
	}
	#endregion
}
