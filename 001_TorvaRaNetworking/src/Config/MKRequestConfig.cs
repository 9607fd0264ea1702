namespace TorvaRa.Networking
{
	/// <summary>
	/// Asks for the remote config; cacheVersion -1 asks for all of it.
	/// </summary>
	public class MKRequestConfig : MKRequestBody
	{
		public int cacheVersion;

		public MKRequestConfig(){}

		public MKRequestConfig(int cacheVersion)
		{
			this.cacheVersion = cacheVersion;
		}
	}
}
