// Stand-in for UTNotifications.ReceivedNotification (UTNotifications), written from the game's calls.
namespace UTNotifications
{
    public class ReceivedNotification
    {
    }
}
