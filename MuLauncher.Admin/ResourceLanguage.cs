using System;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
namespace MuLauncher.Admin
{   internal static class ResourceLanguage
    {
        // Swaps the active Strings.<lang>.xaml merged dictionary for the chosen
        // UI language; an empty language falls back to ES.
        public static void Apply(string lang)
        {
            // Codes are lower-cased, so "EN" and " en " both load Strings.en.xaml.
            string code = string.IsNullOrWhiteSpace(lang) ? "es" : lang.Trim().ToLowerInvariant();
            var dicts = Application.Current.Resources.MergedDictionaries;
            // ToList copies the matches first, because removing from MergedDictionaries while
            // enumerating it would throw.
            foreach (ResourceDictionary d in dicts.Where(
                d => (d.Source?.OriginalString ?? string.Empty).Contains(
                    "Strings.", StringComparison.OrdinalIgnoreCase)).ToList())
                dicts.Remove(d);
            // Added last so its keys take priority over earlier merged dictionaries.
            dicts.Add(new ResourceDictionary
            { Source = new Uri("Resources/Strings." + code + ".xaml", UriKind.Relative) });
        }
    }}
