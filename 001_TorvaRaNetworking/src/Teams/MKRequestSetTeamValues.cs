using System.Collections.Generic;
using TorvaRa.Networking.UserData;

namespace TorvaRa.Networking.Teams
{
	/// <summary>
	/// Stores values of the requesting user in its team's data.
	/// </summary>
	public class MKRequestSetTeamValues : MKRequestBody
	{
		public class Value
		{
			public string category;
			public string key;
			public string value;
			public ValueTypes type;
		}

		public List<Value> values;
	}
}
