namespace TorvaRa.Networking.Teams
{
	/// <summary>
	/// A member's open request for donations from the team.
	/// </summary>
	public class MKDonationRequest
	{
		public int id;
	}
}
