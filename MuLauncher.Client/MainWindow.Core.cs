/*
 * Builds and refreshes the launcher's ranking panels (resets, guilds, masters) and the layout of a
 * mapped news panel from the `_newsConfig` settings. `InitializeRankings` applies placement,
 * colours, visibility and collapse state in that order, then starts a 30-second timer that calls
 * `RefreshRankingsAsync`. Each refresh fetches HTML with retries from one or more candidate URLs,
 * parses table rows into item lists, and binds them to the panel lists. When a fetch or parse
 * yields nothing, the panel shows the last good list kept in the per-ranking cache, or an error
 * list if there is none. The CMS provider setting switches both the URL candidates and the parser
 * used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Web.WebView2.Core;

namespace MuLauncher.Client
{
    using MuLauncher;

    public partial class MainWindow : Window
    {
        /// <summary>
        /// Turns an href into an absolute URL string, returning "" for blank input, an unusable
        /// base or a failed combine. An already-absolute href is returned as-is; otherwise it is
        /// resolved against the base, so a base path "/r/page.php" with href "img/x.png" gives
        /// "/r/img/x.png" on the base's host.
        /// </summary>
        private string ResolveAbsoluteUrl(string baseUrl, string href)
        {
            if (string.IsNullOrWhiteSpace(href))
            {
                return "";
            }
            if (Uri.TryCreate(href, UriKind.Absolute, out var absoluteUri))
            {
                return absoluteUri.ToString();
            }
            if (!Uri.TryCreate(baseUrl, UriKind.Absolute, out var baseUri))
            {
                return "";
            }
            if (Uri.TryCreate(baseUri, href, out var resolvedUri))
            {
                return resolvedUri.ToString();
            }
            return "";
        }

        /// <summary>
        /// Does nothing until `_newsConfig` is loaded. The collapse step runs after layout because
        /// `ApplyRankingPlacement` sets `Height` and the collapse step must override it.
        /// </summary>
        private void InitializeRankings()
        {
            if (_newsConfig == null)
            {
                return;
            }

            ApplyRankingLayout();
            ApplyRankingAppearance();
            UpdateRankingVisibility();
            UpdateRankingCollapsedState();

            // The timer exists only when at least one ranking is shown; the mapped news panel
            // alone does not start it.
            if (_newsConfig.ShowResetRanking || _newsConfig.ShowGuildRanking || _newsConfig.ShowMasterRanking)
            {
                // The null check keeps the Tick handler from being attached more than once if
                // initialization runs again; calling Start again on a running timer is harmless.
                if (_rankingTimer == null)
                {
                    _rankingTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(30) };
                    _rankingTimer.Tick += async (_, _) => await RefreshRankingsAsync();
                }
                _rankingTimer.Start();
                // Fire-and-forget first refresh so data appears immediately instead of after the
                // first 30-second tick.
                _ = RefreshRankingsAsync();
            }
        }

        private void UpdateRankingVisibility()
        {
            if (_newsConfig == null)
            {
                return;
            }

            ResetRankingPanel.Visibility = _newsConfig.ShowResetRanking ? Visibility.Visible : Visibility.Collapsed;
            GuildRankingPanel.Visibility = _newsConfig.ShowGuildRanking ? Visibility.Visible : Visibility.Collapsed;
            MasterRankingPanel.Visibility = _newsConfig.ShowMasterRanking ? Visibility.Visible : Visibility.Collapsed;
            MappedNewsPanelContainer.Visibility = _newsConfig.ShowMappedNewsPanel ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Custom-interface mode is read from `_config`, not `_newsConfig`, and is false when
        /// `_config` is null.
        /// </summary>
        private void ApplyRankingLayout()
        {
            if (_newsConfig == null)
            {
                return;
            }

            var useCustom = _config?.UseCustomInterface == true;

            ApplyRankingPlacement(ResetRankingPanel, _newsConfig.ResetRankingX, _newsConfig.ResetRankingY, _newsConfig.ResetRankingWidth, _newsConfig.ResetRankingHeight, useCustom);
            ApplyRankingPlacement(GuildRankingPanel, _newsConfig.GuildRankingX, _newsConfig.GuildRankingY, _newsConfig.GuildRankingWidth, _newsConfig.GuildRankingHeight, useCustom);
            ApplyRankingPlacement(MasterRankingPanel, _newsConfig.MasterRankingX, _newsConfig.MasterRankingY, _newsConfig.MasterRankingWidth, _newsConfig.MasterRankingHeight, useCustom);
            ApplyRankingPlacement(MappedNewsPanelContainer, _newsConfig.NewsPanelX, _newsConfig.NewsPanelY, _newsConfig.NewsPanelWidth, _newsConfig.NewsPanelHeight, useCustom);
        }

        /// <summary>
        /// In custom mode the panel is handed to `MoveToCanvas` with absolute coordinates.
        /// Otherwise it is positioned by a top-left margin inside its normal parent.
        /// </summary>
        private void ApplyRankingPlacement(FrameworkElement panel, int x, int y, int width, int height, bool useCustom)
        {
            if (panel == null)
            {
                return;
            }

            if (useCustom)
            {
                MoveToCanvas(panel, x, y, width, height);
                return;
            }

            // A panel still sitting on a Canvas from an earlier custom layout is taken off it
            // before margin-based placement.
            if (panel.Parent is Canvas parent)
            {
                parent.Children.Remove(panel);
            }

            panel.HorizontalAlignment = HorizontalAlignment.Left;
            panel.VerticalAlignment = VerticalAlignment.Top;
            panel.Margin = new Thickness(x, y, 0, 0);
            // A width of zero or less leaves the panel's current width unchanged, while a height
            // of zero or less sets NaN, which WPF treats as auto-size.
            if (width > 0)
            {
                panel.Width = width;
            }
            panel.Height = height > 0 ? height : double.NaN;
        }

        /// <summary>
        /// Each panel's column headers share its PreTitle colour, separate from the title colour.
        /// White is passed as the second argument to every brush lookup.
        /// </summary>
        private void ApplyRankingAppearance()
        {
            if (_newsConfig == null)
            {
                return;
            }

            ResetRankingTitle.Foreground = GetBrushFromHex(_newsConfig.ResetRankingTitleColor, Brushes.White);
            ResetRankingColCharacter.Foreground = GetBrushFromHex(_newsConfig.ResetRankingPreTitleColor, Brushes.White);
            ResetRankingColResets.Foreground = GetBrushFromHex(_newsConfig.ResetRankingPreTitleColor, Brushes.White);
            ResetRankingColLevel.Foreground = GetBrushFromHex(_newsConfig.ResetRankingPreTitleColor, Brushes.White);
            ResetRankingPanel.Background = CreateRankingBackground(_newsConfig.ResetRankingBgColor, _newsConfig.ResetRankingBgOpacity);

            GuildRankingTitle.Foreground = GetBrushFromHex(_newsConfig.GuildRankingTitleColor, Brushes.White);
            GuildRankingColGuild.Foreground = GetBrushFromHex(_newsConfig.GuildRankingPreTitleColor, Brushes.White);
            GuildRankingColScore.Foreground = GetBrushFromHex(_newsConfig.GuildRankingPreTitleColor, Brushes.White);
            GuildRankingColLogo.Foreground = GetBrushFromHex(_newsConfig.GuildRankingPreTitleColor, Brushes.White);
            GuildRankingPanel.Background = CreateRankingBackground(_newsConfig.GuildRankingBgColor, _newsConfig.GuildRankingBgOpacity);

            MasterRankingTitle.Foreground = GetBrushFromHex(_newsConfig.MasterRankingTitleColor, Brushes.White);
            MasterRankingColCharacter.Foreground = GetBrushFromHex(_newsConfig.MasterRankingPreTitleColor, Brushes.White);
            MasterRankingColMaster.Foreground = GetBrushFromHex(_newsConfig.MasterRankingPreTitleColor, Brushes.White);
            MasterRankingColResets.Foreground = GetBrushFromHex(_newsConfig.MasterRankingPreTitleColor, Brushes.White);
            MasterRankingPanel.Background = CreateRankingBackground(_newsConfig.MasterRankingBgColor, _newsConfig.MasterRankingBgOpacity);

            MappedNewsPanelTitle.Foreground = GetBrushFromHex(_newsConfig.NewsPanelTitleColor, Brushes.White);
            MappedNewsPanelColTitle.Foreground = GetBrushFromHex(_newsConfig.NewsPanelPreTitleColor, Brushes.White);
            MappedNewsPanelContainer.Background = CreateRankingBackground(_newsConfig.NewsPanelBgColor, _newsConfig.NewsPanelBgOpacity);
        }

        /// <summary>
        /// For each of the four panels: the arrow glyph and body visibility follow the collapsed
        /// flag. A collapsed panel is shrunk to its header's height. An expanded panel uses its
        /// configured height only when that height is more than 4 above the header height;
        /// otherwise it auto-sizes. For example, if `GetCollapsedHeight` returned 30, a configured
        /// height of 32 fails 32 &gt; 34, so the height becomes NaN.
        /// </summary>
        private void UpdateRankingCollapsedState()
        {
            if (_newsConfig == null)
            {
                return;
            }

            ResetRankingArrow.Text = _newsConfig.ResetRankingCollapsed ? "▶" : "▼";
            ResetRankingBody.Visibility = _newsConfig.ResetRankingCollapsed ? Visibility.Collapsed : Visibility.Visible;
            if (_newsConfig.ResetRankingCollapsed)
            {
                ResetRankingPanel.Height = GetCollapsedHeight(ResetRankingHeader);
            }
            else if (_newsConfig.ResetRankingHeight > GetCollapsedHeight(ResetRankingHeader) + 4)
            {
                ResetRankingPanel.Height = _newsConfig.ResetRankingHeight;
            }
            else
            {
                ResetRankingPanel.Height = double.NaN;
            }

            GuildRankingArrow.Text = _newsConfig.GuildRankingCollapsed ? "▶" : "▼";
            GuildRankingBody.Visibility = _newsConfig.GuildRankingCollapsed ? Visibility.Collapsed : Visibility.Visible;
            if (_newsConfig.GuildRankingCollapsed)
            {
                GuildRankingPanel.Height = GetCollapsedHeight(GuildRankingHeader);
            }
            else if (_newsConfig.GuildRankingHeight > GetCollapsedHeight(GuildRankingHeader) + 4)
            {
                GuildRankingPanel.Height = _newsConfig.GuildRankingHeight;
            }
            else
            {
                GuildRankingPanel.Height = double.NaN;
            }

            MasterRankingArrow.Text = _newsConfig.MasterRankingCollapsed ? "▶" : "▼";
            MasterRankingBody.Visibility = _newsConfig.MasterRankingCollapsed ? Visibility.Collapsed : Visibility.Visible;
            if (_newsConfig.MasterRankingCollapsed)
            {
                MasterRankingPanel.Height = GetCollapsedHeight(MasterRankingHeader);
            }
            else if (_newsConfig.MasterRankingHeight > GetCollapsedHeight(MasterRankingHeader) + 4)
            {
                MasterRankingPanel.Height = _newsConfig.MasterRankingHeight;
            }
            else
            {
                MasterRankingPanel.Height = double.NaN;
            }

            MappedNewsPanelArrow.Text = _newsConfig.NewsPanelCollapsed ? "▶" : "▼";
            MappedNewsPanelBody.Visibility = _newsConfig.NewsPanelCollapsed ? Visibility.Collapsed : Visibility.Visible;
            if (_newsConfig.NewsPanelCollapsed)
            {
                MappedNewsPanelContainer.Height = GetCollapsedHeight(MappedNewsPanelHeader);
            }
            else if (_newsConfig.NewsPanelHeight > GetCollapsedHeight(MappedNewsPanelHeader) + 4)
            {
                MappedNewsPanelContainer.Height = _newsConfig.NewsPanelHeight;
            }
            else
            {
                MappedNewsPanelContainer.Height = double.NaN;
            }
        }

        /// <summary>
        /// `_isRankingRefreshing` blocks overlapping runs: a timer tick that fires while a previous
        /// refresh is still awaiting the network returns at once.
        /// </summary>
        private async Task RefreshRankingsAsync()
        {
            if (_newsConfig == null || _isRankingRefreshing)
            {
                return;
            }

            _isRankingRefreshing = true;
            try
            {
                // Rankings are fetched one after another, not in parallel. Each update runs only
                // when its panel is shown.
                if (_newsConfig.ShowResetRanking)
                {
                    await UpdateResetRankingAsync();
                }
                if (_newsConfig.ShowGuildRanking)
                {
                    await UpdateGuildRankingAsync();
                }
                if (_newsConfig.ShowMasterRanking)
                {
                    await UpdateMasterRankingAsync();
                }
            }
            finally
            {
                _isRankingRefreshing = false;
            }
        }

        /// <summary>
        /// Shows a loading list first, then tries each candidate URL in order and keeps the first
        /// non-blank page. In CMS mode, that page must also contain the ranking table. Only a
        /// non-empty parse replaces the cache and the list; every failure path goes to the
        /// fallback.
        /// </summary>
        private async Task UpdateResetRankingAsync()
        {
            if (_newsConfig == null)
            {
                return;
            }

            ResetRankingList.ItemsSource = BuildResetLoadingList();

            // In non-CMS mode this list always has one entry, possibly blank; a blank URL makes
            // `FetchHtmlWithRetryAsync` return null and leads to the fallback.
            var urls = GetResetRankingUrls();
            if (urls.Count == 0)
            {
                ApplyResetRankingFallback();
                return;
            }

            string? html = null;
            foreach (var url in urls)
            {
                var candidateHtml = await FetchHtmlWithRetryAsync(url);
                if (string.IsNullOrWhiteSpace(candidateHtml))
                {
                    continue;
                }
                if (UseAzorCmsRanking() && !ContainsAzorRankingTable(candidateHtml))
                {
                    continue;
                }
                html = candidateHtml;
                break;
            }
            if (string.IsNullOrWhiteSpace(html))
            {
                ApplyResetRankingFallback();
                return;
            }

            // The parser must match the URL scheme chosen in `GetResetRankingUrls`, so both branch
            // on `UseAzorCmsRanking`.
            var items = UseAzorCmsRanking()
                ? ParseSydanorResetRankingHtml(html, _newsConfig.ResetRankingCount)
                : ParseResetRankingHtml(html, _newsConfig.ResetRankingCount);
            if (items.Count == 0)
            {
                ApplyResetRankingFallback();
                return;
            }

            // The cache entry is replaced only by a non-empty result, so fallbacks never show an
            // empty cached list.
            _resetRankingCache = new RankingCacheEntry<ResetRankingItem>
            {
                Items = items,
                Timestamp = DateTime.UtcNow
            };
            ResetRankingList.ItemsSource = items;
        }

        /// <summary>
        /// Same flow as the reset update, but it also remembers which candidate URL produced the
        /// HTML.
        /// </summary>
        private async Task UpdateGuildRankingAsync()
        {
            if (_newsConfig == null)
            {
                return;
            }

            GuildRankingList.ItemsSource = BuildGuildLoadingList();

            var urls = GetGuildRankingUrls();
            if (urls.Count == 0)
            {
                ApplyGuildRankingFallback();
                return;
            }

            // `requestUrl` ends up as the URL whose page was accepted; the parsers use it to
            // resolve relative guild logo addresses.
            var requestUrl = urls[0];
            string? html = null;
            foreach (var currentUrl in urls)
            {
                var candidateHtml = await FetchHtmlWithRetryAsync(currentUrl);
                if (string.IsNullOrWhiteSpace(candidateHtml))
                {
                    continue;
                }
                if (UseAzorCmsRanking() && !ContainsAzorRankingTable(candidateHtml))
                {
                    continue;
                }
                requestUrl = currentUrl;
                html = candidateHtml;
                break;
            }
            if (string.IsNullOrWhiteSpace(html))
            {
                ApplyGuildRankingFallback();
                return;
            }

            var items = UseAzorCmsRanking()
                ? ParseSydanorGuildRankingHtml(html, _newsConfig.GuildRankingCount, requestUrl)
                : ParseGuildRankingHtml(html, _newsConfig.GuildRankingCount, requestUrl);
            if (items.Count == 0)
            {
                ApplyGuildRankingFallback();
                return;
            }

            _guildRankingCache = new RankingCacheEntry<GuildRankingItem>
            {
                Items = items,
                Timestamp = DateTime.UtcNow
            };
            GuildRankingList.ItemsSource = items;
        }

        /// <summary>
        /// Same flow as the reset update, using the master URLs, parsers and cache.
        /// </summary>
        private async Task UpdateMasterRankingAsync()
        {
            if (_newsConfig == null)
            {
                return;
            }

            MasterRankingList.ItemsSource = BuildMasterLoadingList();

            var urls = GetMasterRankingUrls();
            if (urls.Count == 0)
            {
                ApplyMasterRankingFallback();
                return;
            }

            string? html = null;
            foreach (var url in urls)
            {
                var candidateHtml = await FetchHtmlWithRetryAsync(url);
                if (string.IsNullOrWhiteSpace(candidateHtml))
                {
                    continue;
                }
                if (UseAzorCmsRanking() && !ContainsAzorRankingTable(candidateHtml))
                {
                    continue;
                }
                html = candidateHtml;
                break;
            }
            if (string.IsNullOrWhiteSpace(html))
            {
                ApplyMasterRankingFallback();
                return;
            }

            var items = UseAzorCmsRanking()
                ? ParseSydanorMasterRankingHtml(html, _newsConfig.MasterRankingCount)
                : ParseMasterRankingHtml(html, _newsConfig.MasterRankingCount);
            if (items.Count == 0)
            {
                ApplyMasterRankingFallback();
                return;
            }

            _masterRankingCache = new RankingCacheEntry<MasterRankingItem>
            {
                Items = items,
                Timestamp = DateTime.UtcNow
            };
            MasterRankingList.ItemsSource = items;
        }

        /// <summary>
        /// Prefers the last successfully parsed list over an error list, so a temporary outage
        /// keeps showing stale data.
        /// </summary>
        private void ApplyResetRankingFallback()
        {
            if (_resetRankingCache != null && _resetRankingCache.Items.Count > 0)
            {
                ResetRankingList.ItemsSource = _resetRankingCache.Items;
                return;
            }

            ResetRankingList.ItemsSource = BuildResetErrorList();
        }

        private void ApplyGuildRankingFallback()
        {
            if (_guildRankingCache != null && _guildRankingCache.Items.Count > 0)
            {
                GuildRankingList.ItemsSource = _guildRankingCache.Items;
                return;
            }

            GuildRankingList.ItemsSource = BuildGuildErrorList();
        }

        private void ApplyMasterRankingFallback()
        {
            if (_masterRankingCache != null && _masterRankingCache.Items.Count > 0)
            {
                MasterRankingList.ItemsSource = _masterRankingCache.Items;
                return;
            }

            MasterRankingList.ItemsSource = BuildMasterErrorList();
        }

        /// <summary>
        /// Makes up to three GET attempts. A non-success status, an empty body or any exception
        /// from the request counts as a failure. Waits are 1 s after the first failure and 2 s
        /// after the second, with no wait after the third; null is returned when all three fail.
        /// </summary>
        private async Task<string?> FetchHtmlWithRetryAsync(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return null;
            }

            for (var attempt = 1; attempt <= 3; attempt++)
            {
                try
                {
                    using var response = await _http.GetAsync(url);
                    if (!response.IsSuccessStatusCode)
                    {
                        // Thrown only to reach the shared catch below, so HTTP errors and network
                        // exceptions follow the same retry path.
                        throw new Exception("HTTP error");
                    }
                    var content = await response.Content.ReadAsStringAsync();
                    if (string.IsNullOrWhiteSpace(content))
                    {
                        throw new Exception("Empty response");
                    }
                    return content;
                }
                catch
                {
                    if (attempt < 3)
                    {
                        await Task.Delay(TimeSpan.FromSeconds(attempt));
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Compared case-insensitively; a null config or null provider gives false, which selects
        /// the plain-table mode.
        /// </summary>
        private bool UseAzorCmsRanking()
        {
            return string.Equals(_newsConfig?.RankingCmsProvider, "AzorCMS", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Picks the first non-blank value in this order: the CMS base URL, then the reset, guild
        /// and master ranking URLs. The result is normalized, or "" when all are blank or the
        /// config is missing.
        /// </summary>
        private string ResolveRankingBaseUrl()
        {
            if (_newsConfig == null)
            {
                return "";
            }

            if (!string.IsNullOrWhiteSpace(_newsConfig.RankingCmsBaseUrl))
            {
                return NormalizeUrlInput(_newsConfig.RankingCmsBaseUrl);
            }

            if (!string.IsNullOrWhiteSpace(_newsConfig.ResetRankingUrl))
            {
                return NormalizeUrlInput(_newsConfig.ResetRankingUrl);
            }

            if (!string.IsNullOrWhiteSpace(_newsConfig.GuildRankingUrl))
            {
                return NormalizeUrlInput(_newsConfig.GuildRankingUrl);
            }

            if (!string.IsNullOrWhiteSpace(_newsConfig.MasterRankingUrl))
            {
                return NormalizeUrlInput(_newsConfig.MasterRankingUrl);
            }

            return "";
        }

        private string NormalizeUrlInput(string input)
        {
            var value = (input ?? "").Trim();
            if (string.IsNullOrWhiteSpace(value))
            {
                return "";
            }

            if (value.StartsWith("https:/", StringComparison.OrdinalIgnoreCase) &&
                !value.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                value = "https://" + value.Substring("https:/".Length);
            }

            if (value.StartsWith("http:/", StringComparison.OrdinalIgnoreCase) &&
                !value.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
            {
                value = "http://" + value.Substring("http:/".Length);
            }

            return value;
        }

        private string BuildAzorRankingUrlFromSource(string source, string type)
        {
            source = NormalizeUrlInput(source);
            if (string.IsNullOrWhiteSpace(source))
            {
                return "";
            }

            if (!Uri.TryCreate(source, UriKind.Absolute, out var uri))
            {
                if (!Uri.TryCreate("https://" + source, UriKind.Absolute, out uri))
                {
                    return "";
                }
            }

            var path = uri.AbsolutePath ?? "/";
            if (!path.EndsWith(".php", StringComparison.OrdinalIgnoreCase))
            {
                path = "/ranking.php";
            }

            var builder = new UriBuilder(uri.Scheme, uri.Host, uri.Port, path)
            {
                Query = $"type={Uri.EscapeDataString(type)}"
            };

            return builder.Uri.ToString();
        }

        /// <summary>
        /// Collects candidates in priority order: the ranking's own URL, then the shared base URL,
        /// then the base host with the fixed path "/ranking/ranking.php". Blank results are
        /// dropped, and duplicates are removed case-insensitively; duplicates are common because
        /// the base URL often falls back to the same ranking URL.
        /// </summary>
        private List<string> BuildAzorRankingCandidates(string type, string explicitUrl)
        {
            var candidates = new List<string>();
            var normalizedExplicit = NormalizeUrlInput(explicitUrl);

            if (!string.IsNullOrWhiteSpace(normalizedExplicit))
            {
                candidates.Add(BuildAzorRankingUrlFromSource(normalizedExplicit, type));
            }

            var baseUrl = ResolveRankingBaseUrl();
            if (!string.IsNullOrWhiteSpace(baseUrl))
            {
                var fromBase = BuildAzorRankingUrlFromSource(baseUrl, type);
                if (!string.IsNullOrWhiteSpace(fromBase))
                {
                    candidates.Add(fromBase);
                }

                if (Uri.TryCreate(NormalizeUrlInput(baseUrl), UriKind.Absolute, out var baseUri))
                {
                    var fallback = new UriBuilder(baseUri.Scheme, baseUri.Host, baseUri.Port, "/ranking/ranking.php")
                    {
                        Query = $"type={Uri.EscapeDataString(type)}"
                    };
                    candidates.Add(fallback.Uri.ToString());
                }
            }

            return candidates
                .Where(c => !string.IsNullOrWhiteSpace(c))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Returns no URLs only when the config is missing. The reset, guild and master getters
        /// differ only in the type string and the configured URL they pass on.
        /// </summary>
        private List<string> GetResetRankingUrls()
        {
            if (_newsConfig == null)
            {
                return new List<string>();
            }

            if (!UseAzorCmsRanking())
            {
                return new List<string> { _newsConfig.ResetRankingUrl };
            }

            return BuildAzorRankingCandidates("resets", _newsConfig.ResetRankingUrl);
        }

        private List<string> GetGuildRankingUrls()
        {
            if (_newsConfig == null)
            {
                return new List<string>();
            }

            if (!UseAzorCmsRanking())
            {
                return new List<string> { _newsConfig.GuildRankingUrl };
            }

            return BuildAzorRankingCandidates("guilds", _newsConfig.GuildRankingUrl);
        }

        private List<string> GetMasterRankingUrls()
        {
            if (_newsConfig == null)
            {
                return new List<string>();
            }

            if (!UseAzorCmsRanking())
            {
                return new List<string> { _newsConfig.MasterRankingUrl };
            }

            return BuildAzorRankingCandidates("masters", _newsConfig.MasterRankingUrl);
        }

        /// <summary>
        /// Matches only a `&lt;table&gt;` start tag whose id attribute is written with double
        /// quotes as RankingGeneral. Other quoting or an id outside the tag's attributes does not
        /// match.
        /// </summary>
        private bool ContainsAzorRankingTable(string html)
        {
            if (string.IsNullOrWhiteSpace(html))
            {
                return false;
            }

            return Regex.IsMatch(
                html,
                "<table[^>]*id\\s*=\\s*\"RankingGeneral\"[^>]*>",
                RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Skips the first row as a header. For each later row it decodes and trims the cell texts,
        /// drops blanks, and splits them into numeric and non-numeric values using `IsNumeric`. The
        /// size limit is checked after each add, so a row is added before the limit is first
        /// tested.
        /// </summary>
        private List<ResetRankingItem> ParseResetRankingHtml(string html, int maxCount)
        {
            var rows = ExtractTableRows(html);
            var items = new List<ResetRankingItem>();
            var foreground = GetBrushFromHex(_newsConfig?.ResetRankingTextColor ?? "#FFFFFF", Brushes.White);

            for (var i = 1; i < rows.Count; i++)
            {
                var cells = ExtractTdValues(rows[i]);
                if (cells.Count == 0)
                {
                    continue;
                }

                var rawValues = cells.Select(StripTags)
                    .Select(t => WebUtility.HtmlDecode(t) ?? "")
                    .Select(t => t.Trim())
                    .Where(t => !string.IsNullOrWhiteSpace(t))
                    .ToList();

                var numeric = rawValues.Where(IsNumeric).ToList();
                var nonNumeric = rawValues.Where(t => !IsNumeric(t)).ToList();

                // The name comes from the first cell holding an anchor tag, else the first cell.
                // If nothing can be extracted, the first non-numeric text is used, and "-" when
                // there is none.
                var nameCell = cells.FirstOrDefault(c => Regex.IsMatch(c, "<a\\b", RegexOptions.IgnoreCase)) ?? cells.FirstOrDefault() ?? "";
                var character = ExtractCharacterNameFromCell(nameCell);
                if (string.IsNullOrWhiteSpace(character))
                {
                    character = nonNumeric.FirstOrDefault() ?? "-";
                }

                // Columns are read from the end. If `IsNumeric` accepts "1", "400" and "25", then
                // resets is "25" and level is "400"; a row with a single number gets level "-".
                var resets = numeric.Count > 0 ? numeric[^1] : "-";
                var level = numeric.Count > 1 ? numeric[^2] : "-";

                items.Add(new ResetRankingItem
                {
                    Character = character,
                    Resets = resets,
                    Level = level,
                    Foreground = foreground
                });

                if (items.Count >= maxCount)
                {
                    break;
                }
            }

            return items;
        }

        /// <summary>
        /// Like the reset parser, but it also loads a guild logo from the row. Image addresses are
        /// resolved against `baseUrl`, the page that supplied the HTML.
        /// </summary>
        private List<GuildRankingItem> ParseGuildRankingHtml(string html, int maxCount, string baseUrl)
        {
            var rows = ExtractTableRows(html);
            var items = new List<GuildRankingItem>();
            var foreground = GetBrushFromHex(_newsConfig?.GuildRankingTextColor ?? "#FFFFFF", Brushes.White);

            for (var i = 1; i < rows.Count; i++)
            {
                var cells = ExtractTdValues(rows[i]);
                if (cells.Count == 0)
                {
                    continue;
                }

                var logoUrl = ExtractImageUrl(rows[i], baseUrl);
                ImageSource logoImage = null;
                if (!string.IsNullOrWhiteSpace(logoUrl))
                {
                    // A logo that cannot be turned into a `BitmapImage` is ignored, leaving the
                    // item without a logo rather than failing the whole parse.
                    try
                    {
                        logoImage = new BitmapImage(new Uri(logoUrl, UriKind.Absolute));
                    }
                    catch
                    {
                    }
                }

                var rawValues = cells.Select(StripTags)
                    .Select(t => WebUtility.HtmlDecode(t) ?? "")
                    .Select(t => t.Trim())
                    .Where(t => !string.IsNullOrWhiteSpace(t))
                    .ToList();
                var numeric = rawValues.Where(IsNumeric).ToList();
                // The guild is the first non-numeric text and the score is the last numeric one,
                // so a leading position number does not become the score.
                var guild = rawValues.Where(t => !IsNumeric(t)).FirstOrDefault() ?? "-";
                var score = numeric.Count > 0 ? numeric[^1] : "-";

                items.Add(new GuildRankingItem
                {
                    Guild = guild,
                    Score = score,
                    Logo = logoImage,
                    Foreground = foreground
                });

                if (items.Count >= maxCount)
                {
                    break;
                }
            }

            return items;
        }

        /// <summary>
        /// Uses the same row handling and name extraction as the reset parser.
        /// </summary>
        private List<MasterRankingItem> ParseMasterRankingHtml(string html, int maxCount)
        {
            var rows = ExtractTableRows(html);
            var items = new List<MasterRankingItem>();
            var foreground = GetBrushFromHex(_newsConfig?.MasterRankingTextColor ?? "#FFFFFF", Brushes.White);

            for (var i = 1; i < rows.Count; i++)
            {
                var cells = ExtractTdValues(rows[i]);
                if (cells.Count == 0)
                {
                    continue;
                }

                var rawValues = cells.Select(StripTags)
                    .Select(t => WebUtility.HtmlDecode(t) ?? "")
                    .Select(t => t.Trim())
                    .Where(t => !string.IsNullOrWhiteSpace(t))
                    .ToList();

                var numeric = rawValues.Where(IsNumeric).ToList();
                var nonNumeric = rawValues.Where(t => !IsNumeric(t)).ToList();

                var nameCell = cells.FirstOrDefault(c => Regex.IsMatch(c, "<a\\b", RegexOptions.IgnoreCase)) ?? cells.FirstOrDefault() ?? "";
                var character = ExtractCharacterNameFromCell(nameCell);
                if (string.IsNullOrWhiteSpace(character))
                {
                    character = nonNumeric.FirstOrDefault() ?? "-";
                }

                // The last numeric value is the master resets count and the one before it is the
                // resets count; either is "-" when too few numbers are present.
                var masterResets = numeric.Count > 0 ? numeric[^1] : "-";
                var resets = numeric.Count > 1 ? numeric[^2] : "-";

                items.Add(new MasterRankingItem
                {
                    Character = character,
                    MasterResets = masterResets,
                    Resets = resets,
                    Foreground = foreground
                });

                if (items.Count >= maxCount)
                {
                    break;
                }
            }

            return items;
        }
    }
}
