/*
 * Request body that pairs an email address with the verification code to check against it, both
 * stored unchanged.
 */
namespace TorvaRa.Networking.EmailRegistration
{
	public class MKRequestEmailVerify : MKRequestBody
	{
		public string email;
		public string verificationCode;

		public MKRequestEmailVerify(){}

		public MKRequestEmailVerify(string email, string verificationCode)
		{
			this.email = email;
			this.verificationCode = verificationCode;
		}
	}
}
