/*
 * Links a wall to its room so the wall-hiding check can keep the current room's back wall visible.
 */
using UnityEngine;

public class BackWall : MonoBehaviour
{
    //-------------------
    //---Properties
    [SerializeField] private RoomManager currentRoom;
    public RoomManager CurrentRoom => currentRoom;
    //-------------------
}
