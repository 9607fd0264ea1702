// Stand-in for I2.Loc.LocalizationManager (I2 Localization), written from the game's calls.
namespace I2.Loc
{
    public static class LocalizationManager
    {
        private static string currentLanguageCode = "en";

        public static string CurrentLanguageCode
        {
            get { return currentLanguageCode; }
            set { currentLanguageCode = value; }
        }

        // No language sources are loaded, so no term has a translation.
        public static string GetTranslation(string Term)
        {
            return null;
        }
    }
}
