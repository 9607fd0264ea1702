using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using TorvaRa.Networking.UserIdentification;

namespace TorvaRa.Networking.UserData
{
	/// <summary>
	/// User data is a Json string representation of each team, values of different types, manage locally and sync to server when appropriate.
	/// </summary>
	public static class MKUserData
	{
		#region local only server prefs functionality
		private const string PENDING_CHANGES_KEY = "MKUserData_PendingChanges";
		private const string TRACKED_KEYS_PREF = "MKUserData_TrackedKeys";
		private const string CLIENT_DATA_VERSION_KEY = "MKUserData_DataVersion";

		public const string APP_VERSION_KEY = "MKUserData_LastSavedAppVersion";
		public const string LAST_DATE_SAVED_KEY = "MKUserData_LastSavedDateTime";

		public const int MAX_KEY_SIZE = 64;

		/// <summary>
		/// Local changes that need to be synced to server.
		/// </summary>
		private static MKRequestUserDataChanges pendingChanges;
		private static Dictionary<string, ValueTypes> trackedKeys;
		private static int ClientDataVersion
		{
			get
			{
				return PlayerPrefs.GetInt(CLIENT_DATA_VERSION_KEY, 0);
			}
			set
			{
				PlayerPrefs.SetInt(CLIENT_DATA_VERSION_KEY, value);
			}
		}

		private static bool HasClientDataVersion
		{
			get
			{
				return PlayerPrefs.HasKey(CLIENT_DATA_VERSION_KEY);
			}
		}

		private static bool firstSave = true;
		private static bool initialized = false;
		private static bool remoteReplaceInProgress = false;

		private static UnityAction<List<string>> keyChangeListeners;

		public static int TotalTrackedKeys
		{
			get
			{
				// This returns 0 before initialization.
				return (trackedKeys == null) ? 0 : trackedKeys.Count;
			}
		}

		public static int PendingChangesCount
		{
			get
			{
				if (pendingChanges == null)
				{
					return 0;
				}
				if (pendingChanges.deleteKeys == null)
				{
					return pendingChanges.changes.TotalPrefs;
				}
				return pendingChanges.changes.TotalPrefs + pendingChanges.deleteKeys.Count;
			}
		}

		public static State CurrentState { get; private set; }

		static MKUserData()
		{
			if (!initialized)
			{
				Initialize();
			}
		}

		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
		private static void Initialize()
		{
			if (!initialized)
			{
				initialized = true;
				CurrentState = State.Idle;
				// With no saved list, the class starts with no tracked keys.
				string json = PlayerPrefs.GetString(TRACKED_KEYS_PREF, string.Empty);
				if (string.IsNullOrEmpty(json))
				{
					trackedKeys = new Dictionary<string, ValueTypes>();
				}
				else
				{
					trackedKeys = JsonConvert.DeserializeObject<Dictionary<string, ValueTypes>>(json);
				}
				PreparePendingChanges();
			}
		}

		/// <summary>
		/// Recovers pendingChanges obj from saved bits, or creates a new pendingChanges.
		/// No sanity checks or error reporting, just recovery.
		/// </summary>
		private static void PreparePendingChanges()
		{
			string json = PlayerPrefs.GetString(PENDING_CHANGES_KEY, string.Empty);
			if (!string.IsNullOrEmpty(json))
			{
				pendingChanges = JsonConvert.DeserializeObject<MKRequestUserDataChanges>(json);
			}
			else
			{
				pendingChanges = new MKRequestUserDataChanges();
			}

			// Deserializing the text "null" yields null, so this guard still runs after a
			// successful parse.
			if (pendingChanges == null)
			{
				pendingChanges = new MKRequestUserDataChanges();
			}

			if (pendingChanges.changes == null)
			{
				pendingChanges.changes = new MKUserDataCollection();
			}

			if (pendingChanges.deleteKeys == null)
			{
				pendingChanges.deleteKeys = new List<string>();
			}

			// Recovered pending changes are always sent as a delta first, never as a full replace.
			pendingChanges.fullReplace = false;
		}

		public static MKUserDataCollection HarvestLocalData()
		{
			MKUserDataCollection ret = new MKUserDataCollection();
			foreach (string key in trackedKeys.Keys)
			{
				switch (trackedKeys[key])
				{
					case ValueTypes.Int: ret.integers.Add(key, MKUserData.GetInt(key)); break;
					case ValueTypes.Float: ret.floats.Add(key, MKUserData.GetFloat(key)); break;
					case ValueTypes.String: ret.strings.Add(key, MKUserData.GetString(key)); break;
				}
			}
			return ret;
		}

