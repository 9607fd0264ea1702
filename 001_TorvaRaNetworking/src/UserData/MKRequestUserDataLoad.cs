using System.Collections.Generic;

namespace TorvaRa.Networking.UserData
{
	/// <summary>
	/// Asks for the user's data; keys limits the answer to those keys, null means all.
	/// </summary>
	public class MKRequestUserDataLoad : MKRequestBody
	{
		public int clientVersion;
		public List<string> keys;

		public MKRequestUserDataLoad(){}

		public MKRequestUserDataLoad(int clientVersion, List<string> keys)
		{
			this.clientVersion = clientVersion;
			this.keys = keys;
		}
	}
}
