namespace Utils
{
    /// <summary>
    /// The sound libraries MKAudioManager plays from.
    /// </summary>
    public enum SoundLibraries
    {
        Sounds,
        Music
    }
}
