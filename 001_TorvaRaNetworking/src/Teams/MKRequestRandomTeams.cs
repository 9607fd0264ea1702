namespace TorvaRa.Networking.Teams
{
	/// <summary>
	/// Asks for up to count teams picked at random.
	/// </summary>
	public class MKRequestRandomTeams : MKRequestBody
	{
		public int count;
	}
}
