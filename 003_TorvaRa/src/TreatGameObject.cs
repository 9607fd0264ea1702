using System;
using UnityEngine;

/// <summary>
/// A treat model on the treat canvas.
/// </summary>
[Serializable]
public struct TreatGameObject
{
    public GameObject obj;
}
