namespace TorvaRa.Networking
{
	/// <summary>
	/// Remote config: a JSON dictionary of string values and its version.
	/// </summary>
	public class MKConfigResponse : IVersioned
	{
		public string config;
		public int version;

		public int Version
		{
			get
			{
				return version;
			}
		}
	}
}
