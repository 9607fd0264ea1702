namespace TorvaRa.Networking.UserIdentification
{
	/// <summary>
	/// Links the requesting user to a Facebook account, or unlinks it.
	/// </summary>
	public class MKRequestFacebookLink : MKRequestBody
	{
		public bool disconnect;
		public string facebookUserId;
		public string facebookAccessToken;
	}
}
