/*
 * Runs the launcher's startup and background status work. After the licence check, Window_Loaded
 * loads the news XML into _newsConfig, builds the dropdown of news links from it, and fills the
 * mapped news panel with links scraped from the CMS page. The status check opens a TCP connection
 * to judge whether the game server is up. Helpers here read an online-user count from three kinds
 * of content: WebEngine cache text, JSON searched depth-first, or HTML table rows. News, dropdown
 * and web buttons all open links through the shared BtnNewsItem_Click, which reads the target URL
 * from the sender's Tag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Serialization;
using MuLauncher.Core.Models;
using MuLauncher.Core.Utilities;
using Newtonsoft.Json.Linq;

namespace MuLauncher.Client
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The file is looked up in AppPaths.AppDirectory, not in the current working directory.
        /// </summary>
        private const string NewsConfigFileName = "news_config.xml";

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            await ValidateLicenseOrExitAsync();

            // Application.Shutdown only queues the shutdown at Normal priority. Yielding at a lower
            // priority lets a shutdown requested by the licence check start before anything else
            // loads.
            await Dispatcher.Yield(DispatcherPriority.Background);
            // Returning here skips enabling Play and all news loading, so a failed licence check
            // leaves the window inert while it closes.
            if (Dispatcher.HasShutdownStarted)
            {
                return;
            }
            // Play stays disabled in the XAML until the licence check has passed.
            BtnPlay.IsEnabled = true;

            // LoadNewsConfig must run before FillNewsDropdown and LoadMappedNewsAsync, because
            // both read the _newsConfig it sets.
            LoadNewsConfig();
            InitializeRankings();
            ConfigureSocialButtons();
            SetupMarquee();
            FillNewsDropdown();
            // The network fetch is awaited last, so a slow CMS page does not delay the rankings,
            // social buttons or marquee.
            await LoadMappedNewsAsync();
        }

        /// <summary>
        /// A missing or unreadable file leaves _newsConfig null, so every news part stays hidden.
        /// </summary>
        private void LoadNewsConfig()
        {
            try
            {
                string path = Path.Combine(AppPaths.AppDirectory, NewsConfigFileName);
                if (!File.Exists(path))
                {
                    return;
                }

                using var stream = File.OpenRead(path);
                // A root element of another type gives null through "as", while malformed XML
                // throws and is caught below; both leave the news hidden.
                _newsConfig = new XmlSerializer(typeof(NewsConfig)).Deserialize(stream) as NewsConfig;
            }
            catch
            {
                _newsConfig = null;
            }
        }

        private void FillNewsDropdown()
        {
            CommonNewsListPanel.Children.Clear();
            // The admin caps the list at 5 items.
            var items = _newsConfig?.Items?.Take(5).ToList() ?? new List<NewsItem>();
            // Any of three conditions hides the dropdown: no config, ShowNewsButton off, or no
            // items (a null Items list becomes an empty list).
            if (_newsConfig == null || !_newsConfig.ShowNewsButton || items.Count == 0)
            {
                CommonNewsDropdownContainer.Visibility = Visibility.Collapsed;
                return;
            }

            // A blank or whitespace-only ButtonText falls back to "Noticias".
            BtnToggleNews.Content = string.IsNullOrWhiteSpace(_newsConfig.ButtonText) ? "Noticias" : _newsConfig.ButtonText;
            foreach (var item in items)
            {
                // Tag carries the item URL for BtnNewsItem_Click, and each row copies the toggle
                // button's foreground brush.
                var button = new Button
                {
                    Content = item.Title,
                    Tag = item.Url,
                    Foreground = BtnToggleNews.Foreground,
                    Background = Brushes.Transparent,
                    BorderThickness = new Thickness(0),
                    HorizontalContentAlignment = HorizontalAlignment.Left,
                    Cursor = Cursors.Hand
                };
                button.Click += BtnNewsItem_Click;
                CommonNewsListPanel.Children.Add(button);
            }

            CommonNewsDropdownContainer.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Fills the mapped news panel with the first NewsMaxItems links of the CMS page to news
        /// articles (WebEngine: …/news/&lt;id&gt;/…) that carry text; menu, "#" and javascript: links are left out.
        /// </summary>
        private async Task LoadMappedNewsAsync()
        {
            if (_newsConfig == null || !_newsConfig.ShowMappedNewsPanel)
            {
                return;
            }

            string baseUrl = NormalizeUrlInput(_newsConfig.NewsCmsBaseUrl);
            string? html = await FetchHtmlWithRetryAsync(baseUrl);
            // An empty or failed fetch returns before ItemsSource is set, so the panel keeps
            // whatever it showed before.
            if (string.IsNullOrWhiteSpace(html))
            {
                return;
            }

            var foreground = GetBrushFromHex(_newsConfig.NewsPanelItemColor, Brushes.White);
            var rows = new List<CmsNewsRow>();
            // Group 1 is a quoted href value and group 2 the inner HTML, matched lazily up to the
            // first closing tag. Singleline lets the inner part span lines. Unquoted hrefs do not
            // match.
            var anchors = Regex.Matches(html, "<a[^>]*href\\s*=\\s*['\"]([^'\"]+)['\"][^>]*>(.*?)</a>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            foreach (Match anchor in anchors)
            {
                // The limit is checked before each row is added, so a NewsMaxItems of zero or less
                // yields an empty list.
                if (rows.Count >= _newsConfig.NewsMaxItems)
                {
                    break;
                }

                string title = (WebUtility.HtmlDecode(StripTags(anchor.Groups[2].Value)) ?? "").Trim();
                string href = WebUtility.HtmlDecode(anchor.Groups[1].Value).Trim();
                string url = ResolveAbsoluteUrl(baseUrl, href);
                // The "#" and javascript: tests use the raw href, but the news-path test uses the
                // resolved URL. "/news/15/title" passes, while "/news/" alone fails because at
                // least one segment character must follow.
                if (string.IsNullOrWhiteSpace(title) || href.StartsWith('#') ||
                    href.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase) ||
                    !Regex.IsMatch(url, "/news/[^/?#]+", RegexOptions.IgnoreCase))
                {
                    continue;
                }

                rows.Add(new CmsNewsRow { Title = title, Url = url, Foreground = foreground });
            }

            // The list is replaced as a whole, so a page with no qualifying links empties the
            // panel.
            MappedNewsPanelList.ItemsSource = rows;
        }

        private async Task UpdateMainWindowProgressOnlyAsync(string? statusText, double? percent)
        {
            // Marshalled through the Dispatcher so background download code can call this. A null
            // statusText keeps the current label.
            await Dispatcher.InvokeAsync(() =>
            {
                if (statusText != null)
                {
                    LblStatus.Text = statusText;
                }

                // No percent means the length is unknown.
                if (percent.HasValue)
                {
                    PbTotal.IsIndeterminate = false;
                    PbTotal.Value = percent.Value;
                }
                else
                {
                    PbTotal.IsIndeterminate = true;
                }
            });
        }

        /// <summary>
        /// Runs every 5 s: a TCP connect to the game server decides online or offline, and its time
        /// is the ping shown. A check still running makes the next tick return at once.
        /// </summary>
        private async Task CheckServerStatusAsync()
        {
            if (_config == null || _isCheckingServerStatus)
            {
                return;
            }

            // The method writes to UI elements after its awaits, so it must start on the UI
            // thread, where continuations resume. That lets this flag work without a lock.
            _isCheckingServerStatus = true;
            try
            {
                bool online = false;
                long pingMs = 0;
                // With no usable target, no connection is tried and the server is reported
                // offline.
                if (TryGetServerStatusTarget(out string host, out int port))
                {
                    var stopwatch = Stopwatch.StartNew();
                    try
                    {
                        using var client = new TcpClient();
                        // After 3 s the token cancels ConnectAsync. The exception it throws is
                        // swallowed like a refused connection, and the server shows offline.
                        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(3));
                        await client.ConnectAsync(host, port, timeout.Token);
                        // Timing starts before ConnectAsync, so for a host name the ping includes
                        // name resolution as well as the TCP handshake.
                        pingMs = stopwatch.ElapsedMilliseconds;
                        online = true;
                    }
                    catch
                    {
                    }
                }

                TxtServerStatusLabel.Text = online ? "Servidor: En línea" : "Servidor: Fuera de línea";

                if (_config.EnablePingSimulator)
                {
                    TxtPingSimulator.Text = online ? $"Ping: {pingMs} ms" : "Ping: -- ms";
                }

                if (_config.EnableUserCounter)
                {
                    // The user count is fetched after the status label is updated, so a slow count
                    // does not hold back the online/offline text.
                    int? users = await TryGetUniqueOnlineUsersAsync();
                    TxtUserCounter.Text = users.HasValue ? $"Usuarios conectados: {users.Value}" : "Usuarios conectados: -";
                }
            }
            finally
            {
                // Reset in finally so an exception from the user count cannot block every later
                // tick.
                _isCheckingServerStatus = false;
            }
        }

        /// <summary>
        /// WebEngine's server_info cron writes a timestamp line, then "accounts|characters|guilds|online";
        /// the online count is the fourth field. Anything else gives null.
        /// </summary>
        private int? TryParseWebEngineServerInfoCache(string content)
        {
            // A '<' marks HTML, such as an error page served instead of the cache text.
            if (string.IsNullOrWhiteSpace(content) || content.Contains('<'))
            {
                return null;
            }

            // The first line holds the cron's timestamp; the counts are on the line with the '|' fields.
            string[] fields = (content.Split('\n').FirstOrDefault(line => line.Contains('|')) ?? "").Trim().Split('|');
            // For "ts\n120|340|5|42" the '|' line splits into four fields and fields[3] "42" gives
            // 42. Trim removes a trailing '\r'. Fewer than four fields gives null.
            return fields.Length >= 4 ? ParseFormattedNumber(fields[3]) : null;
        }

        /// <summary>
        /// Names match case-insensitively, and array order sets no precedence: the first match in
        /// document order wins.
        /// </summary>
        private static readonly string[] OnlineCountJsonKeys = { "online", "users_online", "online_count", "total_online", "players" };

        /// <summary>
        /// Depth-first search for the first online-count key with an integer value.
        /// </summary>
        private int? ExtractOnlineCountFromJson(JToken token)
        {
            if (token is JProperty property &&
                OnlineCountJsonKeys.Contains(property.Name, StringComparer.OrdinalIgnoreCase) &&
                (property.Value.Type == JTokenType.Integer || property.Value.Type == JTokenType.String))
            {
                // A matching key whose text is not numeric falls through, and the search continues
                // into its value.
                int? value = ParseFormattedNumber(property.Value.ToString());
                if (value.HasValue)
                {
                    return value;
                }
            }

            // The search is pre-order in document order: for {"stats":{"online":7},"online":3} it
            // returns 7 before reaching the top-level 3.
            foreach (var child in token.Children())
            {
                int? value = ExtractOnlineCountFromJson(child);
                if (value.HasValue)
                {
                    return value;
                }
            }

            return null;
        }

        /// <summary>
        /// "1.234", "1,234" and "1 234" all give 1234.
        /// </summary>
        private int? ParseFormattedNumber(string text)
        {
            // Every dot, comma and whitespace character is removed, so "12.5" also becomes 125. An
            // empty result or a value beyond int range gives null.
            string digits = Regex.Replace(text ?? "", "[\\.,\\s]", "");
            return int.TryParse(digits, out int value) ? value : null;
        }

        /// <summary>
        /// CMS sidebars list the server info as table rows: a label cell naming the online users
        /// followed by a cell with the number.
        /// </summary>
        private int? TryParseOnlineCountFromSidebarTables(string html)
        {
            var rows = Regex.Matches(html, "<tr[^>]*>(.*?)</tr>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            foreach (Match row in rows)
            {
                var cells = ExtractTdValues(row.Groups[1].Value);
                // The bound requires a following cell, so a matching label in the last cell is
                // ignored. For "Usuarios Conectados:" followed by "1.024" the result is 1024. A
                // non-numeric value cell lets the scan continue.
                for (int i = 0; i + 1 < cells.Count; i++)
                {
                    string label = WebUtility.HtmlDecode(StripTags(cells[i])) ?? "";
                    if (!Regex.IsMatch(label, "online|conectados", RegexOptions.IgnoreCase))
                    {
                        continue;
                    }

                    int? value = ParseFormattedNumber(WebUtility.HtmlDecode(StripTags(cells[i + 1])) ?? "");
                    if (value.HasValue)
                    {
                        return value;
                    }
                }
            }

            return null;
        }

        private void DragZone_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void BtnMinimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BtnNews_Click(object sender, RoutedEventArgs e)
        {
            // Tag is refreshed from _config on every click because BtnNewsItem_Click takes its
            // target from the sender's Tag.
            BtnNews.Tag = _config?.NewsUrl;
            BtnNewsItem_Click(BtnNews, e);
        }

        private void BtnWeb_Click(object sender, RoutedEventArgs e)
        {
            // The web button opens RegisterUrl.
            BtnWeb.Tag = _config?.RegisterUrl;
            BtnNewsItem_Click(BtnWeb, e);
        }
    }
}
