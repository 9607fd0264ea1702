/*
 * Support messages for failed email delivery and for reaching the open support ticket limit.
 */
namespace TorvaRa.Networking.Support
{
	public static class SupportErrors
	{
		public const string EMAIL_FAILED = "Failed to reach provided email address.";
		public const string TOO_MANY_TICKETS = "Open support ticket limit reached.";
		public const string EMAIL_NOT_SENT = "Unable to send email.";
	}
}
