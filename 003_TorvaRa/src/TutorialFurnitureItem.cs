using System;
using UnityEngine;

/// <summary>
/// A piece of furniture the tutorial room loads, with the world position the drag hint points at.
/// </summary>
[Serializable]
public class TutorialFurnitureItem
{
    public FurnitureItem furnitureItem;
    public Vector3 dragToPosition;
}
