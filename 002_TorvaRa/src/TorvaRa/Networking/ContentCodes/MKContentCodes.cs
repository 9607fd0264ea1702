/*
 * Upper-cases the content code, posts it to the content-code endpoint, and passes the callback
 * either an error message with null content or null with the parsed content, so at most one
 * argument is non-null.
 */
using Newtonsoft.Json;

namespace TorvaRa.Networking.ContentCodes
{
	public static class MKContentCodes
	{
		public delegate void ContentCodeDelegate(string error, MKContentCode content);

		public static void RequestContent(string contentCode, ContentCodeDelegate onComplete)
		{
			// Upper-casing makes "abc12" and "ABC12" the same request.
			contentCode = contentCode.ToUpper();

			MKNet.SendPostRequest("/contentcode", null, new MKRequestContentCode(contentCode), result =>
			{
				if(result.IsError)
				{
					onComplete(result.error, null);
				}
				else
				{
					var response = JsonConvert.DeserializeObject<MKContentCode>(result.json);
					if (response == null)
					{
						onComplete("Failed to parse response.", null);
					}
					else
					{
						onComplete(null, response);
					}
				}
			});
		}
	}
}
