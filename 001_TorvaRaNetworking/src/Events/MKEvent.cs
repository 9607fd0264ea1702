/*
 * Event record with a time window, an optional leaderboard link and a loosely typed data
 * dictionary that typed helpers read.
 */
using System;
using System.Collections.Generic;

namespace TorvaRa.Networking.Events
{
	public class MKEvent
	{
		public int id;
		public string name;
		public DateTime start;
		public DateTime end;
		public int leaderboardId;
		public Dictionary<string, object> data;
		public bool isLocalTime;

		public bool HasLeaderboard
		{
			get
			{
				// Zero counts as a valid leaderboard id, and only negative values mean there is no
				// leaderboard.
				return leaderboardId >= 0;
			}
		}

		public T TryGetValue<T>(string key, T defaltValue) where T : IConvertible
		{
			if(data != null && data.ContainsKey(key))
			{
				// Convert.ChangeType turns a stored long 5 into int 5 when T is int, but it throws
				// if the stored value cannot be converted.
				return (T)Convert.ChangeType(data[key], typeof(T));
			}
			else return defaltValue;
		}

		public bool HasData(string key)
		{
			return data != null && data.ContainsKey(key);
		}

		public TimeSpan Duration{
			get{
				// DateTime subtraction ignores Kind, so isLocalTime has no effect here, and an end
				// before the start gives a negative span.
				return end - start;
			}
		}
	}
}
