namespace TorvaRa.Networking.UserIdentification
{
	/// <summary>
	/// One identifier (device, Facebook, user id...) and the user it belongs to, if known.
	/// </summary>
	public class MKIdentifier
	{
		public UserDataSyncServiceIdType type;
		public string id;
		public string userId;
	}
}
