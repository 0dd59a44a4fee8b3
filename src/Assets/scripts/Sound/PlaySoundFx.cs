using UnityEngine;

// Plays its effect when the button it is on is clicked.
public class PlaySoundFx : MonoBehaviour
{
	public soundFX Effect = soundFX.fx_blip;

	void OnClick()
	{
		SoundManager.playFX(Effect);
	}
}
