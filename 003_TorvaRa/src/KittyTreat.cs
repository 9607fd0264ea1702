using UnityEngine;

/// <summary>
/// A treat dropped in a room. The cat walks to EntryPoint to eat it and leaves from ExitPoint.
/// </summary>
public class KittyTreat : MonoBehaviour
{
    [SerializeField] private Transform entryPoint;
    [SerializeField] private Transform exitPoint;

    public string TreatID { get; set; }

    public Transform EntryPoint { get { return entryPoint != null ? entryPoint : transform; } }

    public Transform ExitPoint { get { return exitPoint != null ? exitPoint : transform; } }
}
