using UnityEngine;

/// <summary>
/// Forces a rotation on the target, collection particle effects can unintentionally rotate. 
/// </summary>
public class ForceRotation : MonoBehaviour
{
    [SerializeField]
    private Vector3 forcedRotation;

    [SerializeField]
    private bool local = true;

    /// <summary>
    /// Runs after animation and particle updates each frame, overriding whatever rotation they
    /// applied.
    /// </summary>
    private void LateUpdate()
    {
        if (local)
        {
            // Local mode keeps the rotation relative to the parent; world mode ignores parent
            // rotation.
            transform.localEulerAngles = forcedRotation;
        }
        else
        {
            transform.eulerAngles = forcedRotation;
        }
    }
}
