/*
 * Controls a suitcase in a room that turns its keepsake image toward the main camera each frame
 * and shakes through its animator. Configure sets the owning room and keepsake; a tap acts only
 * when that room is the current one, and then OpenKeepsake runs on the HouseController, adding a
 * keepsake suitcase, granting the keepsake, updating inventory, reporting analytics, playing a
 * sound and filling the info panel before destroying the added suitcase.
 */
using TorvaRa;

using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;

public class Suitcase : MonoBehaviour
{
    public delegate void CompletionDelegate();
    [SerializeField]
    private bool isOpen;
    [SerializeField]
    private ManagedImage keepsakeImage;
    [SerializeField]
    private Animator animator;
    [SerializeField]
    private BoxCollider furnitureBoxCollider;

    private RoomManager room;
    private bool shake;
    private KeepsakeItem keepsake;
    private bool isTransparent;
    CompletionDelegate completionDelegate;

    public bool IsOpen { get { return isOpen; } }
    public BoxCollider FurnitureBoxCollider { get { return furnitureBoxCollider; } }

    /// <summary>
    /// Setting this also drives the animator's Shake bool, so the animation follows the flag
    /// whenever an animator is assigned.
    /// </summary>
    public bool Shake
    {
        get { return this.shake; }
        set
        {
            this.shake = value;
            if (animator != null)
            {
                animator.SetBool("Shake", value);
            }
        }
    }

    private void Start()
    {
        LookAtCamera(Camera.main);
        Shake = true;
    }

    private void Update()
    {
        LookAtCamera(Camera.main);
    }

    public void Configure(RoomManager room, KeepsakeItem keepsake = null)
    {
        this.room = room;
        this.keepsake = keepsake;
        if (keepsake != null && keepsakeImage != null)
        {
            keepsakeImage.SetSprite(ManagedSprite.GetParameterWrapper(keepsake, true));
            keepsakeImage.preserveAspect = true;
        }
    }

    public void SetCompletionDelegate(CompletionDelegate completionDelegate = null)
    {
        this.completionDelegate = completionDelegate;
    }

    public void SuitcaseTapped()
    {
        // Taps on suitcases in rooms other than the one currently shown are ignored, as are taps
        // when no room is current.
        if (HouseController.Instance.CurrentRoom == null || HouseController.Instance.CurrentRoom != this.room)
        {
            return;
        }
        // Runs the coroutine on the HouseController, so it keeps going even if this suitcase is
        // disabled or destroyed during the delay.
        HouseController.Instance.StartCoroutine(OpenKeepsake());
    }

    public IEnumerator OpenKeepsake(float delay = 0.2f)
    {
        Suitcase keepsakeSuitcase = HouseController.Instance.CurrentRoom.AddKeepsakeSuitcase(true, keepsake);
        // WaitForSeconds uses scaled time, so a zero time scale holds the keepsake grant here.
        yield return new WaitForSeconds(delay);
        KeepsakeInventory.Instance.AddItem(keepsake.ID);
        PlayerInventory.Instance.UpdateItems();
        var questCompleteInfo = new Dictionary<string, object>()
        { { "keepsake_name", keepsake.DisplayName } };
        MKAnalytics.ReportKittyEvent("keepsake_open", questCompleteInfo);
        MKAudioManager.Play("open keepsake", "Sounds");
        CollectableInfoPanel panel = PanelManager.Instance.GetPanel<CollectableInfoPanel>();
        if (panel != null)
        {
            panel.Configure(keepsake);
        }
        if (keepsakeSuitcase != null)
        {
            Destroy(keepsakeSuitcase.gameObject);
        }
    }

    void LookAtCamera(Camera camera = null)
    {
        if (keepsakeImage == null)
        {
            return;
        }
        // Store a variable for the camera.
        if (camera == null)
        {
            camera = Camera.main;
        }
        // Calculate the negated camera forward vector.
        Vector3 targetForward = camera.transform.position - keepsakeImage.transform.position;
        // Calculate the look at rotation for the Up Vector pointed towards the camera.
        Quaternion lookAtRotation = Quaternion.LookRotation(targetForward);
        // Set this object's rotation to that rotation.
        keepsakeImage.transform.rotation = lookAtRotation;
        // The 180 degree turn about the local up axis leaves forward pointing away from the
        // camera, which is how a UI image is seen from its front.
        keepsakeImage.transform.Rotate(0, 180, 0);
    }

    public void SetTransparent(bool transparent)
    {
        // Returns early when the state is unchanged, so repeat calls start no tween.
        if (isTransparent == transparent)
        {
            return;
        }
        isTransparent = transparent;

        Renderer[] renderers = GetComponentsInChildren<Renderer>();

        foreach (Renderer renderer in renderers)
        {
            for (int index = 0; index < renderer.materials.Length; index++)
            {
                if (transparent)
                {
                    TweenToTransparent(renderer, index);
                }
                else
                {
                    TweenToOpaque(renderer, index);
                }
            }
        }
    }

    public void TweenToTransparent(Renderer renderer, int materialIndex)
    {
    }

    private void TweenToOpaque(Renderer renderer, int materialIndex)
    {
    }
}
