/*
 * Keeps a single instance that plays 3D furniture sounds and pauses the furniture sound bank while
 * time scale is zero. Update resumes the bank once time runs again, and focus changes pause or
 * resume all sounds and music, pausing the bank again if time is still stopped.
 */
using TorvaRa;

using UnityEngine;

public class FurnitureAudioHelper : MonoBehaviour
{
	public static FurnitureAudioHelper Instance { get; private set; }

	private const string SOUND_BANK = "FurnitureSounds";
	private const float PAUSE_FADE_TIME = 0.0f;
	
	private bool paused;

	private void Awake() 
	{
		if (Instance != null && this != Instance) 
		{
			Destroy(gameObject);
		} 
		else 
		{
			Instance = this;
			// Focus is handled in OnApplicationFocus below, so the audio manager's own pause on
			// focus is turned off.
			MKAudioManager.AutoPauseResumeOnFocus = false;
		}            
	}

	private void Update()
	{
		if (paused)
		{
			if (Time.timeScale > 0.0f)
			{
				paused = false;
				MKAudioManager.ResumeSounds (SOUND_BANK, PAUSE_FADE_TIME);
			}
		}
		else if (Mathf.Approximately (Time.timeScale, 0.0f))
		{
			paused = true;
			MKAudioManager.PauseSounds (SOUND_BANK, PAUSE_FADE_TIME);
		}
	}

	private void OnApplicationFocus(bool focused)
	{
		if (!focused)
		{
			MKAudioManager.PauseSounds (PAUSE_FADE_TIME);
			MKAudioManager.PauseMusic (PAUSE_FADE_TIME);
		}
		else
		{
			MKAudioManager.ResumeMusic(PAUSE_FADE_TIME);
			MKAudioManager.ResumeSounds(PAUSE_FADE_TIME);

			if (Mathf.Approximately (Time.timeScale, 0.0f))
			{
				MKAudioManager.PauseSounds (SOUND_BANK, PAUSE_FADE_TIME);
			}
		}
	}

	public AudioSource PlayFurnitureAudio (string sound, Vector3 position)
	{
		return MKAudioManager.Play3D (sound, SOUND_BANK, position, false, 1.0f, -1.0f, 500.0f);
	}
}
