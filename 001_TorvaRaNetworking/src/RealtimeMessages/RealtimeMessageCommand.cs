namespace MKNetShared.RealtimeMessages
{
	/// <summary>
	/// Channel command such as JOIN, LEAVE, DISCONNECT, PING or PONG, with its argument text.
	/// </summary>
	public class RealtimeMessageCommand : RealtimeMessage
	{
		public string command;
		public string data;
	}
}
