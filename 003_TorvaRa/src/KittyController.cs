/*
 * Runs one cat's behaviour as a state machine held in currentAction, with walks, idles, furniture
 * use, treats, celebrations, adoption intros and being dragged. ChooseAction picks the next step:
 * a pending treat first, then a celebration, then an adoption intro, and otherwise a random walk,
 * idle or furniture visit. Walking states end when Update sees the NavMeshAgent arrive and starts
 * the matching animation. Animator callbacks such as PropAnimComplete, TreatAnimComplete,
 * CelebrateAnimCompleted and IdleAnimComplete step the cat 0.6 units forward or call
 * ActionComplete, and either route leads back to ChooseAction. Finished furniture visits pay XP
 * and coins scaled by prop and cat multipliers and show popups and particles. The same component
 * also places menus and popups over the cat, manages hats and removes visiting cats when their
 * time runs out, and static events tell listeners about each stage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// RequireComponent guarantees the NavMeshAgent that Awake fetches. Every movement method toggles
/// that agent, so it has to exist.
/// </summary>
[RequireComponent(typeof(NavMeshAgent))]
public class KittyController : MonoBehaviour
{
    #region Fields & Properties
    
    /// <summary>
    /// Cached in Awake. EnableNavigation, DisableNavigation, Update's arrival check and
    /// SetKittyDestination all work on this one agent.
    /// </summary>
    private NavMeshAgent navMeshAgent;
    public NavMeshAgent NavMeshAgent
    {
        get { return navMeshAgent; }
        set { navMeshAgent = value; }
    }
    
    // Animation driver
	protected Animator animator;
	public Animator Animator
    {
        get { return animator; }
        set { animator = value; }
    }
	
	// Furniture prop I'm about to use
	protected FurnitureItem currentProp;
	public FurnitureItem CurrentProp
    {
        get { return currentProp; }
    }
    
    /// <summary>
    /// States named Walking* or WalkTo* end when Update sees the agent reach its destination.
    /// States named Running*, Celebrate and AdoptionIntro end in animator callbacks. Dragging
    /// blocks ChooseAction, Idle and ForceIdle until a drop handler sets another state.
    /// </summary>
    public enum CurrentActions
    {
        Idle,
        WalkingToRandom,
        WalkingToProp,
        RunningPropAnim,
        Dragging,
        WalkingToTreat,
        RunningTreatAnim,
        WalkToCelebate,
        Celebrate,
        AdoptionIntro,
        WalkToAdoptionIntro
    }
    
    // Current state of AI
    protected CurrentActions currentAction;
    /// <summary>
    /// Some methods assign the currentAction field directly and others use this setter, with the
    /// same effect either way.
    /// </summary>
    public CurrentActions CurrentAction
    {
        get { return currentAction; }
        protected set { currentAction = value; }
    }

    // A reference to the room this kitty is in
    private RoomManager room;
    public RoomManager Room
    {
        get { return room; }
        set { room = value; }
    }

    [SerializeField]
    private bool isHeroCat = false;
    public bool IsHeroCat
    {
        get { return isHeroCat; }
        set { isHeroCat = value; }
    }

    // Just for visualizing destination
    private Vector3 destinationPosition;
    
    // Popup UI elements
    [SerializeField]
    private FloatingTextPopup floatingXP = null;
    
    [SerializeField]
    private AlertPopup catAlert;
    public AlertPopup CatAlert
    {
        get { return catAlert; }
    }
    
    [SerializeField]
    private CatMenu catMenu = null;
    /// <summary>
    /// Live instance of the catMenu prefab while the menu is open. HideCatMenu destroys it and sets
    /// it back to null.
    /// </summary>
    private CatMenu catMenuPopup;
    public CatMenu CatMenuPopup
    {
        get { return catMenuPopup; }
    }

    [SerializeField]
    private TreatsMenu treatsMenuPrefab = null;
    /// <summary>
    /// Holds only the most recent instance made by ShowTreatsMenu. HideTreatsMenu destroys that
    /// instance.
    /// </summary>
    private TreatsMenu treatsMenu;
    public TreatsMenu TreatsMenu
    {
        get { return treatsMenu; }
    }

    [SerializeField]
    private HatMenu hatMenuPrefab = null;
    public HatMenu HatMenu { get; private set; }

    [SerializeField]
    private KittyXP kittyXP = null;
    [SerializeField]
    private KittyLevel kittyLevel = null;
    /// <summary>
    /// Live level badge made from the kittyLevel prefab. Update hides it while an alert or the cat
    /// menu exists under the cat, and each popup's hide delegate reactivates it.
    /// </summary>
    private KittyLevel kittyLevelPopup;
    
    [SerializeField]
    private CustomKittyAttributes attributes;
    
    public CustomKittyAttributes Attributes
    {
        get { return attributes; }
        set { attributes = value; }
    }

    // Indicates whether or not this cat is visiting
    private bool isVisiting;
    public bool IsVisiting
    {
        get { return isVisiting; }
        set { isVisiting = value; }
    }

    [SerializeField]
    private bool debugKitty;

    // multiplier reward enum
    private enum Multiplier
    {
        /// <summary>
        /// Chooses which attribute multiplier AdjustedKittyMultiplier adds: xpMultiplier for XP,
        /// coinMultiplier for coins.
        /// </summary>
        XP,
        Coin
    }

    private enum Award
    {
        None,
        Coins,
        Gems,
        CoinsAndGems,
        Count
    }
    
    // Indication if the random furniture interaction has been locked
    private static bool lockRandomFurnitureInteraction = false;
    /// <summary>
    /// Static, so one flag covers every cat. While it is set, RandomActionIndex leaves out the
    /// furniture choice for all cats.
    /// </summary>
    public static bool LockRandomFurnitureInteraction
    {
        get { return lockRandomFurnitureInteraction; }
        set { lockRandomFurnitureInteraction = value; }
    }

    // Indication if the kitty's post-furniture cooldown has expired
    private bool furnitureOnCoolDown = false;
    /// <summary>
    /// Seconds since the last furniture visit ended. Update adds to it only while
    /// furnitureOnCoolDown is true, which PropAnimComplete sets, and resets it once it reaches the
    /// configured CooldownDuration.
    /// </summary>
    private float furnitureCooldownTime = 0;
    
    // Indication if locked from choosing actions
    private bool chooseActionLock = false;

    /// <summary>
    /// Transform of the child KittyNodePosition found in Awake. Menus, alerts, the level badge and
    /// the XP popup are parented here and raised by a configured height above it.
    /// </summary>
    private Transform kittyFollowTarget;
    public Transform KittyFollowTarget { get { return kittyFollowTarget; } }

    /// <summary>
    /// Set when Idle rolls index 5 or SleepOnProp runs. Cleared by ChooseAction, PickUp and
    /// ForceNonSleepingIdle.
    /// </summary>
    private bool sleeping;
    public bool Sleeping { get { return sleeping; } }
    /// <summary>
    /// Set by DropProp when the player drops the cat onto furniture. Cleared by ChooseAction and by
    /// PropAnimComplete once the prop is released.
    /// </summary>
    public bool InteractionCausedByPlayerDrop { get; private set; }
    public bool DisableWalkingToPropAnims { get; private set; }

    #region Test only Variables
    
    /// <summary>
    /// Set by ForceLevelUpNextInteraction. ApplyFurnitureRewards then pays exactly the points
    /// needed for the next player level and passes the flag on as overrideLock, and
    /// FurnitureInteraction clears it afterwards.
    /// </summary>
    private bool forceLevelUpXPNextInteraction = false;
    
    #endregion

    #region Standard Variables

    public delegate void InteractionDelegate(KittyController kitty, FurnitureItem furniture);
    public delegate void TreatDelegate(KittyController kitty);
    public delegate void CelebrateDelegate(KittyController kitty);
    public delegate void HatDelegate(KittyController kitty);

    /// <summary>
    /// These events are static, so one subscription hears every cat. Handlers receive the cat that
    /// raised the event and, for furniture, the prop involved.
    /// </summary>
    public static event KittyController.InteractionDelegate onFurnitureInteractionComplete;
    public static event KittyController.InteractionDelegate onFurnitureInteractionStarted;
    public static event KittyController.TreatDelegate onTreatGiven;
    public static event KittyController.TreatDelegate onTreatAnimationComplete;
    public static event KittyController.CelebrateDelegate onCelebrateStarted;
    public static event KittyController.CelebrateDelegate onCelebrateAnimationComplete;
    public static event KittyController.HatDelegate onHatGiven;
    public static event KittyController.HatDelegate onHatAnimationComplete;
    
    [Serializable]
    public enum Gender
    {
        Male,
        Female
    }

    [Serializable]
    public enum Rarity
    {
        Common,
        Rare,
        UltraRare,
        LimitedEdition,
        Special,
        Hero,
        KittyAdventures
    }

    /// <summary>
    /// Enum.GetName returns the member's identifier, for example "UltraRare" for Rarity.UltraRare.
    /// </summary>
    public static string GetNameOfRarityEnumValue(Rarity rarity)
    {
        return Enum.GetName(typeof(Rarity), rarity);
    }

    public static string GetRarityBadgeImageResourcePathPrefix { get { return "RarityBadges/Badge_"; } }

    /// <summary>
    /// Joins the prefix and the rarity name. For example, Rarity.Rare gives
    /// "RarityBadges/Badge_Rare", a path suitable for Resources.Load.
    /// </summary>
    public static string GetRarityBadgeImageResourcePath(Rarity rarity) {
        return string.Format("{0}{1}", GetRarityBadgeImageResourcePathPrefix, GetNameOfRarityEnumValue(rarity));
    }

    public static string RarityName(Rarity rarity) {
        return Translation.Get("Rarity/{0}/Name", rarity.ToString());
    }

    /// <summary>
    /// Joins the translated rarity name and the translated word for cat with a single space.
    /// </summary>
    public static string RarityCatText(Rarity rarity) {
        return $"{RarityName(rarity)} {Translation.Get("Panels/Common/Term/Cat")}";
    }

    /// <summary>
    /// Case-sensitive exact match against the enum identifiers. Any other text, including null and
    /// differently cased names, falls out of the switch and returns null.
    /// </summary>
    public static Rarity? GetRarity(string rarity)
    {
        switch (rarity)
        {
            case "Common":
                return Rarity.Common;
            case "Rare":
                return Rarity.Rare;
            case "UltraRare":
                return Rarity.UltraRare;
            case "LimitedEdition":
                return Rarity.LimitedEdition;
            case "Special":
                return Rarity.Special;
            case "Hero":
                return Rarity.Hero;
            case "KittyAdventures":
                return Rarity.KittyAdventures;
        }

        return null;
    }

    #endregion
    
    #endregion

    #region Awake / Start

    /// <summary>
    /// The KittyNodePosition child is a precondition: without one, GetComponentInChildren returns
    /// null and reading .transform throws here. The Animator is also fetched from this object and
    /// is used unchecked by every animation method.
    /// </summary>
    private void Awake()
    {
        navMeshAgent = GetComponent<NavMeshAgent>();
        animator = GetComponent<Animator>();
        kittyFollowTarget = GetComponentInChildren<KittyNodePosition>().transform;
        DisableWalkingToPropAnims = false;
    }

    private void RandomiseNavMeshAvoidancePriority()
    {
        // Random.Range with ints excludes the upper bound, so the priority is 30 to 49. In Unity,
        // a lower value means agents of higher priority push this one aside less.
        navMeshAgent.avoidancePriority = UnityEngine.Random.Range(30, 50);
    }

    #endregion

    #region Debug project stuff

    /// <summary>
    /// Draws destinationPosition. After SetKittyDestination succeeds, that field holds the
    /// NavMesh-sampled point rather than the raw target.
    /// </summary>
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawSphere(destinationPosition, 0.2f);
    }
    #endregion

    #region Treat Management

    /// <summary>
    /// Set by MoveToTreat. While it refers to a live object, ChooseAction, ActionComplete, DropProp
    /// and DropGroundComplete all redirect the cat to the treat. TreatAnimComplete destroys it,
    /// after which Unity's overloaded == reports it as null.
    /// </summary>
    private KittyTreat treatGO;

    /// <summary>
    /// Removes one earlier treat collider tagged with this cat's id before spawning a new one. The
    /// spawned collider sits at the treat's position under the room and is tagged with catId so the
    /// remove method can find it again.
    /// </summary>
    private void GenerateFurnitureTreatCollider()
    {
        if (treatGO == null) return;

        RemoveFurnitureTreatCollider();

        var col = Instantiate(Resources.Load<FurnitureTreatCollider>("Prefabs/FurnitureTreatCollider"),
            Room.transform);

        if (col != null)
        {
            col.transform.position = treatGO.transform.position;
            col.CatId = Attributes.catId;
        }
    }

    /// <summary>
    /// Same pattern as the treat collider, using the celebration object's position and the
    /// celebration collider prefab.
    /// </summary>
    private void GenerateCelebrateFurnitureCollider()
    {
        if (celebrateGO == null) return;

        RemoveFurnitureCelebrationCollider();

        var col = Instantiate(Resources.Load<FurnitureCelebrationCollider>("Prefabs/FurnitureCelebrationCollider"),
            Room.transform);

        if (col != null)
        {
            col.transform.position = celebrateGO.transform.position;
            col.CatId = Attributes.catId;
        }
    }

    /// <summary>
    /// Searches every treat collider under the room and destroys the first one that is null or
    /// carries this cat's id, then returns. Each call therefore removes at most one collider.
    /// </summary>
    private void RemoveFurnitureTreatCollider()
    {
        var cols = Room.GetComponentsInChildren<FurnitureTreatCollider>();
        foreach (var col in cols)
        {
            if (col == null || col.CatId == Attributes.catId)
            {
                Destroy(col.gameObject);
                return;
            }
        }
    }

    private void RemoveFurnitureCelebrationCollider()
    {
        var cols = Room.GetComponentsInChildren<FurnitureCelebrationCollider>();
        foreach (var col in cols)
        {
            if (col == null || col.CatId == Attributes.catId)
            {
                Destroy(col.gameObject);
                return;
            }
        }
    }

    /// <summary>
    /// Turns a destroyed treat, which Unity's == treats as null, into a true null. Callers that use
    /// C# null operators then see it as absent.
    /// </summary>
    public KittyTreat GetTreat()
    {
        if (treatGO == null)
        {
            return null;
        }

        return treatGO;
    }

    #endregion

    #region Update
    
    /// <summary>
    /// Runs in this order each frame: furniture cooldown, arrival handling, stalled random walks,
    /// the once-a-second aura and hat checks, hiding the level badge, and the visiting-cat timeout.
    /// </summary>
    private void Update()
    {
        // Cooldown management
        if (furnitureOnCoolDown)
        {
            // For example, with a CooldownDuration of 10 at 60 frames per second, the cooldown
            // clears after about 600 frames. Furniture stays out of RandomActionIndex until then.
            furnitureCooldownTime += Time.deltaTime;
            if (furnitureCooldownTime >= PlayerDataManager.Instance.Furniture.CooldownDuration)
            {
                furnitureOnCoolDown = false;
                furnitureCooldownTime = 0;
            }
        }
        
        // Handle arrival at navMesh destination
        if (navMeshAgent.enabled)
        {
            if (navMeshAgent.isOnNavMesh)
            {
                // Each Run* method disables the agent, which stops this branch from firing again
                // on the next frame. For WalkingToRandom, ActionComplete moves straight on to
                // ChooseAction.
                if (navMeshAgent.remainingDistance < navMeshAgent.stoppingDistance)
                {
                    // Cat has reached it's furniture item destination
                    if (currentAction == CurrentActions.WalkingToProp)
                    {
                        RunPropAnim();
                    }
                    // Cat has reached a random navMesh location
                    else if (currentAction == CurrentActions.WalkingToRandom)
                    {
                        ActionComplete();
                    }
                    else if (currentAction == CurrentActions.WalkingToTreat)
                    {
                        RunTreatAnim();
                    }
                    else if (currentAction == CurrentActions.WalkToCelebate)
                    {
                        RunCelebrateAnim();
                    }
                    else if (currentAction == CurrentActions.WalkToAdoptionIntro)
                    {
                        RunAdoptionIntroAnim();
                    }
                }
                
            }
            
        }
        
        // If we're walking to random, and cat has actually stopped i.e. his path has completed..
        if (currentAction == CurrentActions.WalkingToRandom)
        {
            // With float.Epsilon, only a velocity of exactly zero counts as stopped. A stopped
            // agent that still has a path is treated as stuck, and a new action is chosen.
            if ((navMeshAgent.velocity.magnitude < float.Epsilon) && navMeshAgent.hasPath)
            {
                ChooseAction();
            }
        }

        // Throttles CheckAura and CheckHat to about once a second. The timer restarts at zero
        // rather than carrying over the extra fraction.
        if (xpBoostCheckTimer >= 1f)
        {
            xpBoostCheckTimer = 0;
            CheckAura();
            CheckHat();
        }
        else
        {
            xpBoostCheckTimer += Time.deltaTime;
        }

        
        // Hides the level badge while an alert or cat menu is a child of this cat, so they do not
        // overlap.
        if (kittyLevelPopup != null)
        {
            if (IsShowingAlert() || IsShowingCatMenu())
            {
                kittyLevelPopup.HideMenu(true);
            }
        }

        CheckVisitingCats();
    }

    private float xpBoostCheckTimer = 0f;

    /// <summary>
    /// Looked up lazily on first use and cached in cameraNode. The aura particles are parented
    /// under it.
    /// </summary>
    private CameraNode CameraNodeRef {
        get {
            if (cameraNode == null) {
                cameraNode = GetComponentInChildren<CameraNode>();
            }
            return cameraNode;
        }
    }

    /// <summary>
    /// A cat given a prop before Start skips its first random choice. A cat with an unfinished
    /// treat effect gets its aura particles back on spawn.
    /// </summary>
    private void Start()
    {
        if (currentProp == null)
        {
            ChooseAction();
        }

        if (!Attributes.IsTreatComplete() && auraParticles == null)
        {
            auraParticles = TreatsManager.Instance.GenerateParticleEffect(TreatsManager.Instance.AuraParticles, CameraNodeRef.transform);
        }
    }

    /// <summary>
    /// The adoption intro object is spawned outside this cat's hierarchy, so it is destroyed here
    /// to stop it outliving the cat.
    /// </summary>
    private void OnDestroy()
    {
        if(AdoptionIntroGO != null)
        {
            Destroy(AdoptionIntroGO.gameObject);
            AdoptionIntroGO = null;
        }
    }
    #endregion

    #region Xp Boost
    
    private const int LastUsedDuration = 180;

    /// <summary>
    /// Once the treat effect is complete the aura is destroyed. The reference then compares equal
    /// to null, which lets HideTreat create a fresh aura for the next treat.
    /// </summary>
    protected virtual void CheckAura()
    {
        if (Attributes.IsTreatComplete() && auraParticles != null)
        {
            Destroy(auraParticles.gameObject);
        }
    }

    /// <summary>
    /// Removes an expired hat. RemoveHatFromKitty defaults to saving the cat collection.
    /// </summary>
    protected virtual void CheckHat()
    {
        if (!string.IsNullOrEmpty(Attributes.hatId) && Attributes.IsHatComplete())
        {
            RemoveHatFromKitty();
        }
    }

    #endregion
    
    #region Action Management

    /// <summary>
    /// Index 0 walks, 1 idles, 2 visits furniture. Each option is equally likely: 1 in 2 when
    /// furniture is excluded, 1 in 3 otherwise.
    /// </summary>
    private int RandomActionIndex()
    {
        // Furniture is not an option while on cooldown, locked or visiting
        if (furnitureOnCoolDown || lockRandomFurnitureInteraction || IsVisiting)
        {
            return UnityEngine.Random.Range(0, 2);
        }

        return UnityEngine.Random.Range(0, 3);
    }
    
    /// <summary>
    /// Does nothing while the cat is dragged or the lock is set. Pending one-off events win over
    /// random choices in a fixed order: treat, then celebration, then adoption intro. A failed walk
    /// or furniture attempt calls back into this method to try again.
    /// </summary>
    protected virtual void ChooseAction()
    {
        if (currentAction == CurrentActions.Dragging || chooseActionLock) return;
        currentProp = null;
        InteractionCausedByPlayerDrop = false;
        sleeping = false;

        // cat treat action
        if (treatGO != null)
        {
            MoveToTreat(treatGO, false);
        }
        else if (ShouldCelebrate())
        {
            MoveToCelebrate(celebrateGO, false);
        }
        else if(AdoptionIntroGO != null)
        {
            MoveToAdoptionIntro(AdoptionIntroGO, false);
        }
        else
        {
            int actionIndex = RandomActionIndex();
            
            switch (actionIndex)
            {
                case 0:
                    MoveToRandomDestination();
                    break;
                case 1:
                    Idle();
                    break;
                case 2:
                    MoveToRandomProp();
                    break;
            }
        }
    }

    /// <summary>
    /// With no room, it returns without touching state, so the cat keeps whatever action it had. If
    /// no NavMesh point lies within range, another action is chosen instead.
    /// </summary>
    protected void MoveToRandomDestination()
    {
        if (room == null)
        {
            return;
        }
        
        CurrentAction = CurrentActions.WalkingToRandom;
        destinationPosition = room.GetRandomLocation();

        EnableNavigation();
        if (!SetKittyDestination(destinationPosition))
        {
            ChooseAction();
        }
    }

    /// <summary>
    /// Used after animations to step forward 0.6 units. WalkingToRandom makes Update call
    /// ActionComplete on arrival, which hands control back to ChooseAction.
    /// </summary>
    public void MoveToSetDestination(Vector3 destination)
    {
        CurrentAction = CurrentActions.WalkingToRandom;
        destinationPosition = destination;

        EnableNavigation();
        if (!SetKittyDestination(destinationPosition))
        {
            ChooseAction();
        }
    }

    public void ForceMoveToRandomDestination()
    {
        MoveToRandomDestination();
    }

    /// <summary>
    /// An interrupted prop animation is finished without reward first, and the state is set
    /// afterwards. That ordering leaves the new destination in place of the forward step queued by
    /// PropAnimComplete. With instant, the cat is teleported and the intro animation starts at
    /// once.
    /// </summary>
    public void MoveToAdoptionIntro(KittyAdoptionIntro adoptionIntroGO, bool instant)
    {
        AdoptionIntroGO = adoptionIntroGO;

        if (currentAction == CurrentActions.RunningPropAnim)
        {
            PropAnimComplete(false);
        }

        destinationPosition = adoptionIntroGO.EntryPoint.position;
        currentAction = CurrentActions.WalkToAdoptionIntro;

        if (instant)
        {
            DisableNavigation();
            transform.position = destinationPosition;
            RunAdoptionIntroAnim();
        }
        else
        {
            EnableNavigation();
            SetKittyDestination(destinationPosition);
        }
    }

    /// <summary>
    /// The treat collider is generated before any interrupted prop animation is closed. As with the
    /// adoption intro, the state and destination set here override the forward step queued by
    /// PropAnimComplete(false).
    /// </summary>
    public void MoveToTreat(KittyTreat treatGO, bool instant)
    {
        if (debugKitty) TorvaRa.MKLog.Log("KITTY MOVE TO TREAT!!!!", "yellow");
        this.treatGO = treatGO;

        GenerateFurnitureTreatCollider();

        if (currentAction == CurrentActions.RunningPropAnim)
        {
            PropAnimComplete(false);
        }

        destinationPosition = treatGO.EntryPoint.position;
        currentAction = CurrentActions.WalkingToTreat;

        if (instant)
        {
            DisableNavigation();
            transform.position = treatGO.EntryPoint.position;
            RunTreatAnim();
        }
        else
        {
            EnableNavigation();
            SetKittyDestination(destinationPosition);
        }
    }

    /// <summary>
    /// True only while walking to a prop and still farther than distance from it. With the default
    /// 0.2, a cat 0.5 units away can be cancelled but one 0.1 away cannot.
    /// </summary>
    public bool CanKittyPropWalkBeCancelled(float distance = 0.2f)
    {
        return currentAction == CurrentActions.WalkingToProp
               && Vector3.Distance(transform.position, destinationPosition) > distance;
    }

    /// <summary>
    /// Arrival is detected by Update, which calls RunPropAnim. The prop is told through
    /// KittyWalkingToProp that this cat is heading to it.
    /// </summary>
    public void MoveToSetProp(FurnitureItem item)
    {
        CurrentAction = CurrentActions.WalkingToProp;
        currentProp = item;

        EnableNavigation();
        destinationPosition = currentProp.EntryPosition.position;
        SetKittyDestination(currentProp.EntryPosition.position);

        currentProp.KittyWalkingToProp(this);
    }

    /// <summary>
    /// Goes through the WalkingToProp state so the prop is notified as if the cat had walked there.
    /// The agent is then disabled and RunPropAnim snaps the cat onto the prop's anchor at once.
    /// </summary>
    public void InstantFurnitureInteraction(FurnitureItem item)
    {
        if (item == null)
        {
            return;
        }

        CurrentAction = CurrentActions.WalkingToProp;
        currentProp = item;
        destinationPosition = currentProp.EntryPosition.position;
        currentProp.KittyWalkingToProp(this);

        DisableNavigation();
        RunPropAnim();
    }

    /// <summary>
    /// Passes the last used item id so the room can avoid offering the same prop twice in a row. If
    /// there is no prop, no entry point or no reachable destination, a new action is chosen, and
    /// that choice can roll furniture again.
    /// </summary>
    private void MoveToRandomProp()
    {
        if (room == null)
        {
            ChooseAction();
            return;
        }
        
        CurrentAction = CurrentActions.WalkingToProp;

        if (!string.IsNullOrEmpty(Attributes.lastUsedItemId))
        {
            currentProp = room.GetRandomUnusedProp(Attributes.lastUsedItemId);
        }
        else
        {
            currentProp = room.GetRandomUnusedProp();
        }
        
        EnableNavigation();
        if(debugKitty){Debug.Log("CatController - Move to random prop: " + currentProp);}

        if (currentProp == null || currentProp.EntryPosition == null || 
            !SetKittyDestination(currentProp.EntryPosition.position))
        {
            if(debugKitty){Debug.Log("Destination was invalid. Try something else.");}
            ChooseAction();
            return;
        }

        destinationPosition = currentProp.EntryPosition.position;

        currentProp.KittyWalkingToProp(this);
    }

    /// <summary>
    /// Idle index 5 is the sleep pose. It can only be rolled from Range(0, 6), a 1 in 6 chance,
    /// while canIdleSleep is true. The agent is disabled so Update ignores the cat, and the idle
    /// animation later calls IdleAnimComplete.
    /// </summary>
    protected void Idle()
    {
        if (currentAction != CurrentActions.Dragging)
        {
            int randomIdleAnimation;
            if (canIdleSleep)
            {
                // 17% chance to play sleep
                randomIdleAnimation = UnityEngine.Random.Range(0, 6);
            }
            else
            {
                // 0% chance to play sleep
                randomIdleAnimation = UnityEngine.Random.Range(0, 5);
            }

            int randomSleepType = UnityEngine.Random.Range(0, 5);
            sleeping = randomIdleAnimation >= 5;
            
            CurrentAction = CurrentActions.Idle;
            DisableNavigation();
           animator.SetInteger("IdleRandom", randomIdleAnimation);
            animator.SetInteger("IdleSleepRandom", randomSleepType);
            animator.SetTrigger("Idle");
        }
        else
        {
            if(debugKitty)Debug.LogError("CAUGHT!");
        }
    }

    /// <summary>
    /// Called when an idle animation finishes. ActionComplete sees the Idle state and chooses
    /// again, unless a treat, celebration or adoption intro is pending.
    /// </summary>
    public void IdleAnimComplete()
    {
        ActionComplete();
    }

    /// <summary>
    /// Unlike Idle, this uses a fixed pose and leaves IdleSleepRandom and the sleeping flag
    /// untouched. The adoption and celebration flows call it with pose 0.
    /// </summary>
    public void ForceIdle(int idlePose = 3){
        if (currentAction != CurrentActions.Dragging)
        {
            CurrentAction = CurrentActions.Idle;
            DisableNavigation();
            animator.SetInteger("IdleRandom", idlePose);
            animator.SetTrigger("Idle");
        }
        else
        {
            Debug.LogError("CAUGHT!");
        }
    }

    #endregion    

    #region Adoption
    private KittyAdoptionIntro adoptionIntroPrefab;
    /// <summary>
    /// Loaded from Resources on first access and reused afterwards.
    /// </summary>
    private KittyAdoptionIntro AdoptionIntroPrefab{
        get {
            if(adoptionIntroPrefab == null){
                adoptionIntroPrefab = Resources.Load<KittyAdoptionIntro>("Prefabs/AdoptionIntroTransitionPoints");
            }
            return adoptionIntroPrefab;
        }
    }
    /// <summary>
    /// Only runs when the new-cat room exists. The cat faces that room's camera, and the intro
    /// object copies only the cat's yaw, because x and z rotation are zeroed. It is dropped to the
    /// room's ground height when that room has one, and the cat is moved in instantly.
    /// </summary>
    public void ShowAdoptionIntroAnim()
    {
        NewCatRoom room = HouseController.Instance.NewCatRoom;
        if (room == null) return;
        
        ForceIdle(0);
        transform.LookAt(room.RoomCamera.transform);

        Vector3 position = transform.position;
        Vector3 eulerAngles = transform.eulerAngles;
        eulerAngles.z = eulerAngles.x = 0;
        
        KittyAdoptionIntro adoptionIntroGO =
            Instantiate(AdoptionIntroPrefab, position, Quaternion.Euler(eulerAngles));
        if (adoptionIntroGO == null) return;
   
        position = adoptionIntroGO.transform.position;
        if (room.Room != null)
        {
            position.y = room.Room.GroundHeight();
        }
        
        adoptionIntroGO.transform.position = position;
        MoveToAdoptionIntro(adoptionIntroGO, true);
    }
    #endregion

    #region Celebrate
    /// <summary>
    /// Blocks re-entry while the cat is already walking to or playing a celebration, so
    /// ActionComplete and the drop handlers do not restart it.
    /// </summary>
    protected bool ShouldCelebrate()
    {
        var shouldCelebrate = celebrateGO != null
                              && currentAction != CurrentActions.Celebrate &&
                              currentAction != CurrentActions.WalkToCelebate;
        return shouldCelebrate;
    }

    /// <summary>
    /// The ref parameter lets the static helper act on whatever KittyController sits on kittyGO.
    /// That need not be this instance.
    /// </summary>
    public void StartCelebration(ref GameObject kittyGO, bool forceRotation = false)
    {
        CreateCelebrateGOAtCatLocation(ref kittyGO, forceRotation,
            "Prefabs/KittyCelebration");
    }

    /// <summary>
    /// Returns silently when kittyGO or the path is empty, or when kittyGO has no controller.
    /// Quaternion.Inverse of identity is identity, so forceRotation resets the cat to no rotation
    /// before it turns toward the world-space UI camera.
    /// </summary>
    private static void CreateCelebrateGOAtCatLocation(ref GameObject kittyGO, bool forceRotation,
        string kittyCelebrationGOPrefabPath)
    {
        if (kittyGO == null || string.IsNullOrEmpty(kittyCelebrationGOPrefabPath)) return;

        var kittyController = kittyGO.GetComponent<KittyController>();

        if (kittyController == null) return;

        if (forceRotation)
        {
            kittyController.transform.rotation = Quaternion.Inverse(Quaternion.identity); 
        }
        kittyController.ForceIdle(0);
        kittyController.transform.LookAt(MasterCamera.Instance.WorldSpaceUICam.transform);
        
        var kittyPosition = kittyController.transform.position;

        var kittyCelebrationGo = Resources.Load<GameObject>(kittyCelebrationGOPrefabPath);

        Vector3 eulerAngles = kittyController.transform.eulerAngles;
        eulerAngles.z = eulerAngles.x = 0;
        
        GameObject kittyCelebrationGO =
            Instantiate(kittyCelebrationGo, kittyPosition, Quaternion.Euler(eulerAngles));
        
        kittyPosition = kittyCelebrationGO.transform.position;
        // Snaps the celebration object onto the current room's floor. If the prefab has no
        // KittyCelebration component, the object stays in the scene but the cat is not sent to it.
        kittyPosition.y = HouseController.Instance.CurrentRoom.GroundHeight();
        kittyCelebrationGO.transform.position = kittyPosition;
        
        KittyCelebration kittyCelebration = kittyCelebrationGO.GetComponent<KittyCelebration>();
        
        if (kittyCelebration != null)
        {
            kittyController.MoveToCelebrate(kittyCelebration, true);
        }
    }
    
    private static float CelebrateTransitionPoint()
    {
        // Falls back to 1.0 when the manager has no transition point transform. Otherwise it
        // returns that transform's local z.
        var celebrateSpawnPoint = KittyManager.KittyCelebrationTransitionPoints;
        if (celebrateSpawnPoint == null)
        {
            Debug.Log("using fallback Transition point for celebration");
            return 1.0f;
        }

        return celebrateSpawnPoint.localPosition.z;
    }

    private KittyCelebration celebrateGO;

    /// <summary>
    /// Same shape as MoveToTreat: collider first, then close any prop animation without reward,
    /// then walk or teleport. Instant mode jumps straight to RunCelebrateAnim.
    /// </summary>
    protected void MoveToCelebrate(KittyCelebration celebrateGO, bool instant)
    {
        if (debugKitty) TorvaRa.MKLog.Log("KITTY MOVE TO Celebrate!!!!","yellow");
        this.celebrateGO = celebrateGO;
        
        GenerateCelebrateFurnitureCollider();

        if (currentAction == CurrentActions.RunningPropAnim)
        {
            PropAnimComplete(false);
        }

        destinationPosition = celebrateGO.transform.position;
        currentAction = CurrentActions.WalkToCelebate;
        
        if (instant)
        {
            DisableNavigation();
            transform.position = destinationPosition;

            RunCelebrateAnim();
        }
        else
        {
            EnableNavigation();
            SetKittyDestination(destinationPosition);
        }
    }

    /// <summary>
    /// A missing celebration object drops the cat to Idle and chooses again. Range(1, 8) with ints
    /// picks animation variant 1 to 7.
    /// </summary>
    private void RunCelebrateAnim()
    {
        if (debugKitty) TorvaRa.MKLog.Log("Run Celebrate Anim", "yellow");
        if (celebrateGO == null)
        {
            currentAction = CurrentActions.Idle;
            ChooseAction();
            if (debugKitty) TorvaRa.MKLog.Log("Run Celebrate Anim EXIT", "yellow");
            return;
        }

        currentAction = CurrentActions.Celebrate;
        DisableNavigation();
        transform.position = celebrateGO.transform.position;
        transform.rotation = celebrateGO.transform.rotation;
        animator.SetTrigger("Celebrate_LevelUp");
        // random celerbate animations
        animator.SetInteger("Celebrate_LevelUp_RandomAnimation", UnityEngine.Random.Range(1, 8));

        if (debugKitty) TorvaRa.MKLog.Log("Run Celebrate Anim Call Celebrate Given", "yellow");
        CelebrationStarted();
    }

    protected virtual void CelebrationStarted()
    {
        if (onCelebrateStarted != null) onCelebrateStarted(this);
    }

    /// <summary>
    /// Removes the collider and raises the event before destroying the celebration object. Destroy
    /// is deferred to frame end, and once it happens ShouldCelebrate returns false, so the forward
    /// step's arrival leads to a normal ChooseAction.
    /// </summary>
    public void CelebrateAnimCompleted()
    {
        AudioManager.PlayRandomMeow();
        
        if (celebrateGO != null)
        {
            transform.position = celebrateGO.transform.position;
        }

        RemoveFurnitureCelebrationCollider();

        if (onCelebrateAnimationComplete != null) onCelebrateAnimationComplete(this);

        if (celebrateGO != null) Destroy(celebrateGO.gameObject);
        
        MoveToSetDestination(transform.position + (transform.forward * 0.6f));
    }
    #endregion
    
    #region Action Completion

    /// <summary>
    /// Pending treat, celebration and adoption intro are checked first, each skipped while already
    /// in progress. States missing from the switch, such as Dragging or RunningTreatAnim, fall
    /// through with no action.
    /// </summary>
    private void ActionComplete()
    {
        if (treatGO != null && currentAction != CurrentActions.WalkingToTreat && currentAction != CurrentActions.RunningTreatAnim)
        {
            MoveToTreat(treatGO, false);
            return;
        }
        
        if (ShouldCelebrate())
        {
            MoveToCelebrate(celebrateGO, false);
            return;
        }
        
        if(AdoptionIntroGO != null && currentAction != CurrentActions.AdoptionIntro 
            && currentAction != CurrentActions.WalkToAdoptionIntro)
        {
            MoveToAdoptionIntro(AdoptionIntroGO, false);
            return;
        }

        switch (currentAction)
        {
            case CurrentActions.Idle:
                ChooseAction();
                break;

            case CurrentActions.WalkingToRandom:
                ChooseAction();
                break;

            case CurrentActions.WalkingToProp:
                RunPropAnim();
                break;

            case CurrentActions.RunningPropAnim:
                ChooseAction();
                break;

            case CurrentActions.Celebrate:
                ChooseAction();
                break;
            case CurrentActions.AdoptionIntro:
                ChooseAction();
                break;
        }
    }
    #endregion

    #region Treats

    /// <summary>
    /// Hides the treat object rather than destroying it, so treatGO stays set for
    /// TreatAnimComplete. It also adds the aura when none exists and spawns hearts.
    /// </summary>
    public void HideTreat()
    {
        if (treatGO != null)
        {
            treatGO.gameObject.SetActive(false);
        }

        if (auraParticles == null)
        {
            auraParticles = TreatsManager.Instance.GenerateParticleEffect(TreatsManager.Instance.AuraParticles, CameraNodeRef.transform);
        }

        ShowHearts();
    }

    protected virtual void ShowHearts()
    {
        if (TreatsManager.Instance.HeartParticles != null)
        {
            TreatsManager.Instance.GenerateParticleEffect(TreatsManager.Instance.HeartParticles, transform);
        }
    }
    #endregion
    
    #region Animation Triggers

    private CameraNode cameraNode;

    /// <summary>
    /// A missing prop drops the cat to Idle and chooses again. The cat is snapped to the prop's
    /// animation anchor with the entry rotation. The prop's cycle index is written to the animator
    /// before the walk-up trigger fires, so the trigger picks the matching variant.
    /// </summary>
    private void RunPropAnim()
    {
        if (currentProp == null)
        {
            CurrentAction = CurrentActions.Idle;
            ChooseAction();
            return;
        }
        
        CurrentAction = CurrentActions.RunningPropAnim;
        DisableNavigation();
        
        // move to anchor and prepare selected animation
        transform.position = currentProp.AnimationOffsetAnchor.position;
        transform.rotation = currentProp.EntryPosition.rotation;

        currentProp.TriggerAudio(false);
        currentProp.InteractionBegan(this, FurnitureItem.PropInteractionTypes.WalkUp);
        animator.SetInteger(currentProp.PropCycleParameterName, currentProp.CurrentPropCycle);
        animator.SetTrigger(currentProp.WalkUpTrigger);
    }

    public KittyAdoptionIntro AdoptionIntroGO { get; private set; }

    /// <summary>
    /// Mirrors RunTreatAnim. The cat is snapped onto the intro object, with rotation taken from its
    /// entry point.
    /// </summary>
    private void RunAdoptionIntroAnim()
    {
        if (AdoptionIntroGO == null)
        {
            currentAction = CurrentActions.Idle;
            ChooseAction();
            return;
        }

        currentAction = CurrentActions.AdoptionIntro;
        DisableNavigation();
        transform.position = AdoptionIntroGO.transform.position;
        transform.rotation = AdoptionIntroGO.EntryPoint.rotation;
        animator.SetTrigger("AdoptionIntro_Start");
    }

    /// <summary>
    /// Clears the player's selected treat once the cat starts eating. TreatEntryRandom picks entry
    /// variant 0 to 4, and onTreatGiven fires through TreatGiven.
    /// </summary>
    private void RunTreatAnim()
    {
        if (debugKitty) TorvaRa.MKLog.Log("Run Treat Anim","yellow");
        if (treatGO == null)
        {
            currentAction = CurrentActions.Idle;
            ChooseAction();
            if (debugKitty) TorvaRa.MKLog.Log("Run Treat Anim EXIT", "yellow");
            return;
        }

        currentAction = CurrentActions.RunningTreatAnim;
        DisableNavigation();
        transform.position = treatGO.transform.position;
        transform.rotation = treatGO.EntryPoint.rotation;
        animator.SetTrigger("TreatBeforeDrop");
        animator.SetInteger("TreatEntryRandom", UnityEngine.Random.Range(0, 5));
        
        BetterSingleton<PlayerTreats>.Instance.SelectedTreat = null;

        if (debugKitty) TorvaRa.MKLog.Log("Run Treat Anim Call Treat Given","yellow");
        TreatGiven();
    }

    protected virtual void TreatGiven()
    {
        if (onTreatGiven != null) onTreatGiven(this);
    }

    /// <summary>
    /// Needs a non-null room for NavMeshMask, and an enabled agent, which callers set up via
    /// EnableNavigation first. The sampled point within 3 units is stored for the gizmo and cancel
    /// checks, but the agent is given the original destination. The Walk trigger fires only on
    /// success.
    /// </summary>
    private bool SetKittyDestination(Vector3 destination)
    {
        NavMeshHit hit;

        if (UnityEngine.AI.NavMesh.SamplePosition(destination, out hit, 3.0f, room.NavMeshMask))
        {
            destinationPosition = hit.position;
            navMeshAgent.destination = destination;
            animator.SetTrigger("Walk");
            return true;
        }
        else
        {
            if (debugKitty) Debug.Log("Trying to set destination failed =(");
        }

        return false;
    }
    
    #endregion

    #region Navmesh

    private void EnableNavigation()
    {
        navMeshAgent.enabled = true;
        navMeshAgent.updateRotation = true;
        navMeshAgent.updatePosition = true;
    }

    /// <summary>
    /// updatePosition is left as it was. EnableNavigation sets it back to true along with rotation.
    /// </summary>
    protected void DisableNavigation()
    {
        navMeshAgent.enabled = false;
        navMeshAgent.updateRotation = false;
    }

    #endregion

    #region Drag and Drop Management

    /// <summary>
    /// The prop is told the interaction is over, but currentProp keeps its value. The queued Idle
    /// trigger is reset so it cannot fire after the pick-up animation.
    /// </summary>
    public virtual void PickUp()
    {
        if (currentProp != null)
        {
            currentProp.InteractionComplete(this);
        }
        
        DisableNavigation();
        CurrentAction = CurrentActions.Dragging;
        animator.ResetTrigger("Idle");
        animator.SetTrigger("PickedUp");
        sleeping = false;
        AudioManager.PlayRandomMeow();
    }

    /// <summary>
    /// Pending treat, celebration and adoption intro win over a furniture drop. With no prop the
    /// method returns and leaves the state as it was. A drop uses the anchor's own rotation,
    /// whereas RunPropAnim uses the entry rotation.
    /// </summary>
    public virtual void DropProp(FurnitureItem prop = null)
    {
        if (treatGO != null && currentAction != CurrentActions.WalkingToTreat &&currentAction != CurrentActions.RunningTreatAnim)
        {
            MoveToTreat(treatGO, false);
            return;
        }
        
        if (ShouldCelebrate())
        {
            MoveToCelebrate(celebrateGO, false);
            return;
        }
        
        if(AdoptionIntroGO != null && currentAction != CurrentActions.AdoptionIntro 
                                   && currentAction != CurrentActions.WalkToAdoptionIntro)
        {
            MoveToAdoptionIntro(AdoptionIntroGO, false);
            return;
        }

        if (prop == null) return;
        
        CurrentAction = CurrentActions.RunningPropAnim;
        currentProp = prop;

        prop.InteractionBegan(this, FurnitureItem.PropInteractionTypes.Drop);

        transform.position = currentProp.AnimationOffsetAnchor.position;
        transform.rotation = currentProp.AnimationOffsetAnchor.rotation;
        
        animator.SetInteger(prop.PropCycleParameterName, prop.CurrentPropCycle);
        animator.SetTrigger(prop.DropTrigger);

        prop.TriggerAudio(true);
        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.KittyDropOnFurniture);
        
        InteractionCausedByPlayerDrop = true;
        
        if (onFurnitureInteractionStarted != null) onFurnitureInteractionStarted(this, prop);
    }
    
    /// <summary>
    /// Sleep is played as a prop animation, so the later PropAnimComplete callback releases the
    /// prop and rewards as usual.
    /// </summary>
    public void SleepOnProp(FurnitureItem prop = null)
    {
        if (prop == null)
        {
            return;
        }
        
        currentProp = prop;
        
        prop.InteractionBegan(this, FurnitureItem.PropInteractionTypes.Sleep);

        CurrentAction = CurrentActions.RunningPropAnim;
        sleeping = true;
        
        DisableNavigation();
        transform.position = currentProp.AnimationOffsetAnchor.position;
        transform.rotation = currentProp.EntryPosition.rotation;
        animator.SetTrigger(currentProp.SleepingTrigger);
    }
    
    #endregion
    
    
    #region Animation Complete Management
        
    /// <summary>
    /// PropAnimComplete returns early in these states. A late animator callback therefore cannot
    /// release a prop or pay rewards once the cat has moved on to dragging, a treat, a celebration
    /// or an adoption intro.
    /// </summary>
    private bool NonFurnitureInteractions
    {
        get
        {
            return currentAction == CurrentActions.Dragging
                   || currentAction == CurrentActions.WalkingToTreat
                   || currentAction == CurrentActions.RunningTreatAnim
                   || currentAction == CurrentActions.WalkToCelebate
                   || currentAction == CurrentActions.Celebrate
                   || currentAction == CurrentActions.WalkToAdoptionIntro
                   || currentAction == CurrentActions.AdoptionIntro;
        }
    }


    private ParticleSystem auraParticles;
    // Prop animation finished. Called from prop animator state machine
    public void PropAnimComplete(bool allowReward = true)
    {
        // MoveToTreat, MoveToCelebrate and MoveToAdoptionIntro call this while the state is still
        // RunningPropAnim, so this guard does not block them.
        if(NonFurnitureInteractions) return;

        // Starts the furniture cooldown, releases the prop and moves the cat to the prop's exit
        // point. Rewards are skipped when allowReward is false or the house is in the adoption
        // state. Sleep idles are blocked for 5 seconds.
        if (currentProp != null)
        {
            furnitureOnCoolDown = true;
            currentProp.InteractionComplete(this);
            
            transform.position = currentProp.ExitPosition.position;

            if (allowReward && !HouseController.Instance.StateMachine.IsState(typeof(AdoptionState)))
            {
                FurnitureInteraction();
            }
            AudioManager.PlayRandomMeow();

            DelayIdleSleep();
            
            currentProp = null;
            InteractionCausedByPlayerDrop = false;
        }
        
        // The forward step runs even when no prop was set. It is what turns a finished animation
        // back into a walk whose arrival calls ActionComplete.
        MoveToSetDestination(transform.position + (transform.forward * 0.6f));
        if (allowReward)
        {
            StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.KittyUseFurniture);
        }
    }

    /// <summary>
    /// The cat moves to the treat's exit point. Any child particle system whose name starts with
    /// "P_TreatHeartsEating" is destroyed, the collider is removed and listeners are told before
    /// the treat object is destroyed.
    /// </summary>
    public virtual void TreatAnimComplete(bool allowReward = true)
    {
        AudioManager.PlayRandomMeow();
        
        if (treatGO != null)
        {
            transform.position = treatGO.ExitPoint.position;
        }
        
        var heartParticles = GetComponentsInChildren<ParticleSystem>();
        foreach (var hearts in heartParticles)
        {
            if (hearts.gameObject.name.StartsWith("P_TreatHeartsEating"))
            {
                Destroy(hearts.gameObject);
            }
        }



        RemoveFurnitureTreatCollider();

        if (onTreatAnimationComplete != null) onTreatAnimationComplete(this);

        if (treatGO != null) Destroy(treatGO.gameObject);
        
        TorvaRa.MKAudioManager.Play("Treat Bonus",Utils.SoundLibraries.Sounds);

        MoveToSetDestination(transform.position + (transform.forward * 0.6f));

        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.FinishTreat);
    }
    
    #endregion

    #region XP Rewards
    
    #region Multipler Calculations

    /// <summary>
    /// Treats multiplier as a percentage and rounds the bonus up. For example, amount 10 with
    /// multiplier 25 gives 10 + ceil(2.5) = 13.
    /// </summary>
    private int AdjustedMultiplier(int amount, float multiplier)
    {
        return amount + Mathf.CeilToInt(amount * (multiplier / 100f));
    }

    /// <summary>
    /// Common cats gain only from attribute multipliers above 1, turned into percent. For example,
    /// xpMultiplier 1.5 gives 50%, so 10 becomes 15. Other rarities also add the catalogue item's
    /// Multiplier percent: Multiplier 20 with xpMultiplier 1.5 gives 70%, so 10 becomes 17. A cat
    /// missing from the catalogue keeps the amount unchanged.
    /// </summary>
    private int AdjustedKittyMultiplier(int amount, Multiplier multiplierType)
    {
        if (Attributes.rarity == KittyController.Rarity.Common)
        {
            switch (multiplierType)
            {
                case Multiplier.XP:
                    return Attributes.xpMultiplier > 1 ? AdjustedMultiplier(amount, (Attributes.xpMultiplier - 1f) * 100f) : amount;
                case Multiplier.Coin:
                    return Attributes.coinMultiplier > 1 ? AdjustedMultiplier(amount, (Attributes.coinMultiplier - 1f) * 100f) : amount;
                default:
                    return amount;
            }                
        }
        else
        {
            var kitty = KittyManager.Instance.GetKittyItem(Attributes.catId);
            if (kitty == null) return amount;
            
            switch (multiplierType)
            {
                case Multiplier.XP:
                    return Attributes.xpMultiplier > 1 ? AdjustedMultiplier(amount, kitty.Multiplier + (Attributes.xpMultiplier - 1f) * 100f) : AdjustedMultiplier(amount, kitty.Multiplier);
                case Multiplier.Coin:
                    return Attributes.coinMultiplier > 1 ? AdjustedMultiplier(amount, kitty.Multiplier + (Attributes.coinMultiplier - 1f) * 100f) : AdjustedMultiplier(amount, kitty.Multiplier);
                default:
                    return AdjustedMultiplier(amount, kitty.Multiplier);
            }
        }
    }
    #endregion
    
    #region Furniture Interaction
    
    /// <summary>
    /// No rewards are paid inside a friend's house. The completion event fires unless the camera is
    /// on the cat itself. Rewards need this cat's room to be the one viewed or current, at least
    /// one renovated room, and prop data with an item name.
    /// </summary>
    private void FurnitureInteraction()
    {
        if (FriendHouseController.Instance != null)
        {
            return;
        }
        
        if (MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Kitty)
        {
            // Fire off to the rest of the UI if camera has control
            if (onFurnitureInteractionComplete != null) onFurnitureInteractionComplete(this, currentProp);
        }
        
        //if is the cam
        if (MasterCamera.Instance.CameraNode == room.RoomCameraNode || room == HouseController.Instance.CurrentRoom)
        {
            if (HouseController.Instance.RoomsRenovated.Count > 0 && currentProp != null && currentProp.Data != null  
                                                                 && currentProp.Data.ItemName != null)
            {
                ApplyFurnitureRewards();

                forceLevelUpXPNextInteraction = false;
                
                KittyInteraction();
            }
        }
    }

    /// <summary>
    /// Example: BaseXP 10 with a prop XpMultiplier of 50 gives 15, and a common cat with no bonus
    /// keeps 15 before the prop's AddInteraction returns the XP actually earned. At max player
    /// level only the coin branch runs and XP is zero.
    /// </summary>
    private void ApplyFurnitureRewards()
    {
        // If we're not at the level cap, show and apply the XP bonus
        if (BetterSingleton<PlayerLevel>.Instance.Level < BetterSingleton<PlayerLevel>.Instance.MaxLevel)
        {
            var xp = PlayerDataManager.Instance.Furniture.BaseXP;
            if (currentProp.Data.XpMultiplier > 0)
            {
                xp = AdjustedMultiplier(xp, currentProp.Data.XpMultiplier);
            }
            xp = AdjustedKittyMultiplier(xp, Multiplier.XP);
            
            var coins = PlayerDataManager.Instance.Furniture.BaseCoins;
            if (currentProp.Data.CoinMultiplier > 0)
            {
                coins = AdjustedMultiplier(coins, currentProp.Data.CoinMultiplier);
            }
            coins = AdjustedKittyMultiplier(coins, Multiplier.Coin);

            var earnedXP = currentProp.AddInteraction(xp);
            
            if (forceLevelUpXPNextInteraction)
            {
                earnedXP = BetterSingleton<PlayerLevel>.Instance.PointsForNextLevel;
            }

            //fallback in case of improper configuration give at least 1 xp every interaction
            if (earnedXP == 0)
            {
                earnedXP = 1;
                coins = 0;
            }

            // An xpMultiplier above 1 means a treat bonus was active, so TreatsManager is told a
            // boosted interaction finished.
            if (attributes.xpMultiplier > 1f)
            {
                TreatsManager.Instance.FurnitureInteractionWithTreatComplete();
            }

            //Level XP and Coin matchup

            earnedXP = Singleton<CatLevelManager>.Instance.GetAdjustedBonus(attributes.level, earnedXP);
            
            // The level bonus result replaces earnedXP above, but here it is added on top of
            // coins. Keep that difference in mind when changing GetAdjustedBonus.
            coins += Singleton<CatLevelManager>.Instance.GetAdjustedBonus(attributes.level, coins);

            InteractionRewards(earnedXP, coins, 0, forceLevelUpXPNextInteraction);
            Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().ShowXP();
        }
        else
        {
            // If capped, only show the coins bonus, no XP rewards to give
            var coins = PlayerDataManager.Instance.Furniture.BaseCoins;
            if (currentProp.Data.CoinMultiplier > 0)
            {
                coins = AdjustedMultiplier(coins, currentProp.Data.CoinMultiplier);
            }
            coins = AdjustedKittyMultiplier(coins, Multiplier.Coin);
            //Level XP and Coin matchup
            coins += Singleton<CatLevelManager>.Instance.GetAdjustedBonus(attributes.level, coins);
            InteractionRewards(0, coins, 0);
        }
    }

    /// <summary>
    /// Records the item on this cat's attributes and on the matching entry in the player's
    /// collection, found by catId. MoveToRandomProp reads lastUsedItemId to avoid the same prop
    /// next time.
    /// </summary>
    private void KittyInteraction()
    {
        Attributes.SetLastUsedItem(currentProp.Data.ItemId, DateTime.Now);

        var ownedKitty = BetterSingleton<PlayerKitties>.Instance.CatCollection
            .FirstOrDefault(x => x.catId == Attributes.catId);
        
        if (ownedKitty != null)
        {
            ownedKitty.SetLastUsedItem(currentProp.Data.ItemId, DateTime.Now);
        }
    }
    
    #endregion

    #region Ground Animation Complete

    

    public virtual void DropGroundBegin()
    {
        animator.SetTrigger("Dropped");
    }
    
    /// <summary>
    /// Pending events are checked first, as in DropProp. Otherwise scale is reset to one and pitch
    /// cleared while yaw and roll are kept, navigation is re-enabled and a new action is chosen.
    /// </summary>
    public void DropGroundComplete()
    {
        if (treatGO != null && currentAction != CurrentActions.WalkingToTreat && currentAction != CurrentActions.RunningTreatAnim)
        {
            MoveToTreat(treatGO, false);
            return;
        }
        
        if (ShouldCelebrate())
        {
            MoveToCelebrate(celebrateGO, false);
            return;
        }
        
        if(AdoptionIntroGO != null && currentAction != CurrentActions.AdoptionIntro 
                                   && currentAction != CurrentActions.WalkToAdoptionIntro)
        {
            MoveToAdoptionIntro(AdoptionIntroGO, false);
            return;
        }
        
        animator.ResetTrigger("Dropped");
        EnableNavigation();

        transform.localScale = Vector3.one;
        var pos = transform.position; 
        transform.position = pos;

        transform.localEulerAngles = new Vector3(0f, transform.localEulerAngles.y, transform.localEulerAngles.z);

        CurrentAction = CurrentActions.Idle;
        ChooseAction();
    }
    #endregion

    #region Revert to previous positions
    /// <summary>
    /// Restores position and navigation and marks the cat Idle. It does not trigger an animation or
    /// call ChooseAction.
    /// </summary>
    public void SetPosition(Vector3 position)
    {
        animator.ResetTrigger("Dropped");
        EnableNavigation();

        transform.localScale = Vector3.one;

        transform.position = position;
        
        CurrentAction = CurrentActions.Idle;
    }
    #endregion

    /// <summary>
    /// While locked, ChooseAction returns at once, including the retry calls made by failed walks
    /// and prop searches.
    /// </summary>
    public void SetChooseActionLock(bool locked)
    {
        chooseActionLock = locked;
    }
    #endregion
    
    #region Visiting Cats

    /// <summary>
    /// Runs every frame from Update, and only after all tutorial groups are done. It reads
    /// attributes.isVisiting rather than the IsVisiting property. visitingStart must have a value
    /// here, because the cast throws on null. For example, a VisitingCatDuration of 30 removes the
    /// cat 30 minutes after visitingStart.
    /// </summary>
    public void CheckVisitingCats()
    {
        if (!StoryMomentManager.Instance.AllTutorialGroupsCompleted())
        {
            return;
        }
        
        if (!attributes.isVisiting) return;

        var visitingDuration = DateTime.Now - ((DateTime) attributes.visitingStart);
        if (visitingDuration.TotalMinutes >=
            PlayerDataManager.Instance.House.VisitingCatDuration)
        {
            KittySpawner.Instance.LiftVisitingKittyUILocks(attributes);
            RemoveVisitingCat(attributes);
        }
    }

    /// <summary>
    /// Unlocks the camera before any checks run, then repeats the tutorial and visiting checks
    /// before removing the cat from the player's collection.
    /// </summary>
    private void RemoveVisitingCat(CustomKittyAttributes kitty)
    {
        MasterCamera.Instance.LockCamera = false;
        
        if (!StoryMomentManager.Instance.AllTutorialGroupsCompleted())
        {
            return;
        }

        if (!kitty.isVisiting) return;

        BetterSingleton<PlayerKitties>.Instance.RemoveCatFromCollection(kitty, false);
    }
    #endregion

    #region Visual Popups
    /// <summary>
    /// Not shown for cats in the new-cat room. The level badge is hidden while the menu is open,
    /// and the menu's hide delegate shows the badge again.
    /// </summary>
    public virtual void ShowCatMenu()
    {
        if (attributes.roomNumber == "NewCatRoom") return;
        
        if (catMenu == null)
        {
            return;
        }

        catMenuPopup = Instantiate(catMenu);
        if (catMenuPopup == null)
        {
            return;
        }
        
        if (kittyLevelPopup != null)
        {
            kittyLevelPopup.gameObject.SetActive(false);
        }

        catMenuPopup.transform.SetParent(kittyFollowTarget);
        
        catMenuPopup.SetHideDelegate(() =>
        {
            if (kittyLevelPopup != null)
            {
                kittyLevelPopup.gameObject.SetActive(true);
            }
        });

        var position = kittyFollowTarget.position;
        position.y += PlayerDataManager.Instance.Kitties.CatMenuPopupHeight;
        catMenuPopup.transform.position = position;
        
        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.KittyMenuShown);
    }

    /// <summary>
    /// Renames this cat in any open character quest cells whose giver is this cat. This happens
    /// even when no cat menu is open. The attributes parameter shadows the field.
    /// </summary>
    public void UpdateCatMenu(CustomKittyAttributes attributes, string oldName = null )
    {
        QuestPopupPanel questPopupPanel = Singleton<PanelManager>.Instance.GetPanel<QuestPopupPanel>();
        foreach (QuestPopupCell questCell in questPopupPanel.QuestPopupCells)
        {
            if (questCell.Quest != null)
            {
                if (questCell.Quest.QuestGiver.identifier == attributes.catId && questCell.Quest.QuestClass == KittyQuest.QuestClasses.Character)
                {
                    questCell.UpdateCatNameInQuest(attributes, oldName);
                }
            }
        }
        
        if (catMenu == null || catMenuPopup == null)
        {
            return;
        }
        
        catMenuPopup.UpdateCatMenuName(attributes);
    }

    public void HideCatMenu()
    {
        if (catMenuPopup != null)
        {
            Destroy(catMenuPopup.gameObject);
        }

        catMenuPopup = null;
        
        if (kittyLevelPopup != null)
        {
            kittyLevelPopup.gameObject.SetActive(true);
        }
    }
    
    /// <summary>
    /// Searches this cat's children, where ShowCatMenu parents the menu. Unity's Destroy is
    /// deferred, so this can still return true in the same frame as HideCatMenu.
    /// </summary>
    public bool IsShowingCatMenu()
    {
        return gameObject.GetComponentInChildren<CatMenu>() != null;
    }

    public void ShowTreatsMenu(TreatsMenu.SelectedDelegate selectedDelegate = null)
    {
        if (treatsMenuPrefab == null || kittyFollowTarget == null)
        {
            return;
        }

        treatsMenu = Instantiate(treatsMenuPrefab, kittyFollowTarget);
        if (treatsMenu == null)
        {
            return;
        }
        
        treatsMenu.SetSelectedDelegate(selectedDelegate);

        var position = kittyFollowTarget.position;
        position.y += PlayerDataManager.Instance.Kitties.TreatsButtonHeight;
        treatsMenu.transform.position = position;
    }

    public void HideTreatsMenu()
    {
        if (treatsMenu != null)
        {
            Destroy(treatsMenu.gameObject);
        }

        treatsMenu = null;
    }

    /// <summary>
    /// Placed at the same configured height as the treats menu.
    /// </summary>
    public void ShowHatMenu(HatMenu.SelectedDelegate selectedDelegate = null)
    {
        if (hatMenuPrefab == null || kittyFollowTarget == null)
        {
            return;
        }

        HatMenu = Instantiate(hatMenuPrefab, kittyFollowTarget);
        if (HatMenu == null)
        {
            return;
        }
        
        HatMenu.SetSelectedDelegate(selectedDelegate);

        var position = kittyFollowTarget.position;
        position.y += PlayerDataManager.Instance.Kitties.TreatsButtonHeight;
        HatMenu.transform.position = position;
    }

    public void HideHatMenu()
    {
        if (HatMenu != null)
        {
            Destroy(HatMenu.gameObject);
        }

        HatMenu = null;
    }

    /// <summary>
    /// Hides the level badge until the popup's hide delegate runs. It stores the popup's XP and
    /// coin transforms as the targets the reward particle storms fly to, so it has to run before
    /// XPRewards and CoinAndGemRewards.
    /// </summary>
    public void ShowKittyXPMenu(int xp, int coins, float duration = 1f)
    {
        if (kittyXP == null)
        {
            return;
        }

        if (kittyLevelPopup != null)
        {
            kittyLevelPopup.gameObject.SetActive(false);
        }

        var xpMenu = Instantiate(kittyXP);
        if (xpMenu == null)
        {
            return;
        }

        xpMenu.transform.SetParent(kittyFollowTarget);

        xpMenu.SetHideDelegate(() =>
        {
            if (kittyLevelPopup != null)
            {
                kittyLevelPopup.gameObject.SetActive(true);
            }
        });

        var position = kittyFollowTarget.position;
        position.y += PlayerDataManager.Instance.Kitties.CoinsAndXPPopupHeight;
        xpMenu.transform.position = position;

        kittyXPTransform = xpMenu.XPTransform;
        kittyCoinTransform = xpMenu.CoinTransform;

        xpMenu.HasTreatBonus(attributes.HasTreat);

        xpMenu.SetAmounts(xp, coins);
        xpMenu.Animate(duration);
        
        if (attributes.HasTreat)
        {
            TorvaRa.MKAudioManager.Play("Cat Buff Bonus",Utils.SoundLibraries.Sounds);
        }
    }

    /// <summary>
    /// Replaces any existing badge with a fresh one showing the cat's level. Not shown in the
    /// new-cat room.
    /// </summary>
    public void ShowKittyLevel(bool autoHide = false, float secondsTillHide = 2)
    {
        if (attributes.roomNumber == "NewCatRoom") return;
        
        if (kittyLevel == null)
        {
            return;
        }

        if (kittyLevelPopup != null)
        {
            Destroy(kittyLevelPopup.gameObject);
        }
        
        kittyLevelPopup = Instantiate(kittyLevel);
        kittyLevelPopup.transform.SetParent(kittyFollowTarget);
        kittyLevelPopup.Configure(autoHide, secondsTillHide);
        
        var position = kittyFollowTarget.position;
        position.y += PlayerDataManager.Instance.Kitties.CoinsAndXPPopupHeight;
        kittyLevelPopup.transform.position = position;
        
        // add level number onto kitty popup
        kittyLevelPopup.Level.text = $"{attributes.level}";

    }

    public void HideKittyLevel()
    {
        if (kittyLevelPopup == null)
        {
            return;
        }
        
        kittyLevelPopup.HideMenu();
    }
    
    /// <summary>
    /// The popup is not stored. IsShowingAlert finds it by searching this cat's children, and its
    /// hide delegate restores the level badge.
    /// </summary>
    public void ShowAlert(bool pulseAlert = false)
    {
        if (catAlert == null)
        {
            return;
        }

        AlertPopup catAlertPopup = Instantiate(catAlert);
        if (catAlertPopup == null)
        {
            return;
        }
        
        if (kittyLevelPopup != null)
        {
            kittyLevelPopup.gameObject.SetActive(false);
        }

        catAlertPopup.SetHideDelegate(() =>
        {
            if (kittyLevelPopup != null)
            {
                kittyLevelPopup.gameObject.SetActive(true);
            }
        });
        
        catAlertPopup.transform.SetParent(kittyFollowTarget);

        if (pulseAlert)
        {
            catAlertPopup.Pulse(true);
        }
        
        var position = kittyFollowTarget.position;
        position.y += PlayerDataManager.Instance.Kitties.VisitingCatsAlertHeight;
        catAlertPopup.transform.position = position;

        
    }

    public bool IsShowingAlert()
    {
        return gameObject.GetComponentInChildren<AlertPopup>() != null;
    }
    #endregion

    #region Test

    public void ForceLevelUpNextInteraction()
    {
        forceLevelUpXPNextInteraction = true;
    }

    /// <summary>
    /// Pays XP with no coins or gems through the normal reward path, so the XP doubler and popup
    /// apply.
    /// </summary>
    public void ForceXPReward(int amount)
    {
        InteractionRewards(amount, 0, 0);
    }
    #endregion

    #region Particle

    private Transform kittyXPTransform;
    private Transform kittyCoinTransform;
    
    /// <summary>
    /// Particles fly only when the master camera's node is a room or kitty view.
    /// </summary>
    private bool CanUseParticles
    {
        get
        {
            return MasterCamera.Instance.CameraNode.cameraType == CameraNode.CameraNodeTypes.Room
                   || MasterCamera.Instance.CameraNode.cameraType == CameraNode.CameraNodeTypes.Kitty;
        }
    }

    /// <summary>
    /// The doubler applies to XP only, and before the popup, so the popup shows the doubled value.
    /// For example, 15 XP becomes 30 while coins stay the same.
    /// </summary>
    private void InteractionRewards(int xp, int coins, int gems, bool overrideLock = false)
    {
        if (BetterSingleton<PlayerLevel>.Instance.HasXPDoubler)
        {
            xp *= 2;
        }
        
        ShowKittyXPMenu(xp, coins);
        
        if (xp > 0)
        {
            XPRewards(xp, CanUseParticles, overrideLock);
        }
        
        CoinAndGemRewards(coins, gems, CanUseParticles);
    }

    public void XPRewards(int xp, bool useParticles = false, bool overrideLock = false)
    {
        // The overrideLock value is passed through to PlayerLevel.AddXP unchanged.
        BetterSingleton<PlayerLevel>.Instance.AddXP(xp, PlayerLevel.XPSources.FurnitureInteraction, overrideLock);

        if (useParticles)
        {
            Singleton<ParticleStorms>.Instance.SpawnXPStorm(Camera.main.WorldToScreenPoint(transform.position),
                ParticleStorms.GetParticleCountForRewardSize(xp), kittyXPTransform);
        }
    }

    /// <summary>
    /// Screen position comes from Camera.main once and is shared by both storms. Zero or negative
    /// amounts are skipped.
    /// </summary>
    public void CoinAndGemRewards(int coins, int gems, bool useParticles = false )
    {
        var screenPosition = Camera.main.WorldToScreenPoint(transform.position);

        if (coins > 0)
        {
            BetterSingleton<PlayerCurrency>.Instance.AddCoins(coins, PlayerCurrency.CurrencyTypes.Soft, "Reward_KittyInteraction");

            if (useParticles)
            {
                Singleton<ParticleStorms>.Instance.SpawnCoinStorm(screenPosition,
                    ParticleStorms.GetParticleCountForRewardSize(coins), kittyCoinTransform);
            }
        }

        if (gems > 0)
        {
            BetterSingleton<PlayerCurrency>.Instance.AddGems(gems, PlayerCurrency.CurrencyTypes.Soft, "Reward_KittyInteraction");
            if (useParticles)
            {
                Singleton<ParticleStorms>.Instance.SpawnGemStorm(screenPosition,
                    ParticleStorms.GetParticleCountForRewardSize(gems), kittyCoinTransform);
            }
        }
    }
    
    #endregion

    /// <summary>
    /// updateWhenOffscreen keeps skinned mesh bounds and animation updating while the cat is off
    /// camera.
    /// </summary>
    public void DisableRenderCulling()
    {
        var renderers = GetComponentsInChildren<SkinnedMeshRenderer>();
        foreach (var render in renderers)
        {
            render.updateWhenOffscreen = true;
        }
    }

    public void EnableRenderCulling()
    {
        var renderers = GetComponentsInChildren<SkinnedMeshRenderer>();
        foreach (var render in renderers)
        {
            render.updateWhenOffscreen = false;
        }
    }
    
    /// <summary>
    /// Empty virtual hooks that subclasses override for entering and leaving the kitty camera.
    /// </summary>
    public virtual void KittyCamEnter()
    {

    }
    
    public virtual void KittyCamExit()
    {

    }

    /// <summary>
    /// forces the kitty to wake up
    /// </summary>
    public void ForceNonSleepingIdle()
    {
        // Waits one frame, then forces a non-sleep idle pose from 0 to 4. Unlike ForceIdle, it
        // does not check for Dragging.
        StartCoroutine(DelayAction(1, () =>
        {
            CurrentAction = CurrentActions.Idle;
            DisableNavigation();
            animator.SetInteger("IdleRandom", UnityEngine.Random.Range(0, 5));
            animator.SetTrigger("Idle");
            sleeping = false;
        }));
    }

    /// <summary>
    /// Yields once per frame requested, so 1 runs the action on the next frame. A null action does
    /// nothing.
    /// </summary>
    private IEnumerator DelayAction(int frames, System.Action action)
    {
        if(action != null){
            while (frames-- > 0)
            {
                yield return null;
            }
        
            action();
        }
    }

    public void DelayIdleSleep()
    {
        StartCoroutine(DelayIdleSleepIE());
    }
    
    /// <summary>
    /// Overlapping calls are not merged. A call at t=0 and another at t=3 both end with
    /// canIdleSleep = true, so sleep becomes possible again at t=5, not t=8.
    /// </summary>
    private IEnumerator DelayIdleSleepIE(float delay = 5f)
    {
        canIdleSleep = false;
        yield return new WaitForSeconds(delay);
        canIdleSleep = true;
    }

    private bool canIdleSleep = true;

    /// <summary>
    /// The hat is stored in attributes before KittyHats shows it, then saved if requested.
    /// onHatGiven fires after that.
    /// </summary>
    public void AddHatToKitty(string hatId, bool save = true)
    {
        attributes.SetHat(hatId);
        var hats = gameObject.GetComponentInChildren<KittyHats>();
        if (hats != null)
        {
            hats.ShowHat(attributes.hatId);
        }
        
        if (save)
        {
            BetterSingleton<PlayerKitties>.Instance.SaveCats(false);
        }
        
        if (onHatGiven != null) onHatGiven(this);
    }

    /// <summary>
    /// Clearing hatId stops CheckHat from calling this again. No hat event is raised.
    /// </summary>
    public void RemoveHatFromKitty(bool save = true)
    {
        attributes.SetHat(string.Empty);
        var hats = gameObject.GetComponentInChildren<KittyHats>();
        if (hats != null)
        {
            hats.HideHats();
        }
        
        if (save)
        {
            BetterSingleton<PlayerKitties>.Instance.SaveCats(false);
        }
    }

    /// <summary>
    /// this == null uses Unity's overloaded equality, so a destroyed component returns early. Only
    /// the first child Projector is toggled.
    /// </summary>
    public void HideCat()
    {
        if (this == null) return;

        var renders = GetComponentsInChildren<Renderer>();
        foreach (var render in renders)
        {
            render.enabled = false;
        }

        var projs = GetComponentInChildren<Projector>();
        if (projs != null)
        {
            projs.enabled = false;
        }
        
        animator.enabled = false;
        navMeshAgent.enabled = false;
    }

    /// <summary>
    /// Re-enables the animator and agent whatever the current action is, so a cat hidden
    /// mid-animation gets its agent back on as well.
    /// </summary>
    public void ShowCat()
    {
        if (this == null) return;
        var renders = GetComponentsInChildren<Renderer>();
        foreach (var render in renders)
        {
            render.enabled = true;
        }

        var projs = GetComponentInChildren<Projector>();
        if (projs != null)
        {
            projs.enabled = true;
        }
        
        animator.enabled = true;
        navMeshAgent.enabled = true;
    }
}
