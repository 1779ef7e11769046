// A file named *.Designer.cs counts as generated code, where nullable annotations are off unless enabled here.
#nullable enable

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using MuLauncher.Admin.Controls;

namespace MuLauncher.Admin
{
    /// <summary>
    /// The interface designer: selection, drag and resize of the simulator elements, the property
    /// panel editors, and the preview helpers the simulator refresh calls.
    /// </summary>
    public partial class MainWindow
    {
        // Radius given by the "rounded" entry of CmbElemStyle (the launcher's default for rounded
        // panels such as the marquee and the news dropdown).
        private const int RoundedCornerRadius = 5;

        private FrameworkElement? _selectedElement;
        private FrameworkElement? _draggingElement;
        private Point _dragOffset;
        private ResizeAdorner? _resizeAdorner;
        private AdornerLayer? _resizeAdornerLayer;

        // Alignment state written by CheckAlignment and used by the Alt shortcuts.
        private FrameworkElement? _alignTarget;
        private double _alignTargetWidth;
        private double _alignTargetHeight;
        private double _alignTargetLeft;
        private double _alignTargetTop;
        private double _snapX;
        private double _snapY;
        private double _bestDeltaX;
        private double _bestDeltaY;
        // Guides are drawn, and a drag snaps, when an edge or centre is this close (px).
        private double _guideThreshold = 6;
        private bool _disableAutoSnap;
        private bool _updatingPanel;

        private readonly Dictionary<FrameworkElement, CustomButtonInfo> _customButtons = new();
        private readonly Dictionary<FrameworkElement, string> _customButtonStyles = new();
        private readonly Dictionary<FrameworkElement, bool> _customButtonBold = new();
        private readonly Dictionary<FrameworkElement, CustomVideoInfo> _customVideos = new();
        private int _customButtonCounter = 1;
        private int _customVideoCounter = 1;

        private string _startButtonStyle = "ClassicMinimal";
        private string _newsButtonStyle = "ClassicMinimal";
        private string _infoButtonStyle = "ClassicMinimal";
        private string _websiteButtonStyle = "ClassicMinimal";
        private string _optionsButtonStyle = "ClassicMinimal";
        // "" = the default progress bar style (CustomProgressBarStyle).
        private string _progressBarStyle = "";
        private bool _startButtonBold;
        private bool _newsButtonBold;
        private bool _infoButtonBold;
        private bool _websiteButtonBold;
        private bool _optionsButtonBold;

        // Background opacity (percent) and hidden border of the panels whose look is not kept in
        // NewsConfig; the defaults are those of LauncherConfig.
        private int _configForPreviewOpacityMarquee = 60;
        private int _configForPreviewOpacityServerStatus = 80;
        private int _configForPreviewOpacityUserCounter = 80;
        private int _configForPreviewOpacityPingSimulator = 80;
        private bool _configHideBorderMarquee;
        private bool _configHideBorderServerStatus;

        #region Selection, drag and resize

        private void Element_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is not FrameworkElement element || SimulatorCanvas == null) return;

