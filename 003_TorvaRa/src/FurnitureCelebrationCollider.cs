using UnityEngine;

/// <summary>
/// Blocks furniture placement over a celebrating cat; CatId is that cat.
/// </summary>
public class FurnitureCelebrationCollider : MonoBehaviour
{
    public string CatId { get; set; }
}
