using UnityEngine;

/// <summary>
/// Marks the celebration prop a cat walks to after a level-up.
/// </summary>
public class KittyCelebration : MonoBehaviour
{
}
