using System.Collections.Generic;

namespace TorvaRa.Networking.UserData
{
	/// <summary>
	/// Changed and deleted keys sent to the server against the client's data version.
	/// fullReplace makes the server drop everything it holds for the user first.
	/// </summary>
	public class MKRequestUserDataChanges : MKRequestBody
	{
		public MKUserDataCollection changes;
		public List<string> deleteKeys;
		public bool fullReplace;
		public int clientVersion;

		public void ClearAll()
		{
			changes = new MKUserDataCollection();
			deleteKeys = new List<string>();
			fullReplace = false;
		}

		/// <summary>
		/// Applies a later change set over this one: its values and deletes win.
		/// </summary>
		public void Merge(MKRequestUserDataChanges newer)
		{
			if (changes == null) changes = new MKUserDataCollection();
			if (deleteKeys == null) deleteKeys = new List<string>();
			if (newer.changes != null)
			{
				changes.Merge(newer.changes);
				deleteKeys.RemoveAll(newer.changes.HasKey);
			}
			if (newer.deleteKeys != null)
			{
				foreach (string key in newer.deleteKeys)
				{
					changes.Remove(key);
					if (!deleteKeys.Contains(key)) deleteKeys.Add(key);
				}
			}
			fullReplace |= newer.fullReplace;
		}
	}
}
