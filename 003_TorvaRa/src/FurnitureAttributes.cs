using System;
using UnityEngine;

/// <summary>
/// A placed furniture item as it is saved: which item, where and which way it faces.
/// </summary>
[Serializable]
public class FurnitureAttributes
{
    public string itemId;
    public Vector3 position;
    public Vector3 rotation;
}
