/*
 * User data sync operations, numbered by order from NewUnidentifiedUser = 0 to ReassignIdentifier
 * = 7.
 */
namespace TorvaRa.Networking.UserIdentification
{
	public enum UserDataSyncServiceAction
	{
		NewUnidentifiedUser,
		NewIdentifiedUser,
		UnassignIdentifier,
		AssignIdentifier,
		Sync,
		GetUserById,
		DeleteUser,
		ReassignIdentifier
	}
}
