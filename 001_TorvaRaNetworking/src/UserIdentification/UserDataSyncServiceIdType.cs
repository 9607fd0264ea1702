/*
 * Identifier kinds for user sync, from Facebook = 0 through Firebase = 5.
 */
namespace TorvaRa.Networking.UserIdentification
{
	public enum UserDataSyncServiceIdType
	{
		Facebook,
		GameCenter,
		GooglePlay,
		Device,
		User,
		Firebase
	}
}
