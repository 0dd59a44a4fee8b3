using UnityEngine;

// Effects played from the object it is on (a car).
public class AudioPlayer3DFx : MonoBehaviour
{
	private AudioSource oneShots;

	// a looping effect gets its own source, which the caller destroys
	public AudioSource playEffect(soundFX fx, bool loop = false)
	{
		SoundManager sm = SoundManager.Instance;
		if (!loop)
		{
			if (oneShots == null)
				oneShots = gameObject.AddComponent<AudioSource>();
			oneShots.PlayOneShot(sm.GetAudioClip(fx), sm.getSFXVol());
			return oneShots;
		}
		AudioSource source = gameObject.AddComponent<AudioSource>();
		source.clip = sm.GetAudioClip(fx);
		source.loop = true;
		source.volume = sm.getSFXVol();
		source.Play();
		return source;
	}
}
