/*
 * Creates one hidden, persistent object that posts to the connect endpoint every
 * ConnectionTestFrequency seconds and again on resume. Each result sets Connected and tells
 * MKNetTime the check finished; Connected raises onConnectedStateChanged on changes and on its
 * first assignment.
 */
using TorvaRa.Networking;
using System.Collections;
using UnityEngine;

namespace TorvaRa.Networking
{
	public class MKConnect : MonoBehaviour
	{
		internal static void Init()
		{
			// Later calls do nothing once the instance exists.
			if(instance == null)
			{
				instance = new GameObject("MKConnect").AddComponent<MKConnect>();
				instance.hideFlags = HideFlags.HideInHierarchy;
				DontDestroyOnLoad(instance.gameObject);

				// A frequency of zero or less disables both polling and the resume check.
				if (MKNetSettings.Instance.ConnectionTestFrequency > 0)
				{
					instance.StartCoroutine(instance.Poll(MKNetSettings.Instance.ConnectionTestFrequency));
				}
			}
		}

		private IEnumerator Poll(int frequency)
		{
			while(true)
			{
				// Realtime waiting keeps the interval independent of Time.timeScale.
				yield return new WaitForSecondsRealtime(frequency);
				TriggerConnectionCheck();
			}
		}

		void OnApplicationPause(bool paused)
		{
			MKNetTime.OnApplicationPaused(paused);

			if (!paused && MKNetSettings.Instance.ConnectionTestFrequency > 0)
			{
				TriggerConnectionCheck();
			}
		}

		void TriggerConnectionCheck()
		{
			MKNet.SendSilentPost(
				ServerType.Default,
				"connect",
				null,
				new MKRequestBody(),
				(result) =>
				{
					Connected = !result.IsError;
					MKNetTime.RefreshComplete();
				}
			);
		}

		public delegate void ConnectionStateChangeDelegate(bool connected);
		public static event ConnectionStateChangeDelegate onConnectedStateChanged;

		static MKConnect instance;
		static bool connected;

		/// <summary>
		/// Makes the first result fire the event even when it equals the default false.
		/// </summary>
		static bool firstValueSet = true;

		public static bool Connected
		{
			get
			{
				return connected;
			}

			set
			{
				if (firstValueSet || connected != value)
				{
					firstValueSet = false;
					connected = value;
					if (onConnectedStateChanged != null)
					{
						onConnectedStateChanged(connected);
					}
				}
			}
		}
	}
}