		public static void ReplaceWithRemoteData(MKUserDataCollection remoteData, int remoteVersion)
		{
			MKNetLog.Info("Replacing all local data with remote data.", MKNetLogSettings.Instance.UserData);

			// This flag forces SetX and TrackPrefKey to write through immediately until the
			// replace finishes.
			remoteReplaceInProgress = true;

			List<string> changedKeys = new List<string>();
			// This list starts with every locally tracked key, so keys removed by the replace are
			// also reported to listeners.
			foreach (string key in trackedKeys.Keys)
			{
				changedKeys.Add(key);
			}

			// clear data, including non-tracked keys since we use keys that may not be entirely tracked, i.e. those in the pending/unsaved data
			DeleteAll();

			// copy data from remote
			foreach (string key in remoteData.integers.Keys)
			{
				SetInt(key, remoteData.integers[key]);
				if (!changedKeys.Contains(key))
				{
					changedKeys.Add(key);
				}
			}

			foreach (string key in remoteData.floats.Keys)
			{
				SetFloat(key, remoteData.floats[key]);
				if (!changedKeys.Contains(key))
				{
					changedKeys.Add(key);
				}
			}

			foreach (string key in remoteData.strings.Keys)
			{
				SetString(key, remoteData.strings[key]);
				if (!changedKeys.Contains(key))
				{
					changedKeys.Add(key);
				}
			}

			// if there are any listeners for this, tell them what keys were flagged as changed by this big replace
			if (keyChangeListeners != null)
			{
				// Listeners run before the version and pending set are updated, so they see the
				// new values but the old version.
				keyChangeListeners(changedKeys);
			}

			// The version is set before Save so that it is written to disk together with the
			// replaced data.
			ClientDataVersion = remoteVersion;
			pendingChanges.ClearAll();
			Save();

			remoteReplaceInProgress = false;
		}

		/// <summary>
		/// LOCAL ONLY API METHOD - Setting is only saved locally until MKUserData.Save() is called.
		/// 
		/// Set key value pair in PlayerPrefs (client side only, you must use SaveToServer separately).
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		public static void SetInt(string key, int value)
		{
			// only add to pending if this is actually a change
			if (!HasKey(key) || (GetInt(key) != value))
			{
				// Keys longer than 64 characters are logged and dropped entirely: they are neither
				// stored, queued nor tracked.
				if (key.Length > MAX_KEY_SIZE)
				{
					MKNetLog.Error(string.Format("Team values must have keys no longer than {0} characters long.", MAX_KEY_SIZE), MKNetLogSettings.Instance.UserData);
				}
				else
				{
					// save it locally so values are instantly available
					if (!MKNetSettings.Instance.DeferPrefSaves || remoteReplaceInProgress) // if we defer this till later, it'll be saved when Save() is called
					{
						PlayerPrefs.SetInt(key, value);
					}
					pendingChanges.changes.SetInt(key, value);
					TrackPrefKey(key, ValueTypes.Int);
				}
			}
		}

		/// <summary>
		/// LOCAL ONLY API METHOD - Getting is only from local data.
		/// 
		/// Will return the local value (i.e. last received from server (that was set) or set using SetX methods.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		public static int GetInt(string key, int defaultValue = 0)
		{
			// With deferred saves, queued values shadow what is on disk, so reads see unsaved
			// edits.
			if (MKNetSettings.Instance.DeferPrefSaves && pendingChanges.changes.HasKey(key))
			{
				return pendingChanges.changes.GetInt(key, defaultValue);
			}

			int result = PlayerPrefs.GetInt(key, defaultValue);
			// If the stored int happens to equal the default, the code falls through to the string
			// lookup. A value stored as the string "42" returns 42, and an unparsable string
			// returns 0, because TryParse zeroes its output.
			if (result != defaultValue)
			{
				return result;
			}
			string existingString = PlayerPrefs.GetString(key, string.Empty);
			if (!string.IsNullOrEmpty(existingString))
			{
				int.TryParse(existingString, out result);
				return result;
			}
			return defaultValue;
		}

		/// <summary>
		/// LOCAL ONLY API METHOD - Setting is only saved locally until MKUserData.Save() is called.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		public static void SetFloat(string key, float value)
		{
			if (!HasKey(key) || (GetFloat(key) != value))
			{
				if (key.Length > MAX_KEY_SIZE)
				{
					MKNetLog.Error(string.Format("Team values must have keys no longer than {0} characters long.", MAX_KEY_SIZE), MKNetLogSettings.Instance.UserData);
				}
				else
				{
					// save it locally so values are instantly available
					if (!MKNetSettings.Instance.DeferPrefSaves || remoteReplaceInProgress) // if we defer this till later, it'll be saved when Save() is called
					{
						PlayerPrefs.SetFloat(key, value);
					}
					pendingChanges.changes.SetFloat(key, value);
					TrackPrefKey(key, ValueTypes.Float);
				}
			}
		}

