namespace TorvaRa.Networking.IAPValidation
{
	/// <summary>
	/// Outcome of a receipt check, and whether the purchase should also be reported to AppsFlyer.
	/// </summary>
	public class MKIAPValidationRepsonse
	{
		public VerificationResult result;
		public bool sendToAppsFlyer;
	}
}
