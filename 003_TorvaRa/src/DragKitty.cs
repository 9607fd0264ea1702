using UnityEngine;

/// <summary>
/// Lets the player pick a cat up and drop it on furniture or the ground. ActiveDrag is the cat
/// being dragged, if any.
/// </summary>
public class DragKitty : MonoBehaviour
{
    public static DragKitty ActiveDrag { get; private set; }

    private KittyController kittyController;

    private void Awake()
    {
        kittyController = GetComponent<KittyController>();
    }

    public KittyController Kitty { get { return kittyController; } }

    public void BeginDrag()
    {
        if (!enabled)
        {
            return;
        }

        ActiveDrag = this;
    }

    public void EndDrag()
    {
        if (ActiveDrag == this)
        {
            ActiveDrag = null;
        }
    }

    private void OnDisable()
    {
        EndDrag();
    }
}
