using System.Collections.Generic;

namespace TorvaRa.Networking.UserFiles
{
	/// <summary>
	/// Files owned by the identifiers asked for.
	/// </summary>
	public class MKUserFileListResponse
	{
		public List<MKUserFileItem> files;
	}
}
