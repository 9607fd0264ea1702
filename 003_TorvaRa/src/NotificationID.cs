/// <summary>
/// Identifies each local notification the game schedules; the name also keys its
/// Notifications/<id>/Text translation.
/// </summary>
public enum NotificationID
{
    None,
    ExplorationReturningKitty,
    NoCatsInNeighbourhood,
    LuckySpinReady,
    DailyRewardsReady,
    MysteryIslandExplorationReady
}
