/*
 * Holds the message used when no bundle manifest matches a requested version.
 */
namespace TorvaRa.Networking.AssetBundles
{
    public class BundleErrors
    {
        public const string NO_MANIFEST = "Unable to find appropriate manifest for requested version.";
    }
}
