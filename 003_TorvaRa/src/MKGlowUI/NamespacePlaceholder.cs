namespace MKGlowUI
{
    /// <summary>
    /// The game names this namespace in using directives; nothing else lives in it yet.
    /// </summary>
    internal static class NamespacePlaceholder
    {
    }
}
