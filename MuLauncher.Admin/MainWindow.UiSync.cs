/*
 * Copies the news, social bar, marquee and ranking settings held in _newsConfig into the window's
 * controls, and reads them back. ApplyNewsConfigToUi fills checkboxes, text boxes and combos from
 * the config and places the simulator elements on the canvas. While doing so it writes default
 * colours, opacities and provider values back into the config. UpdateNewsConfigFromUi goes the
 * other way and reads control values and the simulator elements' canvas positions and sizes into
 * the same object. Small helpers keep the values consistent in both directions: counts are clamped
 * to 1..50, CMS base URLs get a scheme, and the AzorCMS provider is mapped to WebEngine and
 * disabled. Social orientation is normalized to Vertical or Horizontal.
 */
using System;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Threading;
using System.Net.Http;
using System.Net.Sockets;
using FluentFTP;
using MuLauncher.Core;
using MuLauncher.Core.Models;
using MuLauncher.Core.Services;
using Microsoft.Win32;

namespace MuLauncher.Admin
{
    public partial class MainWindow
    {
        /// <summary>
        /// Loads every news-related control from _newsConfig, then refreshes the grid, the ranking
        /// CMS controls, the social container and finally the simulator preview. It also mutates
        /// the config, filling in blank colours and non-positive opacities, so a later save
        /// persists those defaults.
        /// </summary>
        private void ApplyNewsConfigToUi()
        {
            // The flag is raised for the whole load and lowered in the finally block, so it is
            // cleared even if a step throws; UpdateSimulatorPreview runs only after it has been
            // lowered.
            _isApplyingNewsConfigToUi = true;
            try
            {
            // Mostrar en visualmente los datos del archivo JSON
            ChkShowNews.IsChecked = _newsConfig.ShowNewsButton;
            // Uses the localized resource when one is defined, otherwise the built-in Spanish
            // title; a blank ButtonText shows this fallback instead of an empty box.
            var fallbackTitle = TryFindResource("NewsDropdownDefaultTitle") as string ?? "Últimas Noticias";
            TxtDropdownButtonTitle.Text = string.IsNullOrWhiteSpace(_newsConfig.ButtonText) ? fallbackTitle : _newsConfig.ButtonText;
            ChkShowMappedNews.IsChecked = _newsConfig.ShowMappedNewsPanel;
            // The AzorCMS auto-news switch is forced off on every load, regardless of what the
            // stored config held.
            _newsConfig.EnableAzorCmsAutoNews = false;
            // An empty provider selects WebEngine, and SelectCmsProviderInUi also rewrites AzorCMS
            // to WebEngine, so the combo never shows AzorCMS as selected.
            SelectCmsProviderInUi(string.IsNullOrWhiteSpace(_newsConfig.NewsCmsProvider) ? "WebEngine" : _newsConfig.NewsCmsProvider);
            ApplyCmsProviderAvailability();
            TxtNewsCmsBaseUrl.Text = _newsConfig.NewsCmsBaseUrl ?? "";
            // Zero or negative stored counts display as 5, the same fallback
            // UpdateNewsConfigFromUi passes to ParseRankingCount.
            TxtNewsMaxItems.Text = (_newsConfig.NewsMaxItems > 0 ? _newsConfig.NewsMaxItems : 5).ToString();
            
            // Defaults para css personalizado
            if (string.IsNullOrWhiteSpace(_newsConfig.NewsPanelTitleColor)) _newsConfig.NewsPanelTitleColor = "#FFFFFF";
            if (string.IsNullOrWhiteSpace(_newsConfig.NewsPanelPreTitleColor)) _newsConfig.NewsPanelPreTitleColor = "#CFCFCF";
            if (string.IsNullOrWhiteSpace(_newsConfig.NewsPanelItemColor)) _newsConfig.NewsPanelItemColor = "#FFFFFF";
            if (string.IsNullOrWhiteSpace(_newsConfig.NewsPanelBgColor)) _newsConfig.NewsPanelBgColor = "#1F1F1F";
            // Opacity is treated as unset when it is zero or negative, so a stored 0 becomes 65 on
            // load; the same rule repeats for each ranking block below.
            if (_newsConfig.NewsPanelBgOpacity <= 0) _newsConfig.NewsPanelBgOpacity = 65;

            TxtMainMarquee.Text = _newsConfig.MainMarqueeNews;
            // The disable-marquee checkbox is null-checked because it may not exist yet when this
            // runs.
            if (ChkDisableMarquee != null) ChkDisableMarquee.IsChecked = _newsConfig.DisableMarquee;
            
            // All six platforms are reset first so that a platform missing from SocialMediaItems
            // ends up unchecked with an empty URL rather than keeping stale values.
            ChkDiscord.IsChecked = false;
            ChkFacebook.IsChecked = false;
            ChkTwitter.IsChecked = false;
            ChkWhatsapp.IsChecked = false;
            ChkTikTok.IsChecked = false;
            ChkYoutube.IsChecked = false;
            
            TxtDiscordUrl.Text = "";
            TxtFacebookUrl.Text = "";
            TxtTwitterUrl.Text = "";
            TxtWhatsappUrl.Text = "";
            TxtTikTokUrl.Text = "";
            TxtYoutubeUrl.Text = "";

            // Platform names are matched lowercased, so "YouTube" and "youtube" both land on the
            // YouTube row. Unknown platforms are ignored, and if a platform appears twice the last
            // entry wins.
            foreach (var social in _newsConfig.SocialMediaItems)
            {
                switch (social.Platform.ToLower())
                {
                    case "discord": ChkDiscord.IsChecked = social.IsEnabled; TxtDiscordUrl.Text = social.Url; break;
                    case "facebook": ChkFacebook.IsChecked = social.IsEnabled; TxtFacebookUrl.Text = social.Url; break;
                    case "twitter": ChkTwitter.IsChecked = social.IsEnabled; TxtTwitterUrl.Text = social.Url; break;
                    case "whatsapp": ChkWhatsapp.IsChecked = social.IsEnabled; TxtWhatsappUrl.Text = social.Url; break;
                    case "tiktok": ChkTikTok.IsChecked = social.IsEnabled; TxtTikTokUrl.Text = social.Url; break;
                    case "youtube": ChkYoutube.IsChecked = social.IsEnabled; TxtYoutubeUrl.Text = social.Url; break;
                }
            }

            // Besides selecting both orientation combos, this writes the normalized orientation
            // back into the config, which UpdateSocialContainerVisibility later reads.
            SelectSocialOrientationInUi(_newsConfig.SocialBarOrientation);

            ChkRankingResets.IsChecked = _newsConfig.ShowResetRanking;
            TxtRankingResetsUrl.Text = _newsConfig.ResetRankingUrl;
            // Ranking counts use 10 as their display fallback, matching the fallback used when
            // reading them back.
            TxtRankingResetsCount.Text = (_newsConfig.ResetRankingCount > 0 ? _newsConfig.ResetRankingCount : 10).ToString();
            TxtRankingCmsBaseUrl.Text = _newsConfig.RankingCmsBaseUrl ?? "";
            // Only a case-insensitive "AzorCMS" selects the Azor radio button; any other value,
            // including null or empty, selects WebEngine.
            var isAzor = string.Equals(_newsConfig.RankingCmsProvider, "AzorCMS", StringComparison.OrdinalIgnoreCase);
            RbRankingCmsAzor.IsChecked = isAzor;
            RbRankingCmsWebEngine.IsChecked = !isAzor;
            if (string.IsNullOrWhiteSpace(_newsConfig.ResetRankingTitleColor)) _newsConfig.ResetRankingTitleColor = "#FFFFFF";
            if (string.IsNullOrWhiteSpace(_newsConfig.ResetRankingPreTitleColor)) _newsConfig.ResetRankingPreTitleColor = "#CFCFCF";
            if (string.IsNullOrWhiteSpace(_newsConfig.ResetRankingTextColor)) _newsConfig.ResetRankingTextColor = "#FFFFFF";
            if (string.IsNullOrWhiteSpace(_newsConfig.ResetRankingBgColor)) _newsConfig.ResetRankingBgColor = "#1F1F1F";
            if (_newsConfig.ResetRankingBgOpacity <= 0) _newsConfig.ResetRankingBgOpacity = 65;

            ChkRankingGuilds.IsChecked = _newsConfig.ShowGuildRanking;
            TxtRankingGuildsUrl.Text = _newsConfig.GuildRankingUrl;
            TxtRankingGuildsCount.Text = (_newsConfig.GuildRankingCount > 0 ? _newsConfig.GuildRankingCount : 10).ToString();
            if (string.IsNullOrWhiteSpace(_newsConfig.GuildRankingTitleColor)) _newsConfig.GuildRankingTitleColor = "#FFFFFF";
            if (string.IsNullOrWhiteSpace(_newsConfig.GuildRankingPreTitleColor)) _newsConfig.GuildRankingPreTitleColor = "#CFCFCF";
            if (string.IsNullOrWhiteSpace(_newsConfig.GuildRankingTextColor)) _newsConfig.GuildRankingTextColor = "#FFFFFF";
            if (string.IsNullOrWhiteSpace(_newsConfig.GuildRankingBgColor)) _newsConfig.GuildRankingBgColor = "#1F1F1F";
            if (_newsConfig.GuildRankingBgOpacity <= 0) _newsConfig.GuildRankingBgOpacity = 65;

            ChkRankingMaster.IsChecked = _newsConfig.ShowMasterRanking;
            TxtRankingMasterUrl.Text = _newsConfig.MasterRankingUrl;
            TxtRankingMasterCount.Text = (_newsConfig.MasterRankingCount > 0 ? _newsConfig.MasterRankingCount : 10).ToString();
            if (string.IsNullOrWhiteSpace(_newsConfig.MasterRankingTitleColor)) _newsConfig.MasterRankingTitleColor = "#FFFFFF";
            if (string.IsNullOrWhiteSpace(_newsConfig.MasterRankingPreTitleColor)) _newsConfig.MasterRankingPreTitleColor = "#CFCFCF";
            if (string.IsNullOrWhiteSpace(_newsConfig.MasterRankingTextColor)) _newsConfig.MasterRankingTextColor = "#FFFFFF";
            if (string.IsNullOrWhiteSpace(_newsConfig.MasterRankingBgColor)) _newsConfig.MasterRankingBgColor = "#1F1F1F";
            if (_newsConfig.MasterRankingBgOpacity <= 0) _newsConfig.MasterRankingBgOpacity = 65;

            // Aplicar posiciones y tamaño visual relativo de elementos arrastrables orientativo sobre el simulador
            if (SimRankingResets != null)
            {
                // X and Y are always applied, but width and height only when positive. A zero size
                // therefore leaves the element at its XAML size, which is then read back on save.
                Canvas.SetLeft(SimRankingResets, _newsConfig.ResetRankingX);
                Canvas.SetTop(SimRankingResets, _newsConfig.ResetRankingY);
                if (_newsConfig.ResetRankingWidth > 0) SimRankingResets.Width = _newsConfig.ResetRankingWidth;
                if (_newsConfig.ResetRankingHeight > 0) SimRankingResets.Height = _newsConfig.ResetRankingHeight;
            }
            if (SimRankingGuilds != null)
            {
                Canvas.SetLeft(SimRankingGuilds, _newsConfig.GuildRankingX);
                Canvas.SetTop(SimRankingGuilds, _newsConfig.GuildRankingY);
                if (_newsConfig.GuildRankingWidth > 0) SimRankingGuilds.Width = _newsConfig.GuildRankingWidth;
                if (_newsConfig.GuildRankingHeight > 0) SimRankingGuilds.Height = _newsConfig.GuildRankingHeight;
            }
            if (SimRankingMaster != null)
            {
                Canvas.SetLeft(SimRankingMaster, _newsConfig.MasterRankingX);
                Canvas.SetTop(SimRankingMaster, _newsConfig.MasterRankingY);
                if (_newsConfig.MasterRankingWidth > 0) SimRankingMaster.Width = _newsConfig.MasterRankingWidth;
                if (_newsConfig.MasterRankingHeight > 0) SimRankingMaster.Height = _newsConfig.MasterRankingHeight;
            }
            if (SimMappedNewsPanel != null)
            {
                Canvas.SetLeft(SimMappedNewsPanel, _newsConfig.NewsPanelX);
                Canvas.SetTop(SimMappedNewsPanel, _newsConfig.NewsPanelY);
                if (_newsConfig.NewsPanelWidth > 0) SimMappedNewsPanel.Width = _newsConfig.NewsPanelWidth;
                if (_newsConfig.NewsPanelHeight > 0) SimMappedNewsPanel.Height = _newsConfig.NewsPanelHeight;
            }

            // These refresh calls stay inside the try so they still run with the loading flag
            // raised.
            BindNewsGrid();
                UpdateRankingCmsUiState();
            UpdateSocialContainerVisibility();
            }
            finally
            {
                _isApplyingNewsConfigToUi = false;
            }

            // The preview is rebuilt once after the whole config has been applied, not after each
            // control change.
            UpdateSimulatorPreview();
        }

