namespace TorvaRa.Networking.Teams
{
	/// <summary>
	/// Changes the settings of the requesting user's team.
	/// </summary>
	public class MKRequestEditTeam : MKRequestBody
	{
		public string teamName;
		public string badge;
		public int minLevel;
		public bool open;
		public string locale;
	}
}
