/*
 * Runs a scripted tutorial inside a dedicated room. ConfigureTutorialRoom locks the player in the
 * room, calls HideButtons on the HUD panel, adds the tutorial furniture, spawns four tutorial
 * kitties at the end of the frame and moves the camera into the room. Each step method sets
 * currentState, applies its input locks and, after a short wait, asks PawManager for the hand
 * matching that state. Interrupt removes the hand and replays it 3 s later. CleanUp restores the
 * camera and destroys the room. The step methods use the spawned kitties, so AddCats must have
 * finished first.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

public class TutorialRoom : MonoBehaviour {
    private enum TutorialRoomState { Drag, EnterKitty, GiveTreat, ExitKitty, Done };

    [SerializeField]
    private RoomManager tutorialRoomManager;
    [SerializeField]
    private RoomFurniture tutorialRoomFurniture;
    [SerializeField]
    private TutorialFurnitureItem[] tutorialRoomFurnitureItems;

    [Header("Spawn points")]
    [SerializeField]
    private Transform[] spawnPoints;

    [SerializeField]
    [Header("Kitties")]
    private GameObject judePrefab;
    [SerializeField]
    private GameObject bootsPrefab;
    [SerializeField]
    private GameObject custardPrefab;
    [SerializeField]
    private GameObject tacoPrefab;
    [SerializeField]
    private Vector3 tapToExitKittyOffset;

    [Header("Controllers")]
    private KittyControllerTutorial jude;
    public KittyControllerTutorial Jude { get { return jude; } }
    private KittyControllerTutorial boots;
    public KittyControllerTutorial Boots { get { return boots; } }
    private KittyControllerTutorial custard;
    public KittyControllerTutorial Custard { get { return custard; } }
    private KittyControllerTutorial taco;
    public KittyControllerTutorial Taco { get { return taco; } }
    private TutorialHand tutorialHand;

    /// <summary>
    /// Done until a step method sets a state.
    /// </summary>
    private TutorialRoomState currentState = TutorialRoomState.Done;
    /// <summary>
    /// Stops ConfigureTutorialRoom from running twice and makes CleanUp do nothing before
    /// configuration.
    /// </summary>
    private bool active = false;
    private Coroutine delayCoroutine = null;

    public void ConfigureTutorialRoom() {
        if(active) {
            return;
        }

        HaltRealGame();

        active = true;
        
        foreach(TutorialFurnitureItem furnItem in tutorialRoomFurnitureItems) {
            tutorialRoomFurniture.LoadedItems.Add(furnItem.furnitureItem);
        }

        // AddCats waits until the end of the frame, so the kitty properties stay null until then.
        StartCoroutine(AddCats());

        MasterCamera.Instance.EnterRoomCam(tutorialRoomManager, true);   
    }

    private IEnumerator AddCats() {
        yield return new WaitForEndOfFrame();

        GameObject heroGO = Instantiate(judePrefab);
        jude = heroGO.GetComponent<KittyControllerTutorial>();
        jude.Room = tutorialRoomManager;
        tutorialRoomManager.RoomKitties.EnterRoom(jude);
        jude.transform.position = tutorialRoomManager.GetBounds().center;
        jude.transform.SetParent(tutorialRoomManager.transform);
        jude.NavMeshAgent.areaMask = tutorialRoomManager.NavMeshMask;
        // The agent is disabled while the transform moves and re-enabled afterwards, so it starts
        // from the new spot. If no NavMesh point on the room's mask lies within 1 unit of the
        // bounds centre, the centre is kept.
        jude.NavMeshAgent.enabled = false;
        Vector3 destination = jude.transform.position;
        NavMeshHit hit;
        if(NavMesh.SamplePosition(destination, out hit, 1f, jude.NavMeshAgent.areaMask)){
            destination = hit.position;
        }
        jude.transform.position = destination;
        jude.NavMeshAgent.enabled = true;

        heroGO = Instantiate(bootsPrefab);
        boots = heroGO.GetComponent<KittyControllerTutorial>();
        AddHeroCat(ref boots);

        heroGO = Instantiate(custardPrefab);
        custard = heroGO.GetComponent<KittyControllerTutorial>();
        AddHeroCat(ref custard);

        heroGO = Instantiate(tacoPrefab);
        taco = heroGO.GetComponent<KittyControllerTutorial>();
        AddHeroCat(ref taco);
    }

    /// <summary>
    /// Places a kitty at a random room position from HouseController, passing 3 as the last
    /// argument. If the prefab lacked the component, the reference is null and nothing happens.
    /// </summary>
    private void AddHeroCat(ref KittyControllerTutorial hero) {
        if(hero == null) {
            return;
        }

        hero.Room = tutorialRoomManager;
        tutorialRoomManager.RoomKitties.EnterRoom(hero);
        hero.transform.SetParent(tutorialRoomManager.transform);

        hero.NavMeshAgent.areaMask = tutorialRoomManager.NavMeshMask;
        hero.NavMeshAgent.enabled = false;
        hero.transform.position = HouseController.Instance.GetRandomPositionInRoomForCat(tutorialRoomManager, hero, 3);
        hero.NavMeshAgent.enabled = true;
    }

    public void HaltRealGame() {
        MasterCamera.Instance.LockPlayerInRoom = true;
        StartCoroutine(HaltIE());
    }

    private IEnumerator HaltIE() {
        yield return new WaitForEndOfFrame();
        Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().HideButtons(true);
    }

    public void DragFromJudeToFurniture() {
        currentState = TutorialRoomState.Drag;
        StartCoroutine(DragFromJudeToFurnitureIE());
    }

    private IEnumerator DragFromJudeToFurnitureIE() {
        MasterCamera.Instance.LockTap();
        yield return new WaitForSeconds(0.5f);
        RunHandForState();
    }

    public void TapOnJude() {
        currentState = TutorialRoomState.EnterKitty;
        StartCoroutine(TapOnJudeIE());
    }

    private IEnumerator TapOnJudeIE() {
        MasterCamera.Instance.LockGestures(false);
        // Dragging is disabled on all four kitties, and the first child collider of the other
        // three is turned off, leaving Jude as the only tappable kitty.
        jude.GetComponent<DragKitty>().enabled = false;
        taco.GetComponent<DragKitty>().enabled = false;
        boots.GetComponent<DragKitty>().enabled = false;
        custard.GetComponent<DragKitty>().enabled = false;

        taco.GetComponentInChildren<Collider>().enabled = false;
        boots.GetComponentInChildren<Collider>().enabled = false;
        custard.GetComponentInChildren<Collider>().enabled = false;

        yield return new WaitForSeconds(1f);

        // The hand appears only if the camera has not already switched to the kitty view, that is,
        // if the player has not tapped Jude during the 1 s wait.
        if(MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Kitty) {
            RunHandForState();
        }
    }

    public void GiveJudeTreat() {
        currentState = TutorialRoomState.GiveTreat;
        StartCoroutine(GiveJudeTreatIE());
    }

    private IEnumerator GiveJudeTreatIE() {
        MasterCamera.Instance.LockGestures(false);
        jude.GetComponent<DragKitty>().enabled = false;

        yield return new WaitForSeconds(1f);

        RunHandForState();
    }

    public void TapOnBackground() {
        currentState = TutorialRoomState.ExitKitty;
        StartCoroutine(TapOnBackgroundIE());
    }

    private IEnumerator TapOnBackgroundIE() {
        yield return new WaitForSeconds(1f);

        RunHandForState();
    }

    /// <summary>
    /// Removes both a visible hand, returned to PawManager, and a pending delayed replay.
    /// RunHandForState calls this first, so at most one hand exists.
    /// </summary>
    public void CancelDelayedHand() {
        if(tutorialHand != null) {
            PawManager.Instance.CleanupHand(tutorialHand);
            tutorialHand = null;
        }

        if(delayCoroutine != null) {
            StopCoroutine(delayCoroutine);
            delayCoroutine = null;
        }
    }

    public void CleanUp() {
        if(!active) {
            return;
        }

        MasterCamera.Instance.ResetDefaultCamNodePosition();
        StopAllCoroutines();
        MasterCamera.Instance.ReturnToPan();

        Destroy(jude);
        Destroy(boots);
        Destroy(custard);
        Destroy(taco);
        Destroy(gameObject);
        // Still runs after Destroy(gameObject) because Unity defers object destruction to the end
        // of the frame.
        CancelDelayedHand();
    }

    public void Interrupt() {
        CancelDelayedHand();
        StopAllCoroutines();
        // StopAllCoroutines also cancels a step's pending wait. The current state's hand then
        // reappears after 3 s, and the handle is kept so CancelDelayedHand can stop it.
        delayCoroutine = StartCoroutine(DelayRepeatHand(3f));
    }

    private IEnumerator DelayRepeatHand(float waitTime) {
        yield return new WaitForSeconds(waitTime);
        RunHandForState();
    }

    private void RunHandForState() {
        CancelDelayedHand();

        switch(currentState) {
            case TutorialRoomState.Drag: {
                // Drags from Jude to the first furniture item's dragToPosition, so at least one
                // item must be configured.
                tutorialHand = PawManager.Instance.PlayDragHandInWorld(jude.KittyFollowTarget, tutorialRoomFurnitureItems[0].dragToPosition, 0f, 1f);
                break;
            }
            case TutorialRoomState.EnterKitty: {
                tutorialHand = PawManager.Instance.PlayTapHandInWorld(jude.KittyFollowTarget, 0f, 1f);
                break;
            }
            case TutorialRoomState.GiveTreat: {
                tutorialHand = PawManager.Instance.PlayTapHandInWorld(jude.KittyFollowTarget, 0f, 1f);
                break;
            }
            case TutorialRoomState.ExitKitty: {
                // Reuses Jude's target with tapToExitKittyOffset at half scale, so the tap is
                // shown away from the kitty.
                tutorialHand = PawManager.Instance.PlayTapHandInWorld(jude.KittyFollowTarget, tapToExitKittyOffset, 0f, 0.5f);
                break;
            }
        }

        // Lengthens the pause between loops from the hand's default 1 s to 5 s.
        tutorialHand.LoopDelay = 5f;
    }
}