        /// <summary>
        /// Opens the colour picker seeded with the current header swatch, or white when the swatch
        /// is not a solid brush. The swatch changes and the configuration-changed handler runs only
        /// when the dialog returns true.
        /// </summary>
        private void BtnSelectHeaderColor_Click(object sender, RoutedEventArgs e)
        {
            var picker = new ColorPickerWindow((HeaderColorPreview.Background as SolidColorBrush) ?? new SolidColorBrush(Colors.White)) { Owner = this };
            if (picker.ShowDialog() == true)
            {
                HeaderColorPreview.Background = picker.SelectedColor;
                OnConfigurationChanged(sender, e);
            }
        }

        /// <summary>
        /// Reads every news-related control back into _newsConfig, the reverse of
        /// ApplyNewsConfigToUi. Simulator elements that are null leave their stored geometry
        /// unchanged.
        /// </summary>
        private void UpdateNewsConfigFromUi()
        {
            _newsConfig.ShowNewsButton = ChkShowNews.IsChecked == true;
            var fallbackTitle = TryFindResource("NewsDropdownDefaultTitle") as string ?? "Últimas Noticias";
            // A blank title is replaced by the same fallback used on load; otherwise the text is
            // trimmed, so "  News " is stored as "News".
            _newsConfig.ButtonText = string.IsNullOrWhiteSpace(TxtDropdownButtonTitle.Text) ? fallbackTitle : TxtDropdownButtonTitle.Text.Trim();
            _newsConfig.ShowMappedNewsPanel = ChkShowMappedNews.IsChecked == true;
            _newsConfig.EnableAzorCmsAutoNews = false;
            // GetSelectedCmsProvider never returns AzorCMS, so the saved news provider is always
            // the selected non-Azor tag or WebEngine.
            _newsConfig.NewsCmsProvider = GetSelectedCmsProvider();
            _newsConfig.NewsCmsBaseUrl = NormalizeCmsBaseUrl(TxtNewsCmsBaseUrl.Text);
            _newsConfig.NewsMaxItems = ParseRankingCount(TxtNewsMaxItems.Text, 5);
            _newsConfig.NewsPanelX = SimMappedNewsPanel != null ? (int)Canvas.GetLeft(SimMappedNewsPanel) : _newsConfig.NewsPanelX;
            _newsConfig.NewsPanelY = SimMappedNewsPanel != null ? (int)Canvas.GetTop(SimMappedNewsPanel) : _newsConfig.NewsPanelY;
            if (SimMappedNewsPanel != null)
            {
                // A NaN Width means the element has no explicit size, so its rendered ActualWidth
                // is stored instead. Height is skipped while the panel is collapsed, so the
                // collapsed height does not overwrite the expanded one; the ranking blocks below
                // follow the same rule.
                _newsConfig.NewsPanelWidth = (int)(double.IsNaN(SimMappedNewsPanel.Width) ? SimMappedNewsPanel.ActualWidth : SimMappedNewsPanel.Width);
                if (!_newsConfig.NewsPanelCollapsed)
                    _newsConfig.NewsPanelHeight = (int)(double.IsNaN(SimMappedNewsPanel.Height) ? SimMappedNewsPanel.ActualHeight : SimMappedNewsPanel.Height);
            }
            _newsConfig.MainMarqueeNews = TxtMainMarquee.Text.Trim();
            _newsConfig.DisableMarquee = ChkDisableMarquee?.IsChecked == true;

            // The list is rebuilt from scratch with only checked platforms, each marked enabled.
            // The URL of an unchecked platform is therefore not saved and comes back empty on the
            // next load.
            _newsConfig.SocialMediaItems.Clear();
            if (ChkDiscord.IsChecked == true) _newsConfig.SocialMediaItems.Add(new SocialMediaItem { Platform = "Discord", Url = TxtDiscordUrl.Text.Trim(), IsEnabled = true });
            if (ChkFacebook.IsChecked == true) _newsConfig.SocialMediaItems.Add(new SocialMediaItem { Platform = "Facebook", Url = TxtFacebookUrl.Text.Trim(), IsEnabled = true });
            if (ChkTwitter.IsChecked == true) _newsConfig.SocialMediaItems.Add(new SocialMediaItem { Platform = "Twitter", Url = TxtTwitterUrl.Text.Trim(), IsEnabled = true });
            if (ChkWhatsapp.IsChecked == true) _newsConfig.SocialMediaItems.Add(new SocialMediaItem { Platform = "Whatsapp", Url = TxtWhatsappUrl.Text.Trim(), IsEnabled = true });
            if (ChkTikTok.IsChecked == true) _newsConfig.SocialMediaItems.Add(new SocialMediaItem { Platform = "TikTok", Url = TxtTikTokUrl.Text.Trim(), IsEnabled = true });
            if (ChkYoutube.IsChecked == true) _newsConfig.SocialMediaItems.Add(new SocialMediaItem { Platform = "YouTube", Url = TxtYoutubeUrl.Text.Trim(), IsEnabled = true });

            _newsConfig.SocialBarOrientation = GetSelectedSocialOrientation();

            // Whichever radio button is not Azor counts as WebEngine, including when neither is
            // checked.
            _newsConfig.RankingCmsProvider = RbRankingCmsAzor.IsChecked == true ? "AzorCMS" : "WebEngine";
            _newsConfig.RankingCmsBaseUrl = TxtRankingCmsBaseUrl.Text.Trim();

            _newsConfig.ShowResetRanking = ChkRankingResets.IsChecked == true;
            _newsConfig.ResetRankingUrl = TxtRankingResetsUrl.Text.Trim();
            // Counts go through ParseRankingCount, so typing "200" saves 50 and typing "abc" saves
            // 10.
            _newsConfig.ResetRankingCount = ParseRankingCount(TxtRankingResetsCount.Text, 10);
            if (SimRankingResets != null)
            {
                _newsConfig.ResetRankingX = (int)Canvas.GetLeft(SimRankingResets);
                _newsConfig.ResetRankingY = (int)Canvas.GetTop(SimRankingResets);
                _newsConfig.ResetRankingWidth = (int)(double.IsNaN(SimRankingResets.Width) ? SimRankingResets.ActualWidth : SimRankingResets.Width);
                if (!_newsConfig.ResetRankingCollapsed)
                    _newsConfig.ResetRankingHeight = (int)(double.IsNaN(SimRankingResets.Height) ? SimRankingResets.ActualHeight : SimRankingResets.Height);
            }

            _newsConfig.ShowGuildRanking = ChkRankingGuilds.IsChecked == true;
            _newsConfig.GuildRankingUrl = TxtRankingGuildsUrl.Text.Trim();
            _newsConfig.GuildRankingCount = ParseRankingCount(TxtRankingGuildsCount.Text, 10);
            if (SimRankingGuilds != null)
            {
                _newsConfig.GuildRankingX = (int)Canvas.GetLeft(SimRankingGuilds);
                _newsConfig.GuildRankingY = (int)Canvas.GetTop(SimRankingGuilds);
                _newsConfig.GuildRankingWidth = (int)(double.IsNaN(SimRankingGuilds.Width) ? SimRankingGuilds.ActualWidth : SimRankingGuilds.Width);
                if (!_newsConfig.GuildRankingCollapsed)
                    _newsConfig.GuildRankingHeight = (int)(double.IsNaN(SimRankingGuilds.Height) ? SimRankingGuilds.ActualHeight : SimRankingGuilds.Height);
            }

            _newsConfig.ShowMasterRanking = ChkRankingMaster.IsChecked == true;
            _newsConfig.MasterRankingUrl = TxtRankingMasterUrl.Text.Trim();
            _newsConfig.MasterRankingCount = ParseRankingCount(TxtRankingMasterCount.Text, 10);
            if (SimRankingMaster != null)
            {
                _newsConfig.MasterRankingX = (int)Canvas.GetLeft(SimRankingMaster);
                _newsConfig.MasterRankingY = (int)Canvas.GetTop(SimRankingMaster);
                _newsConfig.MasterRankingWidth = (int)(double.IsNaN(SimRankingMaster.Width) ? SimRankingMaster.ActualWidth : SimRankingMaster.Width);
                if (!_newsConfig.MasterRankingCollapsed)
                    _newsConfig.MasterRankingHeight = (int)(double.IsNaN(SimRankingMaster.Height) ? SimRankingMaster.ActualHeight : SimRankingMaster.Height);
            }
        }

