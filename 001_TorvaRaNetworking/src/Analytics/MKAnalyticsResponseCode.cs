/*
 * Analytics outcome codes, numbered by declaration order from Success = 0 to NoDatabase = 5.
 */
namespace TorvaRa.Networking.Analytics
{
	public enum MKAnalyticsResponseCode
	{
		Success, Forbidden, FailedSqlStatement, ConnectionException, Failed, NoDatabase
	}
}
