namespace TorvaRa.Networking
{
	/// <summary>
	/// One gift as stored on the server, with its JSON payload.
	/// </summary>
	public class MKGift
	{
		public int id;
		public string json;
	}
}