        /// <summary>
        /// Returns the parsed value clamped to 1..50, or the fallback when the text is not an
        /// integer or is zero or negative. For example, "12" gives 12, "75" gives 50, and "0", "-3"
        /// or "" give the fallback.
        /// </summary>
        private int ParseRankingCount(string text, int fallback)
        {
            if (int.TryParse(text, out var parsed) && parsed > 0)
                return Math.Clamp(parsed, 1, 50);
            return fallback;
        }

        /// <summary>
        /// Selects the combo item whose Tag matches the provider case-insensitively, after turning
        /// AzorCMS into WebEngine. If nothing matches, the first item is selected; if the combo
        /// does not exist, nothing happens.
        /// </summary>
        private void SelectCmsProviderInUi(string provider)
        {
            if (CmbNewsCmsProvider == null) return;

            if (string.Equals(provider, "AzorCMS", StringComparison.OrdinalIgnoreCase))
                provider = "WebEngine";

            foreach (var item in CmbNewsCmsProvider.Items)
            {
                if (item is ComboBoxItem cbi && string.Equals(cbi.Tag?.ToString(), provider, StringComparison.OrdinalIgnoreCase))
                {
                    CmbNewsCmsProvider.SelectedItem = cbi;
                    return;
                }
            }

            CmbNewsCmsProvider.SelectedIndex = 0;
        }

