using System.Collections.Generic;

namespace TorvaRa.Networking
{
	/// <summary>
	/// Removes received gifts by id; the reply lists the ids actually removed.
	/// </summary>
	public class MKRequestRemoveGifts : MKRequestBody
	{
		public List<int> giftIds;
	}
}
