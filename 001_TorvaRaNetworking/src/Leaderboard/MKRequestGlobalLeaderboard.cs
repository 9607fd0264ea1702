namespace TorvaRa.Networking.Leaderboard
{
	/// <summary>
	/// Asks for a global leaderboard by name, for one locale.
	/// </summary>
	public class MKRequestGlobalLeaderboard : MKRequestBody
	{
		public string name;
		public string locale;

		public MKRequestGlobalLeaderboard(){}

		public MKRequestGlobalLeaderboard(string name, string locale)
		{
			this.name = name;
			this.locale = locale;
		}
	}
}
