namespace TorvaRa.Networking.UserFiles
{
	/// <summary>
	/// Deletes files of the requesting user by name.
	/// </summary>
	public class MKRequestUserFilesDelete : MKRequestBody
	{
		public string[] filenames;

		public MKRequestUserFilesDelete(){}

		public MKRequestUserFilesDelete(string[] filenames)
		{
			this.filenames = filenames;
		}
	}
}
