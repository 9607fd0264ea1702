using UnityEngine;

/// <summary>
/// Keepsakes reuse the collectable logic, backed by the keepsake inventory, and hold the suitcase
/// prefabs rooms place them in.
/// </summary>
public class KeepsakesManager : CollectableManager
{
    public static KeepsakesManager Instance
    {
        get;
        private set;
    }

    [SerializeField]
    private Suitcase openSuitcasePrefab;

    [SerializeField]
    private Suitcase closedSuitcasePrefab;

    public Suitcase OpenSuitcasePrefab
    {
        get { return openSuitcasePrefab; }
    }

    public Suitcase ClosedSuitcasePrefab
    {
        get { return closedSuitcasePrefab; }
    }

    public override Inventory<string> Inventory
    {
        get { return KeepsakeInventory.Instance; }
    }

    void Awake()
    {
        // A second copy destroys its own game object, so only the first registers the debug
        // toggle, when the scene has a debug menu.
        if (Instance != null)
        {
            Destroy(gameObject);
        }
        else
        {
            Instance = this;
            if (DebugMenu.Instance != null)
            {
                DebugMenu.Instance.SetToggle("KeepsakeToggle", "Unlock All Keepsakes", DebugUnlockAll, (value) => {
                    DebugUnlockAll = value;
                });
            }
        }
    }

    public override string GetCollectableType()
    {
        return "KeepsakeCollectable";
    }
}
