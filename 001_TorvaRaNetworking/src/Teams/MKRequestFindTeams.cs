namespace TorvaRa.Networking.Teams
{
	/// <summary>
	/// Searches teams by name.
	/// </summary>
	public class MKRequestFindTeams : MKRequestBody
	{
		public string searchString;
	}
}
