namespace TorvaRa.Networking.Teams
{
	/// <summary>
	/// Lists the donations made to the requesting user.
	/// </summary>
	public class MKRequestDonatedItems : MKRequestBody
	{
	}
}
