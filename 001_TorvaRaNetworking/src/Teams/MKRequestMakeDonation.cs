namespace TorvaRa.Networking.Teams
{
	/// <summary>
	/// Donates to a teammate's request.
	/// </summary>
	public class MKRequestMakeDonation : MKRequestBody
	{
		public int donationRequestId;
		public int donationCount;
	}
}
