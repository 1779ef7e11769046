/*
 * Formats version numbers for display and checks licence-domain text against one pattern.
 */
using System.Text.RegularExpressions;

namespace MuLauncher.Core.Utilities
{
    /// <summary>
    /// Version text and licence-domain rule that the launcher and the admin share.
    /// </summary>
    public static class LauncherText
    {
        public static string FormatVersion(System.Version? version)
        {
            if (version is null)
                return "1.0";

            if (version.Revision > 0)
                return version.ToString(4);

            if (version.Build > 0)
                return version.ToString(3);

            return version.ToString(2);
        }

        public static bool IsValidDomain(string domain)
        {
            if (string.IsNullOrWhiteSpace(domain))
            {
                return false;
            }

            // Letters, digits, dots and hyphens, with an optional colon and port digits.
            return Regex.IsMatch(domain, @"^[a-zA-Z0-9.-]+(:[0-9]+)?$");
        }
    }
}