            SelectElement(element);
            _draggingElement = element;
            _dragOffset = e.GetPosition(element);
            element.CaptureMouse();
            // Handled, so a simulator button is dragged instead of clicked.
            e.Handled = true;
        }

        private void Element_MouseMove(object sender, MouseEventArgs e)
        {
            if (_draggingElement == null || !ReferenceEquals(sender, _draggingElement) || e.LeftButton != MouseButtonState.Pressed)
                return;

            var position = e.GetPosition(SimulatorCanvas);
            double left = position.X - _dragOffset.X;
            double top = position.Y - _dragOffset.Y;

            CheckAlignment(_draggingElement, left, top);
            if (IsAutoSnapEnabled())
            {
                if (_bestDeltaX <= _guideThreshold) left = _snapX;
                if (_bestDeltaY <= _guideThreshold) top = _snapY;
            }

            Canvas.SetLeft(_draggingElement, left);
            Canvas.SetTop(_draggingElement, top);
            e.Handled = true;
        }

        private void Element_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_draggingElement == null) return;

            _draggingElement.ReleaseMouseCapture();
            _draggingElement = null;
            // The guide lines go; the hints stay, since the Alt shortcuts keep working on the
            // selection.
            AlignmentCanvas?.Children.Clear();
            UpdatePropertyPanel();
            e.Handled = true;
        }

        private void SimulatorCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks on the elements are handled by Element_MouseDown, so only a click on the
            // empty canvas (or the background image) gets here.
            ClearSelection();
        }

        private void SelectElement(FrameworkElement element)
        {
            RemoveResizeAdorner();
            _selectedElement = element;

            _resizeAdornerLayer = AdornerLayer.GetAdornerLayer(element);
            if (_resizeAdornerLayer != null)
            {
                _resizeAdorner = new ResizeAdorner(element);
                _resizeAdorner.ResizeChanging += ResizeAdorner_ResizeChanging;
                _resizeAdorner.ResizeCompleted += ResizeAdorner_ResizeCompleted;
                _resizeAdornerLayer.Add(_resizeAdorner);
            }

            if (PanelElementProperties != null) PanelElementProperties.Visibility = Visibility.Visible;
            if (TxtSelectedElement != null) TxtSelectedElement.Text = element.Name.Replace("Sim", "");
            // UpdatePropertyPanel only hides these two panels, so they are shown here for the
            // elements they apply to.
            if (PanelVisualButtonStyle != null)
                PanelVisualButtonStyle.Visibility = element is Button ? Visibility.Visible : Visibility.Collapsed;
            if (PanelProgressBarStyle != null)
                PanelProgressBarStyle.Visibility = element.Name == "SimProgressBar" ? Visibility.Visible : Visibility.Collapsed;

            UpdatePropertyPanel();
        }

        private void ClearSelection()
        {
            RemoveResizeAdorner();
            _selectedElement = null;
            _draggingElement = null;
            AlignmentCanvas?.Children.Clear();
            HideAlignmentTooltip();
            if (PanelElementProperties != null) PanelElementProperties.Visibility = Visibility.Collapsed;
        }

        private void RemoveResizeAdorner()
        {
            if (_resizeAdorner == null) return;
            _resizeAdornerLayer?.Remove(_resizeAdorner);
            _resizeAdorner = null;
            _resizeAdornerLayer = null;
        }

        private void ResizeAdorner_ResizeChanging(FrameworkElement element, double dirX, double dirY)
        {
            ApplyResizeAutoSnap(element, dirX, dirY);
            double left = Canvas.GetLeft(element);
            double top = Canvas.GetTop(element);
            CheckAlignment(element, double.IsNaN(left) ? 0 : left, double.IsNaN(top) ? 0 : top, true, dirX, dirY);
        }

        private void ResizeAdorner_ResizeCompleted()
        {
            AlignmentCanvas?.Children.Clear();
            UpdatePropertyPanel();
        }

        private bool IsAutoSnapEnabled() => !_disableAutoSnap;

        private bool IsTransparentWindowButton(FrameworkElement element) =>
            element.Name == "SimTransparentMinimizeButton" || element.Name == "SimTransparentCloseButton";

        #endregion

        #region Property panel

        private void TxtElemSize_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_updatingPanel || _selectedElement == null || sender is not TextBox box) return;
            if (!double.TryParse(box.Text, out var value)) return;

            if (ReferenceEquals(box, TxtElemX)) Canvas.SetLeft(_selectedElement, value);
            else if (ReferenceEquals(box, TxtElemY)) Canvas.SetTop(_selectedElement, value);
            else if (ReferenceEquals(box, TxtElemWidth) && value > 0) _selectedElement.Width = value;
            else if (ReferenceEquals(box, TxtElemHeight) && value > 0) _selectedElement.Height = value;

            // The transparent window buttons are written to the config from their own boxes.
            SyncTransparentEditorFieldsFromElement(_selectedElement);
        }

        private void ChkDisableAutoSnap_CheckedChanged(object sender, RoutedEventArgs e)
        {
            _disableAutoSnap = ChkDisableAutoSnap?.IsChecked == true;
        }

        private void CmbElemStyle_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_updatingPanel || _selectedElement == null || CmbElemStyle == null) return;

            // Index 0 = square, 1 = rounded. The radius is also kept in Tag, where the config
            // generation reads it for the simulator buttons, the marquee and the news dropdown.
            int radius = CmbElemStyle.SelectedIndex == 1 ? RoundedCornerRadius : 0;
            if (_selectedElement is Button button)
            {
                SetButtonCornerRadius(button, radius);
            }
            else if (_selectedElement is Border border)
            {
                border.CornerRadius = new CornerRadius(radius);
                border.Tag = radius;
            }
        }

        private void CmbVisualButtonStyle_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_updatingPanel || _selectedElement is not Button button) return;
            var styleKey = (CmbVisualButtonStyle?.SelectedItem as ComboBoxItem)?.Tag?.ToString();
            if (string.IsNullOrEmpty(styleKey)) return;

            switch (button.Name)
            {
                case "SimStartButton": _startButtonStyle = styleKey; break;
                case "SimNewsButton": _newsButtonStyle = styleKey; break;
                case "SimInfoButton": _infoButtonStyle = styleKey; break;
                case "SimWebsiteButton": _websiteButtonStyle = styleKey; break;
                case "SimOptionsButton": _optionsButtonStyle = styleKey; break;
                default:
                    if (IsCustomButton(button)) _customButtonStyles[button] = styleKey;
                    else return;
                    break;
            }

            ApplyStyleToSimButton(button, styleKey);
            // The new template gets the button's current visual options again.
            ApplyButtonVisualOptions(button,
                GetButtonBackgroundOpacityPercent(button),
                GetButtonHideBorder(button),
                GetButtonGlowColorHex(button),
                button.FontSize,
                GetButtonDisableHoverGlow(button),
                GetButtonEnableTextZoom(button));
            // Which editors apply depends on the style (classic or pack).
            UpdatePropertyPanel();
        }

        private void ChkVisualButtonBold_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (_updatingPanel || _selectedElement is not Button button) return;
            bool bold = ChkVisualButtonBold?.IsChecked == true;

            switch (button.Name)
            {
                case "SimStartButton": _startButtonBold = bold; break;
                case "SimNewsButton": _newsButtonBold = bold; break;
                case "SimInfoButton": _infoButtonBold = bold; break;
                case "SimWebsiteButton": _websiteButtonBold = bold; break;
                case "SimOptionsButton": _optionsButtonBold = bold; break;
                default:
                    if (IsCustomButton(button)) _customButtonBold[button] = bold;
                    else return;
                    break;
            }

            button.FontWeight = bold ? FontWeights.Bold : FontWeights.Normal;
        }

        private void CmbProgressBarStyle_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_updatingPanel) return;
            _progressBarStyle = (CmbProgressBarStyle?.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
            ApplyStyleToSimProgressBar(_progressBarStyle);
            // A framed style hides the colour editors of the standard bar.
            if (_selectedElement != null) UpdatePropertyPanel();
        }

        private void ClassicButtonBgOpacity_Changed(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (TxtClassicButtonBgOpacityValue != null) TxtClassicButtonBgOpacityValue.Text = Math.Round(e.NewValue) + "%";
            ApplyClassicButtonOptionsFromPanel();
        }

        private void ClassicButtonHideBorder_CheckedChanged(object sender, RoutedEventArgs e) => ApplyClassicButtonOptionsFromPanel();

        private void ClassicButtonDisableHoverGlow_CheckedChanged(object sender, RoutedEventArgs e) => ApplyClassicButtonOptionsFromPanel();

        private void ClassicButtonTextZoom_CheckedChanged(object sender, RoutedEventArgs e) => ApplyClassicButtonOptionsFromPanel();

        private void ClassicButtonFontSize_TextChanged(object sender, TextChangedEventArgs e) => ApplyClassicButtonOptionsFromPanel();

        /// <summary>
        /// Applies the classic-button editors (opacity, border, glow, font size, text zoom) to the
        /// selected button, where the GetButton* helpers read them back.
        /// </summary>
        private void ApplyClassicButtonOptionsFromPanel()
        {
            if (_updatingPanel || _selectedElement is not Button button) return;

            // An empty or invalid size keeps the button's current font size.
            double fontSize = double.TryParse(TxtClassicButtonFontSize?.Text, out var size) && size > 0 ? size : button.FontSize;
            ApplyButtonVisualOptions(button,
                (int)Math.Round(SldClassicButtonBgOpacity?.Value ?? 100),
                ChkClassicButtonHideBorder?.IsChecked == true,
                TxtClassicButtonGlowColor != null ? GetColorHex(TxtClassicButtonGlowColor.SelectedColor) : "",
                fontSize,
                ChkClassicButtonDisableHoverGlow?.IsChecked == true,
                ChkClassicButtonTextZoom?.IsChecked == true);
        }

        private void TransparentButtonOpacity_Changed(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (TxtTransparentButtonOpacityValue != null) TxtTransparentButtonOpacityValue.Text = Math.Round(e.NewValue) + "%";
            if (_updatingPanel || _selectedElement == null || !IsTransparentWindowButton(_selectedElement)) return;

            _selectedElement.Opacity = Math.Clamp(e.NewValue, 0, 100) / 100.0;
            // Copies the opacity into TxtTransparent*Opacity, which the config generation reads.
            SyncTransparentEditorFieldsFromElement(_selectedElement);
        }

        private void MarqueeFontSize_TextChanged(object sender, TextChangedEventArgs e) => ApplyMarqueeTypographyFromPanel();

        private void MarqueeBold_CheckedChanged(object sender, RoutedEventArgs e) => ApplyMarqueeTypographyFromPanel();

        private void ApplyMarqueeTypographyFromPanel()
        {
            if (_updatingPanel) return;
            // An empty or invalid size keeps the marquee's current one.
            double fontSize = double.TryParse(TxtMarqueeFontSize?.Text, out var size) && size > 0 ? size : GetSimMarqueeFontSize();
            ApplyMarqueeTypography(fontSize, ChkMarqueeBold?.IsChecked == true);
        }

        private void RankingOpacity_Changed(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (TxtRankingBgOpacityValue != null) TxtRankingBgOpacityValue.Text = Math.Round(e.NewValue) + "%";
            if (_updatingPanel || _selectedElement == null) return;

            int opacity = (int)Math.Round(e.NewValue);
            if (IsRankingElement(_selectedElement))
            {
                UpdateSelectedRankingConfig(bgOpacity: opacity);
            }
            else
            {
                switch (_selectedElement.Name)
                {
                    case "SimMarquee": _configForPreviewOpacityMarquee = opacity; break;
                    case "SimServerStatus": _configForPreviewOpacityServerStatus = opacity; break;
                    case "SimUserCounter": _configForPreviewOpacityUserCounter = opacity; break;
                    case "SimPingSimulator": _configForPreviewOpacityPingSimulator = opacity; break;
                }
            }
            UpdateSimulatorPreview();
        }

        private void RankingHideBorder_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (_updatingPanel || _selectedElement == null) return;
            bool hide = ChkRankingHideBorder?.IsChecked == true;
            if (_selectedElement.Name == "SimMarquee") _configHideBorderMarquee = hide;
            else if (_selectedElement.Name == "SimServerStatus") _configHideBorderServerStatus = hide;
            UpdateSimulatorPreview();
        }

        private void RankingPreview_Checked(object sender, RoutedEventArgs e)
        {
            if (_updatingPanel || _selectedElement == null || !IsRankingElement(_selectedElement)) return;

            // The expanded height is stored before collapsing, so expanding again restores it.
            SyncRankingLayoutFromSimulator();
            UpdateSelectedRankingConfig(collapsed: ReferenceEquals(sender, RbRankingCollapsed));
            UpdateSimulatorPreview();
            UpdatePropertyPanel();
        }

        /// <summary>
        /// Called by the constructor: the colour pickers raise ColorChanged on a user choice only.
        /// </summary>
        private void HookColorPickers()
        {
            TxtElemBgColor.ColorChanged += ElemBgColor_Changed;
            TxtElemFgColor.ColorChanged += ElemFgColor_Changed;
            TxtElemErrorColor.ColorChanged += ElemErrorColor_Changed;
            TxtClassicButtonGlowColor.ColorChanged += (s, e) => ApplyClassicButtonOptionsFromPanel();
            TxtRankingTitleColor.ColorChanged += RankingColor_Changed;
            TxtRankingPreTitleColor.ColorChanged += RankingColor_Changed;
            TxtRankingBgColor.ColorChanged += RankingColor_Changed;
            TxtRankingBorderColor.ColorChanged += RankingColor_Changed;
        }

        private void ElemBgColor_Changed(object sender, RoutedEventArgs e)
        {
            if (_selectedElement == null) return;
            SetElementColor(_selectedElement, GetColorHex(TxtElemBgColor.SelectedColor), true);
        }

        private void ElemFgColor_Changed(object sender, RoutedEventArgs e)
        {
            if (_selectedElement == null) return;
            var hex = GetColorHex(TxtElemFgColor.SelectedColor);
            // The rankings and the mapped news panel keep their text colour in NewsConfig.
            if (IsRankingElement(_selectedElement))
            {
                UpdateSelectedRankingConfig(textColor: hex);
                UpdateSimulatorPreview();
            }
            else
            {
                SetElementColor(_selectedElement, hex, false);
            }
        }

        private void ElemErrorColor_Changed(object sender, RoutedEventArgs e)
        {
            // The progress bar keeps its error colour as a string in Tag.
            if (SimProgressBar != null) SimProgressBar.Tag = GetColorHex(TxtElemErrorColor.SelectedColor);
        }

        private void RankingColor_Changed(object sender, RoutedEventArgs e)
        {
            if (_selectedElement == null || sender is not ColorPickerButton picker) return;
            var hex = GetColorHex(picker.SelectedColor);

            if (IsRankingElement(_selectedElement))
            {
                if (ReferenceEquals(picker, TxtRankingTitleColor)) UpdateSelectedRankingConfig(titleColor: hex);
                else if (ReferenceEquals(picker, TxtRankingPreTitleColor)) UpdateSelectedRankingConfig(preTitleColor: hex);
                else if (ReferenceEquals(picker, TxtRankingBgColor)) UpdateSelectedRankingConfig(bgColor: hex);
            }
            else if (_selectedElement is Border border)
            {
                // The marquee and the server panels: the colour goes on the element, where the
                // config generation reads it.
                if (ReferenceEquals(picker, TxtRankingBgColor))
                    border.Background = CreateRankingBackground(hex, GetPanelPreviewOpacity(border.Name));
                else if (ReferenceEquals(picker, TxtRankingBorderColor))
                    border.BorderBrush = picker.SelectedColor;
            }
            UpdateSimulatorPreview();
        }

        /// <summary>
        /// Fills the ranking options for the selected element. Ranking lists and the
        /// mapped news panel read NewsConfig and show the title, column and preview-mode editors;
        /// the marquee and the server panels read the element and show the border editors where
        /// the config has a border (marquee, server status).
        /// </summary>
        private void ApplyRankingOptionsToPanel()
        {
            if (_selectedElement == null) return;

            bool isList = IsRankingElement(_selectedElement);
            bool hasBorder = _selectedElement.Name == "SimMarquee" || _selectedElement.Name == "SimServerStatus";
            var listVisibility = isList ? Visibility.Visible : Visibility.Collapsed;
            var borderVisibility = hasBorder ? Visibility.Visible : Visibility.Collapsed;

            if (LblRankingTitleColorEditor != null) LblRankingTitleColorEditor.Visibility = listVisibility;
            if (TxtRankingTitleColor != null) TxtRankingTitleColor.Visibility = listVisibility;
            if (LblRankingPreTitleColorEditor != null) LblRankingPreTitleColorEditor.Visibility = listVisibility;
            if (TxtRankingPreTitleColor != null) TxtRankingPreTitleColor.Visibility = listVisibility;
            if (LblRankingPreviewMode != null) LblRankingPreviewMode.Visibility = listVisibility;
            if (PanelRankingPreviewMode != null) PanelRankingPreviewMode.Visibility = listVisibility;
            if (LblRankingBorderColorEditor != null) LblRankingBorderColorEditor.Visibility = borderVisibility;
            if (TxtRankingBorderColor != null) TxtRankingBorderColor.Visibility = borderVisibility;
            if (ChkRankingHideBorder != null) ChkRankingHideBorder.Visibility = borderVisibility;

            (string title, string preTitle, string bg, int opacity, bool collapsed) = _selectedElement.Name switch
            {
                "SimRankingResets" => (_newsConfig.ResetRankingTitleColor, _newsConfig.ResetRankingPreTitleColor, _newsConfig.ResetRankingBgColor, _newsConfig.ResetRankingBgOpacity, _newsConfig.ResetRankingCollapsed),
                "SimRankingGuilds" => (_newsConfig.GuildRankingTitleColor, _newsConfig.GuildRankingPreTitleColor, _newsConfig.GuildRankingBgColor, _newsConfig.GuildRankingBgOpacity, _newsConfig.GuildRankingCollapsed),
                "SimRankingMaster" => (_newsConfig.MasterRankingTitleColor, _newsConfig.MasterRankingPreTitleColor, _newsConfig.MasterRankingBgColor, _newsConfig.MasterRankingBgOpacity, _newsConfig.MasterRankingCollapsed),
                "SimMappedNewsPanel" => (_newsConfig.NewsPanelTitleColor, _newsConfig.NewsPanelPreTitleColor, _newsConfig.NewsPanelBgColor, _newsConfig.NewsPanelBgOpacity, _newsConfig.NewsPanelCollapsed),
                _ => ("", "", GetColorHex((_selectedElement as Border)?.Background ?? Brushes.Transparent), GetPanelPreviewOpacity(_selectedElement.Name), false)
            };

            if (TxtRankingTitleColor != null) TxtRankingTitleColor.SelectedColor = GetSolidBrushFromHex(title, Brushes.White);
            if (TxtRankingPreTitleColor != null) TxtRankingPreTitleColor.SelectedColor = GetSolidBrushFromHex(preTitle, Brushes.White);
            // The alpha comes from the opacity slider, so the picker shows the opaque colour.
            var bgBrush = GetSolidBrushFromHex(bg, Brushes.Black);
            if (TxtRankingBgColor != null) TxtRankingBgColor.SelectedColor = new SolidColorBrush(Color.FromRgb(bgBrush.Color.R, bgBrush.Color.G, bgBrush.Color.B));
            if (SldRankingBgOpacity != null) SldRankingBgOpacity.Value = opacity;
            if (TxtRankingBgOpacityValue != null) TxtRankingBgOpacityValue.Text = opacity + "%";
            if (TxtRankingBorderColor != null && _selectedElement is Border border)
                TxtRankingBorderColor.SelectedColor = border.BorderBrush as SolidColorBrush ?? Brushes.Transparent;
            if (ChkRankingHideBorder != null)
                ChkRankingHideBorder.IsChecked = _selectedElement.Name == "SimMarquee" ? _configHideBorderMarquee : _configHideBorderServerStatus;
            if (RbRankingCollapsed != null) RbRankingCollapsed.IsChecked = collapsed;
            if (RbRankingExpanded != null) RbRankingExpanded.IsChecked = !collapsed;
        }

        /// <summary>Writes the given values into the NewsConfig entry of the selected ranking panel.</summary>
        private void UpdateSelectedRankingConfig(string? titleColor = null, string? preTitleColor = null, string? textColor = null,
            string? bgColor = null, int? bgOpacity = null, bool? collapsed = null)
        {
            switch (_selectedElement?.Name)
            {
                case "SimRankingResets":
                    _newsConfig.ResetRankingTitleColor = titleColor ?? _newsConfig.ResetRankingTitleColor;
                    _newsConfig.ResetRankingPreTitleColor = preTitleColor ?? _newsConfig.ResetRankingPreTitleColor;
                    _newsConfig.ResetRankingTextColor = textColor ?? _newsConfig.ResetRankingTextColor;
                    _newsConfig.ResetRankingBgColor = bgColor ?? _newsConfig.ResetRankingBgColor;
                    _newsConfig.ResetRankingBgOpacity = bgOpacity ?? _newsConfig.ResetRankingBgOpacity;
                    _newsConfig.ResetRankingCollapsed = collapsed ?? _newsConfig.ResetRankingCollapsed;
                    break;
                case "SimRankingGuilds":
                    _newsConfig.GuildRankingTitleColor = titleColor ?? _newsConfig.GuildRankingTitleColor;
                    _newsConfig.GuildRankingPreTitleColor = preTitleColor ?? _newsConfig.GuildRankingPreTitleColor;
                    _newsConfig.GuildRankingTextColor = textColor ?? _newsConfig.GuildRankingTextColor;
                    _newsConfig.GuildRankingBgColor = bgColor ?? _newsConfig.GuildRankingBgColor;
                    _newsConfig.GuildRankingBgOpacity = bgOpacity ?? _newsConfig.GuildRankingBgOpacity;
                    _newsConfig.GuildRankingCollapsed = collapsed ?? _newsConfig.GuildRankingCollapsed;
                    break;
                case "SimRankingMaster":
                    _newsConfig.MasterRankingTitleColor = titleColor ?? _newsConfig.MasterRankingTitleColor;
                    _newsConfig.MasterRankingPreTitleColor = preTitleColor ?? _newsConfig.MasterRankingPreTitleColor;
                    _newsConfig.MasterRankingTextColor = textColor ?? _newsConfig.MasterRankingTextColor;
                    _newsConfig.MasterRankingBgColor = bgColor ?? _newsConfig.MasterRankingBgColor;
                    _newsConfig.MasterRankingBgOpacity = bgOpacity ?? _newsConfig.MasterRankingBgOpacity;
                    _newsConfig.MasterRankingCollapsed = collapsed ?? _newsConfig.MasterRankingCollapsed;
                    break;
                case "SimMappedNewsPanel":
                    _newsConfig.NewsPanelTitleColor = titleColor ?? _newsConfig.NewsPanelTitleColor;
                    _newsConfig.NewsPanelPreTitleColor = preTitleColor ?? _newsConfig.NewsPanelPreTitleColor;
                    _newsConfig.NewsPanelItemColor = textColor ?? _newsConfig.NewsPanelItemColor;
                    _newsConfig.NewsPanelBgColor = bgColor ?? _newsConfig.NewsPanelBgColor;
                    _newsConfig.NewsPanelBgOpacity = bgOpacity ?? _newsConfig.NewsPanelBgOpacity;
                    _newsConfig.NewsPanelCollapsed = collapsed ?? _newsConfig.NewsPanelCollapsed;
                    break;
            }
        }

        private int GetPanelPreviewOpacity(string elementName) => elementName switch
        {
            "SimMarquee" => _configForPreviewOpacityMarquee,
            "SimServerStatus" => _configForPreviewOpacityServerStatus,
            "SimUserCounter" => _configForPreviewOpacityUserCounter,
            "SimPingSimulator" => _configForPreviewOpacityPingSimulator,
            _ => 100
        };

        private void SelectComboBoxByTag(ComboBox combo, string tag)
        {
            foreach (var item in combo.Items)
            {
                if (item is ComboBoxItem cbi && string.Equals(cbi.Tag?.ToString(), tag, StringComparison.OrdinalIgnoreCase))
                {
                    combo.SelectedItem = cbi;
                    return;
                }
            }
        }

        private string GetCurrentStyleKey(FrameworkElement element) => element.Name switch
        {
            "SimStartButton" => _startButtonStyle,
            "SimNewsButton" => _newsButtonStyle,
            "SimInfoButton" => _infoButtonStyle,
            "SimWebsiteButton" => _websiteButtonStyle,
            "SimOptionsButton" => _optionsButtonStyle,
            _ => _customButtonStyles.TryGetValue(element, out var styleKey) ? styleKey : "ClassicMinimal"
        };

        private bool GetButtonBoldState(FrameworkElement element) => element.Name switch
        {
            "SimStartButton" => _startButtonBold,
            "SimNewsButton" => _newsButtonBold,
            "SimInfoButton" => _infoButtonBold,
            "SimWebsiteButton" => _websiteButtonBold,
            "SimOptionsButton" => _optionsButtonBold,
            _ => _customButtonBold.TryGetValue(element, out var bold) ? bold : element is Control c && c.FontWeight == FontWeights.Bold
        };

        #endregion

        #region Button visual options (ButtonVisualOptions attached properties)

        private int GetButtonBackgroundOpacityPercent(Button? button) =>
            button == null ? 100 : (int)Math.Round(ButtonVisualOptions.GetBackgroundOpacity(button) * 100);

        private bool GetButtonHideBorder(Button? button) =>
            button != null && ButtonVisualOptions.GetHideBorder(button);

        private bool GetButtonDisableHoverGlow(Button? button) =>
            button != null && !ButtonVisualOptions.GetEnableHoverGlow(button);

        private bool GetButtonEnableTextZoom(Button? button) =>
            button != null && ButtonVisualOptions.GetEnableTextZoom(button);

        /// <summary>"" when no glow colour is set (no brush, or a fully transparent one).</summary>
        private string GetButtonGlowColorHex(Button? button) =>
            button != null && ButtonVisualOptions.GetHoverGlowBrush(button) is SolidColorBrush glow && glow.Color.A > 0
                ? glow.Color.ToString()
                : "";

        private int GetButtonCornerRadius(Button? button) =>
            button == null ? 0 : (int)Math.Round(ButtonVisualOptions.GetCornerRadius(button).TopLeft);

        private void SetButtonCornerRadius(Button button, int radius)
        {
            radius = Math.Max(0, radius);
            ButtonVisualOptions.SetCornerRadius(button, new CornerRadius(radius));
            // The config generation reads the radius of the simulator buttons from Tag.
            button.Tag = radius;
        }

        #endregion

        #region Previews

        private SolidColorBrush GetSolidBrushFromHex(string color, SolidColorBrush fallback) =>
            GetBrushFromHex(color, fallback) as SolidColorBrush ?? fallback;

        private List<RankingRow> BuildResetRankingPreview(int count)
        {
            var foreground = GetBrushFromHex(_newsConfig.ResetRankingTextColor, Brushes.White);
            var rows = new List<RankingRow>();
            for (int i = 1; i <= count; i++)
                rows.Add(new RankingRow { Col1 = $"Personaje{i}", Col2 = (100 - i).ToString(), Col3 = "400", Foreground = foreground });
            return rows;
        }

        private List<RankingRow> BuildGuildRankingPreview(int count)
        {
            var foreground = GetBrushFromHex(_newsConfig.GuildRankingTextColor, Brushes.White);
            var rows = new List<RankingRow>();
            for (int i = 1; i <= count; i++)
                rows.Add(new RankingRow { Col1 = $"Guild{i}", Col2 = (5000 - i * 100).ToString(), Col3 = "", Foreground = foreground });
            return rows;
        }

        private List<RankingRow> BuildMasterRankingPreview(int count)
        {
            var foreground = GetBrushFromHex(_newsConfig.MasterRankingTextColor, Brushes.White);
            var rows = new List<RankingRow>();
            for (int i = 1; i <= count; i++)
                rows.Add(new RankingRow { Col1 = $"Personaje{i}", Col2 = (50 - i).ToString(), Col3 = (100 - i).ToString(), Foreground = foreground });
            return rows;
        }

        /// <summary>
        /// The mapped news panel, drawn from NewsConfig like the ranking panels. With
        /// updateNewsLayout the panel height also follows the collapsed state and stored height.
        /// </summary>
        private void UpdateMappedNewsPanelPreview(bool updateNewsLayout)
        {
            if (SimMappedNewsPanel == null) return;

            SimMappedNewsPanel.Visibility = ChkShowMappedNews?.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            if (SimMappedNewsTitle != null)
                SimMappedNewsTitle.Foreground = GetBrushFromHex(_newsConfig.NewsPanelTitleColor, Brushes.White);
            if (SimMappedNewsColTitle != null)
                SimMappedNewsColTitle.Foreground = GetBrushFromHex(_newsConfig.NewsPanelPreTitleColor, Brushes.White);
            if (SimMappedNewsList != null && SimMappedNewsPanel.Visibility == Visibility.Visible)
            {
                var foreground = GetBrushFromHex(_newsConfig.NewsPanelItemColor, Brushes.White);
                var rows = new List<RankingRow>();
                int n = ParseRankingCount(TxtNewsMaxItems?.Text ?? "", 5);
                for (int i = 1; i <= n; i++)
                    rows.Add(new RankingRow { Col1 = $"Noticia de ejemplo {i}", Foreground = foreground });
                SimMappedNewsList.ItemsSource = rows;
            }
            if (SimMappedNewsArrow != null)
                SimMappedNewsArrow.Text = _newsConfig.NewsPanelCollapsed ? "▶" : "▼";
            if (SimMappedNewsBody != null)
                SimMappedNewsBody.Visibility = _newsConfig.NewsPanelCollapsed ? Visibility.Collapsed : Visibility.Visible;

            SimMappedNewsPanel.Background = CreateRankingBackground(_newsConfig.NewsPanelBgColor, _newsConfig.NewsPanelBgOpacity);

            if (!updateNewsLayout) return;
            if (_newsConfig.NewsPanelCollapsed)
                SimMappedNewsPanel.Height = GetCollapsedHeight(SimMappedNewsHeader);
            else if (_newsConfig.NewsPanelHeight > GetCollapsedHeight(SimMappedNewsHeader) + 4)
                SimMappedNewsPanel.Height = _newsConfig.NewsPanelHeight;
            else
                SimMappedNewsPanel.Height = double.NaN;
        }

        /// <summary>
        /// Server status, user counter and ping: shown as the launcher shows them (the counter and
        /// the ping only with the status on), with sample values and the configured opacity.
        /// </summary>
        private void UpdateServerMetricsPreview()
        {
            bool statusOn = ChkEnableServerStatus?.IsChecked == true;

            if (SimServerStatus != null)
            {
                SimServerStatus.Visibility = statusOn ? Visibility.Visible : Visibility.Collapsed;
                SimServerStatus.Background = CreateRankingBackground(GetColorHex(SimServerStatus.Background), _configForPreviewOpacityServerStatus);
                // As in the launcher, the border goes only when hidden and the background is under 10%.
                SimServerStatus.BorderThickness = new Thickness(_configHideBorderServerStatus && _configForPreviewOpacityServerStatus < 10 ? 0 : 1);
            }
            if (SimServerStatusValueText != null) SimServerStatusValueText.Text = "En línea";

            if (SimUserCounter != null)
            {
                SimUserCounter.Visibility = statusOn && ChkEnableUserCounter?.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
                SimUserCounter.Background = CreateRankingBackground(GetColorHex(SimUserCounter.Background), _configForPreviewOpacityUserCounter);
            }
            if (SimUserCounterText != null) SimUserCounterText.Text = "Usuarios conectados: 128";

            if (SimPingSimulator != null)
            {
                SimPingSimulator.Visibility = statusOn && ChkEnablePingSimulator?.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
                SimPingSimulator.Background = CreateRankingBackground(GetColorHex(SimPingSimulator.Background), _configForPreviewOpacityPingSimulator);
            }
            if (SimPingSimulatorText != null) SimPingSimulatorText.Text = "Ping: 42 ms";
        }

        private void UpdateMarqueePreviewVisual()
        {
            if (SimMarquee == null) return;

            SimMarquee.Visibility = ChkDisableMarquee?.IsChecked == true ? Visibility.Collapsed : Visibility.Visible;
            SimMarquee.Background = CreateRankingBackground(GetColorHex(SimMarquee.Background), _configForPreviewOpacityMarquee);
            SimMarquee.BorderThickness = new Thickness(_configHideBorderMarquee && _configForPreviewOpacityMarquee < 10 ? 0 : 1);
        }

        /// <summary>
        /// The minimize and close buttons and the drag zone at the top exist only in the
        /// transparent launcher; they are placed from the TxtTransparent* boxes the config is
        /// generated from (same defaults).
        /// </summary>
        private void UpdateTransparentSimulatorButtons()
        {
            var visibility = IsTransparentLauncherModeSelected() ? Visibility.Visible : Visibility.Collapsed;
            if (SimReservedHeaderArea != null)
            {
                SimReservedHeaderArea.Visibility = visibility;
                SimReservedHeaderArea.Height = int.TryParse(TxtTransparentDragZoneHeight?.Text, out var dragHeight) && dragHeight > 0 ? dragHeight : 48;
            }
            if (SimTransparentMinimizeButton != null)
            {
                SimTransparentMinimizeButton.Visibility = visibility;
                PlaceTransparentButton(SimTransparentMinimizeButton, TxtTransparentMinimizeX, TxtTransparentMinimizeY,
                    TxtTransparentMinimizeWidth, TxtTransparentMinimizeHeight, TxtTransparentMinimizeOpacity, 994);
            }
            if (SimTransparentCloseButton != null)
            {
                SimTransparentCloseButton.Visibility = visibility;
                PlaceTransparentButton(SimTransparentCloseButton, TxtTransparentCloseX, TxtTransparentCloseY,
                    TxtTransparentCloseWidth, TxtTransparentCloseHeight, TxtTransparentCloseOpacity, 1036);
            }
        }

        private static void PlaceTransparentButton(Button button, TextBox? x, TextBox? y, TextBox? width, TextBox? height, TextBox? opacity, int defaultX)
        {
            Canvas.SetLeft(button, int.TryParse(x?.Text, out var left) ? left : defaultX);
            Canvas.SetTop(button, int.TryParse(y?.Text, out var top) ? top : 10);
            button.Width = int.TryParse(width?.Text, out var w) && w > 0 ? w : 34;
            button.Height = int.TryParse(height?.Text, out var h) && h > 0 ? h : 34;
            button.Opacity = Math.Clamp(int.TryParse(opacity?.Text, out var o) ? o : 67, 0, 100) / 100.0;
        }

        private void UpdateTransparentLauncherPanelVisibility()
        {
            if (PanelTransparentLauncherConfig != null)
                PanelTransparentLauncherConfig.Visibility = IsTransparentLauncherModeSelected() ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion

        #region Dimensions, interface mode, fullscreen preview

        private void RbDimension_Checked(object sender, RoutedEventArgs e)
        {
            // Also raised while the window is being built, before the simulator exists.
            if (SimulatorHostGrid == null) return;

            // The size of SimulatorHostGrid is the launcher size written to the config.
            bool hd = RbDimensionHD?.IsChecked == true || RbDimensionHDTransparent?.IsChecked == true;
            SimulatorHostGrid.Width = hd ? 1080 : 800;
            SimulatorHostGrid.Height = hd ? 720 : 600;

            UpdateTransparentLauncherPanelVisibility();
            RefreshSelectedSimulatorBackground();
            UpdateTransparentSimulatorButtons();
            UpdateFullscreenPreviewState();
        }

        private void RbInterfaceMode_Checked(object sender, RoutedEventArgs e)
        {
            if (PanelCustomInterfaceControls != null)
                PanelCustomInterfaceControls.Visibility = RbCustomInterface?.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ChkFullscreenPreview_Checked(object sender, RoutedEventArgs e) => UpdateFullscreenPreviewState();

        private void SimulatorScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e) => UpdateFullscreenPreviewState();

        /// <summary>
        /// With the full preview on, the simulator is scaled to fit the visible area (keeping its
        /// proportions); otherwise it is shown at its real size, scrolling if needed.
        /// </summary>
        private void UpdateFullscreenPreviewState()
        {
            if (SimulatorHostGrid == null || SimulatorScrollViewer == null) return;

            if (ChkFullscreenPreview?.IsChecked != true)
            {
                SimulatorHostGrid.LayoutTransform = Transform.Identity;
                return;
            }

            double scale = Math.Min(SimulatorScrollViewer.ActualWidth / SimulatorHostGrid.Width,
                SimulatorScrollViewer.ActualHeight / SimulatorHostGrid.Height);
            // NaN (no explicit size) and 0 (not laid out yet) leave the current scale.
            if (scale > 0 && !double.IsInfinity(scale))
                SimulatorHostGrid.LayoutTransform = new ScaleTransform(scale, scale);
        }

        #endregion

        private void BtnAddCustomVideo_Click(object sender, RoutedEventArgs e)
        {
            if (SimulatorCanvas == null) return;

            if (!ShowCustomVideoDialog("https://", true, out var url, out var startMuted))
                return;

            // Same default size as a restored video without one.
            var video = CreateSimCustomVideo(url, startMuted, 20, 20, 320, 180);
            SimulatorCanvas.Children.Add(video);
            SelectElement(video);
        }
    }
}
