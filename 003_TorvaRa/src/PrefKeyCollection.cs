/*
 * Inspector-editable asset listing preference keys and their value types, read through Keys.
 */
using System.Collections.Generic;
using UnityEngine;

using TorvaRa.Networking.UserData;

[CreateAssetMenu(menuName = "TorvaRa/MKNet/PrefKeyCollection")]
public class PrefKeyCollection : ScriptableObject
{
    [SerializeField] private List<PrefKey> keys;

    public List<PrefKey> Keys => keys;

    [System.Serializable]
    public struct PrefKey
    {
        public string key;
        public ValueTypes type;
    }
}
