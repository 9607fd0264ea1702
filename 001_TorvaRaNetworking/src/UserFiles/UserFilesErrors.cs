/*
 * Messages for user file failures: upload allowance reached, file not found, storage load or
 * upload failures, and name clashes.
 */
namespace TorvaRa.Networking.UserFiles
{
    public static class UserFilesErrors
    {
        public const string LIMIT_REACHED = "User allowance for file uploads reached, delete files before uploading more.";
        public const string FILE_NOT_FOUND = "Unable to locate requested file.";
        public const string FAILED_TO_LOAD = "Failed to load file from storage.";
        public const string FAILED_TO_UPLOAD = "Failed to upload file to server.";
        /// <summary>
        /// Points callers to UploadMode.ReplaceExisting as the way to overwrite an existing file.
        /// </summary>
        public const string FILE_ALREADY_EXISTS = "File already exists, delete first or upload with UploadMode.ReplaceExisting.";
    }
}
