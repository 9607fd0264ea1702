namespace TorvaRa.Networking.UserIdentification
{
	/// <summary>
	/// A user account on the server, found through any of its identifiers.
	/// </summary>
	public class MKUser
	{
		public string userId;
		public string name;

		public MKIdentifier CreateIdentifier(UserDataSyncServiceIdType type, string id)
		{
			return new MKIdentifier()
			{
				type = type,
				id = id,
				userId = userId
			};
		}
	}
}
