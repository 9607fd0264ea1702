/*
 * Derives from MKRequestBody without adding fields and serves as the A/B test check request.
 */
namespace TorvaRa.Networking.ABTesting
{
	public class MKRequestABTestingCheck : MKRequestBody
	{
		public MKRequestABTestingCheck ()
		{
		}
	}
}
