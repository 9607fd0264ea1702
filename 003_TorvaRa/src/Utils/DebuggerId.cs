namespace Utils
{
    /// <summary>
    /// Developers who can switch on their own debug output.
    /// </summary>
    public enum DebuggerId
    {
        None,
        Reece,
        Zalnenex
    }
}
