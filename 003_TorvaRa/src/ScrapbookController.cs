/*
 * Singleton collectable manager for scrapbook items: it exposes ScrapbookInventory as its
 * inventory and "ScrapbookCollectable" as its type name. It also registers a debug toggle that
 * writes DebugUnlockAll. A second instance destroys its own GameObject.
 */
using TorvaRa;

public class ScrapbookController : CollectableManager {
    public static ScrapbookController Instance {
        get;
        private set;
    }

    public override Inventory<string> Inventory {
        get {
            return ScrapbookInventory.Instance;
        }
    }

    void Awake() {
        if (Instance != null) {
            Destroy(gameObject);
        } else {
            Instance = this;
            DebugMenu.Instance.SetToggle("ScrapbookToggle", "Unlock All Scraps", DebugUnlockAll, (value) => {
                DebugUnlockAll = value;
            });
        }
    }

    public override string GetCollectableType() {
        return "ScrapbookCollectable";
    }
}
