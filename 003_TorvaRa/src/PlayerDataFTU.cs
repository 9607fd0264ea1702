using System;

/// <summary>
/// Player levels at which the first-time story moments start.
/// </summary>
[Serializable]
public struct PlayerDataFTU
{
    public int LevelToShowRoomRenovationStoryMoment;
    public int LevelToShowMysteryIslandStoryMoment;
    public int LevelToShowLuckySpinStoryMoment;
}
