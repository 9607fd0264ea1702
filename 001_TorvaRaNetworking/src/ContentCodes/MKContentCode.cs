/*
 * Content code payload that holds a single JSON string field.
 */
namespace TorvaRa.Networking.ContentCodes
{
	public class MKContentCode
	{
		public string json;
	}
}
