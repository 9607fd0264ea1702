using UnityEngine;

/// <summary>
/// The spot a newly adopted cat walks to for its introduction.
/// </summary>
public class KittyAdoptionIntro : MonoBehaviour
{
    [SerializeField] private Transform entryPoint;

    public Transform EntryPoint { get { return entryPoint != null ? entryPoint : transform; } }
}
