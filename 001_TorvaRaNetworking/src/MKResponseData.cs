namespace TorvaRa.Networking
{
	/// <summary>
	/// Envelope of every successful reply: the server clock and the payload as JSON text.
	/// </summary>
	public class MKResponseData
	{
		public long serverTimestamp;
		public object responseData;
	}
}
