using System.Collections.Generic;

namespace TorvaRa.Networking
{
	/// <summary>
	/// Gifts received by and sent from the requesting user.
	/// </summary>
	public class MKGiftCollection
	{
		public List<MKGift> received;
		public List<MKGift> sent;
	}
}