        /// <summary>
        /// Reads the selected item's Tag only when it is a string. An empty selection, a blank tag
        /// or a non-string tag yields WebEngine, and AzorCMS is reported as WebEngine, so this
        /// never returns AzorCMS.
        /// </summary>
        private string GetSelectedCmsProvider()
        {
            var selected = CmbNewsCmsProvider?.SelectedItem as ComboBoxItem;
            var value = selected?.Tag as string;
            if (!string.IsNullOrWhiteSpace(value))
            {
                if (string.Equals(value, "AzorCMS", StringComparison.OrdinalIgnoreCase))
                    return "WebEngine";
                return value;
            }
            return "WebEngine";
        }

        /// <summary>
        /// Greys out every combo item tagged AzorCMS so it cannot be picked from the dropdown;
        /// other items keep their enabled state.
        /// </summary>
        private void ApplyCmsProviderAvailability()
        {
            if (CmbNewsCmsProvider == null) return;

            foreach (var item in CmbNewsCmsProvider.Items.OfType<ComboBoxItem>())
            {
                if (string.Equals(item.Tag?.ToString(), "AzorCMS", StringComparison.OrdinalIgnoreCase))
                    item.IsEnabled = false;
            }

            if (string.Equals(GetSelectedCmsProvider(), "AzorCMS", StringComparison.OrdinalIgnoreCase))
                SelectCmsProviderInUi("WebEngine");
        }

