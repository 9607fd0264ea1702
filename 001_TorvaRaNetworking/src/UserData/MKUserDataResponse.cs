namespace TorvaRa.Networking.UserData
{
	/// <summary>
	/// The server's data and version; after a save, null data means the save was accepted.
	/// </summary>
	public class MKUserDataResponse
	{
		public MKUserDataCollection serverData;
		public int serverVersion;
	}
}
