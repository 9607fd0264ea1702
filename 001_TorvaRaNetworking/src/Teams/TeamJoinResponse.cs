namespace TorvaRa.Networking.Teams
{
	/// <summary>
	/// Answer to a join request; reason tells why it did not go through.
	/// </summary>
	public class TeamJoinResponse
	{
		public string reason;
	}
}
