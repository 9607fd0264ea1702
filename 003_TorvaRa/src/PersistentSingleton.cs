/*
 * Before the base registration, the first instance is moved to the scene root when MakeParent
 * allows, because DontDestroyOnLoad applies to root objects, and is then kept across scene loads.
 */
using UnityEngine;

public class PersistentSingleton<Ty> : BetterSingleton<Ty> where Ty : MonoBehaviour {
	protected virtual bool MakeParent {
		get { return true; }
	}

	protected override void Register() {
		if (InstanceIsNull) {
			if (MakeParent) {
				// Only make root
				Transform transform = this.transform;
				Transform rootTransform = transform.root;

				if (transform != rootTransform) {
					transform.SetParent(null);
				}
			}

        	DontDestroyOnLoad(this.gameObject);
		}

		base.Register();
	}
}
