/*
 * Analytics request body that carries a name, data and hash as three strings.
 */
namespace TorvaRa.Networking.Analytics
{
	public class MKAnalyticsRequest : MKRequestBody
	{
		public string Name { get; set; }
		public string Data { get; set; }
		public string Hash { get; set; }

		public MKAnalyticsRequest()
		{

		}

		/// <summary>
		/// Copies the three arguments as given, with no checks for null or empty values.
		/// </summary>
		public MKAnalyticsRequest(string name, string data, string hash)
		{
			this.Name = name;
			this.Data = data;
			this.Hash = hash;
		}
	}
}
