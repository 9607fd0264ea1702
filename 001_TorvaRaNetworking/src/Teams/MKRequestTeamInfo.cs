using System.Collections.Generic;

namespace TorvaRa.Networking.Teams
{
	/// <summary>
	/// Asks for a team (-1 for the requesting user's), with the team values of the given categories.
	/// </summary>
	public class MKRequestTeamInfo : MKRequestBody
	{
		public int teamId;
		public List<string> prefCategories;
	}
}
