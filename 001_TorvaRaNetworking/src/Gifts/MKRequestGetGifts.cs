namespace TorvaRa.Networking
{
	/// <summary>
	/// Asks for the user's gifts, optionally removing the received ones as they are read.
	/// </summary>
	public class MKRequestGetGifts : MKRequestBody
	{
		public bool removeReceivedOnGet;
	}
}
