using System;
using System.Text.RegularExpressions;

namespace TorvaRa.Networking
{
    /// <summary>
    /// App version helpers: versions are sent as "major.minor.patch" and packed into one number.
    /// </summary>
    public static class VersionUtils
    {
        /// <summary>
        /// Keeps the first three numbers of the version, missing ones as 0: "1.2b" gives "1.2.0".
        /// </summary>
        public static string GetSafeVersionString(string version)
        {
            int[] parts = new int[3];
            MatchCollection numbers = Regex.Matches(version ?? string.Empty, "[0-9]+");
            for (int i = 0; i < parts.Length && i < numbers.Count; i++)
            {
                int number;
                parts[i] = int.TryParse(numbers[i].Value, out number) ? Math.Min(number, 999) : 999;
            }

            return string.Join(".", parts);
        }

        /// <summary>
        /// "1.2.3" gives 1002003, so later versions give larger numbers.
        /// </summary>
        public static int GetVersionInteger(string version)
        {
            string[] parts = GetSafeVersionString(version).Split('.');
            return int.Parse(parts[0]) * 1000000 + int.Parse(parts[1]) * 1000 + int.Parse(parts[2]);
        }
    }
}
