/*
 * Request for active events, carrying how many hours ahead to look. The parameterless constructor
 * leaves that value at 0.
 */
namespace TorvaRa.Networking.Events{
	public class MKRequestActiveEvents : MKRequestBody
	{
		public int lookAheadHours;

		public MKRequestActiveEvents (){}

		public MKRequestActiveEvents(int lookAheadHours)
		{
			this.lookAheadHours = lookAheadHours;
		}
	}
}
