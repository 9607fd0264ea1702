namespace MKNetShared.RealtimeMessages
{
	/// <summary>
	/// One line of the realtime channel; subclasses carry their own payload.
	/// </summary>
	public class RealtimeMessage
	{
		public string userId;
	}
}
