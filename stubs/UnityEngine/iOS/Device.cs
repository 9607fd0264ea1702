// Stand-in for UnityEngine.iOS.Device and DeviceGeneration (Unity engine), written from the game's calls (used only under UNITY_IOS).
namespace UnityEngine.iOS
{
    public enum DeviceGeneration
    {
        Unknown = 0
    }

    public static class Device
    {
        public static DeviceGeneration generation => DeviceGeneration.Unknown;
    }
}
