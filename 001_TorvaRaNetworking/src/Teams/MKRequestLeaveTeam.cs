namespace TorvaRa.Networking.Teams
{
	/// <summary>
	/// Leaves the requesting user's team.
	/// </summary>
	public class MKRequestLeaveTeam : MKRequestBody
	{
	}
}