		/// <summary>
		/// LOCAL ONLY API METHOD - Getting is only from local data.
		/// 
		/// Will return the local value (i.e. last received from server (that was set) or set using SetX methods.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		public static float GetFloat(string key, float defaultValue = 0f)
		{
			if (MKNetSettings.Instance.DeferPrefSaves && pendingChanges.changes.HasKey(key))
			{
				return pendingChanges.changes.GetFloat(key, defaultValue);
			}

			return PlayerPrefs.GetFloat(key, defaultValue);
		}

		/// <summary>
		/// LOCAL ONLY API METHOD - Setting is only saved locally until MKUserData.Save() is called.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		public static void SetString(string key, string value)
		{
			if (!HasKey(key) || (GetString(key) != value))
			{
				if (key.Length > MAX_KEY_SIZE)
				{
					MKNetLog.Error(string.Format("Team values must have keys no longer than {0} characters long.", MAX_KEY_SIZE), MKNetLogSettings.Instance.UserData);
				}
				else
				{
					// save it locally so values are instantly available
					if (!MKNetSettings.Instance.DeferPrefSaves || remoteReplaceInProgress) // if we defer this till later, it'll be saved when Save() is called
					{
						PlayerPrefs.SetString(key, value);
					}
					pendingChanges.changes.SetString(key, value);
					TrackPrefKey(key, ValueTypes.String);
				}
			}
		}

		/// <summary>
		/// LOCAL ONLY API METHOD - Getting is only from local data.
		/// 
		/// Will return the local value (i.e. last received from server (that was set) or set using SetX methods.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		public static string GetString(string key, string defaultValue = "")
		{
			if (MKNetSettings.Instance.DeferPrefSaves && pendingChanges.changes.HasKey(key))
			{
				return pendingChanges.changes.GetString(key, defaultValue);
			}

			return PlayerPrefs.GetString(key, defaultValue);
		}

		public static void SetLong(string key, long value)
		{
			SetString(key, value.ToString());
		}

		public static long GetLong(string key, long defaultValue)
		{
			long result = defaultValue;
			// Longs are stored as strings. A missing or unparsable value returns defaultValue.
			if (long.TryParse(GetString(key, defaultValue.ToString()), out result))
			{
				return result;
			}
			return defaultValue;
		}

		public static void SetBool(string key, bool value)
		{
			SetInt(key, (value) ? 1 : 0);
		}

		public static bool GetBool(string key, bool defaultValue = false)
		{
			// Only a stored 1 reads as true. A value of 2, for example, reads false.
			return GetInt(key, (defaultValue) ? 1 : 0) == 1;
		}

		public static void SetStringArray(string key, string[] value, string separator = ",")
		{
			SetString(key, string.Join(separator, value));
		}

		public static string[] GetStringArray(string key, string separator = ",")
		{
			string values = GetString(key);
			// An empty or missing value yields a one-element array containing "".
			return values.Split(new string[] { separator }, StringSplitOptions.None);
		}

		public static void SetDateTime(string key, DateTime value)
		{
			// Dates are stored as UTC text and converted back to local time on read.
			SetString(key, value.ToUniversalTimeBounded().ToString());
		}

		public static DateTime GetDateTime(string key, DateTime defValue)
		{
			string value = GetString(key);
			DateTime result;
			if (string.IsNullOrEmpty(value) || !DateTime.TryParse(value, out result))
			{
				return defValue;
			}
			return result.ToLocalTimeBounded();
		}

		public static void SetJsonObject<T>(string key, T value, bool useUnityJson)
		{
			string json = (useUnityJson) ? JsonUtility.ToJson(value) : JsonConvert.SerializeObject(value, MKNet.jsonSettings);
			byte[] data = CompressionUtils.Compress(json);
			string b64 = Convert.ToBase64String(data);
			SetString(key, b64);
		}

		public static T GetJsonObject<T>(string key, T defaultValue, bool useUnityJson)
		{
			// Values are first read as compressed base64. If that fails they are read as plain
			// JSON, and if that also fails defaultValue is returned.
			string objectData = GetString(key, null);
			try
			{
				byte[] data = Convert.FromBase64String(objectData);
				string json = CompressionUtils.DecompressToString(data);
				T value = (useUnityJson) ? JsonUtility.FromJson<T>(json) : JsonConvert.DeserializeObject<T>(json, MKNet.jsonSettings);
				return value;
			}
			catch
			{
				try
				{
					T value = (useUnityJson) ? JsonUtility.FromJson<T>(objectData) : JsonConvert.DeserializeObject<T>(objectData, MKNet.jsonSettings);
					return value;
				}
				catch
				{
					return defaultValue;
				}
			}
		}

