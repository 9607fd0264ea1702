using TorvaRa.Networking.UserIdentification;

namespace TorvaRa.Networking.Teams
{
	/// <summary>
	/// A user in a team.
	/// </summary>
	public class MKTeamMember
	{
		public MKUser user;
	}
}
