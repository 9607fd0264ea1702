/*
 * Request for an email's status, carrying one address. EmailStatus numbers Unregistered,
 * Registered and Verified as 0, 1 and 2.
 */
namespace TorvaRa.Networking.EmailRegistration
{
	public class MKRequestEmailStatus : MKRequestBody
	{
		public string email;

		public MKRequestEmailStatus(){}

		public MKRequestEmailStatus(string email)
		{
			this.email = email;
		}
	}
	public enum EmailStatus{
		Unregistered,
		Registered,
		Verified
	}
}
