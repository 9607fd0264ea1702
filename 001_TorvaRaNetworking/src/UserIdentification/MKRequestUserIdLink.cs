using System.Collections.Generic;

namespace TorvaRa.Networking.UserIdentification
{
	/// <summary>
	/// Looks up the users owning any of the given identifiers.
	/// </summary>
	public class MKRequestUserIdLink : MKRequestBody
	{
		public List<MKIdentifier> identifiers;

		public MKRequestUserIdLink(){}

		public MKRequestUserIdLink(List<MKIdentifier> identifiers)
		{
			this.identifiers = identifiers;
		}
	}
}
