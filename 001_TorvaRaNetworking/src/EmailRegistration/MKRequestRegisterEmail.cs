/*
 * Email registration request with the address, first and last name and a verify flag, plus message
 * strings for email failures such as an invalid address or a mismatched code.
 */
namespace TorvaRa.Networking.EmailRegistration
{
	public class MKRequestRegisterEmail : MKRequestBody
	{
		public string email;
		public string firstName;
		public string lastName;
		public bool verify;

		public MKRequestRegisterEmail(){}

		/// <summary>
		/// Stores all four arguments without validation.
		/// </summary>
		public MKRequestRegisterEmail(string email, string firstName, string lastName, bool verify)
		{
			this.email = email;
			this.firstName = firstName;
			this.lastName = lastName;
			this.verify = verify;
		}
	}

	public static class EmailErrors
	{
		public const string INVALID_EMAIL = "Invalid email address.";
		public const string EMAIL_NOT_REGISTERED = "Unable to locate email address in database.";
		public const string INVALID_VERIFICATION = "Provided verification code does not match required value.";
	}
}
