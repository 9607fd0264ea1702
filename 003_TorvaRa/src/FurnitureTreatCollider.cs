using UnityEngine;

/// <summary>
/// Blocks furniture placement over a treat; CatId is the cat the treat is for.
/// </summary>
public class FurnitureTreatCollider : MonoBehaviour
{
    public string CatId { get; set; }
}
