namespace TorvaRa.Networking.UserFiles
{
	/// <summary>
	/// Content of a downloaded file, base64 encoded.
	/// </summary>
	public class MKUserFileDownloadResponse
	{
		public string base64Data;
	}
}
