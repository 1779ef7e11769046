/*
 * Fills the editor's property panel from the element selected on the design canvas, and turns
 * colours and paths into the forms the panel and the config store. UpdatePropertyPanel sets
 * _updatingPanel, puts every label and editor back to a default visibility, then lets one branch
 * per element kind hide or show rows. After that it copies size, position, colours, corner style,
 * button-style options, ranking text colour and marquee typography into the controls. It ends by
 * syncing the transparent-button fields and then clears the flag. GetElementForeground and
 * GetPanelForegroundHex find the first text-bearing child of an element and report its foreground
 * colour as a hex string.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MuLauncher.Admin
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Tries the shapes in this order: the element is itself a Control, then a Border around a
        /// Control, then a Border around a TextBlock, then a Border around a Panel (searched), then
        /// a bare Panel. Any other element, such as an Image or a Border with no child, reports
        /// white.
        /// </summary>
        private string GetElementForeground(FrameworkElement element) {
            if (element is Control c1) return GetColorHex(c1.Foreground);
            if (element is Border bEl && bEl.Child is Control bc) return GetColorHex(bc.Foreground);
            if (element is Border bText && bText.Child is TextBlock bt) return GetColorHex(bt.Foreground);
            if (element is Border bPanel && bPanel.Child is Panel panelChild) return GetPanelForegroundHex(panelChild);
            if (element is Panel panel) return GetPanelForegroundHex(panel);
            return "#FFFFFF";
        }

        /// <summary>
        /// Does a depth-first search in child order and returns on the first Control or TextBlock
        /// it meets. For example, a StackPanel holding an Image and then an inner StackPanel with a
        /// red TextBlock skips the Image and returns the inner TextBlock's hex.
        /// </summary>
        private string GetPanelForegroundHex(Panel panel)
        {
            foreach (var child in panel.Children)
            {
                if (child is Control c) return GetColorHex(c.Foreground);
                if (child is TextBlock tb) return GetColorHex(tb.Foreground);
                if (child is Panel nestedPanel)
                {
                    // With no text child the recursive call falls back to "#FFFFFF", which no
                    // "#AARRGGBB" colour equals, and the search goes on to the next child.
                    var nested = GetPanelForegroundHex(nestedPanel);
                    if (!string.IsNullOrEmpty(nested) && nested != "#FFFFFF") return nested;
                }
                // Only one level under a Border is looked at here: a Border whose child is a Panel
                // is passed over, unlike in GetElementForeground.
                if (child is Border border)
                {
                    if (border.Child is Control nestedControl) return GetColorHex(nestedControl.Foreground);
                    if (border.Child is TextBlock nestedText) return GetColorHex(nestedText.Foreground);
                }
            }
            // Reached when no child, at any depth, yields a text colour.
            return "#FFFFFF";
        }

        /// <summary>
        /// Turns a user-entered executable path into the value kept in the config. A rooted path is
        /// reduced to its file name and a relative path is kept, and empty input falls back to
        /// "Main.exe".
        /// </summary>
        private static string NormalizeMainExePathForConfig(string raw)
        {
            // Null becomes empty, then whitespace is trimmed before quotes, so input like
            // "Main.exe"  with spaces outside the quotes ends as Main.exe.
            var p = (raw ?? "").Trim().Trim('"');
            if (string.IsNullOrWhiteSpace(p)) return "Main.exe";
            // On Windows the forward slashes become backslashes, so "bin/Main.exe" is returned as
            // "bin\Main.exe".
            p = p.Replace('/', Path.DirectorySeparatorChar);
            if (Path.IsPathRooted(p))
            {
                // "C:/Games/Launcher.exe" gives "Launcher.exe". A rooted path that ends in a
                // separator, such as "C:\", has no file name, so it falls back to "Main.exe".
                var fn = Path.GetFileName(p);
                return string.IsNullOrWhiteSpace(fn) ? "Main.exe" : fn;
            }
            return p;
        }

        /// <summary>
        /// With nothing selected it returns at once, and the controls keep whatever values they
        /// last showed.
        /// </summary>
        private void UpdatePropertyPanel()
        {
            if (_selectedElement == null) return;

            // Stays true while every control below is assigned and is cleared only on the final
            // line, after the transparent-button sync.
            _updatingPanel = true;

            // Reset Defaults
            if (LblBgColor != null) {
                LblBgColor.Visibility = Visibility.Visible;
                LblBgColor.Text = "Color Fondo:";
            }
            if (TxtElemBgColor != null) TxtElemBgColor.Visibility = Visibility.Visible;
            if (LblFgColor != null) {
                LblFgColor.Visibility = Visibility.Visible;
                LblFgColor.Text = "Color Texto:";
            }
            if (TxtElemFgColor != null) TxtElemFgColor.Visibility = Visibility.Visible;

            // These rows start hidden on every call, so the rows of a previously selected element
            // never carry over. Only the matching branch below shows them again.
            if (LblErrorColor != null) LblErrorColor.Visibility = Visibility.Collapsed;
            if (TxtElemErrorColor != null) TxtElemErrorColor.Visibility = Visibility.Collapsed;
            if (PanelSocialOrientationEditor != null) PanelSocialOrientationEditor.Visibility = Visibility.Collapsed;
            if (PanelTransparentButtonOpacity != null) PanelTransparentButtonOpacity.Visibility = Visibility.Collapsed;
            if (PanelClassicButtonVisuals != null) PanelClassicButtonVisuals.Visibility = Visibility.Collapsed;
            if (PanelMarqueeTypography != null) PanelMarqueeTypography.Visibility = Visibility.Collapsed;
            // Shows the editor-wide snap setting, whichever element is selected.
            if (ChkDisableAutoSnap != null) ChkDisableAutoSnap.IsChecked = _disableAutoSnap;
            
            // Special Overrides based on Element Type
            if (_selectedElement.Name == "SimMarquee")
            {
                 // Only the first matching branch of this chain runs. Name checks come before
                 // predicate checks, so an element that matches a name is never tested by
                 // IsServerMetricElement, IsRankingElement and the rest.
                 if (LblBgColor != null) LblBgColor.Visibility = Visibility.Collapsed;
                 if (TxtElemBgColor != null) TxtElemBgColor.Visibility = Visibility.Collapsed;
                 if (LblFgColor != null) LblFgColor.Visibility = Visibility.Collapsed;
                 if (TxtElemFgColor != null) TxtElemFgColor.Visibility = Visibility.Collapsed;
            }
            else if (_selectedElement.Name == "SimSocialMedia")
            {
                if (LblBgColor != null) LblBgColor.Visibility = Visibility.Collapsed;
                if (TxtElemBgColor != null) TxtElemBgColor.Visibility = Visibility.Collapsed;
                if (LblFgColor != null) LblFgColor.Visibility = Visibility.Collapsed;
                if (TxtElemFgColor != null) TxtElemFgColor.Visibility = Visibility.Collapsed;
                if (PanelSocialOrientationEditor != null) PanelSocialOrientationEditor.Visibility = Visibility.Visible;
                // Puts the orientation stored in _newsConfig into the orientation editor that was
                // just made visible.
                SelectSocialOrientationInUi(_newsConfig.SocialBarOrientation);
            }
            else if (_selectedElement.Name == "SimServerTitle")
            {
                 if (LblBgColor != null) LblBgColor.Visibility = Visibility.Collapsed;
                 if (TxtElemBgColor != null) TxtElemBgColor.Visibility = Visibility.Collapsed;
                 if (LblFgColor != null) LblFgColor.Visibility = Visibility.Collapsed;
                 if (TxtElemFgColor != null) TxtElemFgColor.Visibility = Visibility.Collapsed;
            }
            else if (IsServerMetricElement(_selectedElement))
            {
                if (LblBgColor != null) LblBgColor.Visibility = Visibility.Collapsed;
                if (TxtElemBgColor != null) TxtElemBgColor.Visibility = Visibility.Collapsed;
                if (LblFgColor != null) LblFgColor.Visibility = Visibility.Collapsed;
                if (TxtElemFgColor != null) TxtElemFgColor.Visibility = Visibility.Collapsed;
            }
            else if (_selectedElement.Name == "SimProgressBar")
            {
                // Progress Bar Specifics
                if (LblFgColor != null) LblFgColor.Text = "Color de Barra:";
                // The error-colour row appears only for the progress bar, and its default comes
                // from the element's Tag.
                if (LblErrorColor != null) LblErrorColor.Visibility = Visibility.Visible;
                if (TxtElemErrorColor != null) 
                {
                    TxtElemErrorColor.Visibility = Visibility.Visible;
                     // Default to Red if Tag is missing, Error or Normal
                     if (_selectedElement.Tag == null || (_selectedElement.Tag is string tag && (tag == "Error" || tag == "Normal"))) 
                     {
                         // A Tag that is null, "Error" or "Normal" holds no custom colour, so red
                         // is used.
                         TxtElemErrorColor.SelectedColor = Brushes.Red;
                     }
                     else
                     {
                         try {
                            // If we saved a custom error color in Tag, parse it
                            if (_selectedElement.Tag != null)
                            {
                                // Any other Tag is parsed as a colour string. For example,
                                // "#FF00FF00" becomes a green SolidColorBrush. If parsing fails,
                                // the exception is swallowed and the picker keeps its previous
                                // colour. An empty or non-solid result also leaves it unchanged.
                                var tagStr = _selectedElement.Tag.ToString();
                                if (!string.IsNullOrEmpty(tagStr) && new BrushConverter().ConvertFromString(tagStr) is SolidColorBrush br)
                                    TxtElemErrorColor.SelectedColor = br;
                            }
                         } catch {}
                     }
                }
                
                // Set Style ComboBox Selection
                if (CmbProgressBarStyle != null)
                {
                    // Each item is cast to ComboBoxItem, so the list must hold only ComboBoxItems.
                    // The item whose Tag text equals _progressBarStyle is selected, and with no
                    // match the selection stays as it was.
                    foreach (ComboBoxItem item in CmbProgressBarStyle.Items)
                    {
                        if (item.Tag?.ToString() == _progressBarStyle)
                        {
                            CmbProgressBarStyle.SelectedItem = item;
                            break;
                        }
                    }
                }

                // HIDE Fill/Text/Border for Standard Bar if Frame is selected
                if (!string.IsNullOrEmpty(_progressBarStyle))
                {
                    // Frame selected - Hides Standard Properties
                    if (LblBgColor != null) LblBgColor.Visibility = Visibility.Collapsed;
                    if (TxtElemBgColor != null) TxtElemBgColor.Visibility = Visibility.Collapsed;
                    if (LblFgColor != null) LblFgColor.Visibility = Visibility.Collapsed;
                    if (TxtElemFgColor != null) TxtElemFgColor.Visibility = Visibility.Collapsed;
                    // This also hides the error-colour row that was made visible a few lines
                    // above, so a frame style shows none of the colour rows.
                    if (LblErrorColor != null) LblErrorColor.Visibility = Visibility.Collapsed;
                    if (TxtElemErrorColor != null) TxtElemErrorColor.Visibility = Visibility.Collapsed;
                }
            }
            else if (IsRankingElement(_selectedElement))
            {
                // Only the background row is hidden: the text colour stays editable and is filled
                // later from the ranking colour in _newsConfig.
                if (LblBgColor != null) LblBgColor.Visibility = Visibility.Collapsed;
                if (TxtElemBgColor != null) TxtElemBgColor.Visibility = Visibility.Collapsed;
            }
            else if (IsCustomVideo(_selectedElement))
            {
                if (LblBgColor != null) LblBgColor.Visibility = Visibility.Collapsed;
                if (TxtElemBgColor != null) TxtElemBgColor.Visibility = Visibility.Collapsed;
                if (LblFgColor != null) LblFgColor.Visibility = Visibility.Collapsed;
                if (TxtElemFgColor != null) TxtElemFgColor.Visibility = Visibility.Collapsed;
            }
            else if (IsTransparentWindowButton(_selectedElement))
            {
                if (LblBgColor != null) LblBgColor.Visibility = Visibility.Collapsed;
                if (TxtElemBgColor != null) TxtElemBgColor.Visibility = Visibility.Collapsed;
                if (LblFgColor != null) LblFgColor.Visibility = Visibility.Collapsed;
                if (TxtElemFgColor != null) TxtElemFgColor.Visibility = Visibility.Collapsed;
                if (PanelTransparentButtonOpacity != null) PanelTransparentButtonOpacity.Visibility = Visibility.Visible;
                // Opacity runs from 0 to 1 and is shown as a percentage. For example, 0.35 sets
                // the slider to 35 and the label to "35%".
                if (SldTransparentButtonOpacity != null) SldTransparentButtonOpacity.Value = Math.Round(_selectedElement.Opacity * 100);
                if (TxtTransparentButtonOpacityValue != null) TxtTransparentButtonOpacityValue.Text = Math.Round(_selectedElement.Opacity * 100) + "%";
            }

            // This uses the explicit Width and Height. An auto-sized element has NaN here, which
            // Math.Round leaves as NaN, unlike the position below, where NaN is shown as 0.
            if (TxtElemWidth != null) TxtElemWidth.Text = Math.Round(_selectedElement.Width).ToString();
            if (TxtElemHeight != null) TxtElemHeight.Text = Math.Round(_selectedElement.Height).ToString();
            // Canvas.GetLeft and Canvas.GetTop return NaN when no position was set, so such an
            // element is shown at 0,0.
            double l = Canvas.GetLeft(_selectedElement);
            double t = Canvas.GetTop(_selectedElement);
            if (TxtElemX != null) TxtElemX.Text = Math.Round(double.IsNaN(l) ? 0 : l).ToString();
            if (TxtElemY != null) TxtElemY.Text = Math.Round(double.IsNaN(t) ? 0 : t).ToString();

            // Colors
            if (_selectedElement is Control ctrl)
            {
                 // Only solid brushes are copied. With a gradient or image brush the picker keeps
                 // the colour it already had.
                 if (ctrl.Background is SolidColorBrush bgBrush && TxtElemBgColor != null) TxtElemBgColor.SelectedColor = bgBrush;
                 if (ctrl.Foreground is SolidColorBrush fgBrush && TxtElemFgColor != null) TxtElemFgColor.SelectedColor = fgBrush;
            }
            else if (_selectedElement is Border bEl)
            {
                // Border + TextBlock
                if (bEl.Background is SolidColorBrush brushBg && TxtElemBgColor != null) TxtElemBgColor.SelectedColor = brushBg;
                // A TextBlock child is read first. Otherwise the first TextBlock inside a
                // StackPanel child is used, and the loop stops at that TextBlock even if its brush
                // is not solid.
                if (bEl.Child is TextBlock txtBlock && txtBlock.Foreground is SolidColorBrush brushFg && TxtElemFgColor != null) TxtElemFgColor.SelectedColor = brushFg;
                // For Progress bar Standard
                else if (bEl.Child is StackPanel sp) {
                    foreach(var c in sp.Children) {
                        if (c is TextBlock tb) {
                            if (tb.Foreground is SolidColorBrush b && TxtElemFgColor != null) TxtElemFgColor.SelectedColor = b;
                            break;
                        }
                    }
                }
            }
            else if (_selectedElement is Panel pEl)
            {
                // Marquee Border
                if (pEl.Background is SolidColorBrush brushBg && TxtElemBgColor != null) TxtElemBgColor.SelectedColor = brushBg;
            }
            
            // Style (Square vs Rounded)
            if (CmbElemStyle != null) {
                // Only the top-left radius decides the style. A CornerRadius of 0,8,8,0 reads as
                // Square (index 0), and any positive top-left value reads as Rounded (index 1).
                if (_selectedElement is Border b) {
                    // Check corner radius
                    CmbElemStyle.SelectedIndex = (b.CornerRadius.TopLeft > 0) ? 1 : 0; // 1 = Rounded, 0 = Square
                } else if (_selectedElement is Button btn) {
                    CmbElemStyle.SelectedIndex = GetButtonCornerRadius(btn) > 0 ? 1 : 0;
                } else {
                    CmbElemStyle.SelectedIndex = 0;
                }
                // This is inside the CmbElemStyle null check, so the visual-style combo is synced
                // only when CmbElemStyle exists. The built-in buttons read their own style fields,
                // and custom buttons ask GetCurrentStyleKey.
                if (_selectedElement.Name == "SimStartButton" && CmbVisualButtonStyle != null)
                {
                    SelectComboBoxByTag(CmbVisualButtonStyle, _startButtonStyle);
                }
                else if (_selectedElement.Name == "SimNewsButton" && CmbVisualButtonStyle != null)
                {
                    SelectComboBoxByTag(CmbVisualButtonStyle, _newsButtonStyle);
                }
                else if (_selectedElement.Name == "SimInfoButton" && CmbVisualButtonStyle != null)
                {
                    SelectComboBoxByTag(CmbVisualButtonStyle, _infoButtonStyle);
                }
                else if (_selectedElement.Name == "SimWebsiteButton" && CmbVisualButtonStyle != null)
                {
                    SelectComboBoxByTag(CmbVisualButtonStyle, _websiteButtonStyle);
                }
                else if (_selectedElement.Name == "SimOptionsButton" && CmbVisualButtonStyle != null)
                {
                    SelectComboBoxByTag(CmbVisualButtonStyle, _optionsButtonStyle);
                }
                else if (IsCustomButton(_selectedElement) && CmbVisualButtonStyle != null)
                {
                    SelectComboBoxByTag(CmbVisualButtonStyle, GetCurrentStyleKey(_selectedElement));
                }
            }

            // For buttons, the style key decides what can be edited. Corner style needs a classic
            // style, colours need a colour-editable style, and the bold option is hidden for pack
            // styles. A transparent window button disables all three, whatever its style key.
            if (_selectedElement is Button)
            {
                bool isPackStyle = IsPackStyle(GetCurrentStyleKey(_selectedElement));
                bool isClassicStyle = IsClassicStyle(GetCurrentStyleKey(_selectedElement));
                bool isColorEditableStyle = IsColorEditableStyle(GetCurrentStyleKey(_selectedElement));
                bool isTransparentStyle = IsTransparentWindowButton(_selectedElement);
                if (CmbElemStyle != null) CmbElemStyle.IsEnabled = isClassicStyle && !isTransparentStyle;
                if (TxtElemBgColor != null) TxtElemBgColor.IsEnabled = isColorEditableStyle && !isTransparentStyle;
                if (TxtElemFgColor != null) TxtElemFgColor.IsEnabled = isColorEditableStyle && !isTransparentStyle;
                if (ChkVisualButtonBold != null)
                {
                    ChkVisualButtonBold.Visibility = (isPackStyle || isTransparentStyle) ? Visibility.Collapsed : Visibility.Visible;
                    ChkVisualButtonBold.IsEnabled = !isPackStyle && !isTransparentStyle;
                    // A hidden bold checkbox is also unchecked, so a pack or transparent button
                    // never keeps a checked state left over from another button.
                    ChkVisualButtonBold.IsChecked = !isPackStyle && !isTransparentStyle && GetButtonBoldState(_selectedElement);
                }
                if (PanelVisualButtonStyle != null && isTransparentStyle)
                {
                    PanelVisualButtonStyle.Visibility = Visibility.Collapsed;
                }
                // The classic-visuals panel is shown only for a classic, non-transparent button,
                // and it is filled from the button's stored options.
                if (PanelClassicButtonVisuals != null && isClassicStyle && !isTransparentStyle && _selectedElement is Button selectedClassicButton)
                {
                    PanelClassicButtonVisuals.Visibility = Visibility.Visible;
                    if (SldClassicButtonBgOpacity != null) SldClassicButtonBgOpacity.Value = GetButtonBackgroundOpacityPercent(selectedClassicButton);
                    if (TxtClassicButtonBgOpacityValue != null) TxtClassicButtonBgOpacityValue.Text = GetButtonBackgroundOpacityPercent(selectedClassicButton) + "%";
                    if (ChkClassicButtonHideBorder != null) ChkClassicButtonHideBorder.IsChecked = GetButtonHideBorder(selectedClassicButton);
                    if (ChkClassicButtonDisableHoverGlow != null) ChkClassicButtonDisableHoverGlow.IsChecked = GetButtonDisableHoverGlow(selectedClassicButton);
                    if (ChkClassicButtonTextZoom != null) ChkClassicButtonTextZoom.IsChecked = GetButtonEnableTextZoom(selectedClassicButton);
                    // A font size of zero or less shows as 16. A size of 14.6 shows as "15".
                    if (TxtClassicButtonFontSize != null) TxtClassicButtonFontSize.Text = Math.Round(selectedClassicButton.FontSize > 0 ? selectedClassicButton.FontSize : 16).ToString();
                    // If the stored glow hex is missing or unreadable, the picker shows
                    // Transparent.
                    if (TxtClassicButtonGlowColor != null) TxtClassicButtonGlowColor.SelectedColor = GetButtonOptionBrushFromHex(GetButtonGlowColorHex(selectedClassicButton), Brushes.Transparent);
                }
            }
            else
            {
                // Non-button elements get every editor enabled, and then the progress bar alone
                // has its corner-style combo turned off.
                if (CmbElemStyle != null) CmbElemStyle.IsEnabled = true;
                if (TxtElemBgColor != null) TxtElemBgColor.IsEnabled = true;
                if (TxtElemFgColor != null) TxtElemFgColor.IsEnabled = true;
                if (ChkVisualButtonBold != null)
                {
                    ChkVisualButtonBold.Visibility = Visibility.Collapsed;
                    ChkVisualButtonBold.IsChecked = false;
                }
                if (_selectedElement.Name == "SimProgressBar" && CmbElemStyle != null) CmbElemStyle.IsEnabled = false;
            }

            // Custom buttons and custom videos share the edit and delete buttons, and only their
            // captions differ.
            bool isSelectedCustomButton = IsCustomButton(_selectedElement) || IsCustomVideo(_selectedElement);
            if (BtnDeleteCustomButton != null)
            {
                BtnDeleteCustomButton.Visibility = isSelectedCustomButton ? Visibility.Visible : Visibility.Collapsed;
                BtnDeleteCustomButton.Content = IsCustomVideo(_selectedElement) ? "Eliminar video" : "Eliminar botón";
            }
            if (BtnEditCustomButton != null)
            {
                BtnEditCustomButton.Visibility = isSelectedCustomButton ? Visibility.Visible : Visibility.Collapsed;
                BtnEditCustomButton.Content = IsCustomVideo(_selectedElement) ? "Editar video" : "Editar botón";
            }

            // Ranking options are shown for ranking elements, server metrics and the marquee
            // alike.
            bool isRanking = IsRankingElement(_selectedElement) || IsServerMetricElement(_selectedElement) || _selectedElement.Name == "SimMarquee";
            bool isServerMetric = IsServerMetricElement(_selectedElement);
            if (PanelRankingOptions != null)
            {
                PanelRankingOptions.Visibility = isRanking ? Visibility.Visible : Visibility.Collapsed;
            }
            if (isRanking)
            {
                // The text colour comes from _newsConfig for four named elements. For example,
                // SimRankingGuilds uses GuildRankingTextColor. Any other element in this group
                // reads its foreground through GetElementForeground.
                string hex = _selectedElement.Name == "SimRankingResets"
                    ? _newsConfig.ResetRankingTextColor
                    : _selectedElement.Name == "SimRankingGuilds"
                        ? _newsConfig.GuildRankingTextColor
                        : _selectedElement.Name == "SimRankingMaster"
                            ? _newsConfig.MasterRankingTextColor
                            : _selectedElement.Name == "SimMappedNewsPanel"
                                ? _newsConfig.NewsPanelItemColor
                                : GetElementForeground(_selectedElement);
                // This overwrites any text colour assigned earlier in this call. A hex that cannot
                // be turned into a brush shows as white.
                if (TxtElemFgColor != null) TxtElemFgColor.SelectedColor = GetSolidBrushFromHex(hex, Brushes.White);
                // Runs after the colour is set, while _updatingPanel is still true.
                ApplyRankingOptionsToPanel();
            }

            if (_selectedElement.Name == "SimMarquee" && PanelMarqueeTypography != null)
            {
                PanelMarqueeTypography.Visibility = Visibility.Visible;
                var marqueeTextBlock = GetSimMarqueeTextBlock();
                if (TxtMarqueeFontSize != null)
                    TxtMarqueeFontSize.Text = Math.Round(marqueeTextBlock != null && marqueeTextBlock.FontSize > 0 ? marqueeTextBlock.FontSize : 14).ToString();
                if (ChkMarqueeBold != null)
                    ChkMarqueeBold.IsChecked = marqueeTextBlock?.FontWeight == FontWeights.Bold;
            }

            // Called before the flag is cleared, so these field assignments also happen while
            // _updatingPanel is true.
            SyncTransparentEditorFieldsFromElement(_selectedElement);
            _updatingPanel = false;
        }

        /// <summary>
        /// Copies position, size and opacity into the separate field set for the minimize or close
        /// transparent button. Any other element is ignored, and so is a transparent button with a
        /// different name.
        /// </summary>
        private void SyncTransparentEditorFieldsFromElement(FrameworkElement element)
        {
            if (!IsTransparentWindowButton(element)) return;

            double left = Canvas.GetLeft(element);
            double top = Canvas.GetTop(element);
            // Width is NaN when unset, and NaN > 0 is false, so the rendered ActualWidth is used
            // instead. For example, an ActualWidth of 31.6 is shown as "32".
            double width = element.Width > 0 ? element.Width : element.ActualWidth;
            double height = element.Height > 0 ? element.Height : element.ActualHeight;
            // An opacity of 0.5 becomes 50, written without a percent sign, unlike the panel
            // label.
            int opacity = (int)Math.Round(element.Opacity * 100);

            // The name picks which of the two field sets receives the values.
            if (element.Name == "SimTransparentMinimizeButton")
            {
                if (TxtTransparentMinimizeX != null) TxtTransparentMinimizeX.Text = Math.Round(double.IsNaN(left) ? 0 : left).ToString();
                if (TxtTransparentMinimizeY != null) TxtTransparentMinimizeY.Text = Math.Round(double.IsNaN(top) ? 0 : top).ToString();
                if (TxtTransparentMinimizeWidth != null) TxtTransparentMinimizeWidth.Text = Math.Round(width).ToString();
                if (TxtTransparentMinimizeHeight != null) TxtTransparentMinimizeHeight.Text = Math.Round(height).ToString();
                if (TxtTransparentMinimizeOpacity != null) TxtTransparentMinimizeOpacity.Text = opacity.ToString();
            }
            else if (element.Name == "SimTransparentCloseButton")
            {
                if (TxtTransparentCloseX != null) TxtTransparentCloseX.Text = Math.Round(double.IsNaN(left) ? 0 : left).ToString();
                if (TxtTransparentCloseY != null) TxtTransparentCloseY.Text = Math.Round(double.IsNaN(top) ? 0 : top).ToString();
                if (TxtTransparentCloseWidth != null) TxtTransparentCloseWidth.Text = Math.Round(width).ToString();
                if (TxtTransparentCloseHeight != null) TxtTransparentCloseHeight.Text = Math.Round(height).ToString();
                if (TxtTransparentCloseOpacity != null) TxtTransparentCloseOpacity.Text = opacity.ToString();
            }
        }
    }
}
