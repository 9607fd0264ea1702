namespace TorvaRa.Networking
{
	/// <summary>
	/// Posts one or more gifts, each to its target user id.
	/// </summary>
	public class MKRequestSendGifts : MKRequestBody
	{
		public class Gift
		{
			public string json;
			public string targetUser;
		}

		public Gift[] gifts;
	}
}
