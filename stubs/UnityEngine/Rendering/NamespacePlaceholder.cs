// Stand-in for the UnityEngine.Rendering namespace (Unity engine): the game only imports it, so it only has to exist.
namespace UnityEngine.Rendering
{
    internal static class NamespacePlaceholder
    {
    }
}
