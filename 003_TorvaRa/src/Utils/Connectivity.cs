using TorvaRa.Networking;
using UnityEngine;

namespace Utils
{
    public static class Connectivity
    {
        /// <summary>
        /// True when the device has a network and the game server answers.
        /// </summary>
        public static bool HasInternetAccess()
        {
            return Application.internetReachability != NetworkReachability.NotReachable && MKConnect.Connected;
        }
    }
}
