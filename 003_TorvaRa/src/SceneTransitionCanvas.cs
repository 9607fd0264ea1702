/*
 * Keeps one transition overlay across scenes: RunTransition plays the Show animation and waits for
 * the next scene load. One real-time second after the load the overlay plays Hide, and a second
 * after that it is deactivated.
 */
using UnityEngine;

public class SceneTransitionCanvas : PersistentSingleton<SceneTransitionCanvas>
{
    [SerializeField] private Animator animator;

    protected override bool DestroyGameObject { get { return true; } }

    Coroutine hideIECoroutine = null;

    protected override void Initialize()
    {
        base.Initialize();
    }

    public void RunTransition()
    {
        Show();
    }

    private void Show()
    {
        // Stopping a pending hide keeps an earlier load from hiding this new transition.
        if (hideIECoroutine != null)
        {
            StopCoroutine(hideIECoroutine);
        }

        // Removing the handler before adding it keeps it registered once, however many times Show
        // runs.
        UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;

        UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;

        animator.gameObject.SetActive(true);

        animator.SetTrigger("Show");
    }

    private void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
    {
        if (hideIECoroutine != null)
        {
            StopCoroutine(hideIECoroutine);
        }

        hideIECoroutine = StartCoroutine(HideIE());
    }

    private System.Collections.IEnumerator HideIE()
    {
        yield return new WaitForSecondsRealtime(1);

        animator.SetTrigger("Hide");

        yield return new WaitForSecondsRealtime(1);

        animator.gameObject.SetActive(false);
    }
}
