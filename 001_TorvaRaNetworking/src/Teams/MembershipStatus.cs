/*
 * Team membership states in declaration order, from Pending = 0 through Rejected = 7.
 */
namespace TorvaRa.Networking.Teams
{
	public enum MembershipStatus{
		Pending,
		Inviting,
		Leader, 
		CoLeader,
		Member,
		Kicked,
		Banned,
		Rejected
	}
}
