using System;
using TorvaRa.Networking.UserIdentification;

namespace TorvaRa.Networking.UserFiles
{
	/// <summary>
	/// A stored file as listed: its name, owner and upload time.
	/// </summary>
	public class MKUserFileItem
	{
		public string name;
		public MKIdentifier owner;
		public DateTime uploadDate;
	}
}
