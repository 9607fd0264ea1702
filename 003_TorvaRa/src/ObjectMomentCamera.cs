/*
 * Shows one prefab on a spinning mount. Awake loops a linear 360-degree turn of objectPosition
 * every 10 seconds, forever. ShowObject activates this object and spawns the prefab as a child of
 * the mount, on the mount's layer. HideObject fires the Hide trigger, waits briefly, then
 * deactivates the rig and destroys the spawned instance.
 */
using UnityEngine;
using DG.Tweening;

public class ObjectMomentCamera : MonoBehaviour
{
    [SerializeField]
    private Transform objectPosition;
    [SerializeField]
    private Animator objectAnimator;

    private GameObject currentObject;

    private void Awake()
    {
        Sequence objectRotateSequence = DOTween.Sequence();
        Tween rotateTween = objectPosition.DORotate(new Vector3(0f, 360, 0f), 10f, RotateMode.FastBeyond360).SetEase(Ease.Linear);
        objectRotateSequence.Append(rotateTween).SetLoops(-1);
    }

    public void ShowObject(GameObject objectPrefab)
    {
        gameObject.SetActive(true);
        currentObject = Instantiate(objectPrefab, objectPosition.position, objectPosition.rotation, objectPosition);
        currentObject.layer = objectPosition.gameObject.layer;
    }

    public void HideObject()
    {
        objectAnimator.SetTrigger("Hide");
        StartCoroutine(DisableIE());
    }

    private System.Collections.IEnumerator DisableIE()
    {
        // The wait uses real time, so the hide still finishes while the time scale is zero.
        yield return new WaitForSecondsRealtime(.3f);
        gameObject.SetActive(false);
        if(currentObject != null)
        {
            Destroy(currentObject);
        }
    }
}
