// Stand-in for UnityEngine.QualitySettings (Unity engine), written from the game's calls.
namespace UnityEngine
{
    public static class QualitySettings
    {
        private static int qualityLevel;

        public static int masterTextureLimit { get; set; }

        public static int GetQualityLevel() => qualityLevel;

        public static void SetQualityLevel(int index)
        {
            qualityLevel = index;
        }

        /// <summary>
        /// applyExpensiveChanges is ignored and no settings change; Unity applies the chosen
        /// level's settings.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            qualityLevel = index;
        }
    }
}
