/*
 * Turns ranking web pages into display rows for three lists (resets, guilds and master resets) and
 * builds the launcher's custom link buttons and social media bar. Each parser finds the table with
 * id RankingGeneral by regex, splits it into tr rows and td cells, strips tags, decodes HTML
 * entities and keeps the first number in each value cell. Rows are colored from _newsConfig, and
 * fixed one-row placeholder lists stand in while loading or after a failure. ApplyCustomButtons
 * clears the previously created buttons tracked in _customButtonControls before adding new ones,
 * so it can be called again after the configuration changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using MuLauncher.Core.Models;
using MuLauncher.Core.Services;
using Microsoft.Win32;

namespace MuLauncher.Client
{
    public partial class MainWindow : Window
    {
        private List<ResetRankingItem> ParseSydanorResetRankingHtml(string html, int maxCount)
        {
            // The text brush below is resolved once per call and shared by every row; a missing
            // config or color falls back to the "#FFFFFF" string.
            var rows = ExtractSydanorTableRows(html);
            var result = new List<ResetRankingItem>();
            var foreground = GetBrushFromHex(_newsConfig?.ResetRankingTextColor ?? "#FFFFFF", Brushes.White);

            foreach (var row in rows)
            {
                var tds = ExtractTdValues(row);
                // Header rows made of th cells yield no td values, so they are skipped here. Only
                // four cells are required although index 4 is read for the level; in a four-cell
                // row ElementAtOrDefault returns null, which ends up as "-".
                if (tds.Count < 4) continue;

                var character = WebUtility.HtmlDecode(StripTags(tds.ElementAtOrDefault(1) ?? "")) ?? "";
                character = character.Trim();
                if (string.IsNullOrWhiteSpace(character))
                {
                    // When the name cell is empty, the text of the whole row is used instead, so
                    // the name can include other cells' text run together.
                    character = (WebUtility.HtmlDecode(StripTags(row)) ?? "").Trim();
                }

                var resets = WebUtility.HtmlDecode(StripTags(tds.ElementAtOrDefault(3) ?? "")) ?? "";
                // Keeps only the first digit run with its separators, e.g. "1.234 Resets" becomes
                // "1.234"; no digits gives "", which is shown as "-".
                resets = ExtractFirstNumberString(resets.Trim());
                var level = WebUtility.HtmlDecode(StripTags(tds.ElementAtOrDefault(4) ?? "")) ?? "";
                level = ExtractFirstNumberString(level.Trim());

                if (!string.IsNullOrWhiteSpace(character))
                {
                    result.Add(new ResetRankingItem
                    {
                        Character = character,
                        Resets = string.IsNullOrWhiteSpace(resets) ? "-" : resets,
                        Level = string.IsNullOrWhiteSpace(level) ? "-" : level,
                        Foreground = foreground
                    });

                    // Only rows that produced an entry count toward the limit. Because the check
                    // follows the Add, a maxCount of 0 or less still returns one entry.
                    if (result.Count >= maxCount)
                    {
                        break;
                    }
                }
            }

            return result;
        }

        private List<GuildRankingItem> ParseSydanorGuildRankingHtml(string html, int maxCount, string baseUrl)
        {
            var rows = ExtractSydanorTableRows(html);
            var result = new List<GuildRankingItem>();
            var foreground = GetBrushFromHex(_newsConfig?.GuildRankingTextColor ?? "#FFFFFF", Brushes.White);

            foreach (var row in rows)
            {
                var tds = ExtractTdValues(row);
                // Guild rows need five cells: the name is read from index 2 and the score from
                // index 4.
                if (tds.Count < 5) continue;

                var guild = WebUtility.HtmlDecode(StripTags(tds.ElementAtOrDefault(2) ?? "")) ?? "";
                guild = guild.Trim();

                var score = WebUtility.HtmlDecode(StripTags(tds.ElementAtOrDefault(4) ?? "")) ?? "";
                score = ExtractFirstNumberString(score.Trim());

                // The logo is the first img anywhere in the row, not only in a given cell,
                // resolved against baseUrl.
                var logoUrl = ExtractImageUrl(row, baseUrl);
                ImageSource logo = null;
                if (!string.IsNullOrWhiteSpace(logoUrl))
                {
                    try
                    {
                        // A malformed URL makes construction throw; the empty catch leaves logo
                        // null and the guild is still listed without an image.
                        logo = new BitmapImage(new Uri(logoUrl, UriKind.Absolute));
                    }
                    catch
                    {
                    }
                }

                if (!string.IsNullOrWhiteSpace(guild))
                {
                    result.Add(new GuildRankingItem
                    {
                        Guild = guild,
                        Score = string.IsNullOrWhiteSpace(score) ? "-" : score,
                        Logo = logo,
                        Foreground = foreground
                    });

                    if (result.Count >= maxCount)
                    {
                        break;
                    }
                }
            }

            return result;
        }

        private List<MasterRankingItem> ParseSydanorMasterRankingHtml(string html, int maxCount)
        {
            var rows = ExtractSydanorTableRows(html);
            var result = new List<MasterRankingItem>();
            var foreground = GetBrushFromHex(_newsConfig?.MasterRankingTextColor ?? "#FFFFFF", Brushes.White);

            foreach (var row in rows)
            {
                var tds = ExtractTdValues(row);
                // Unlike the reset parser, an empty name cell has no fallback to the row text, so
                // the row is dropped.
                if (tds.Count < 5) continue;

                var character = WebUtility.HtmlDecode(StripTags(tds.ElementAtOrDefault(1) ?? "")) ?? "";
                character = character.Trim();

                var resets = WebUtility.HtmlDecode(StripTags(tds.ElementAtOrDefault(3) ?? "")) ?? "";
                resets = ExtractFirstNumberString(resets.Trim());

                var masterResets = WebUtility.HtmlDecode(StripTags(tds.ElementAtOrDefault(4) ?? "")) ?? "";
                masterResets = ExtractFirstNumberString(masterResets.Trim());

                if (!string.IsNullOrWhiteSpace(character))
                {
                    result.Add(new MasterRankingItem
                    {
                        Character = character,
                        MasterResets = string.IsNullOrWhiteSpace(masterResets) ? "-" : masterResets,
                        Resets = string.IsNullOrWhiteSpace(resets) ? "-" : resets,
                        Foreground = foreground
                    });

                    if (result.Count >= maxCount)
                    {
                        break;
                    }
                }
            }

            return result;
        }

        private List<string> ExtractTableRows(string html)
        {
            // Patterns are tried in this order and the first table that matches wins, even if a
            // later pattern would also match. The lazy (.*?) stops at the first closing table tag,
            // so a nested table cuts the content short.
            var candidates = new[]
            {
                "<table[^>]*class\\s*=\\s*\"[^\"]*rankings-table[^\"]*\"[^>]*>(.*?)</table>",
                "<table[^>]*id\\s*=\\s*\"RankingGeneral\"[^>]*>(.*?)</table>",
                "<table[^>]*class\\s*=\\s*\"[^\"]*general-rank[^\"]*\"[^>]*>(.*?)</table>"
            };

            Match selected = null;
            foreach (var pattern in candidates)
            {
                var match = Regex.Match(html, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (match.Success)
                {
                    selected = match;
                    break;
                }
            }

            // No pattern matched, so an empty list is returned and callers get no rows rather than
            // an exception.
            if (selected == null || !selected.Success)
            {
                return new List<string>();
            }

            var rows = Regex.Matches(selected.Groups[1].Value, "<tr[^>]*>(.*?)</tr>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            var data = new List<string>();
            foreach (Match row in rows)
            {
                data.Add(row.Groups[1].Value);
            }

            return data;
        }

        private List<string> ExtractSydanorTableRows(string html)
        {
            // Only a double-quoted id of RankingGeneral is recognised; single quotes or no quotes
            // give no match and an empty row list.
            var tableMatch = Regex.Match(
                html,
                "<table[^>]*id\\s*=\\s*\"RankingGeneral\"[^>]*>(.*?)</table>",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);

            if (!tableMatch.Success)
            {
                return new List<string>();
            }

            var rows = Regex.Matches(tableMatch.Groups[1].Value, "<tr[^>]*>(.*?)</tr>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            var data = new List<string>();
            foreach (Match row in rows)
            {
                data.Add(row.Groups[1].Value);
            }

            return data;
        }

        private List<string> ExtractTdValues(string rowHtml)
        {
            // Singleline lets a cell span line breaks; the lazy capture ends at the first closing
            // td, and th cells are never collected.
            var tds = Regex.Matches(rowHtml, "<td[^>]*>(.*?)</td>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            var values = new List<string>();
            foreach (Match td in tds)
            {
                values.Add(td.Groups[1].Value);
            }

            return values;
        }

        private string StripTags(string input)
        {
            // Without Singleline, "." does not match a newline, so a tag whose text spans a line
            // break stays in the output.
            return Regex.Replace(input, "<.*?>", string.Empty);
        }

        private string ExtractCharacterNameFromCell(string cellHtml)
        {
            if (string.IsNullOrWhiteSpace(cellHtml)) return "";

            // En el ranking el nombre suele estar dentro de un <a ...>Nombre</a>
            var aMatch = Regex.Match(cellHtml, "<a[^>]*>(.*?)</a>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            // An anchor that wraps only an image or whitespace yields empty text, so control falls
            // through to the plain text of the whole cell.
            if (aMatch.Success)
            {
                var inside = WebUtility.HtmlDecode(StripTags(aMatch.Groups[1].Value)) ?? "";
                inside = inside.Trim();
                if (!string.IsNullOrWhiteSpace(inside)) return inside;
            }

            // fallback: texto plano limpiado
            var plain = WebUtility.HtmlDecode(StripTags(cellHtml)) ?? "";
            return plain.Trim();
        }

        private bool IsNumeric(string value)
        {
            // Commas and dots are removed before parsing, so "1.234.567" becomes 1234567 and
            // passes. Values past the int range fail, and a leading sign or surrounding spaces are
            // accepted by int.TryParse's default style.
            return int.TryParse(value.Replace(",", "").Replace(".", ""), out _);
        }

        private string ExtractFirstNumberString(string value)
        {
            // The match must begin with a digit, so "Lv. 400" gives "400" because the dot after
            // "Lv" is not preceded by a digit. Trailing separators are kept, so "12," stays "12,".
            // A null input is treated as empty and gives "".
            var match = Regex.Match(value ?? "", "\\d[\\d\\.,]*");
            return match.Success ? match.Value : "";
        }

        private string ExtractImageUrl(string html, string baseUrl)
        {
            // Only the first img with a quoted src is used; an unquoted src gives "".
            var match = Regex.Match(html, "<img[^>]*src\\s*=\\s*['\"]([^'\"]+)['\"]", RegexOptions.IgnoreCase);
            if (!match.Success) return "";

            var src = match.Groups[1].Value;
            if (string.IsNullOrWhiteSpace(src)) return "";

            // An absolute src is returned as the normalised Uri text and baseUrl is ignored.
            if (Uri.TryCreate(src, UriKind.Absolute, out var absoluteUri))
            {
                return absoluteUri.ToString();
            }

            // A relative src is resolved against baseUrl, e.g. a base ending in "/rankings/" plus
            // "img/a.png" gives ".../rankings/img/a.png". new Uri throws when baseUrl is not an
            // absolute URI, and that exception is not caught here.
            if (Uri.TryCreate(new Uri(baseUrl), src, out var combinedUri))
            {
                return combinedUri.ToString();
            }

            return "";
        }

        /// <summary>
        /// Placeholder lists each hold one row. Loading rows use empty values in light gray, while
        /// error rows use "-" in orange-red so the columns still read as empty.
        /// </summary>
        private List<ResetRankingItem> BuildResetLoadingList()
        {
            return new List<ResetRankingItem>
            {
                new ResetRankingItem { Character = "Cargando...", Resets = "", Level = "", Foreground = Brushes.LightGray }
            };
        }

        private List<ResetRankingItem> BuildResetErrorList()
        {
            return new List<ResetRankingItem>
            {
                new ResetRankingItem { Character = "Sin conexión", Resets = "-", Level = "-", Foreground = Brushes.OrangeRed }
            };
        }

        private List<GuildRankingItem> BuildGuildLoadingList()
        {
            return new List<GuildRankingItem>
            {
                new GuildRankingItem { Guild = "Cargando...", Score = "", Foreground = Brushes.LightGray }
            };
        }

        private List<GuildRankingItem> BuildGuildErrorList()
        {
            return new List<GuildRankingItem>
            {
                new GuildRankingItem { Guild = "Sin conexión", Score = "-", Foreground = Brushes.OrangeRed }
            };
        }

        private List<MasterRankingItem> BuildMasterLoadingList()
        {
            return new List<MasterRankingItem>
            {
                new MasterRankingItem { Character = "Cargando...", MasterResets = "", Resets = "", Foreground = Brushes.LightGray }
            };
        }

        private List<MasterRankingItem> BuildMasterErrorList()
        {
            return new List<MasterRankingItem>
            {
                new MasterRankingItem { Character = "Sin conexión", MasterResets = "-", Resets = "-", Foreground = Brushes.OrangeRed }
            };
        }

        private void RankingHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Without a loaded news config there is no flag to toggle, so the click is ignored.
            if (_newsConfig == null)
            {
                return;
            }

            if (sender is not FrameworkElement header)
            {
                return;
            }

            // The header's Tag chooses which section flag flips, compared case-insensitively. An
            // unknown or null Tag flips nothing but still triggers the refresh below.
            var target = header.Tag?.ToString() ?? "";
            if (target.Equals("Resets", StringComparison.OrdinalIgnoreCase))
            {
                _newsConfig.ResetRankingCollapsed = !_newsConfig.ResetRankingCollapsed;
            }
            else if (target.Equals("Guilds", StringComparison.OrdinalIgnoreCase))
            {
                _newsConfig.GuildRankingCollapsed = !_newsConfig.GuildRankingCollapsed;
            }
            else if (target.Equals("Master", StringComparison.OrdinalIgnoreCase))
            {
                _newsConfig.MasterRankingCollapsed = !_newsConfig.MasterRankingCollapsed;
            }
            else if (target.Equals("News", StringComparison.OrdinalIgnoreCase))
            {
                _newsConfig.NewsPanelCollapsed = !_newsConfig.NewsPanelCollapsed;
            }

            UpdateRankingCollapsedState();
        }

        #region Social Media Buttons

        private void ApplyCustomButtons()
        {
            // The old buttons are removed before the null or empty check, so a missing config or
            // an empty list still clears what an earlier call added.
            ClearCustomButtons();
            var cfg = _config;
            if (cfg == null || cfg.CustomButtons.Count == 0) return;

            int buttonIndex = 0;

            foreach (var cb in cfg.CustomButtons)
            {
                var btn = new Button
                {
                    Content = string.IsNullOrWhiteSpace(cb.Text) ? "BOTON" : cb.Text,
                    Cursor = Cursors.Hand,
                    CommandParameter = cb.Url ?? ""
                };
                btn.Click += CustomButton_Click;

                // Auto-detectar estilo: usar el guardado, o usar el predeterminado
                var styleKey = string.IsNullOrWhiteSpace(cb.StyleKey) ? "ClassicMinimal" : cb.StyleKey;
                ApplyButtonStyle(btn, styleKey);
                ApplyButtonBold(btn, cb.IsBold, styleKey);

                // Colores
                var bg = string.IsNullOrWhiteSpace(cb.BgColor) ? cfg.NewsButtonBgColor : cb.BgColor;
                var fg = string.IsNullOrWhiteSpace(cb.FgColor) ? cfg.NewsButtonFgColor : cb.FgColor;
                SetButtonColor(btn, bg, fg, styleKey);

                var hoverGlow = string.IsNullOrWhiteSpace(cb.HoverGlowColor) ? cfg.NewsButtonHoverGlowColor : cb.HoverGlowColor;
                double fontSize = cb.FontSize > 0 ? cb.FontSize : cfg.NewsButtonFontSize;
                ApplyButtonVisualOptions(btn, cb.BgOpacity, cb.HideBorder, hoverGlow, fontSize, cb.DisableHoverGlow, cb.EnableTextZoom);

                // Shape
                int w = cb.Width > 0 ? cb.Width : cfg.NewsButtonWidth;
                int h = cb.Height > 0 ? cb.Height : cfg.NewsButtonHeight;
                // If both the per-button and global sizes are not positive, the button defaults to
                // 100 by 30.
                btn.Width = w > 0 ? w : 100;
                btn.Height = h > 0 ? h : 30;
                int r = cb.CornerRadius > 0 ? cb.CornerRadius : cfg.NewsButtonCornerRadius;
                SetButtonShape(btn, r);

                if (cfg.UseCustomInterface)
                {
                    int baseX = cfg.NewsButtonX;
                    int baseY = cfg.NewsButtonY;
                    int x = cb.X > 0 ? cb.X : baseX;
                    // Without its own Y, buttons stack upward above the base point, each 5 units
                    // apart. With baseY 500 and height 30, the first lands at 500 - 35 = 465 and
                    // the second at 430. buttonIndex also counts buttons that set their own Y.
                    double y = cb.Y > 0 ? cb.Y : baseY - (btn.Height + 5) * (buttonIndex + 1);
                    MoveToCanvas(btn, x, (int)y, (int)btn.Width, (int)btn.Height);
                }
                else if (ActionButtonsPanel != null)
                {
                    btn.Margin = new Thickness(0, 0, 10, 0);
                    ActionButtonsPanel.Children.Add(btn);
                }

                // Tracking every created button lets ClearCustomButtons detach it on the next
                // rebuild.
                _customButtonControls.Add(btn);
                buttonIndex++;
            }
        }

        private void ClearCustomButtons()
        {
            foreach (var button in _customButtonControls)
            {
                // Each button is detached according to its parent type: a Panel, which includes a
                // Canvas, a Decorator, or a ContentControl. A button with no parent is simply
                // forgotten when the list is cleared.
                if (button.Parent is Panel p)
                {
                    p.Children.Remove(button);
                    continue;
                }

                if (button.Parent is Decorator d)
                {
                    d.Child = null;
                    continue;
                }

                if (button.Parent is ContentControl c)
                {
                    c.Content = null;
                }
            }

            _customButtonControls.Clear();
        }

        private void CustomButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn)
            {
                var url = (btn.CommandParameter?.ToString() ?? "").Trim();
                if (string.IsNullOrWhiteSpace(url)) return;

                if (!Uri.TryCreate(url, UriKind.Absolute, out _))
                {
                    if (Uri.TryCreate("https://" + url, UriKind.Absolute, out var corrected))
                    {
                        url = corrected.ToString();
                    }
                }

                try
                {
                    // UseShellExecute hands the URL to the system's default handler. Any failure
                    // to launch is swallowed, so the click does nothing visible.
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = url,
                        UseShellExecute = true
                    });
                }
                catch
                {
                }
            }
        }

        private void ConfigureSocialButtons()
        {
            // The bar is always cleared and collapsed first, so a missing config or no enabled
            // items leaves it hidden rather than showing stale buttons.
            SocialMediaPanel.Children.Clear();
            SocialMediaPanel.Visibility = Visibility.Collapsed;

            if (_newsConfig == null) return;

            var items = _newsConfig.SocialMediaItems.Where(i => i.IsEnabled).ToList();
            if (items.Count == 0) return;

            // Only "Vertical", in any case, stacks the icons; any other value, including null,
            // gives a horizontal bar.
            var isVertical = string.Equals(_newsConfig.SocialBarOrientation, "Vertical", StringComparison.OrdinalIgnoreCase);

            // Crear contenedor con fondo para el panel de redes sociales
            var socialPanelBackground = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(80, 0, 0, 0)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(100, 255, 255, 255)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(15),
                Padding = new Thickness(15, 10, 15, 10),
                HorizontalAlignment = HorizontalAlignment.Center,
                Effect = new DropShadowEffect
                {
                    Color = Colors.Black,
                    BlurRadius = 15,
                    ShadowDepth = 3,
                    Opacity = 0.5
                }
            };

            var panel = new StackPanel 
            { 
                Orientation = isVertical ? Orientation.Vertical : Orientation.Horizontal, 
                HorizontalAlignment = HorizontalAlignment.Center
            };
            
            socialPanelBackground.Child = panel;
            SocialMediaPanel.Children.Add(socialPanelBackground);
            // The bar becomes visible before the buttons are added, and only once at least one
            // enabled item exists.
            SocialMediaPanel.Visibility = Visibility.Visible;

            foreach (var item in items)
            {
                AddSocialButtonToPanel(panel, item.Platform, item.Url);
            }
        }
        #endregion
    }
}
