// Stand-in for the UnityEngine.Assertions namespace (Unity engine): the game only imports it, so it only has to exist.
namespace UnityEngine.Assertions
{
    internal static class NamespacePlaceholder
    {
    }
}
