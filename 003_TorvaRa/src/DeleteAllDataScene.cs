/*
 * Runs a full reset once the component wakes: it waits for MKUserData to go idle, destroys any
 * PlayerManager, clears prefs, restores normal time scale and loads the loader scene.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

using TorvaRa;
using TorvaRa.Networking.UserData;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class DeleteAllDataScene : MonoBehaviour
{

    void Awake()
    {
		MKLog.Log ("[DeleteAllDataScene] Awake Called", null);

		StartCoroutine (LoadLoaderSceneIE ());
    }

	private IEnumerator LoadLoaderSceneIE()
	{
		MKLog.Log ("[LoadLoaderSceneIE] Starting...", null);

		yield return new WaitForEndOfFrame ();

		MKLog.Log ("[LoadLoaderSceneIE] Waiting for MKUserData Idle state...", null);
		// Polls every 0.1 real-time seconds, so a zero time scale does not stall the wait.
		while (MKUserData.CurrentState != MKUserData.State.Idle)
		{
			yield return new WaitForSecondsRealtime(0.1f);			
		}

		MKLog.Log ("[LoadLoaderSceneIE] Deleting Player Manager", null);
		PlayerManager playerManager = FindObjectOfType<PlayerManager> ();
		if (playerManager != null) 
		{
			Destroy (playerManager.gameObject);
		}

		// Two frame ends pass so the Destroy above has taken effect before prefs are cleared.
		yield return new WaitForEndOfFrame ();
		yield return new WaitForEndOfFrame ();

		MKLog.Log ("[LoadLoaderSceneIE] Clearing Prefs", null);
		MKPlayerPrefs.ClearPrefs ();

		MKLog.Log ("[LoadLoaderSceneIE] Setting Time Scale to 1", null);
		Time.timeScale = 1;

		MKLog.Log ("[LoadLoaderSceneIE] Loading LoaderScene scene", null);
		SceneManager.LoadScene (Utils.Scenes.LoaderScene);
	}
}
