namespace TorvaRa.Networking.Teams
{
	/// <summary>
	/// Creates a team led by the requesting user.
	/// </summary>
	public class MKRequestCreateTeam : MKRequestBody
	{
		public string teamName;
		public string badge;
		public int minLevel;
		public bool open;
		public string locale;
	}
}
