namespace TorvaRa.Networking.Teams
{
	/// <summary>
	/// A donation made to the requesting user, waiting to be collected.
	/// </summary>
	public class MKDonatedItem
	{
		public int id;
	}
}
