namespace TorvaRa.Networking.Teams
{
	/// <summary>
	/// Changes a member's role or standing in the requesting user's team.
	/// </summary>
	public class MKRequestChangeMemberStatus : MKRequestBody
	{
		public string userId;
		public MembershipStatus status;
	}
}
