using System;

namespace TorvaRa.Networking.Teams
{
	/// <summary>
	/// Asks the team for requestCount donations of what requestData describes.
	/// </summary>
	public class MKRequestNewDonationRequest : MKRequestBody
	{
		public string requestData;
		public int requestCount;
		public DateTime? expires;
	}
}
