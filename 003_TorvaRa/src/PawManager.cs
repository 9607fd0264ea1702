using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Places the tutorial hands: UI hands under the hand canvas pointing at buttons, world hands in
/// the house pointing at cats, rooms and furniture. Every hand it places is tracked until cleaned up.
/// </summary>
public class PawManager : BetterSingleton<PawManager>
{
    [SerializeField]
    private TutorialHand uiHandPrefab;
    [SerializeField]
    private TutorialHand worldHandPrefab;
    [SerializeField]
    private Transform uiHandParent;
    [SerializeField]
    private Transform worldHandParent;

    private readonly List<TutorialHand> uiHands = new List<TutorialHand>();
    private readonly List<TutorialHand> worldHands = new List<TutorialHand>();

    public TutorialHand PlayTapHandOnUI(RectTransform target, float delay = 0f, float scale = 1f)
    {
        TutorialHand hand = CreateHand(uiHandPrefab, uiHandParent != null ? uiHandParent : transform);
        hand.PlayTap(target, Vector3.zero, delay, scale);
        uiHands.Add(hand);
        return hand;
    }

    public TutorialHand PlayTapHandInWorld(Vector3 position, float delay = 0f, float scale = 1f, bool faceCamera = true)
    {
        TutorialHand hand = CreateWorldHand(faceCamera);
        hand.PlayTap(position, delay, scale);
        return hand;
    }

    public TutorialHand PlayTapHandInWorld(Transform target, float delay = 0f, float scale = 1f)
    {
        return PlayTapHandInWorld(target, Vector3.zero, delay, scale);
    }

    public TutorialHand PlayTapHandInWorld(Transform target, Vector3 offset, float delay = 0f, float scale = 1f)
    {
        TutorialHand hand = CreateWorldHand(true);
        hand.PlayTap(target, offset, delay, scale);
        return hand;
    }

    /// <summary>
    /// Drags from the target to a world position.
    /// </summary>
    public TutorialHand PlayDragHandInWorld(Transform from, Vector3 toPosition, float delay = 0f, float scale = 1f)
    {
        return PlayDragHandInWorld(from, Vector3.zero, null, toPosition, delay, scale);
    }

    public TutorialHand PlayDragHandInWorld(Transform from, Vector3 fromOffset, Transform to, Vector3 toOffset, float delay = 0f, float scale = 1f)
    {
        TutorialHand hand = CreateWorldHand(true);
        hand.PlayDrag(from, fromOffset, to, toOffset, delay, scale);
        return hand;
    }

    private TutorialHand CreateWorldHand(bool faceCamera)
    {
        TutorialHand hand = CreateHand(worldHandPrefab, worldHandParent);
        hand.FaceCamera = faceCamera;
        worldHands.Add(hand);
        return hand;
    }

    /// <summary>
    /// Without a prefab a plain hand is built: a paw image under a TutorialHand.
    /// </summary>
    private TutorialHand CreateHand(TutorialHand prefab, Transform parent)
    {
        if (prefab != null)
        {
            return Instantiate(prefab, parent);
        }
        GameObject handObject = new GameObject("TutorialHand");
        handObject.transform.SetParent(parent, false);
        GameObject paw = new GameObject("Paw");
        paw.AddComponent<Image>();
        paw.transform.SetParent(handObject.transform, false);
        return handObject.AddComponent<TutorialHand>();
    }

    /// <summary>
    /// Instant removes the hand at once; otherwise it shrinks away first.
    /// </summary>
    public void CleanupHand(TutorialHand hand, bool instant = false)
    {
        if (hand == null)
        {
            return;
        }
        uiHands.Remove(hand);
        worldHands.Remove(hand);
        if (instant)
        {
            Destroy(hand.gameObject);
        }
        else
        {
            hand.ForceHide(true);
        }
    }

    public void CleanupUIHands(bool instant = false)
    {
        foreach (TutorialHand hand in uiHands.ToArray())
        {
            CleanupHand(hand, instant);
        }
        uiHands.Clear();
    }

    public void CleanupAllHands(bool instant = false)
    {
        CleanupUIHands(instant);
        foreach (TutorialHand hand in worldHands.ToArray())
        {
            CleanupHand(hand, instant);
        }
        worldHands.Clear();
    }

    /// <summary>
    /// Draws the object above its canvas by the given number of sorting orders.
    /// </summary>
    public static void AddOverrideCanvas(GameObject target, int sortingOrderOffset)
    {
        Canvas parentCanvas = target.transform.parent != null ? target.transform.parent.GetComponentInParent<Canvas>() : null;
        Canvas canvas = target.GetComponent<Canvas>();
        if (canvas == null)
        {
            canvas = target.AddComponent<Canvas>();
        }
        canvas.overrideSorting = true;
        canvas.sortingOrder = (parentCanvas != null ? parentCanvas.sortingOrder : 0) + sortingOrderOffset;
    }
}
