namespace TorvaRa.Networking
{
	/// <summary>
	/// Envelope around a request body as it is posted to the server.
	/// </summary>
	public class MKNetMessage
	{
		public MKRequestBody body;
	}
}
