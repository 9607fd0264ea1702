/*
 * Asset listing the preference keys, each with its value type, that DataReset reads and carries
 * across a user data wipe.
 */
using System;
using System.Collections.Generic;
using TorvaRa.Networking.UserData;
using UnityEngine;

[CreateAssetMenu(menuName = "TorvaRa/DataReset/DataResetPrefKeyCollection")]
public class DataResetPrefKeyCollection : ScriptableObject {
	[Serializable]
	public struct PrefKey {
		public string key;
		public ValueTypes type;
	}

	[SerializeField] private List<PrefKey> keys;
	public List<PrefKey> Keys { get{ return keys; } }
}
