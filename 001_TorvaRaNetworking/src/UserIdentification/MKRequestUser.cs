namespace TorvaRa.Networking.UserIdentification
{
	/// <summary>
	/// User sync action on an identifier, or on the user record itself.
	/// </summary>
	public class MKRequestUser : MKRequestBody
	{
		public UserDataSyncServiceAction action;
		public MKIdentifier identifier;
		public MKUser user;
	}
}