		/// <summary>
		/// LOCAL ONLY API METHOD - Saves all locally changed values, does not initiate server sync, use SaveToServer to initiate the server sync.
		/// </summary>
		public static void Save()
		{
			// this happens here instead of Initialize() so that the day has a chance to change
			if (firstSave)
			{
				// The app version is stamped only once per run, on the first Save.
				firstSave = false;
				MKUserData.SetString(APP_VERSION_KEY, Application.version);
				if (!HasClientDataVersion)
				{
					// A value of -1 marks a device that has never synced, and ProcessConflict uses
					// it to rule out the automatic local win. An existing stored version is kept.
					ClientDataVersion = -1;
				}
			}

			// Every Save records the current time, stored as UTC text via SetDateTime.
			SetDateTime(LAST_DATE_SAVED_KEY, DateTime.Now);

			// With deferred saves, SetX only queued the values, so this is where they reach
			// PlayerPrefs.
			if (MKNetSettings.Instance.DeferPrefSaves)
			{
				// save pending changes
				foreach (string key in pendingChanges.changes.integers.Keys)
				{
					PlayerPrefs.SetInt(key, pendingChanges.changes.integers[key]);
				}
				foreach (string key in pendingChanges.changes.floats.Keys)
				{
					PlayerPrefs.SetFloat(key, pendingChanges.changes.floats[key]);
				}
				foreach (string key in pendingChanges.changes.strings.Keys)
				{
					PlayerPrefs.SetString(key, pendingChanges.changes.strings[key]);
				}
			}

			// The pending set and tracked keys are persisted so unsent changes survive an app
			// restart.
			PlayerPrefs.SetString(PENDING_CHANGES_KEY, (pendingChanges == null) ? string.Empty : JsonConvert.SerializeObject(pendingChanges));
			PlayerPrefs.SetString(TRACKED_KEYS_PREF, (trackedKeys == null) ? string.Empty : JsonConvert.SerializeObject(trackedKeys));
			PlayerPrefs.Save(); // write to disk
		}

		/// <summary>
		/// LOCAL ONLY API METHOD - Will delete ALL prefs.
		/// </summary>
		/// <param name="includeUntracked">WARNING: when true will delete ALL preferences including everything from AdMob, other plugins, etc. Generally only useful for testing.</param>
		public static void DeleteAll(bool includeUntracked = false)
		{
			// remove all pending changes before we delete everything, we have to flag that any changes requested will be a replace of entire set
			// when server comes back with delete call, local changes weren't cleared since no automerge, so cleare all manually here
			pendingChanges.deleteKeys.AddRange(trackedKeys.Keys);
			pendingChanges.changes.integers.Clear();
			pendingChanges.changes.floats.Clear();
			pendingChanges.changes.strings.Clear();

			// delete locally
			if (includeUntracked)
			{
				// This also removes this class's own bookkeeping keys, such as the data version
				// and pending set.
				PlayerPrefs.DeleteAll();
			}
			else
			{
				foreach (string key in trackedKeys.Keys)
				{
					PlayerPrefs.DeleteKey(key);
				}
			}
			trackedKeys.Clear();
			Save();
		}

		/// <summary>
		/// Will delete a specific key.
		/// </summary>
		/// <param name="key"></param>
		public static void DeleteKey(string key)
		{
			// Keys that are not tracked are ignored, with no queued delete.
			if (trackedKeys.ContainsKey(key))
			{
				switch (trackedKeys[key])
				{
					case ValueTypes.Int: pendingChanges.changes.integers.Remove(key); break;
					case ValueTypes.Float: pendingChanges.changes.floats.Remove(key); break;
					case ValueTypes.String: pendingChanges.changes.strings.Remove(key); break;
				}
				// The delete is recorded for the server and the local value is removed
				// immediately, even when saves are deferred.
				pendingChanges.deleteKeys.Add(key);
				trackedKeys.Remove(key);
				PlayerPrefs.DeleteKey(key);
			}
		}

		/// <summary>
		/// LOCAL ONLY API METHOD - Does given key exist on pref?
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public static bool HasKey(string key)
		{
			return trackedKeys.ContainsKey(key);
		}

		/// <summary>
		/// Hook into when theres data change from server communication.
		/// Reports the list of keys that have changed.
		/// </summary>
		/// <param name="listener"></param>
		public static void AddKeyChangeListener(UnityAction<List<string>> listener)
		{
			keyChangeListeners += listener;
		}

		/// <summary>
		/// Unhook from when theres data change from server communication.
		/// Reports the list of keys that have changed.
		/// </summary>
		/// <param name="listener"></param>
		public static void RemoveKeyChangeListener(UnityAction<List<string>> listener)
		{
			keyChangeListeners -= listener;
		}

