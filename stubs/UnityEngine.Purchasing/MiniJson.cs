// Stand-in for UnityEngine.Purchasing.MiniJson (Unity IAP): the same MiniJSON reader as the Facebook SDK's, handed on to its stand-in.
namespace UnityEngine.Purchasing
{
    public static class MiniJson
    {
        public static object JsonDecode(string json)
        {
            return Facebook.MiniJSON.Json.Deserialize(json);
        }
    }
}
