using TorvaRa.Networking.UserIdentification;

namespace TorvaRa.Networking.UserFiles
{
	/// <summary>
	/// Lists the files of each identified user.
	/// </summary>
	public class MKRequestUserFilesList : MKRequestBody
	{
		public MKIdentifier[] identifiers;

		public MKRequestUserFilesList(){}

		public MKRequestUserFilesList(MKIdentifier[] identifiers)
		{
			this.identifiers = identifiers;
		}
	}
}
