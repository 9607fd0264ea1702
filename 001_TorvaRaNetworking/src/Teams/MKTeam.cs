using System.Collections.Generic;
using TorvaRa.Networking.UserData;

namespace TorvaRa.Networking.Teams
{
	/// <summary>
	/// A team, its members and the values they stored under "userId_category_key".
	/// </summary>
	public class MKTeam
	{
		public int id;
		public string name;
		public List<MKTeamMember> teamMembers;
		public MKUserDataCollection teamData;
	}
}