		private static void TrackPrefKey(string key, ValueTypes type)
		{
			// if it was on the deleted list, remove it, flagging it as changed will resave it on server
			if (pendingChanges.deleteKeys.Contains(key))
			{
				pendingChanges.deleteKeys.Remove(key);
			}

			// make sure key exists in tracked keys, and if it existed before, make sure type matches now
			if (trackedKeys.ContainsKey(key))
			{
				// The type is overwritten, so the last setter decides which collection
				// HarvestLocalData reads the key from.
				trackedKeys[key] = type;
			}
			else
			{
				trackedKeys.Add(key, type);
			}

			// With deferred saves, the tracked-key list is written by Save instead.
			if (!MKNetSettings.Instance.DeferPrefSaves || remoteReplaceInProgress) // if we defer this till later, it'll be saved when Save() is called
			{
				PlayerPrefs.SetString(TRACKED_KEYS_PREF, (trackedKeys == null) ? string.Empty : JsonConvert.SerializeObject(trackedKeys));
			}
		}
		#endregion

		public const string LAST_SAVE_DEVICE_ID = "MKUserData_LastSavedDeviceID";

		public delegate void ConflictResolutionCallback(ConflictResolutionType resolutionChoice);
		public delegate void ConflictResolverDelegate(MKUserDataCollection localData, MKUserDataCollection remoteData, ConflictResolutionCallback callback);

		/// <summary>
		/// MKUserData.OnUserDataLoaded event is fired when a login complete notice comes back from the server, and data could either not be loaded, or loaded, and merged.
		/// </summary>
		public static event SuccessFailDelegate onServerLoadComplete;

		public static event SuccessFailDelegate onServerSaveComplete;

		/// <summary>
		/// Set to int.MinValue when there isn't a conflict.
		/// </summary>
		public static int ConflictVersion { get; private set; }

		private static bool initializedServerBits = false;
		private static ServerSave saveInProgress;
		public static ConflictResolverDelegate conflictResolver;

		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
		private static void InitializeServerBits()
		{
			// ConflictVersion is cleared on every subsystem registration, even when the listener
			// is already hooked.
			ConflictVersion = int.MinValue;
			if (!initializedServerBits)
			{
				initializedServerBits = true;
				if (MKNetSettings.Instance.AutoLoadUserData)
				{
					// Each sign-in triggers a load. A null user reports a failed load instead.
					MKUserID.onUserSet += (user) =>
					{
						MKNetLog.Info("User set detected, requesting data load from server.", MKNetLogSettings.Instance.UserData);
						if (user != null)
						{
							LoadFromServer();
						}
						else if (onServerLoadComplete != null)
						{
							onServerLoadComplete(false);
						}
					};
				}
			}
		}

		/// <summary>
		/// AND SERVER API METHOD - Requests latest data from the server, async.
		/// </summary>
		public static void LoadFromServer()
		{
			if (MKUserID.CurrentUser == null)
			{
				if (onServerLoadComplete != null)
				{
					onServerLoadComplete(false);
				}
				return;
			}

			if (conflictResolver == null)
			{
				MKNetLog.Error("Unable to process LoadFromServer until conflictResolver is specified.", MKNetLogSettings.Instance.UserData);
				if (onServerLoadComplete != null)
				{
					onServerLoadComplete(false);
				}
				return;
			}

			CurrentState = State.Loading;

			MKNetLog.Info("Sending MKRequestUserDataLoad.", MKNetLogSettings.Instance.UserData);
			MKNet.SendPostRequest("/userdata", null, new MKRequestUserDataLoad(ClientDataVersion, null), OnServerLoadResponse);
		}

		private static void OnServerLoadResponse(MKNet.Response result)
		{
			if (result.IsError)
			{
				MKNetLog.Error(result.error);
				CurrentState = State.Idle;
				if (onServerLoadComplete != null)
				{
					onServerLoadComplete(false);
				}
			}
			else
			{
				MKUserDataResponse dataResponse = JsonConvert.DeserializeObject<MKUserDataResponse>(result.json);
				if (dataResponse != null)
				{
					MKNetLog.Info("Server data returned, checking for conflcits.", MKNetLogSettings.Instance.UserData);

					// A server version of 0 or less means there is no remote copy to conflict
					// with. A fresh device at -1 against server 0 or lower therefore never
					// triggers resolution.
					if ((ClientDataVersion != dataResponse.serverVersion) && (dataResponse.serverVersion > 0))
					{
						MKNetLog.Info("Conflict detected, processing via conflictResolver.", MKNetLogSettings.Instance.UserData);
						ProcessConflict(HarvestLocalData(), dataResponse.serverData, dataResponse.serverVersion, conflictResolver, (resolutionType) =>
						{
							ConflictVersion = int.MinValue;
							if (onServerLoadComplete != null)
							{
								onServerLoadComplete(true);
							}
						});
					}
					else
					{
						MKNetLog.Info("No conflicts, all good.", MKNetLogSettings.Instance.UserData);

						CurrentState = State.Idle;
						if (onServerLoadComplete != null)
						{
							onServerLoadComplete(true);
						}
					}
				}
				else
				{
					MKNetLog.Error("Failed to cast response.", MKNetLogSettings.Instance.UserData);
					CurrentState = State.Idle;
					if (onServerLoadComplete != null)
					{
						onServerLoadComplete(false);
					}
				}
			}
		}

