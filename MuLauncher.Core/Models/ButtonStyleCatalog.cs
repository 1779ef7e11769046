using System;
using System.Linq;

namespace MuLauncher.Core.Models
{
    /// <summary>
    /// The button style keys shared by the admin and the client (the x:Key of each style
    /// resource). ClassicMinimal is the default and the only style whose colours, corners and
    /// weight the user edits; the themed pack styles keep their own look, and CrystalDeep is round.
    /// </summary>
    public static class ButtonStyleCatalog
    {
        private const string DefaultStyleKey = "ClassicMinimal";

        private static readonly string[] StyleKeys =
        {
            "ClassicMinimal", "CrystalDeep", "GoldenRoyal", "CyberNeon", "MetallicSteel", "EarthStone"
        };

        private static readonly string[] PackStyleKeys =
        {
            "CrystalDeep", "GoldenRoyal", "CyberNeon", "MetallicSteel", "EarthStone"
        };

        private static readonly string[] CircularStyleKeys = { "CrystalDeep" };

        /// <summary>
        /// Trims the key and returns the canonical spelling of a known key in any casing; an
        /// empty or unknown key gives ClassicMinimal.
        /// </summary>
        public static string NormalizeStyleKey(string? styleKey)
        {
            var key = styleKey?.Trim() ?? "";
            return StyleKeys.FirstOrDefault(k => string.Equals(k, key, StringComparison.OrdinalIgnoreCase)) ?? DefaultStyleKey;
        }

        public static bool IsCircularStyle(string? styleKey) => CircularStyleKeys.Contains(NormalizeStyleKey(styleKey));

        public static bool IsClassicStyle(string? styleKey) => NormalizeStyleKey(styleKey) == DefaultStyleKey;

        public static bool IsPackStyle(string? styleKey) => PackStyleKeys.Contains(NormalizeStyleKey(styleKey));

        public static bool IsColorEditableStyle(string? styleKey) => IsClassicStyle(styleKey);
    }
}
