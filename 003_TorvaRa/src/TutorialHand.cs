/*
 * Animates a tutorial paw that either taps at one point or drags between two, repeating while
 * Looping is true. PlayTap and PlayDrag store anchors, stop any running sequence and start TapIE
 * or DragIE. If the object is inactive, the request is parked in the pending fields and OnEnable
 * starts it. The sequences wait in real time and use tweens set to ignore time scale, so they keep
 * playing while the game's time scale is zero. ForceHide stops the sequence, shrinks the paw and
 * can destroy the object.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class TutorialHand : MonoBehaviour {
    private UnityEngine.UI.Image pawImage;
    private TMPro.TextMeshProUGUI pawInfo;
    [SerializeField]
    private Sprite normalSprite;
    [SerializeField]
    private Sprite clickedSprite;
    private Anchor primaryAnchor;
    private Anchor secondaryAnchor;
    /// <summary>
    /// A coroutine cannot be started on an inactive object, so a request made then is kept in these
    /// fields until OnEnable replays it.
    /// </summary>
    private bool pendingTap = false;
    private bool pendingDrag = false;
    private float pendingDelay;
    private float pendingScale;
    [SerializeField]
    private float scaleTime = 0.2f;
    /// <summary>
    /// Target scale for the expand tweens, set from the scale argument at the start of each loop.
    /// </summary>
    private float baseScale = 1f;
    private bool looping = true;
    public bool Looping {
        get { return looping; }
        set { looping = value; }
    }
    private float tapHoldTime = 0.4f;
    public float TapHoldTime  {
        get { return this.tapHoldTime; }
        set { tapHoldTime = value; }
    }
    private float loopDelay = 1f;
    public float LoopDelay  {
        get { return loopDelay; }
        set { loopDelay = value; }
    }

    public bool FaceCamera { get; set; }

    void Awake() {
        pawImage = GetComponentInChildren<UnityEngine.UI.Image>();
        // The paw starts at scale zero so it is invisible until the first expand. raycastTarget is
        // off so the paw never blocks taps on UI beneath it.
        pawImage.transform.localScale = Vector3.zero;
        pawImage.raycastTarget = false;
        // Passing true also finds the label when it is inactive, so ShowInfo can turn it on later.
        pawInfo = GetComponentInChildren<TMPro.TextMeshProUGUI>(true);
    }

    void Start() {
        if (FaceCamera) {
            LookAtCamera(Camera.main);
        }
    }

    void Update() {
        // Only a tap, which has no second anchor, follows its target every frame. During a drag,
        // the sequence and its DOMove tween position the paw instead.
        if (primaryAnchor != null && secondaryAnchor == null) {
            transform.position = primaryAnchor.GetPosition();
        }
        if (FaceCamera) {
            LookAtCamera(Camera.main);
        }
    }

    void OnEnable() {
        if (pendingTap) {
            pendingTap = false;
            StartCoroutine(TapIE(pendingDelay, pendingScale));
            // Set to -1 once consumed. They are only read again after a new request overwrites
            // them.
            pendingDelay = pendingScale = -1f;
        }
        else if (pendingDrag) {
            pendingDrag = false;
            StartCoroutine(DragIE(pendingDelay, pendingScale));
            pendingDelay = pendingScale = -1f;
        }
    }

    public void ShowInfo(bool show = true) {
        if (pawInfo != null) {
            pawInfo.gameObject.SetActive(show);
        }
    }

    public void PlayTap(Vector3 worldPos, float delay = 0, float scale = 1f) {
        PlayTap((Transform)null, worldPos, delay, scale);
    }

    public void PlayTap(Transform trackingTarget, Vector3 offset, float delay = 0, float scale = 1f) {
        primaryAnchor = new Anchor(trackingTarget, offset);
        secondaryAnchor = null;
        // Ends any running tap, drag or hide sequence, so only one sequence drives the paw. Tweens
        // already in flight are not killed here.
        StopAllCoroutines();
        if (gameObject.activeInHierarchy) {
            StartCoroutine(TapIE(delay, scale));
        }
        else {
            pendingTap = true;
            pendingDelay = delay;
            pendingScale = scale;
        }
    }

    IEnumerator TapIE(float delay = 0f, float scale = 1f) {
        if (delay > 0f) {
            yield return new WaitForSecondsRealtime(delay);
        }
        // One tap cycle with defaults: expand 0.2 s, pause 0.4 s, clicked sprite for tapHoldTime
        // 0.4 s, release, pause 0.4 s, then shrink. That is 1.4 s before shrinking, plus loopDelay
        // 1 s. The shrink is not awaited, and the next expand resets the scale to zero.
        do {
            baseScale = scale;
            transform.position = primaryAnchor.GetPosition();
            PlayUnClick();
            yield return new WaitForSecondsRealtime(PlayExpand(scaleTime));
            yield return new WaitForSecondsRealtime(0.4f);
            PlayClick();
            yield return new WaitForSecondsRealtime(tapHoldTime);
            PlayUnClick();
            yield return new WaitForSecondsRealtime(0.4f);
            PlayShrink(scaleTime);
            // Looping is checked only after a whole cycle, so setting it false lets the current
            // cycle finish. The loop delay is skipped when it is zero or negative.
            if (looping && loopDelay > 0) {
                yield return new WaitForSecondsRealtime(loopDelay);
            }
        } while(looping);
    }

    public void PlayDrag(Vector3 startWorldPos, Vector3 endWorldPos, float delay = 0, float scale = 1f) {
        PlayDrag((Transform)null, startWorldPos, (Transform)null, endWorldPos, delay, scale);
    }

    public void PlayDrag(Transform from, Vector3 fromOffset, Transform to, Vector3 toOffset, float delay = 0, float scale = 1f) {
        primaryAnchor = new Anchor(from, fromOffset);
        secondaryAnchor = new Anchor(to, toOffset);
        StopAllCoroutines();
        if (gameObject.activeInHierarchy) {
            StartCoroutine(DragIE(delay, scale));
        }
        else { 
            pendingDrag = true;
            pendingDelay = delay;
            pendingScale = scale;
        }
    }

    IEnumerator DragIE(float delay,  float scale) {
        if (delay > 0f) {
            yield return new WaitForSecondsRealtime(delay);
        }
        do {
            baseScale = scale;
            transform.position = primaryAnchor.GetPosition();
            PlayUnClick();
            yield return new WaitForSecondsRealtime(PlayExpand(scaleTime));
            yield return new WaitForSecondsRealtime(0.4f);
            PlayClick();
            yield return new WaitForSecondsRealtime(0.2f);
            // The destination is read once when the move starts, so a moving target is not
            // followed. The 0.8 s wait covers the 0.6 s move plus a 0.2 s hold at the end.
            transform.DOMove(secondaryAnchor.GetPosition(), 0.6f).SetUpdate(true);
            yield return new WaitForSecondsRealtime(0.8f);
            PlayUnClick();
            yield return new WaitForSecondsRealtime(0.3f);
            PlayShrink(scaleTime);
            if (looping && loopDelay > 0) {
                yield return new WaitForSecondsRealtime(loopDelay);
            }
        } while(looping);
    }

    public void ForceHide(bool destroyOnHide = false) {
        StopAllCoroutines();
        // When the object is inactive and destroyOnHide is false, nothing happens beyond stopping
        // coroutines, and the paw keeps its current scale.
        if (gameObject.activeInHierarchy) {
            StartCoroutine(ForceHideIE(destroyOnHide));
        }
        else if (destroyOnHide) {
            Destroy(gameObject);
        }
    }

    IEnumerator ForceHideIE(bool destroyOnHide) {
        DOTween.Kill(gameObject);
        DOTween.Kill(pawImage);
        yield return new WaitForEndOfFrame();
        // Unlike the tap and drag sequences, this wait uses scaled time before the optional
        // destroy.
        yield return new WaitForSeconds(PlayShrink(scaleTime));
        if (destroyOnHide) {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Returns the duration so callers can yield on it directly. Scale is reset to zero first so
    /// every expand grows from nothing.
    /// </summary>
    private float PlayExpand(float time) {
        pawImage.transform.localScale = Vector3.zero;
        pawImage.transform.DOScale(baseScale, time).SetEase(Ease.InOutExpo).SetUpdate(true);
        if (pawInfo != null) {
            pawInfo.transform.localScale = Vector3.zero;
            pawInfo.transform.DOScale(baseScale, time).SetEase(Ease.InOutExpo).SetUpdate(true);
        }
        return time;
    }

    private float PlayShrink(float time) {
        pawImage.transform.DOScale(0f, time).SetEase(Ease.InOutExpo).SetUpdate(true);
        if (pawInfo != null) {
            pawInfo.transform.DOScale(0f, time).SetEase(Ease.InOutExpo).SetUpdate(true);
        }  
        return time;     
    }

    private void PlayClick() {
        pawImage.sprite = clickedSprite;
    }

    private void PlayUnClick() {
        pawImage.sprite = normalSprite;
    }

    private void LookAtCamera(Camera camera = null) {
        if (camera == null) {
            camera = Camera.main;
        }
        Vector3 lookVector = camera.transform.position - transform.position;
        Quaternion rotation = Quaternion.LookRotation(lookVector);
        transform.rotation = rotation;
        // LookRotation aims the forward axis at the camera. The extra 180° yaw turns it to point
        // away from the camera, the direction a world-space canvas faces when viewed head-on.
        transform.Rotate(0f, 180f, 0f);
    }

    [Serializable]
    public class Anchor {
        [SerializeField]
        private Transform target;
        [SerializeField]
        private Vector3 position;

        public Anchor(Transform target, Vector3 position) {
            this.target = target;
            this.position = position;
        }

        /// <summary>
        /// With no target, the offset is an absolute world position. With a target, it is added to
        /// the target's current position; for example, a target at (2,0,1) with offset (0,1,0)
        /// gives (2,1,1). The position is re-read on each call.
        /// </summary>
        public Vector3 GetPosition() {
            if (target == null) {
                return position;
            }
            return target.position + position;
        }
    }
}
