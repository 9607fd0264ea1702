/*
 * Chooses whether an upload overwrites an existing file or fails. ReplaceExisting is 0, so it is
 * the default value.
 */
namespace TorvaRa.Networking.UserFiles
{
	public enum UploadMode{
		ReplaceExisting,
		ErrorIfExists
	}
}
