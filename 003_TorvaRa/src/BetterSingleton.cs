/*
 * Keeps one static instance per component type T. Awake calls Register: the first registrant
 * becomes the instance and runs Initialize, and later duplicates log an error and destroy either
 * themselves or their GameObject. When the registered instance is destroyed, Deinitialize runs and
 * the slot is cleared.
 */
using UnityEngine;

[DisallowMultipleComponent]
public abstract class BetterSingleton<T> : MonoBehaviour where T : MonoBehaviour {
  private static T instance;
  /// <summary>
  /// Each closed generic type has its own copy of this flag. Once set it is never cleared, so reads
  /// of Instance after teardown return null without logging.
  /// </summary>
  private static bool wasDestroyed = false;

  public static T Instance {
    get {
      if (instance == null && wasDestroyed == false) {
        Debug.LogError("Singleton is being called before Registration. Investigate script execution order");
      }
      return instance;
    }
  }

  protected static bool InstanceIsNull {
    get { return instance == null; }
  }

  protected virtual bool DestroyGameObject {
    get { return false; }
  }

  void Awake() {
    Register();
  }

  void OnDestroy() {
    if (instance == this) {
      wasDestroyed = true;
      Deinitialize();
      instance = null;
    }
  }

  protected virtual void Register() {
    if (instance == null) {
      instance = this as T;
      Initialize();
    } else if (instance != this) {
      Debug.LogError("Duplicate Singleton '" + GetType().Name + "' is attempting to Register. Removing singleton script from GameObject: '" + this.gameObject.name + "'");
      if (DestroyGameObject) {
        Destroy(this.gameObject);
      } else {
        Destroy(this);
      }
    }
  }

  protected virtual void Initialize() {
  }

  protected virtual void Deinitialize() {
  }

  /// <summary>
  /// Instantiates the named Resources prefab only while no instance is registered, and returns true
  /// once the object exists. Registration then depends on that object carrying a component whose
  /// Awake runs Register.
  /// </summary>
  protected static bool AutoInstantiateBetterSingletonPrefab(string prefabName) {
    if (InstanceIsNull && !string.IsNullOrEmpty(prefabName)) {
      Object oInstance = UnityEngine.Resources.Load(prefabName);
      if (oInstance != null) {
        GameObject singletonObject = Object.Instantiate(oInstance) as GameObject;
        singletonObject.name = prefabName;
        return true;
      }
    }
    return false;
  }
}