        private string NormalizeCmsBaseUrl(string url)
        {
            var normalized = (url ?? "").Trim();
            if (string.IsNullOrWhiteSpace(normalized)) return "";

            normalized = normalized.TrimEnd('/');
            if (!normalized.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                && !normalized.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                normalized = "https://" + normalized;
            }

            return normalized;
        }

        /// <summary>
        /// Shows the simulator's social container only when at least one of the six platform
        /// buttons is visible; a button that is null counts as hidden. Orientation comes from the
        /// config value, not directly from a combo.
        /// </summary>
        private void UpdateSocialContainerVisibility()
        {
            if (SimSocialMedia == null) return;

            // These visibilities are set elsewhere; this method only reads them, so it must run
            // after the individual buttons have been updated.
            var hasAnySocial = SimSocialDiscord?.Visibility == Visibility.Visible ||
                               SimSocialFacebook?.Visibility == Visibility.Visible ||
                               SimSocialTwitter?.Visibility == Visibility.Visible ||
                               SimSocialWhatsapp?.Visibility == Visibility.Visible ||
                               SimSocialTikTok?.Visibility == Visibility.Visible ||
                               SimSocialYoutube?.Visibility == Visibility.Visible;

            if (SimSocialButtonsPanel != null)
            {
                SimSocialButtonsPanel.Orientation = string.Equals(_newsConfig.SocialBarOrientation, "Vertical", StringComparison.OrdinalIgnoreCase)
                    ? Orientation.Vertical
                    : Orientation.Horizontal;
            }

            SimSocialMedia.Visibility = hasAnySocial ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Reads the main orientation combo; anything other than a Vertical tag, including no
        /// selection, is reported as Horizontal.
        /// </summary>
        private string GetSelectedSocialOrientation()
        {
            var selected = CmbSocialOrientation?.SelectedItem as ComboBoxItem;
            var tag = selected?.Tag?.ToString();
            return string.Equals(tag, "Vertical", StringComparison.OrdinalIgnoreCase) ? "Vertical" : "Horizontal";
        }

        /// <summary>
        /// Same rule as GetSelectedSocialOrientation, but reads the element-editor combo.
        /// </summary>
        private string GetSelectedSocialOrientationFromEditor()
        {
            var selected = CmbElemSocialOrientation?.SelectedItem as ComboBoxItem;
            var tag = selected?.Tag?.ToString();
            return string.Equals(tag, "Vertical", StringComparison.OrdinalIgnoreCase) ? "Vertical" : "Horizontal";
        }

        /// <summary>
        /// Normalizes the orientation to Vertical or Horizontal, so null or "diagonal" become
        /// Horizontal. It then selects the matching item in both the main and the editor combo, so
        /// the two stay in step.
        /// </summary>
        private void SelectSocialOrientationInUi(string orientation)
        {
            var normalized = string.Equals(orientation, "Vertical", StringComparison.OrdinalIgnoreCase)
                ? "Vertical"
                : "Horizontal";

            // The sync flag is held while both combos change, so their selection handlers can tell
            // a programmatic change from a user choice.
            _syncingSocialOrientation = true;

            if (CmbSocialOrientation != null)
            {
                foreach (var item in CmbSocialOrientation.Items.OfType<ComboBoxItem>())
                {
                    if (string.Equals(item.Tag?.ToString(), normalized, StringComparison.OrdinalIgnoreCase))
                    {
                        CmbSocialOrientation.SelectedItem = item;
                        break;
                    }
                }
            }

            if (CmbElemSocialOrientation != null)
            {
                foreach (var item in CmbElemSocialOrientation.Items.OfType<ComboBoxItem>())
                {
                    if (string.Equals(item.Tag?.ToString(), normalized, StringComparison.OrdinalIgnoreCase))
                    {
                        CmbElemSocialOrientation.SelectedItem = item;
                        break;
                    }
                }
            }

            _syncingSocialOrientation = false;
            // The config is updated only after both combos are set and the flag is cleared.
            _newsConfig.SocialBarOrientation = normalized;
        }

        /// <summary>
        /// Mirrors the typed marquee text into the simulator's TextBlock and refits it to the font.
        /// Nothing happens when the marquee or its TextBlock child is missing.
        /// </summary>
        private void TxtMainMarquee_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (SimMarquee != null)
            {
                if (SimMarquee.Child is TextBlock tb)
                {
                    tb.Text = TxtMainMarquee.Text;
                    // Ensure placeholder or default is not entirely empty if no text typed yet
                    if (string.IsNullOrWhiteSpace(tb.Text)) tb.Text = "Noticia principal (Movimiento horizontal)...";
                    FitMarqueeToFont();
                }
            }
        }

        /// <summary>
        /// Le extrae el TextBlock hijo visual del marquee compuesto por la Viewbox.
        /// </summary>
        private TextBlock GetSimMarqueeTextBlock() =>
            SimMarquee?.Child as TextBlock;

        /// <summary>Devuelve el tamaño de fuente actual del simulador del marquee (en px).</summary>
        private int GetSimMarqueeFontSize()
        {
            var tb = GetSimMarqueeTextBlock();
            // Falls back to 14 when there is no TextBlock or its font size is not positive, and
            // rounds fractional sizes, so 13.6 gives 14 and 12.4 gives 12.
            return (int)Math.Round(tb?.FontSize is > 0 ? tb.FontSize : 14);
        }
    }
}
