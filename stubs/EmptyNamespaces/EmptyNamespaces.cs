// Stand-in for third-party namespaces the game names only in using lines (Pixelplacement, DarkTonic.MasterAudio, Parse, TouchScript, Ralleno.Framework20).
namespace Pixelplacement
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace DarkTonic.MasterAudio
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Parse
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace TouchScript.Gestures.TransformGestures
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Ralleno.Framework20
{
    internal static class NamespacePlaceholder
    {
    }
}
