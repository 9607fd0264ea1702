/*
 * A lazily created singleton MonoBehaviour on a persistent GameObject gives code a host to run
 * coroutines on. It also provides a wait measured in real time, so it ignores Time.timeScale.
 */
using UnityEngine;

public class CoroutineHelper : MonoBehaviour
{
    private static CoroutineHelper _instance;
    public static CoroutineHelper Instance
    {
        get
        {
            // Created on first access and kept across scene loads by DontDestroyOnLoad.
            if (_instance == null)
            {
                var go = new GameObject();
                _instance = go.AddComponent<CoroutineHelper>();
                go.name = "CoroutineHelper";
                DontDestroyOnLoad(go);
            }
            return _instance;
        }
    }

    public static System.Collections.IEnumerator WaitForRealSeconds(float time)
    {
        float start = Time.realtimeSinceStartup;
        // Yields one frame at a time until the real-time clock passes start plus time.
        while (Time.realtimeSinceStartup < start + time)
        {
            yield return null;
        }
    }
}