		/// <summary>
		/// AND SERVER API METHOD - Performs local save, declares pendingChanges for replication, handles synching with server.
		/// </summary>
		/// <param name="fullReplace"></param>
		public static void SaveToServer(bool fullReplace = false)
		{
			// flag the device id as having save this data, save all before this, this is an explicit save on the server
			SetString(LAST_SAVE_DEVICE_ID, SystemInfo.deviceUniqueIdentifier);

			// The local save always happens, even when one of the checks below then stops the
			// server sync.
			Save();

			// Only one server operation runs at a time. A call made during a save, load or
			// conflict is rejected with only an error log.
			if (CurrentState != State.Idle)
			{
				MKNetLog.Error("Unable to process SaveToServer until ongoing save or conflcit operations are complete.", MKNetLogSettings.Instance.UserData);
				return;
			}

			if (MKUserID.CurrentUser == null)
			{
				MKNetLog.Error("Unable to process SaveToServer as MKUserID.CurrentUser is null.", MKNetLogSettings.Instance.UserData);
				return;
			}

			if (conflictResolver == null)
			{
				MKNetLog.Error("Unable to process SaveToServer until conflictResolver is specified. Save opperation has been applied locally only.", MKNetLogSettings.Instance.UserData);
				return;
			}

			// Without a full replace, an empty change set (no changes, no deletes) is not sent.
			if ((PendingChangesCount == 0) && !fullReplace)
			{
				MKNetLog.Warning("SaveToServer aborted, no pending changes to save, and request is not a full replace.", MKNetLogSettings.Instance.UserData);
				return;
			}

			// The server uses this version to detect whether another device saved in between.
			pendingChanges.clientVersion = ClientDataVersion;
			pendingChanges.fullReplace = fullReplace;

			CurrentState = State.Saving;

			MKNetLog.Info("Performing server save action.", MKNetLogSettings.Instance.UserData);
			saveInProgress = new ServerSave(pendingChanges, OnServerSaveComplete, ConflictDuringSave);

			// ServerSave already holds the current pendingChanges, so the stored copy is blanked
			// and a fresh set is started. Edits made while the request is in flight collect
			// separately, and on failure the two sets are merged back together.
			PlayerPrefs.SetString(PENDING_CHANGES_KEY, string.Empty);  // cleared out, but we might have to reconstitute it if the save fails
			PlayerPrefs.Save();
			PreparePendingChanges(); // fresh set
		}

		/// <summary>
		/// Will be called both on success and failure of a server save.
		/// </summary>
		private static void OnServerSaveComplete(bool success, int newServerVersion)
		{
			if (success)
			{
				ClientDataVersion = newServerVersion;
			}
			else if (saveInProgress != null)
			{
				// if we ended up here without a set saveInProgress, that means it was a predefined conflict as a result of the save and we've already handled the failure
				MergedFailedChangeSetWithPending();
			}

			// This runs on both success and failure.
			ServerSave.ClearOutStandingPref();

			saveInProgress = null;
			CurrentState = State.Idle;
			if (onServerSaveComplete != null)
			{
				onServerSaveComplete(success);
			}
		}

		private static void MergedFailedChangeSetWithPending()
		{
			// since this one failed, we have to push the changes from this save back into pending, unless there were additional changes made to pending local data after this was sent off
			// note: if saveInProgress.ChangeSet is null, this code shouldn't run because we checked there was saveInProgress earlier
			MKRequestUserDataChanges merged = saveInProgress.ChangeSet;
			merged.Merge(pendingChanges);
			pendingChanges = merged;
			pendingChanges.fullReplace = false;

			saveInProgress = null;
			// save the reconstituted pending changes (note, the current local prefs reflect this, we're just caching it till later, but we need to cache it in the event that the app is closed after that save, but before
			// another one has been made to force a full replace instead
			PlayerPrefs.SetString(PENDING_CHANGES_KEY, (pendingChanges == null) ? string.Empty : JsonConvert.SerializeObject(pendingChanges));
			PlayerPrefs.Save();
		}

