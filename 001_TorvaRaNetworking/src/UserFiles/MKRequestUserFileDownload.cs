using TorvaRa.Networking.UserIdentification;

namespace TorvaRa.Networking.UserFiles
{
	/// <summary>
	/// Downloads one file of a user by name; version -1 is the latest.
	/// </summary>
	public class MKRequestUserFileDownload : MKRequestBody
	{
		public MKIdentifier owner;
		public string name;
		public int version;

		public MKRequestUserFileDownload(){}

		public MKRequestUserFileDownload(MKIdentifier owner, string name, int version = -1)
		{
			this.owner = owner;
			this.name = name;
			this.version = version;
		}
	}
}
