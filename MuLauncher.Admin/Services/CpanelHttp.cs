using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace MuLauncher.Admin.Services
{
    /// <summary>
    /// Piezas comunes de las llamadas a la API de cPanel (puerto 2083, autenticación Basic con la cuenta FTP).
    /// </summary>
    public static class CpanelHttp
    {
        public const int CpanelPort = 2083;

        private static readonly string[] WafMarkers =
        {
            "mod_security",
            "ModSecurity",
            "Cloudflare",
            "captcha",
            "Access Denied",
            "Not Acceptable"
        };

        /// <summary>
        /// True when a rejected answer looks like a firewall page (ModSecurity, Cloudflare, captcha)
        /// rather than cPanel refusing the password.
        /// </summary>
        public static bool LooksLikeWafBlock(string detail)
        {
            if (string.IsNullOrWhiteSpace(detail)) return false;
            return WafMarkers.Any(m => detail.Contains(m, StringComparison.OrdinalIgnoreCase));
        }

        internal static HttpClient CreateClient(string user, string password, TimeSpan timeout)
        {
            var client = new HttpClient { Timeout = timeout };
            string raw = (user ?? "").Trim() + ":" + (password ?? "").Trim();
            client.DefaultRequestHeaders.Authorization =
                new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(raw)));
            client.DefaultRequestHeaders.UserAgent.ParseAdd("MuLauncher-Admin/3.7.3");
            return client;
        }

        /// <summary>
        /// Reduces each entry (FTP host, download URL or bare domain) to its host name, dropping
        /// scheme, port and path; blanks and repeats are skipped, order is kept.
        /// </summary>
        internal static List<string> NormalizeHosts(IEnumerable<string> hosts)
        {
            var result = new List<string>();
            foreach (string raw in hosts ?? Enumerable.Empty<string>())
            {
                string h = (raw ?? "").Trim();
                if (h.Length == 0) continue;

                if (h.Contains("://") && Uri.TryCreate(h, UriKind.Absolute, out var uri))
                {
                    h = uri.Host;
                }
                else
                {
                    int slash = h.IndexOf('/');
                    if (slash >= 0) h = h.Substring(0, slash);
                    int colon = h.IndexOf(':');
                    if (colon >= 0) h = h.Substring(0, colon);
                }

                h = h.Trim().TrimEnd('.').ToLowerInvariant();
                if (h.Length > 0 && !result.Contains(h))
                    result.Add(h);
            }
            return result;
        }

        internal static string Shorten(string body)
        {
            string text = (body ?? "").Trim();
            return text.Length <= 300 ? text : text.Substring(0, 300);
        }
    }
}