		/// <summary>
		/// Handle case where a save selected on server side, but data version conflicted.
		/// </summary>
		/// <param name="serverResponse"></param>
		private static void ConflictDuringSave(MKUserDataResponse serverResponse)
		{
			MergedFailedChangeSetWithPending();
			saveInProgress = null;

			// we have to first go through the conflict resolution, send the failed change set to conflict resolution, and let them choose local or remote
			ProcessConflict(HarvestLocalData(), serverResponse.serverData, serverResponse.serverVersion, conflictResolver, (resolutionType) =>
			{
				ConflictVersion = int.MinValue;
				if ((resolutionType == ConflictResolutionType.Remote) && (onServerSaveComplete != null))
				{
					// choosing local data triggers its own full save, so only the remote choice reports the failed save here
					onServerSaveComplete(false); // the save DID fail
				}
			});
		}

		private static void ProcessConflict(MKUserDataCollection localData, MKUserDataCollection remoteData, int remoteVersion, ConflictResolverDelegate onConflictDetected, ConflictResolutionCallback onComplete)
		{
			// special case... if the difference in version is 1, and the last save is this device's data, don't prompt the user, just save their data as the result
			// this happens when a device is making rapid saves (i.e. 2 saves from game start A->B) where A didn't complete before B came along, but A actually did save successfully
			if ((ClientDataVersion != -1) && (Mathf.Abs(remoteVersion - ClientDataVersion) == 1) && remoteData.HasKey(LAST_SAVE_DEVICE_ID) && (remoteData.GetString(LAST_SAVE_DEVICE_ID, string.Empty) == SystemInfo.deviceUniqueIdentifier))
			{
				MKNetLog.Warning("Detected single version diff but save was from this device. Resolving automatically with local data.", MKNetLogSettings.Instance.UserData);

				// SaveToServer refuses to run unless the state is Idle, so the state must be reset
				// before the call.
				CurrentState = State.Idle;
				pendingChanges.changes = localData;
				SaveToServer(true);
				if (onComplete != null)
				{
					onComplete(ConflictResolutionType.Local);
				}
			}
			else // normal, conflict... these conditions exist
			{
				CurrentState = State.ResolvingConflict;
				ConflictVersion = remoteVersion;
				onConflictDetected(localData, remoteData, (resolutionType) =>
				{
					// A late callback after CancelCurrentConflict must not apply a resolution to a
					// state that has already moved on.
					if (CurrentState != State.ResolvingConflict)
					{
						MKNetLog.Error("Conflict resolver called outside of State.ResolvingConflict, Do not call CancelCurrentConflict if you're still going to call the callback.", MKNetLogSettings.Instance.UserData);
						return;
					}
					MKNetLog.Info("Conflict resolver resolved with " + resolutionType, MKNetLogSettings.Instance.UserData);
					// This is reset before the switch because choosing Local calls SaveToServer,
					// which requires Idle.
					CurrentState = State.Idle;
					switch (resolutionType)
					{
						case ConflictResolutionType.Local: pendingChanges.changes = localData; SaveToServer(true); break; // this should trigger a full save if they chose to use local data, since server ver is behind
						case ConflictResolutionType.Remote: ReplaceWithRemoteData(remoteData, remoteVersion); break;
					}

					if (onComplete != null)
					{
						onComplete(resolutionType);
					}
				});
			}
		}

		/// <summary>
		/// If for some reason the current ongoing operation (save or load) needs to be treated as complete without precedent, use this method.
		/// When this is called, it should be assumed that the application will need to restart, and it's operation will need to continue as planned with regards to server/client settings. Consider this
		/// a game breaking event and handle accordingly... i.e. pop alerts, exit game, cancel local operations that hadn't completed on the server (special case though).
		/// </summary>
		public static void CancelCurrentConflict()
		{
			ConflictVersion = int.MinValue;
			switch (CurrentState)
			{
				case State.ResolvingConflict:
				// Cancelling a conflict is treated as a failed save. Here saveInProgress is
				// already null, so no merge happens.
				case State.Saving://                 if called while a save is in progress, assume OnSaveComplete(success false)
					OnServerSaveComplete(false, -1);
					break;
				case State.Loading: //                if called while a load is in progress, it's assumed that you want flag this as a failure
					// A response carrying only an error goes down the normal load-failure path and
					// reports false.
					OnServerLoadResponse(new MKNet.Response() { error = "CancelCurrentConflict called.", json = null });
					break;
			}
		}

		public enum State
		{
			Idle,
			Saving,
			Loading,
			ResolvingConflict
		}
	}

