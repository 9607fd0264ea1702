/*
 * Stores an integer parent instance ID on a GameObject through a setter and getter.
 */
using UnityEngine;

public class PoolID : MonoBehaviour {
    private int parentInstanceID;

    public void SetParentInstanceID(int instanceID)
    {
        this.parentInstanceID = instanceID;
    }

    public int GetParentInstanceID()
    {
        return this.parentInstanceID;
    }

}
