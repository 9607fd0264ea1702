using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Registry of pools keyed by prefab instance ID; the single instance is created lazily by the
/// first RegisterPool call, and every other static entry point logs an error and does nothing until
/// then.
/// </summary>
public class UIPoolManager
{

    /// <summary>
    /// Manual pools are released only by ReleasePool, Panel pools when a registered panel raises
    /// PoolScopeEvent, Custom pools when a caller-supplied UnityEvent fires.
    /// </summary>
    public enum Scope
    {
        Manual,
        Panel,
        Custom
    }

    /**
     * A class that extends the generic pool to include the scope and panel
     * parameters needed by the UIPoolManager class
     */
    private class UIPool : Pool<RectTransform>
    {
        public Scope Scope { get; private set; }
        public int PoolID { get; private set; }
        public bool KeepAlive { get; set; }
        public bool CleaningPool { get; set; }

        public List<Panel> RegisteredListeners { get; set; }
        public List<UnityEngine.Events.UnityAction> ListenerCallbacks { get; set; }

        public UIPool(Func<RectTransform> objectCreator, Action<RectTransform> objectDestructor,
                      Action<RectTransform> objectActivator, Action<RectTransform> objectDeactivator,
                      int maxPoolSize, Scope scope, int poolID, bool prewarm = false)
            : base(objectCreator, objectDestructor, objectActivator, objectDeactivator, maxPoolSize, prewarm)
        {
            this.Scope = scope;
            this.PoolID = poolID;
            this.RegisteredListeners = new List<Panel>();
            this.ListenerCallbacks = new List<UnityEngine.Events.UnityAction>();
        }
    }

    private Dictionary<int, UIPool> pools;

    private static UIPoolManager instance;
    #region "Singleton"
    private UIPoolManager()
    {
        this.pools = new Dictionary<int, UIPool>();
    }
    #endregion

    #region "Register Pool As"
    /**
     * Registration function for a uipool.
     * Note: If the pool has already been registered, updates the size, keepalive, etc of the pool
     * based on the new parameters.
     *
     * @param prefab The object which defines the functions the pool will use to
     *               create and destroy the UI game objects.
     * @param scope Which scope type this pool should use to manage its objects.
     *              @see Scope for more information
     * @param maxSize The maximum size the pool should get before throwing errors
     *                when trying to return objects. Should be set so as to not
     *                break game function
     * @param prewarm Whether the pool should create numObjects (maxSize) UI objects
     *                immediately, or be lazy-loaded as new objects become requested.
     * @param keepAlive Whether the objects in this pool should be deleted to maintain pool count,
     *                  or disabled to maintain cross-pool persistence
     * @param parent.Parent Location for instantiated elements to be parented to (ie panel transform location to
     *                      maintain scaling)
     */
    public static int RegisterPool(RectTransform prefab, Scope scope, int maxSize, bool prewarm, bool keepAlive = false, RectTransform parent = null,
        Action<RectTransform> activator = null, Action<RectTransform> deactivator = null)
    {
        if (instance == null)
        {
            instance = new UIPoolManager();
        }
        // Returns the prefab's instance ID, which is the handle every other call takes.
        return instance.RegisterPoolInternal(prefab, scope, maxSize, prewarm, keepAlive, parent, activator, deactivator);
    }