	public static class DateTimeExtension
	{
		private static TimeSpan ValidateInnerBounds(TimeSpan minimum)
		{
			// The edge margin is at least one day, so a UTC offset can never push ticks out of
			// range before clamping.
			if (minimum < new TimeSpan(1, 0, 0, 0))
				minimum = new TimeSpan(1, 0, 0, 0);
			return minimum;
		}

		private static DateTime ConvertDateTime(DateTime time, DateTimeKind kind, TimeSpan innerBounds = default(TimeSpan))
		{
			// A value already of the target kind is returned as is. An Unspecified value is always
			// converted.
			if (time.Kind == kind)
				return time;

			TimeSpan bounds = ValidateInnerBounds(innerBounds);

			// Values within the margin of either end are clamped. For example, DateTime.MaxValue
			// minus one hour becomes MaxValue in the target kind.
			if (time.Ticks > DateTime.MaxValue.Ticks - bounds.Ticks)
				return new DateTime(DateTime.MaxValue.Ticks, kind);

			if (time.Ticks < DateTime.MinValue.Ticks + bounds.Ticks)
				return new DateTime(DateTime.MinValue.Ticks, kind);

			long ticks = time.Ticks;
			if (kind == DateTimeKind.Utc)
				ticks -= TimeZone.CurrentTimeZone.GetUtcOffset(time).Ticks;
			else
				ticks += TimeZone.CurrentTimeZone.GetUtcOffset(time).Ticks;
			// This second clamp catches offsets larger than the margin.
			if (ticks > DateTime.MaxValue.Ticks)
				return new DateTime(DateTime.MaxValue.Ticks, kind);
			if (ticks < DateTime.MinValue.Ticks)
				return new DateTime(DateTime.MinValue.Ticks, kind);
			return new DateTime(ticks, kind);
		}

		/// <summary>Converts a local datetime to the universal datetime coordinated time (UTC). This method is bounded-safe so that conversions to UTC with a very high or low bounded DateTime result in an un-bounded DateTime.MaxValue or DateTime.Min. This method assumes that local input has a time zone.</summary>
		public static DateTime ToUniversalTimeBounded(this DateTime time, TimeSpan edgeBounds)
		{
			return ConvertDateTime(time, DateTimeKind.Utc, edgeBounds);
		}

		/// <summary>Converts a universal dateTime to a local datetime. This method is bounded-safe so that conversions a universal datetime at DateTime.MaxValue or DateTime.MinValue results in an un-bounded DateTime. This method assumes that local output has a time zone.</summary>
		public static DateTime ToLocalTimeBounded(this DateTime time, TimeSpan edgeBounds)
		{
			return ConvertDateTime(time, DateTimeKind.Local, edgeBounds);
		}

		/// <summary>Converts a local datetime to the universal datetime coordinated time (UTC). This method is bounded safe, so converting DateTime.MaxValue returns back DateTime.MaxValue. This method assumes that local input has a time zone.</summary>
		public static DateTime ToUniversalTimeBounded(this DateTime time)
		{
			return ConvertDateTime(time, DateTimeKind.Utc);
		}

		/// <summary>Converts a universal dateTime to a local datetime. This method is bounded safe, so converting DateTime.MaxValue returns back DateTime.MaxValue. This method assumes that local output has a time zone.</summary>
		public static DateTime ToLocalTimeBounded(this DateTime time)
		{
			return ConvertDateTime(time, DateTimeKind.Local);
		}
	}

	public static class PrefsPorter
	{
		/// <summary>
		/// Duplicates the value of the key in default PlayerPrefs into MKUserData.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="type"></param>
		public static void RecoverPreferenceKey(string key, Type type)
		{
			// Bools go through the Int path, matching SetBool's 1/0 storage.
			if ((type == typeof(bool)) || (type == typeof(int)))
			{
				RecoverPreferenceKey(key, ValueTypes.Int);
			}
			else if (type == typeof(float))
			{
				RecoverPreferenceKey(key, ValueTypes.Float);
			}
			else
			{
				RecoverPreferenceKey(key, ValueTypes.String);
			}
		}

		public static void RecoverPreferenceKey(string key, ValueTypes type)
		{
			// Keys absent from PlayerPrefs are skipped, so nothing is tracked or queued for them.
			if (!PlayerPrefs.HasKey(key))
			{
				return;
			}

			switch (type)
			{
				// This goes through SetX, so the key becomes tracked and queued for the server.
				case ValueTypes.Int: MKUserData.SetInt(key, PlayerPrefs.GetInt(key)); break;
				case ValueTypes.Float: MKUserData.SetFloat(key, PlayerPrefs.GetFloat(key)); break;
				case ValueTypes.String: MKUserData.SetString(key, PlayerPrefs.GetString(key)); break;
			}
		}
	}
}
