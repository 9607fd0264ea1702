using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

using TorvaRa.Networking.UserData;

public class RemoteDataReplace : MonoBehaviour
{
    /// <summary>
    /// Static so the values set before LoadScene survive into the new scene's Awake.
    /// </summary>
    static MKUserData.ConflictResolutionCallback resolveCallback;
    static bool resetToFreshDebug;

    [SerializeField] private GameObject resetPopup;

    /// <summary>
    /// Chooses the reset path or the replace path by the mode set in the static entry point that
    /// loaded this scene.
    /// </summary>
    private void Awake() {
        if (resetToFreshDebug)
            StartCoroutine(ProcessDataReset());
        else
            StartCoroutine(ProcessDataReplace());
    }

    /// <summary>
    /// The callback is stored and the scene reloaded; the callback is only invoked after
    /// PlayerManager is torn down.
    /// </summary>
    public static void ResolveWithRemoteData(MKUserData.ConflictResolutionCallback resolveCallback) {
        RemoteDataReplace.resolveCallback = resolveCallback;
        resetToFreshDebug = false;

        SceneManager.LoadScene("RemoteDataReplace", LoadSceneMode.Single);
    }

    public static void ResetAndClearData() {
        resolveCallback = null;
        resetToFreshDebug = true;
        SceneManager.LoadScene("RemoteDataReplace", LoadSceneMode.Single);
    }

    private IEnumerator ProcessDataReplace() {
        Debug.LogWarning("ProcessDataReplace starting...");
        // Each wait lets Destroy finish and the frame settle before the next step.
        yield return new WaitForEndOfFrame();

        // First, we destroy our Player Manager since it likely has states that are going to be wrong since we've cleared out the MKUserData
        Debug.LogWarning("Clearing out player manager....");
        PlayerManager playerManager = FindObjectOfType<PlayerManager>();
        if (playerManager != null) {
            Destroy(playerManager.gameObject);
        }
        yield return new WaitForEndOfFrame();

        // Resolve with remote data
        resolveCallback(TorvaRa.Networking.UserData.ConflictResolutionType.Remote);
        yield return new WaitForEndOfFrame();
        PlayerKitties.needsImageRegen = true;


        // Restores normal time in case the scene was entered while paused.
        Time.timeScale = 1f;

        // Finally, load the main scene
        Debug.LogWarning("Loading back to home scene....");
        SceneManager.LoadScene("Home", LoadSceneMode.Single);
    }

    private IEnumerator ProcessDataReset() {
        Debug.LogWarning("ProcessDataReset starting...");
        yield return new WaitForEndOfFrame();

        // First, we destroy our Player Manager since it likely has states that are going to be wrong since we've cleared out the MKUserData
        Debug.LogWarning("Clearing out player manager....");
        PlayerManager playerManager = FindObjectOfType<PlayerManager>();
        if (playerManager != null) {
            Destroy(playerManager.gameObject);
        }
        yield return new WaitForEndOfFrame();

        // Delete ALL data, locally
        MKUserData.DeleteAll(includeUntracked: false);

        // Set us to debug mode so we can tell we need to prompt the user to close the game
        MKUserData.SetBool("MKNet_Debug", true);

        // Save it to the server
        MKUserData.onServerSaveComplete += onSaveComplete;
        MKUserData.SaveToServer(fullReplace: false);
    }

    private void onSaveComplete(bool success) {
        resetPopup.SetActive(true);
    }
}
