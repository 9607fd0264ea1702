using TorvaRa;

/// <summary>
/// Custom audio system
/// </summary>
public static class AudioManager
{
	/// <summary>
	/// Plays a random meow sound
	/// </summary>
	public static void PlayRandomMeow()
	{
		// Meows play only in room or kitty camera views, so other views stay silent.
		if (MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Room && MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Kitty) 
		{
			return;
		}

		MKAudioManager.Play("Meow", Utils.SoundLibraries.Sounds);
	}
}
