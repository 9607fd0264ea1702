using System.Collections.Generic;

namespace TorvaRa.Networking.Teams
{
	/// <summary>
	/// Removes the requesting user's team values, all of them or those of one category or keys.
	/// </summary>
	public class MKRequestClearTeamValues : MKRequestBody
	{
		public string specificCategory;
		public List<string> specificKeys;
	}
}
