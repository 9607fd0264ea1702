/*
 * Represents a room as a reward for display. It is always drawn with the shared room icon, and
 * applying it adds nothing beyond the base behaviour.
 */
using UnityEngine;
using TorvaRa;

public class RoomReward : BaseReward 
{
    public RoomReward(PlayerReward reward, RoomManager room) : 
        base(reward)
    {
        Room = room;
    }
    
    public RoomManager Room { get; private set; }
    
    public override ManagedSprite.ParameterWrapper GetSprite()
    {
        return ManagedSprite.GetParameterWrapper(GetResourcePathForRoom(true), SpriteManager.TransparentSprite);
    }   

    /// <summary>
    /// Builds a sprite path under the prefix. It uses the room's number when a room is set and a
    /// shared sprite is not requested, and Icon_Room otherwise. Example: room 3 with sharedSprite
    /// false gives RoomIcons/3.
    /// </summary>
    private string GetResourcePathForRoom(bool sharedSprite = false, string prefix = "RoomIcons/")
    {
        if(!sharedSprite && Room != null)
            return $"{prefix}{Room.RoomNumber}";
        
        return $"{prefix}Icon_Room";
    }
       
    public override void ApplyReward()
    {
        base.ApplyReward();

    }

    public override void ApplyWithParticles(UnityEngine.Vector3 originScreenPos)
    {
        ApplyReward();
    }
}
