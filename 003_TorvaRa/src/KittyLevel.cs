/*
 * A level label on a world-space canvas that closes itself with an animation and then destroys its
 * object. Configure stores the timing and, when autoHide is set, starts the close sequence at
 * once. HideMenu either destroys the object immediately or starts the same sequence. HideMenuIE
 * waits, fires the Animator's Close trigger and allows 0.25 s of real time, then DestroyIE removes
 * the object at the end of a frame.
 */
using TorvaRa;

using UnityEngine;

using TMPro;

using System.Collections;

public class KittyLevel : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI level;
    
    private Animator animator;

    public TextMeshProUGUI Level
    {
        get
        {
            return level;
        }
    }

    void Awake()
    {
        animator = GetComponent<Animator>();
    }

    void Start()
    {
        // Keep the canvas looking pretty.
        GetComponentInChildren<Canvas>().worldCamera = MasterCamera.Instance.WorldSpaceUICam;
    }

    private bool autoHide;
    private float secondsTillHide;
    public void Configure(bool autoHide = true, float secondsTillHide = 2.0f)
    {
        this.autoHide = autoHide;
        this.secondsTillHide = secondsTillHide;

        if (autoHide)
        {
            StartCoroutine(HideMenuIE());
        }
    }

    public void HideMenu(bool forceClose = false)
    {
        // we are forcing the close, destroy it.
        if (forceClose)
        {
            Destroy(gameObject);
            return;
        }

        // Make sure we are active.
        if (gameObject.activeInHierarchy)
        {
            // Otherwise start the coroutine to close and destroy it.
            StartCoroutine(HideMenuIE());
        }
    }

    private IEnumerator HideMenuIE()
    {
        if (autoHide)
        {
            yield return new WaitForSecondsRealtime(secondsTillHide);
        }
        else
        {
            yield return new WaitForEndOfFrame();
        }

        animator.SetTrigger("Close");
        yield return new WaitForSecondsRealtime(0.25f);
        StartCoroutine(DestroyIE());
    }

    private IEnumerator DestroyIE()
    {
        yield return new WaitForEndOfFrame();

        Destroy(gameObject);
    }

}
