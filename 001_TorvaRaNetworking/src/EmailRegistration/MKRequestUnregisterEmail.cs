/*
 * Request body holding the single email address to unregister.
 */
namespace TorvaRa.Networking.EmailRegistration
{
	public class MKRequestUnregisterEmail : MKRequestBody
	{
		public string email; 

		public MKRequestUnregisterEmail(){}

		public MKRequestUnregisterEmail(string email)
		{
			this.email = email;
		}
	}
}
