namespace TorvaRa.Networking.IAPValidation
{
	/// <summary>
	/// A store receipt with the product and price it was bought for.
	/// </summary>
	public class MKRequestIAPValidate : MKRequestBody
	{
		public string receipt;
		public string bundleId;
		public string isoCurrencyCode;
		public decimal localizedAmount;
		public string productId;
		public string unityTransactionId;
	}
}