    private int RegisterPoolInternal(RectTransform prefab, Scope scope, int maxSize, bool prewarm, bool keepAlive,
        RectTransform parent, Action<RectTransform> activator, Action<RectTransform> deactivator)
    {
        // Keyed by the prefab, so registering the same prefab twice reuses and reconfigures one
        // pool instead of making a second.
        int poolID = prefab.GetInstanceID();
        if (this.pools.ContainsKey(poolID))
        {
            UIPool pool = this.pools[poolID];
            // Re-registration keeps the original scope and destructor; only size, keep-alive,
            // creator, activator and deactivator are replaced.
            pool.SetMaxSize(maxSize);
            pool.KeepAlive = keepAlive;

            if (prewarm)
            {
                // Existing objects are recalled before the new creator is installed, so the
                // recalled ones still come from the previous parent.
                pool.ReWarm(keepAlive);
            }
            else
            {
                pool.ReturnAllToPool(keepAlive);
            }

            // Captures the new parent, so objects created after re-registration go under it.
            System.Func<RectTransform> Creator = () =>
            {
                if (parent)
                {
                    return UnityEngine.Object.Instantiate(prefab, parent);
                }
                else
                {
                    return UnityEngine.Object.Instantiate(prefab);
                }
            };

            System.Action<RectTransform> Activator = (o) => { o.gameObject.SetActive(true); };
            System.Action<RectTransform> Deactivator = (o) => { o.gameObject.SetActive(false); };

            pool.SetCreator(Creator);
            pool.SetActivator(activator ?? Activator);
            pool.SetDeactivator(deactivator ?? Deactivator);

            // Keep-alive pools disable stragglers one frame later through DisableZombies.
            if (keepAlive)
            {
                CoroutineHelper.Instance.StartCoroutine(DisableZombies(poolID));
            }
            return poolID;
        }

        System.Func<RectTransform> defaultCreator = () =>
        {
            if(parent)
            {
                return UnityEngine.Object.Instantiate(prefab, parent);
            }
            else
            {
                return UnityEngine.Object.Instantiate(prefab);
            }
        };
        Action<RectTransform> defaultDestructor = (o) => { UnityEngine.Object.Destroy(o.gameObject); };
        Action<RectTransform> defaultActivator = (o) => { o.gameObject.SetActive(true); };
        Action<RectTransform> defaultDeactivator = (o) => { o.gameObject.SetActive(false); };

        UIPool newPool = new UIPool(defaultCreator, defaultDestructor, activator ?? defaultActivator,
                                    deactivator ?? defaultDeactivator, maxSize, scope, poolID, prewarm);
        newPool.KeepAlive = keepAlive;
        this.pools.Add(poolID, newPool);

        if (keepAlive)
        {
            CoroutineHelper.Instance.StartCoroutine(DisableZombies(poolID));
        }

        return poolID;
    }
    #endregion

    #region "Release pool"
    /**
     * Manually release the specified pool.
     */
    public static void ReleasePool(int poolID)
    {
        if(instance == null)
        {
            LogInstanceError();
            return;
        }

        if (!instance.pools.ContainsKey(poolID))
        {
            Debug.LogError("Pool " + poolID + " has already been released.");
            return;
        }

        UIPool pool = instance.pools[poolID];
        // Panel and Custom pools are released only by their own triggers; a manual release on them
        // is refused.
        if (pool.Scope != Scope.Manual)
        {
            Debug.LogError("Attempted to munually release a pool of type '" + pool.Scope + "'. Ignoring...");
            return;
        }

        PoolOutOfScope(poolID);
    }
    #endregion

    #region "Pool scope management"
    public static void SetScope(int poolID, Panel panel)
    {
        if (instance == null)
        {
            LogInstanceError();
            return;
        }

        if (!instance.pools.ContainsKey(poolID))
        {
            Debug.LogError("Pool " + poolID + " either doesn't exist, or has been released.");
            return;
        }

        if (instance.pools[poolID].Scope != Scope.Panel)
        {
            Debug.LogError("Attempted to set Panel on pool '" + poolID + "', which is actually scoped by " + instance.pools[poolID].Scope);
            return;
        }

        // Each panel is subscribed at most once per pool; a null panel is silently ignored.
        if (!instance.pools[poolID].RegisteredListeners.Contains(panel) && panel != null)
        {
            // The listener captures poolID, so the panel event releases this pool even when called
            // long after SetScope.
            UnityEngine.Events.UnityAction callback = () => { PoolOutOfScope(poolID); };
            panel.PoolScopeEvent.AddListener(callback);
            instance.pools[poolID].RegisteredListeners.Add(panel);
            instance.pools[poolID].ListenerCallbacks.Add(callback);
        }
    }
    private static void PoolOutOfScope(int poolID)
    {
        if (instance == null)
        {
            LogInstanceError();
            return;
        }

        if (!instance.pools.ContainsKey(poolID))
        {
            Debug.LogError("Pool " + poolID + " either doesn't exist, or has been released.");
            return;
        }

        UIPool pool = instance.pools[poolID];
        // Objects are cleared first, then this pool's own listener is removed from each panel's
        // PoolScopeEvent, leaving listeners of other pools sharing that panel in place.
        pool.ClearPool();

        for (int i = 0; i < pool.RegisteredListeners.Count; i++)
        {
            pool.RegisteredListeners[i].PoolScopeEvent.RemoveListener(pool.ListenerCallbacks[i]);
        }

        pool.RegisteredListeners.Clear();
        pool.ListenerCallbacks.Clear();
        // After removal the same ID can be registered again as a fresh pool.
        instance.pools.Remove(poolID);
    }

