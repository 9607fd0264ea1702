namespace TorvaRa.Networking.Teams
{
	/// <summary>
	/// Asks for several teams at once.
	/// </summary>
	public class MKRequestTeamInfoMulti : MKRequestBody
	{
		public int[] teamIds;
	}
}
