/*
 * Request body naming the content code to redeem, stored as given.
 */
namespace TorvaRa.Networking.ContentCodes
{
	public class MKRequestContentCode : MKRequestBody
	{
		public string code;

		public MKRequestContentCode(){}

		public MKRequestContentCode(string code)
		{
			this.code = code;
		}
	}
}
