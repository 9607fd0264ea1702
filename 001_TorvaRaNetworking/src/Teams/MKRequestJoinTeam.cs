namespace TorvaRa.Networking.Teams
{
	/// <summary>
	/// Joins a team, or asks to join a closed one.
	/// </summary>
	public class MKRequestJoinTeam : MKRequestBody
	{
		public int teamId;
	}
}
