namespace TorvaRa.Networking
{
	/// <summary>
	/// Base of every request body; the type name travels with it so the server can tell requests apart.
	/// </summary>
	public class MKRequestBody
	{
	}
}
