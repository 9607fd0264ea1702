/*
 * A placed piece of furniture that kitties walk up to, drop onto or sleep on. It keeps a list of
 * occupying kitties against a capacity. KittyWalkingToProp and AddKittyInteraction add to the
 * list, InteractionComplete and PurgeInteractingKitties remove from it, and IsAvailable and
 * IsAvailableForDrop prune it and query it. InteractionBegan advances a prop cycle that drives
 * both the animator and which audio entry TriggerAudio plays. Assigning Data loads a saved
 * last-interaction date. From that point AddInteraction scales XP down through a decay table, and
 * Update resets the decay once the reset duration has passed. Other methods handle the show/hide
 * scale tween, the shader swap for transparency, and pulsing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using DG.Tweening;

public class FurnitureItem : MonoBehaviour, IDragHandler
{
    [SerializeField]
    private int maxNumberKitties = 1;
    [SerializeField]
    private List<KittyController> currentKittiesUsingProp;
    [SerializeField]
    private string propCycleParameterName = string.Empty;
    /// <summary>
    /// -1 means no interactions since the last reset. AddInteraction increments before indexing
    /// DecayXP, so the first interaction uses index 0.
    /// </summary>
    private int interactionCount = -1;
    private Material furnitureMat;
    private bool isTransparent;

    [Header("Pulse Parameters")]
    [SerializeField]
    private Transform pulseAnchor;

    [SerializeField]
    private PulseProfile pulseConfig;

    [Header("Animation Positions")]
    [SerializeField]
    private Transform animationOffsetAnchor;
    [SerializeField]
    private Transform entryPosition;
    [SerializeField]
    private Transform dropPosition;
    [SerializeField]
    private Transform exitPosition;

    [Header("Animation Triggers")]
    [SerializeField]
    private string dropTrigger;
    [SerializeField]
    private string walkUpTrigger;
    [SerializeField]
    private string sleepingTrigger;

    [Header("Audio")]
    [SerializeField]
    private FurnitureAudio[] dropAudio;
    [SerializeField]
    private FurnitureAudio[] walkupAudio;

    [Header("Placement")]
    [SerializeField]
    private BoxCollider furnitureBuffer;

    private ShopFurnitureItem data;

    /// <summary>
    /// currentPropCycle wraps back to 0 on reaching this value.
    /// </summary>
    [SerializeField]
    private int totalPropCycles;

    private int currentPropCycle;

    private Animator animator;
    /// <summary>
    /// Copied from Data.GetCount() whenever Data is assigned.
    /// </summary>
    private int placed;
    /// <summary>
    /// One-shot flag: the next InteractionBegan forces cycle 1 and clears it.
    /// </summary>
    private bool forceToUseAnimationB;

    /// <summary>
    /// Prefix for the saved date key; the item id is appended in SetInteractionDate.
    /// </summary>
    private const string lastInteractionDatePref = "FurnitureItem_LastInteraction_";

    /// <summary>
    /// DateTime.MaxValue means no decay-reset timer is running.
    /// </summary>
    public ObservablePrefDateTime LastInteractionDate;

    public enum PropInteractionTypes
    {
        WalkUp,
        Drop,
        Sleep
    }

    private Renderer[] renderers;
    private Collider[] colliders;
    /// <summary>
    /// Starts false, so the first SetRenderersActive(true) runs the scale-in tween.
    /// </summary>
    private bool renderersEnabled;

    private Coroutine pulseRoutine;
    /// <summary>
    /// Sources started by PlayAudio. Update drops finished ones.
    /// </summary>
    private List<AudioSource> activeAudio;
    private bool audioPaused;

    private NavMeshObstacle navMeshObstacle;

    public bool IsAvailable
    {
        get
        {
            // Prunes destroyed kitties (Unity null) before comparing the count with capacity.
            currentKittiesUsingProp = currentKittiesUsingProp.Where(x => x != null).ToList();
            if (currentKittiesUsingProp.Count < maxNumberKitties)
            {
                return true;
            }

            return false;
        }
    }

    public bool IsAvailableForDrop
    {
        get
        {
            currentKittiesUsingProp = currentKittiesUsingProp.Where(x => x != null).ToList();
            // Iterates backwards so RemoveAt doesn't skip entries. It drops kitties that are
            // neither walking to a prop nor running a prop animation, and kitties now bound to
            // another prop.
            for (int i = currentKittiesUsingProp.Count - 1; i >= 0; i--)
            {
                bool kittyNotWalkingToProp = currentKittiesUsingProp[i].CurrentAction != KittyController.CurrentActions.RunningPropAnim && currentKittiesUsingProp[i].CurrentAction != KittyController.CurrentActions.WalkingToProp;
                bool kittyDifferentProp = currentKittiesUsingProp[i].CurrentProp != null && currentKittiesUsingProp[i].CurrentProp != this;
                if (currentKittiesUsingProp[i] == null || kittyNotWalkingToProp || kittyDifferentProp)
                {
                    currentKittiesUsingProp.RemoveAt(i);
                }
            }

            if (currentKittiesUsingProp.Count < maxNumberKitties)
            {
                return true;
            }

            // At capacity, the item still counts as available if any occupant's walk can be
            // cancelled. AddKittyInteraction evicts such a kitty using the same 0.2f check.
            for (int i = 0; i < currentKittiesUsingProp.Count; i++)
            {
                var kitty = currentKittiesUsingProp[i];

                if (kitty.CanKittyPropWalkBeCancelled(0.2f))
                {
                    return true;
                }
            }

            return false;
        }
    }

    public Transform AnimationOffsetAnchor
    {
        get
        {
            // Falls back to this object's own transform when no anchor is assigned.
            return animationOffsetAnchor == null ? transform : animationOffsetAnchor;
        }
    }

    public Transform EntryPosition
    {
        get
        {
            return entryPosition;
        }
    }

    public Transform DropPosition
    {
        get
        {
            return dropPosition;
        }
    }

    public Transform ExitPosition
    {
        get
        {
            return exitPosition;
        }
    }

    public string DropTrigger
    {
        get
        {
            return dropTrigger;
        }
    }

    public string WalkUpTrigger
    {
        get
        {
            return walkUpTrigger;
        }
    }

    public string SleepingTrigger
    {
        get
        {
            return sleepingTrigger;
        }
    }

    public BoxCollider FurnitureBuffer
    {
        get
        {
            return furnitureBuffer;
        }
    }

    public ShopFurnitureItem Data
    {
        get
        {
            return data;
        }

        set
        {
            data = value;
            // Data must be assigned before AddInteraction, because XPDecay reads the
            // LastInteractionDate created here.
            SetInteractionDate();
        }
    }

    public string PropCycleParameterName
    {
        get
        {
            return propCycleParameterName;
        }

        set
        {
            propCycleParameterName = value;
        }
    }

    public int CurrentPropCycle
    {
        get
        {
            return currentPropCycle;
        }

        set
        {
            currentPropCycle = value;
        }
    }

    public int InteractionCount
    {
        get
        {
            return interactionCount;
        }
    }

    public int Placed
    {
        get
        {
            return placed;
        }

        set
        {
            placed = value;
        }
    }

    public bool ForceToUseAnimationB
    {
        get
        {
            return forceToUseAnimationB;
        }
        set
        {
            forceToUseAnimationB = value;
        }
    }

    NavMeshObstacle NavMeshObstacle
    {
        get
        {
            if (navMeshObstacle == null)
            {
                // Looked up lazily and cached on first use.
                navMeshObstacle = GetComponent<NavMeshObstacle>();
            }
            return navMeshObstacle;
        }
    }

    private void Awake()
    {
        // Other methods null-check this list because they may run before Awake.
        currentKittiesUsingProp = new List<KittyController>();
        animator = this.GetComponent<Animator>();
        // Without the includeInactive flag this misses inactive children. Because the result is
        // non-null, the lazy fetch in SetRenderersActive never replaces it.
        renderers = GetComponentsInChildren<Renderer>();
    }

    private void Update()
    {
        // Null until Data is assigned.
        if (LastInteractionDate == null)
        {
            return;
        }

        if (LastInteractionDate.Value == System.DateTime.MaxValue)
        {
            return;
        }

        // Example: with ResetXPDuration 60 and a last interaction 61 minutes ago, the date returns
        // to MaxValue and the count to -1, so the next AddInteraction is scaled by DecayXP[0]
        // again. The early return also skips audio pruning for that frame.
        double minutesSinceLastInteraction = (System.DateTime.Now - LastInteractionDate.Value).TotalMinutes;
        if (minutesSinceLastInteraction >= PlayerDataManager.Instance.Furniture.ResetXPDuration)
        {
            LastInteractionDate.Value = System.DateTime.MaxValue;
            interactionCount = -1;
            return;
        }

        if (activeAudio != null && activeAudio.Count > 0 && !audioPaused)
        {
            // Backwards so RemoveAt doesn't skip entries. This only runs while audioPaused is
            // false.
            for (int i = activeAudio.Count - 1; i >= 0; i--)
            {
                if (!activeAudio[i].isPlaying)
                {
                    activeAudio.RemoveAt(i);
                }
            }
        }    
    }

    private void ResetNavMeshObstacle()
    {
        if (NavMeshObstacle != null)
        {
            // Runs when the scale-in tween completes, toggling the obstacle off and on once the
            // furniture is back at full scale.
            NavMeshObstacle.enabled = false;
            NavMeshObstacle.enabled = true;
        }
    }

    public void SetRenderersActive(bool active)
    {
        // The tween runs only on a real state change. Showing snaps to zero scale and grows to one
        // over 0.2 seconds; hiding shrinks to zero.
        if (renderersEnabled != active)
        {
            if (active)
            {
                transform.localScale = Vector3.zero;
                transform.DOScale(Vector3.one, 0.2f).OnComplete(ResetNavMeshObstacle);
            }
            else
            {
                transform.localScale = Vector3.one;
                transform.DOScale(Vector3.zero, 0.2f);
            }
        }

        if (animator != null)
        {
            animator.enabled = active;
        }

        if (renderers == null)
        {
            renderers = GetComponentsInChildren<Renderer>(true);
        }

        if (colliders == null)
        {
            colliders = GetComponentsInChildren<Collider>(true);
        }

        if (colliders == null)
        {
            return;
        }

        for (int i = 0; i < colliders.Length; i++)
        {
            Collider currentCollider = colliders[i];
            if (currentCollider != null)
            {
                currentCollider.enabled = active;
            }
        }


        if (renderers == null)
        {
            return;
        }

        for (int i = 0; i < renderers.Length; i++)
        {
            Renderer renderer = renderers[i];
            if (renderer.name.Contains("ShadowWall"))
            {
                // Renderers whose name contains "ShadowWall" are deactivated whether showing or
                // hiding.
                renderer.gameObject.SetActive(false);
            }
            else
            {
                renderer.gameObject.SetActive(active);
            }
        }

        renderersEnabled = active;
    }

    private void SetInteractionDate()
    {
        // The key is per item id and defaults to MaxValue. A stored date in the future, including
        // MaxValue, gives -1 (fresh decay). A past date means the table was used up, so the count
        // is set to DecayXP.Length and XP stays 0 until Update resets it.
        LastInteractionDate = new ObservablePrefDateTime(lastInteractionDatePref + Data.ItemId, System.DateTime.MaxValue);
        interactionCount = LastInteractionDate.Value > System.DateTime.Now ? -1 : PlayerDataManager.Instance.Furniture.DecayXP.Length;
        placed = Data.GetCount();
    }

    public int AddInteraction(int xp)
    {
        interactionCount++;
        // Example: with DecayXP {1, 0.5, 0.25} and xp 10, successive calls return 10, 5 and 3 (the
        // ceiling of 2.5), then 0 from the fourth call on.
        return XPDecay(xp);
    }

    private int XPDecay(int xp)
    {
        if (interactionCount < PlayerDataManager.Instance.Furniture.DecayXP.Length)
        {
            return Mathf.CeilToInt(xp * PlayerDataManager.Instance.Furniture.DecayXP[interactionCount]);
        }
        else
        {
            // Starts the reset timer only if it isn't already running, so later used-up
            // interactions don't push the reset back.
            if (LastInteractionDate.Value > System.DateTime.Now)
            {
                LastInteractionDate.Value = System.DateTime.Now;
            }

            return 0;
        }
    }

    public void KittyWalkingToProp(KittyController kitty)
    {
        if (kitty == null)
        {
            return;
        }

        if (currentKittiesUsingProp == null)
        {
            return;
        }

        // Unlike AddKittyInteraction, this appends without checking capacity.
        currentKittiesUsingProp.Add(kitty);
    }

    public void InteractionBegan(KittyController kitty, PropInteractionTypes interactionType)
    {
        if (kitty == null)
        {
            return;
        }

        // Any pulse highlight stops as soon as a kitty starts interacting.
        SetPulsing(false);
        currentPropCycle++;
        // Example: with totalPropCycles 3 the cycle goes 0→1→2→0. With 0 it stays at 0.
        if (currentPropCycle >= totalPropCycles)
        {
            currentPropCycle = 0;
        }

        // Overrides the wrapped value for this one interaction only.
        if (forceToUseAnimationB)
        {
            forceToUseAnimationB = false;
            currentPropCycle = 1;
        }

        // WalkUp interactions are not registered as occupancy here.
        if (interactionType != PropInteractionTypes.WalkUp)
        {
            AddKittyInteraction(kitty);
        }

        if (animator != null)
        {
            // The cycle integer is set before the triggers. Idle is always triggered; Sleep gets
            // no extra trigger.
            animator.SetInteger(propCycleParameterName, currentPropCycle);
            animator.SetTrigger("Idle");

            if (interactionType == PropInteractionTypes.Drop)
            {
                animator.SetTrigger("Drop");
            }
            else if (interactionType == PropInteractionTypes.WalkUp)
            {
                animator.SetTrigger("WalkUp");
            }
        }
    }

    /// <summary>
    /// After a kitty has reached the prop, add the kitty to the furniture item so
    /// future walks can know that this furniture is occupied.
    /// </summary>
    /// <param name="kitty">The kitty that is using the prop.</param>
    public void AddKittyInteraction(KittyController kitty)
    {
        if (kitty == null)
        {
            return;
        }

        if (currentKittiesUsingProp == null)
        {
            return;
        }

        if (currentKittiesUsingProp.Count < maxNumberKitties)
        {
            currentKittiesUsingProp.Add(kitty);
        }
        else
        {
            // Replaces the first occupant whose walk can be cancelled and sends that kitty to a
            // random destination. If none can be cancelled, the new kitty is not added.
            for (int i = 0; i < currentKittiesUsingProp.Count; i++)
            {
                var cKitty = currentKittiesUsingProp[i];
                if (cKitty.CanKittyPropWalkBeCancelled(0.2f))
                {
                    currentKittiesUsingProp.Remove(cKitty);
                    currentKittiesUsingProp.Add(kitty);
                    cKitty.ForceMoveToRandomDestination();
                    return;
                }
            }
        }
    }

    /// <summary>
    /// At the end of a kitty's prop animation removes the kitty from the active kitties,
    /// to make room for another kitty.
    /// </summary>
    /// <param name="kitty">The kitty that is leaving the prop.</param>
    public void InteractionComplete(KittyController kitty)
    {
        if (kitty == null)
        {
            return;
        }

        if (currentKittiesUsingProp == null || currentKittiesUsingProp.Count == 0)
        {
            return;
        }

        // List.Remove removes only the first matching entry.
        currentKittiesUsingProp.Remove(kitty);
    }

    public void OnDrag(PointerEventData eventData)
    {
        // Dragging the furniture is forwarded to the placement system.
        ItemPlacement.Instance.EditTouchMoved();
    }

    public void TriggerAudio(bool dropped)
    {
        // Hidden furniture plays no sound.
        if (!renderersEnabled)
        {
            return;
        }
        FurnitureAudio[] audioArray = dropped ? dropAudio : walkupAudio;
        // Audio entries are indexed by prop cycle. Example: with two drop entries and cycle 2, no
        // sound plays.
        if (audioArray == null || audioArray.Length == 0 || audioArray.Length <= currentPropCycle)
        {
            return;
        }

        if (!string.IsNullOrEmpty(audioArray[currentPropCycle].clipName))
        {
            StartCoroutine(PlayAudio(audioArray[currentPropCycle]));
        }
    }

    private IEnumerator PlayAudio(FurnitureAudio audio)
    {
        if (audio.delay > 0)
        {
            yield return new WaitForSeconds(audio.delay);
        }

        if (activeAudio == null)
        {
            activeAudio = new List<AudioSource>();
        }

        // The returned source is kept so Update can prune it once it stops playing.
        activeAudio.Add(FurnitureAudioHelper.Instance.PlayFurnitureAudio(audio.clipName, transform.position));
    }

    public void PurgeInteractingKitties()
    {
        if (currentKittiesUsingProp != null && currentKittiesUsingProp.Count > 0)
        {
            // Every remaining kitty is told its prop animation ended (false); the list is cleared
            // only after all have been notified.
            for (int i = currentKittiesUsingProp.Count - 1; i >= 0; i--)
            {
                if (currentKittiesUsingProp[i] == null)
                {
                    continue;
                }

                KittyController kitty = currentKittiesUsingProp[i];
                if (kitty != null)
                {
                    kitty.PropAnimComplete(false);
                }
            }

            currentKittiesUsingProp.Clear();
        }
    }

    public bool IsKittyOnFurniture(KittyController kitty)
    {
        if (currentKittiesUsingProp == null)
        {
            return false;
        }

        if (kitty == null)
        {
            // A null kitty asks whether any kitty is on the furniture.
            return currentKittiesUsingProp.Count > 0;
        }

        return currentKittiesUsingProp.Contains(kitty);
    }

    public bool IsKittyOnFurnitureWithPersonality(string personality)
    {
        if (currentKittiesUsingProp != null)
        {
            for (int i = 0; i < currentKittiesUsingProp.Count; i++)
            {
                if (currentKittiesUsingProp[i].Attributes.personalities == personality)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public void SetTransparent(bool transparent, bool furniturePlacement = false)
    {
        // Returns when the state is unchanged, so repeated calls don't restart the tweens.
        if (isTransparent == transparent)
        {
            return;
        }
        isTransparent = transparent;

        // Includes inactive children. Only materials on the opaque outline shader switch to
        // transparent, and only those on the transparent shader switch back.
        Renderer[] rends = GetComponentsInChildren<Renderer>(true);
        for (int i = 0; i < rends.Length; i++)
        {
            var rend = rends[i];
            for (int m = 0; m < rend.materials.Length; m++)
            {
                if (transparent)
                {
                    if (rend.materials[m].shader.name == "KittyKeeper/Colour Change + Specular Outline")
                    {
                        if (furniturePlacement)
                        {
                            TweenToTransparentFurniturePlacement(rend, m);
                        }
                        else
                        {
                            TweenToTransparent(rend, m);
                        }
                    }
                }
                else
                {
                    if (rend.materials[m].shader.name == "KittyKeeper/Colour Change + Specular Transparent")
                    {
                        TweenToOpaque(rend, m);
                    }
                }
            }
        }
    }

    public void TweenToTransparent(Renderer renderer, int materialIndex)
    {
        // Completing a running opaque fade first runs its OnComplete shader restore now, so that
        // restore can't land after this swap and undo it.
        renderer.materials[materialIndex].DOComplete();
        // Using the renderer's own material instance keeps the shader swap and fade from changing
        // the shared material asset.
        renderer.materials[materialIndex].shader = Shader.Find("KittyKeeper/Colour Change + Specular Transparent");
        renderer.materials[materialIndex].SetFloat("_Transparency", 1);
        // Starts fully opaque (1) and fades to 0.3 over 0.6 seconds.
        renderer.materials[materialIndex].DOFloat(0.3f, "_Transparency", 0.6f);
    }

    public void TweenToTransparentFurniturePlacement(Renderer renderer, int materialIndex)
    {
        renderer.materials[materialIndex].shader = Shader.Find("KittyKeeper/Colour Change + Specular Transparent");
        renderer.materials[materialIndex].SetFloat("_Transparency", 1);
        renderer.materials[materialIndex].DOFloat(0.5f, "_Transparency", 0.6f);
        // The placement variant fades only to 0.5 and raises the render queue to 6000, which
        // TweenToOpaque later puts back to 3000.
        renderer.materials[materialIndex].renderQueue = 6000;
    }

    private void TweenToOpaque(Renderer renderer, int materialIndex)
    {
        renderer.materials[materialIndex].DOComplete();
        renderer.materials[materialIndex].SetFloat("_Transparency", 0.6f);
        // Snaps to 0.6 and fades to 1 over 0.2 seconds. The outline shader and queue 3000 return
        // only when the fade completes.
        renderer.materials[materialIndex].DOFloat(1, "_Transparency", 0.2f).OnComplete(() =>
        {
            renderer.materials[materialIndex].shader = Shader.Find("KittyKeeper/Colour Change + Specular Outline");
            renderer.materials[materialIndex].renderQueue = 3000;
        });
    }

    public void SetPulsing(bool pulsing)
    {
        if (pulseAnchor == null)
        {
            return;
        }

        if (pulsing && pulseRoutine == null)
        {
            // The anchor takes the furniture's place under its parent and the furniture becomes
            // its child. Scaling the anchor then pulses the furniture without touching its own
            // scale, which SetRenderersActive tweens.
            pulseAnchor.transform.parent = transform.parent;
            transform.parent = pulseAnchor;
            pulseRoutine = StartCoroutine(PulseFurniture());
        }
        else if (pulsing == false && pulseRoutine != null)
        {
            // Restores the anchor to unit scale before reversing the reparenting, so the furniture
            // keeps its normal size.
            pulseAnchor.localScale = Vector3.one;
            StopCoroutine(pulseRoutine);
            pulseRoutine = null;
            transform.parent = pulseAnchor.parent;
            pulseAnchor.transform.parent = transform;
        }
    }

    private IEnumerator PulseFurniture()
    {
        float timeElapsed = 0f;

        while (true)
        {
            timeElapsed += Time.deltaTime;
            if (timeElapsed >= pulseConfig.PulsePeriod)
            {
                // Subtracting rather than resetting keeps the leftover time, so the phase stays
                // continuous.
                timeElapsed -= pulseConfig.PulsePeriod;
            }

            // Example: with PulseScale 0.1 and a curve value of 1 at this phase, the anchor scale
            // is 1.1.
            float pulseScale = pulseConfig.PulseScale * pulseConfig.PulseCurve.Evaluate(timeElapsed / pulseConfig.PulsePeriod);
            pulseAnchor.localScale = Vector3.one * (1f + pulseScale);
            yield return new WaitForEndOfFrame();
        }
    }

    void OnDrawGizmosSelected()
    {
        if (entryPosition != null)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(entryPosition.position, 0.2f);
        }

        if (exitPosition != null)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(exitPosition.position, 0.175f);
        }

        if (dropPosition != null)
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(dropPosition.position, 0.15f);
        }
    }

    [System.Serializable]
    private struct FurnitureAudio
    {
        /// <summary>
        /// An empty clipName makes TriggerAudio skip the entry. delay is the number of seconds
        /// PlayAudio waits before playing.
        /// </summary>
        public string clipName;
        public float delay;
    }
}
