/*
 * Loads the build manifest text asset lazily on the first read of Instance and parses it with
 * JsonUtility into these fields by name.
 */
using System;
using UnityEngine;

/// <summary>
/// The build details Unity Cloud Build writes to Resources/UnityCloudBuildManifest.json; null on
/// builds made elsewhere.
/// </summary>
[Serializable]
public class UnityCloudBuildManifest
{
    public string scmCommitId;
    public string scmBranch;
    public string buildNumber;
    public string buildStartTime;
    public string projectId;
    public string bundleId;
    public string unityVersion;
    public string cloudBuildTargetName;

    private static bool loaded;
    private static UnityCloudBuildManifest instance;

    public static UnityCloudBuildManifest Instance
    {
        get
        {
            if (!loaded)
            {
                // Set before the load, so a missing file is looked up only once; later reads
                // return the cached null.
                loaded = true;
                TextAsset manifest = Resources.Load<TextAsset>("UnityCloudBuildManifest.json");
                if (manifest != null)
                {
                    // JSON keys with no matching field are ignored, and fields the JSON lacks stay
                    // null.
                    instance = JsonUtility.FromJson<UnityCloudBuildManifest>(manifest.text);
                }
            }
            return instance;
        }
    }
}
