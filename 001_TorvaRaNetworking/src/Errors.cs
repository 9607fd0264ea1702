/*
 * Shared error message constants grouped by area (config, general requests and gifts), plus the
 * IVersioned interface, which exposes an integer Version. MKBundleManifest implements it by
 * returning its buildVersion.
 */
using System;

namespace TorvaRa.Networking
{
	public static class ConfigErrors
	{
		public const string NOT_FOUND = "Failed to load config from database.";
	}

    public static class Errors
    {
        public const string SERVER_EXCEPTION = "An exception occurred whilst processing this request.";
        public const string UNABLE_TO_PARSE_BODY = "Unable to parse request body.";
		public const string BAD_REQUEST_HEADER = "Bad request headers.";
		public const string USER_NOT_FOUND = "Failed to locate user for specified identifier.";
		public const string BAD_REQUEST_DATA = "Request had some invalid data.";
    }

	public static class GiftErrors
	{
		public const string NO_GIFTS = "Gift list was empty.";
		public const string NULL_USER_ID = "Request must specify a userId.";
		public const string ONE_OR_MORE_FAILED = "Failed to post one or more of the gifts.";
	}

	/// <summary>
	/// Only a getter is required, and each implementer decides where the number comes from.
	/// </summary>
	public interface IVersioned{
		int Version{get;}
	}
}
