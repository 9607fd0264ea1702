namespace TorvaRa.Networking.Support
{
	/// <summary>
	/// Opens a support ticket; refused with SupportErrors.TOO_MANY_TICKETS past the open ticket limit.
	/// </summary>
	public class MKRequestSupport : MKRequestBody
	{
		public string email;
		public string message;
		public MetaData metaData;

		public MKRequestSupport(){}

		public MKRequestSupport(string email, string message, MetaData metaData)
		{
			this.email = email;
			this.message = message;
			this.metaData = metaData;
		}
	}
}
