namespace TorvaRa.Networking.UserIdentification
{
	/// <summary>
	/// Stores the requesting user's locale.
	/// </summary>
	public class MKRequestSetUserLocale : MKRequestBody
	{
		public string locale;

		public MKRequestSetUserLocale(){}

		public MKRequestSetUserLocale(string locale)
		{
			this.locale = locale;
		}
	}
}
