/*
 * Response wrapper whose only member is the analytics result code.
 */
namespace TorvaRa.Networking.Analytics
{
	public class MKAnalyticsResponse
	{
		public MKAnalyticsResponseCode ResponseCode { get; set; }
	}
}
