/*
 * Holds five lock flags that other code sets and reads, and turns the scene's assigned input
 * object on or off. Awake publishes the component through the static Instance, so the flags and
 * LockEventSystem can only be reached through it after this object has awoken. The flags start
 * false and this class only stores them.
 */
using Singletons;
using UnityEngine;

public class LockdownManager : MonoBehaviour
{
    public static LockdownManager Instance { get; private set; }

    [SerializeField] private GameObject eventSystem;

    private bool lockXP;
    private bool lockCatSleeping;
    private bool lockCatVisits;
    private bool lockPassiveRewards;
    private bool lockYardRewards;

    public bool LockXP
    {
        get
        {
            return lockXP;
        }

        set
        {
            lockXP = value;
        }
    }

    public bool LockCatSleeping
    {
        get
        {
            return lockCatSleeping;
        }

        set
        {
            lockCatSleeping = value;
        }
    }

    public bool LockCatVisits
    {
        get
        {
            return lockCatVisits;
        }

        set
        {
            lockCatVisits = value;
        }
    }

    public bool LockPassiveRewards
    {
        get
        {
            return lockPassiveRewards;
        }

        set
        {
            lockPassiveRewards = value;
        }
    }

    public bool LockYardRewards
    {
        get
        {
            return lockYardRewards;
        }

        set
        {
            lockYardRewards = value;
        }
    }

    private void Awake()
    {
        // Each Awake overwrites Instance, so the most recently awoken component is the one
        // reached.
        Instance = this;
    }

    public void LockEventSystem(bool lockEventSystem)
    {
        // The argument is inverted: true deactivates the assigned object and false reactivates it.
        eventSystem.SetActive(!lockEventSystem);
    }
}
