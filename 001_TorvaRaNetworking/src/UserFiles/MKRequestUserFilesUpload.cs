namespace TorvaRa.Networking.UserFiles
{
	/// <summary>
	/// Stores a base64 encoded file under a name for the requesting user.
	/// </summary>
	public class MKRequestUserFilesUpload : MKRequestBody
	{
		public string name;
		public string base64Data;
		public UploadMode mode;
		public FileAccessMode access;

		public MKRequestUserFilesUpload(){}

		public MKRequestUserFilesUpload(string name, string base64Data, UploadMode mode, FileAccessMode access)
		{
			this.name = name;
			this.base64Data = base64Data;
			this.mode = mode;
			this.access = access;
		}
	}
}
