namespace TorvaRa.Networking.Teams
{
	/// <summary>
	/// Lists the open donation requests of the requesting user's team.
	/// </summary>
	public class MKRequestActiveDonationRequests : MKRequestBody
	{
	}
}
