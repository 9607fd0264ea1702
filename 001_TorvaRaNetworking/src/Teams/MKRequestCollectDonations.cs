using System.Collections.Generic;

namespace TorvaRa.Networking.Teams
{
	/// <summary>
	/// Marks donated items as collected.
	/// </summary>
	public class MKRequestCollectDonations : MKRequestBody
	{
		public List<int> ids;
	}
}
