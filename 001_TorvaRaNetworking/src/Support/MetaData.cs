namespace TorvaRa.Networking.Support
{
	/// <summary>
	/// Device details sent with a support ticket.
	/// </summary>
	public class MetaData
	{
		public string model;
		public int gfxDeviceId;
		public int gfxDeviceVendorId;
		public int gfxMemory;
		public int systemMemory;
		public string processor;
		public string source;
	}
}