    public static void SetScope(int poolID, ref UnityEngine.Events.UnityEvent trigger)
    {
        if (instance == null)
        {
            LogInstanceError();
            return;
        }

        if (!instance.pools.ContainsKey(poolID))
        {
            Debug.LogError("Pool " + poolID + " either doesn't exist, or has been released.");
            return;
        }

        if (instance.pools[poolID].Scope != Scope.Custom)
        {
            Debug.LogError("Attempted to set custmo trigger on pool '" + poolID + "', which is actually scoped by " + instance.pools[poolID].Scope);
            return;
        }

        // Listeners are never removed from a custom trigger, so firing it again after release only
        // logs the "doesn't exist" error.
        trigger.AddListener(() => { PoolOutOfScope(poolID); });
    }
    #endregion

    #region "Interactive functions"
    /**
     * Gets an object from the pool specified by poolID.
     */
    public static RectTransform GetObject(int poolID)
    {
        if (instance == null)
        {
            LogInstanceError();
            return null;
        }

        if (!instance.pools.ContainsKey(poolID))
        {
            Debug.LogError("Pool " + poolID + " either doesn't exist, or has been released.");
            return null;
        }

        RectTransform item = instance.pools[poolID].GetObject();

        // Tags the object with its pool ID once, so ReturnToPool can reject objects brought back
        // to the wrong pool.
        if (item.GetComponent<PoolID>() == null)
        {
            item.gameObject.AddComponent<PoolID>().SetParentInstanceID(poolID);
        }

        return item;
    }

    /**
     * Returns an object to the pool specified by poolID.
     */
    public static void ReturnToPool(int poolID, RectTransform obj, bool force = false)
    {
        if (instance == null)
        {
            LogInstanceError();
            return;
        }

        if (!instance.pools.ContainsKey(poolID))
        {
            Debug.LogError("Pool " + poolID + " either doesn't exist, or has been released.");
            return;
        }

        // Throws if obj carries no PoolID component, i.e. it never came from GetObject.
        if (instance.pools[poolID].PoolID != obj.GetComponent<PoolID>().GetParentInstanceID())
        {
            Debug.LogError("Attempted to return object '" + obj + "' to incorrect pool.");
            return;
        }

        UIPool pool = instance.pools[poolID];

        // force overrides keep-alive, so the object is handled as in a non-keep-alive pool.
        pool.ReturnToPool(obj, !force && pool.KeepAlive);
    }

    /**
     * Clears the pool and destroys all UI elements inside it.
     * WARNING: This function is for extreme cases only.
     * Once called, new objects will have to be loaded from assets and re-instantiated,
     * which may result in slow-performance, increased memory usage, and increased battery usage
     * on mobile.
     */
    public static void ClearPool(int poolID)
    {
        if (instance == null)
        {
            LogInstanceError();
            return;
        }

        if (!instance.pools.ContainsKey(poolID))
        {
            Debug.LogError("Pool " + poolID + " either doesn't exist, or has been released.");
            return;
        }

        instance.pools[poolID].ClearPool();
    }

    /**
     * Returns all objects that are out of the pool. Note that circular UI elements
     * are not the only ones that would want to use this function, any registered
     * object can be culled from the pool.
     * @param poolID The pool to cull objects from.
     */
    public static void ReturnAllToPool(int poolID, bool force = false)
    {
        if (instance == null)
        {
            LogInstanceError();
            return;
        }

        if (!instance.pools.ContainsKey(poolID))
        {
            Debug.LogError("Pool " + poolID + " either doesn't exist, or has been released.");
            return;
        }

        UIPool pool = instance.pools[poolID];

        pool.ReturnAllToPool(!force && pool.KeepAlive);
    }
    #endregion

    private static void LogInstanceError()
    {
        Debug.LogError("Please register a pool before performing other pooling operations.");
    }

    /// <summary>
    /// Marks the pool as cleaning, waits one frame, then disables leftovers; the pool may be
    /// released during that frame, hence the second check.
    /// </summary>
    private System.Collections.IEnumerator DisableZombies(int poolID)
    {
        if (instance == null)
        {
            LogInstanceError();
            yield break;
        }

        if (!instance.pools.ContainsKey(poolID))
        {
            Debug.LogError("Pool " + poolID + " either doesn't exist, or has been released.");
            yield break;
        }

        this.pools[poolID].CleaningPool = true;
        yield return null;

        if (instance == null)
        {
            LogInstanceError();
            yield break;
        }

        if (!instance.pools.ContainsKey(poolID))
        {
            Debug.LogWarning("Pool " + poolID + " was released before zombies could be cleared. Aborting...");
            yield break;
        }

        this.pools[poolID].DisableZombies();
        this.pools[poolID].CleaningPool = false;
        yield break;
    }
}
