/*
 * Lets the admin add, edit, delete, save and reload user-defined buttons and MP4 video
 * placeholders on the SimulatorCanvas preview. Each custom button is tracked in three dictionaries
 * keyed by the element: _customButtons holds text and URL, and _customButtonStyles and
 * _customButtonBold hold its style and weight. Each video is tracked in _customVideos. These
 * entries are added and removed together with the canvas child. Elements count as custom only by
 * their Name prefix, which _customButtonCounter and _customVideoCounter number. Restore methods
 * clear the tracked elements and rebuild them from config lists, while the Build methods read
 * position, size and look back into new config objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Media.Effects;
using MuLauncher.Core.Models;
using MessageBox = System.Windows.MessageBox;
using ColorConverter = System.Windows.Media.ColorConverter;
using UserControl = System.Windows.Controls.UserControl;
using Button = System.Windows.Controls.Button;

namespace MuLauncher.Admin;

public partial class MainWindow
{
    /// <summary>
    /// Creates a custom button only after the dialog returns true; cancelling leaves the canvas,
    /// dictionaries and counter untouched. The counter is post-incremented inside the name, so if
    /// it holds 3 the button is named SimCustomButton3 and the counter becomes 4.
    /// </summary>
    private void BtnAddCustomButton_Click(object sender, RoutedEventArgs e)
    {
        // Without the canvas there is nothing to add to, so the dialog is not even shown.
        if (SimulatorCanvas == null) return;

        // PEDIR TEXTO Y URL ANTES DE CREAR EL BOTON
        if (!ShowCustomButtonDialog("BOTON",
                                    "https://",
                                    out var text,
                                    out var url))
        {
            return;
        }

        // CREAR EL BOTON REAL
        var button = new Button
        {
            Name = $"SimCustomButton{_customButtonCounter++}",
            Content = text,
            Width = 120,
            Height = 30,
            Cursor = System.Windows.Input.Cursors.Hand
        };

        // New buttons start at the fixed point (20, 480) with a 120 by 30 size, whatever else is
        // already placed there.
        Canvas.SetLeft(button, 20);
        Canvas.SetTop(button, 480);

        // These are the same three preview handlers that CreateSimCustomVideo wires to video
        // borders. Preview events tunnel, so they reach these handlers before the Button handles
        // the press itself.
        button.PreviewMouseLeftButtonDown += Element_MouseDown;
        button.PreviewMouseMove += Element_MouseMove;
        button.PreviewMouseLeftButtonUp += Element_MouseUp;

        SimulatorCanvas.Children.Add(button);

        // All three dictionaries get an entry, because deleting and clearing remove from each of
        // them and saving reads style and bold from them.
        _customButtons[button] = new CustomButtonInfo
        {
            Text = text,
            Url = url
        };

        _customButtonStyles[button] = "ClassicMinimal";
        _customButtonBold[button] = false;

        // The style key is applied first, so the brushes and visual options copied from
        // SimNewsButton below are assigned after it.
        ApplyStyleToSimButton(button, "ClassicMinimal");

        // Only actual Brush values are copied. If SimNewsButton is null or its brush is null, the
        // button keeps its current brush.
        if (SimNewsButton?.Background is Brush newsButtonBackground)
        {
            button.Background = newsButtonBackground;
        }

        if (SimNewsButton?.Foreground is Brush newsButtonForeground)
        {
            button.Foreground = newsButtonForeground;
        }

        // The rest of the look is copied from SimNewsButton through the same getters used when
        // saving. Font size falls back to 16 when SimNewsButton is null, because the lifted
        // comparison is then false, or when its size is not positive.
        ApplyButtonVisualOptions(
            button,
            GetButtonBackgroundOpacityPercent(SimNewsButton),
            GetButtonHideBorder(SimNewsButton),
            GetButtonGlowColorHex(SimNewsButton),
            SimNewsButton?.FontSize > 0 ? SimNewsButton.FontSize : 16,
            GetButtonDisableHoverGlow(SimNewsButton),
            GetButtonEnableTextZoom(SimNewsButton));

        SetButtonCornerRadius(button, GetButtonCornerRadius(SimNewsButton));

        SelectElement(button);
    }

    /// <summary>
    /// Deletes the selected element only if it is a custom video or a custom button; any other
    /// selection is left alone. Videos are checked first and have only their _customVideos entry to
    /// remove.
    /// </summary>
    private void BtnDeleteCustomButton_Click(object sender, RoutedEventArgs e)
    {
        if (_selectedElement == null)
            return;

        if (SimulatorCanvas == null)
            return;

        if (IsCustomVideo(_selectedElement))
        {
            SimulatorCanvas.Children.Remove(_selectedElement);
            _customVideos.Remove(_selectedElement);
            ClearSelection();
            return;
        }

        if (!IsCustomButton(_selectedElement))
            return;

        SimulatorCanvas.Children.Remove(_selectedElement);
        _customButtons.Remove(_selectedElement);
        _customButtonStyles.Remove(_selectedElement);
        _customButtonBold.Remove(_selectedElement);
        // Buttons lose their entries in all three dictionaries before the selection is cleared.
        ClearSelection();
    }

    /// <summary>
    /// Reopens the matching dialog for the selected custom video or button and applies the result.
    /// Cancelling, or any other kind of element, changes nothing.
    /// </summary>
    private void BtnEditCustomButton_Click(object sender, RoutedEventArgs e)
    {
        if (_selectedElement == null)
            return;

        if (IsCustomVideo(_selectedElement))
        {
            // A video border with no _customVideos entry is not edited, since its URL and mute
            // flag are read only from there.
            if (!_customVideos.TryGetValue(_selectedElement, out var videoInfo))
                return;

            if (!ShowCustomVideoDialog(videoInfo.Url, videoInfo.StartMuted, out var url, out var startMuted))
                return;

            videoInfo.Url = url;
            videoInfo.StartMuted = startMuted;

            // Walks the layout built by CreateSimCustomVideo: a Border, then a Grid whose child 1
            // is the StackPanel, whose children 1 and 2 are the URL and audio labels. Each index
            // is bounds- and type-checked, so an element of another shape only skips the label
            // update.
            if (_selectedElement is Border editVideoBorder &&
                editVideoBorder.Child is Grid editVideoGrid &&
                editVideoGrid.Children.Count > 1 &&
                editVideoGrid.Children[1] is StackPanel editVideoStack)
            {
                if (editVideoStack.Children.Count > 1 && editVideoStack.Children[1] is TextBlock txtEditedUrl)
                    txtEditedUrl.Text = url;
                if (editVideoStack.Children.Count > 2 && editVideoStack.Children[2] is TextBlock txtEditedAudio)
                    txtEditedAudio.Text = startMuted ? "Audio: desactivado" : "Audio: activado";
            }

            SelectElement(_selectedElement);
            return;
        }

        if (!IsCustomButton(_selectedElement))
            return;

        // IsCustomButton checks only the name, so this type test keeps a non-Button element that
        // carries the prefix from reaching the button code.
        if (_selectedElement is not Button button)
            return;

        // RECUPERAR TEXTO Y URL ACTUALES
        var info = _customButtons.TryGetValue(button, out var buttonInfo)
            ? buttonInfo
            : new CustomButtonInfo
            {
                Text = button.Content?.ToString() ?? "",
                Url = ""
            };

        // A blank stored text falls back to the visible Content, so the dialog shows the label the
        // button displays.
        var currentText = !string.IsNullOrWhiteSpace(info.Text)
            ? info.Text
            : (button.Content?.ToString() ?? "");

        var currentUrl = info.Url ?? "";

        if (!ShowCustomButtonDialog(currentText,
                                    currentUrl,
                                    out var newText,
                                    out var newUrl))
        {
            return;
        }

        button.Content = newText;
        // The entry is replaced with a new CustomButtonInfo. The style and bold entries are kept
        // as they were.
        _customButtons[button] = new CustomButtonInfo
        {
            Text = newText,
            Url = newUrl
        };

        SelectElement(button);
    }

    /// <summary>
    /// Matching is by case-insensitive name prefix. Any element named like SimCustomButton7 or
    /// simcustombutton7 counts, whether or not it is in _customButtons.
    /// </summary>
    private bool IsCustomButton(FrameworkElement element)
    {
        return element.Name.StartsWith("SimCustomButton", StringComparison.OrdinalIgnoreCase);
    }

    private bool IsCustomVideo(FrameworkElement element)
    {
        return element.Name.StartsWith("SimCustomVideo", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// This and IsServerMetricElement compare whole names with exact, case-sensitive equality,
    /// unlike the prefix checks above.
    /// </summary>
    private bool IsRankingElement(FrameworkElement element)
    {
        return element.Name == "SimRankingResets" ||
               element.Name == "SimRankingGuilds" ||
               element.Name == "SimRankingMaster" ||
               element.Name == "SimMappedNewsPanel";
    }

    private bool IsServerMetricElement(FrameworkElement element)
    {
        return element.Name == "SimUserCounter" ||
               element.Name == "SimPingSimulator" ||
               element.Name == "SimServerStatus";
    }

    /// <summary>
    /// Removes every tracked custom button from the canvas, then empties all three button
    /// dictionaries. The keys are copied with ToList before the loop. If SimulatorCanvas is null,
    /// nothing is removed or cleared.
    /// </summary>
    private void ClearCustomButtonsFromSimulator()
    {
        if (SimulatorCanvas == null)
            return;

        foreach (var element in _customButtons.Keys.ToList())
        {
            SimulatorCanvas.Children.Remove(element);
        }

        _customButtons.Clear();
        _customButtonStyles.Clear();
        _customButtonBold.Clear();

        // The selection is dropped only when it is a custom button; a selected built-in element
        // stays selected.
        if (_selectedElement != null && IsCustomButton(_selectedElement))
        {
            ClearSelection();
        }
    }

    /// <summary>
    /// Follows the same steps as ClearCustomButtonsFromSimulator, for _customVideos.
    /// </summary>
    private void ClearCustomVideosFromSimulator()
    {
        if (SimulatorCanvas == null)
            return;

        foreach (var element in _customVideos.Keys.ToList())
        {
            SimulatorCanvas.Children.Remove(element);
        }

        _customVideos.Clear();

        if (_selectedElement != null && IsCustomVideo(_selectedElement))
        {
            ClearSelection();
        }
    }

    /// <summary>
    /// Replaces all custom buttons with the saved list. The existing ones are cleared first, so a
    /// null or empty list leaves none. For a non-empty list, numbering restarts at 1: three items
    /// become SimCustomButton1 to SimCustomButton3 and leave the counter at 4.
    /// </summary>
    private void RestoreCustomButtonsFromConfig(IReadOnlyList<CustomButtonConfig>? items)
    {
        ClearCustomButtonsFromSimulator();

        if (items == null || items.Count == 0)
            return;

        _customButtonCounter = 1;

        foreach (var item in items)
        {
            // Missing values take the same defaults as new buttons: BOTON for blank text, and 120
            // by 30 for sizes of zero or less.
            var button = new Button
            {
                Name = $"SimCustomButton{_customButtonCounter++}",
                Content = string.IsNullOrWhiteSpace(item.Text) ? "BOTON" : item.Text,
                Width = item.Width > 0 ? item.Width : 120,
                Height = item.Height > 0 ? item.Height : 30,
                Cursor = System.Windows.Input.Cursors.Hand
            };

            // Saved X and Y are applied as they are, with no clamping to the canvas.
            Canvas.SetLeft(button, item.X);
            Canvas.SetTop(button, item.Y);

            button.PreviewMouseLeftButtonDown += Element_MouseDown;
            button.PreviewMouseMove += Element_MouseMove;
            button.PreviewMouseLeftButtonUp += Element_MouseUp;

            SimulatorCanvas.Children.Add(button);

            // The stored text comes from Content after the BOTON fallback, so a blank saved text
            // is stored as BOTON.
            _customButtons[button] = new CustomButtonInfo
            {
                Text = button.Content?.ToString() ?? "",
                Url = item.Url ?? ""
            };

            // A blank style key becomes ClassicMinimal, and that same key is both stored and
            // applied.
            var styleKey = string.IsNullOrWhiteSpace(item.StyleKey) ? "ClassicMinimal" : item.StyleKey;
            _customButtonStyles[button] = styleKey;
            _customButtonBold[button] = item.IsBold;

            ApplyStyleToSimButton(button, styleKey);

            // Saved colours are applied after the style. A blank colour string leaves the brush as
            // it stands after the style.
            if (!string.IsNullOrWhiteSpace(item.BgColor))
            {
                SetElementColor(button, item.BgColor, true);
            }

            if (!string.IsNullOrWhiteSpace(item.FgColor))
            {
                SetElementColor(button, item.FgColor, false);
            }

            // Bold is set on the button and also stored in _customButtonBold, so saving gets the
            // same value from either source.
            button.FontWeight = item.IsBold ? FontWeights.Bold : FontWeights.Normal;
            // Saved opacity, border, glow and zoom options go in unchanged. Only the font size
            // gets a default, 16, when the saved size is not positive.
            ApplyButtonVisualOptions(
                    button,
                    item.BgOpacity,
                    item.HideBorder,
                    item.HoverGlowColor,
                    item.FontSize > 0 ? item.FontSize : 16,
                    item.DisableHoverGlow,
                    item.EnableTextZoom);
            SetButtonCornerRadius(button, item.CornerRadius);
        }
    }

    /// <summary>
    /// Rebuilds the video placeholders from config, using 320 by 180 when a saved size is not
    /// positive. CreateSimCustomVideo registers each border in _customVideos itself, so this loop
    /// only adds it to the canvas.
    /// </summary>
    private void RestoreCustomVideosFromConfig(IReadOnlyList<CustomVideoConfig>? items)
    {
        ClearCustomVideosFromSimulator();

        if (items == null || items.Count == 0)
            return;

        // Numbering restarts, so the first restored video is SimCustomVideo1.
        _customVideoCounter = 1;

        foreach (var item in items)
        {
            var video = CreateSimCustomVideo(item.Url, item.StartMuted, item.X, item.Y,
                item.Width > 0 ? item.Width : 320,
                item.Height > 0 ? item.Height : 180);
            SimulatorCanvas.Children.Add(video);
        }
    }

    /// <summary>
    /// Turns each tracked Button back into a CustomButtonConfig and skips keys that are not
    /// Buttons. The list follows the enumeration order of _customButtons.
    /// </summary>
    private List<CustomButtonConfig> BuildCustomButtonsFromSimulator()
    {
        var result = new List<CustomButtonConfig>();

        foreach (var pair in _customButtons)
        {
            if (pair.Key is not Button button)
                continue;

            var info = pair.Value;

            // Canvas.GetLeft and GetTop return NaN when no position was set; such values are saved
            // as 0.
            var left = Canvas.GetLeft(button);
            var top = Canvas.GetTop(button);
            // An unset (NaN) Width or Height falls back to the laid-out ActualWidth or
            // ActualHeight. The int casts below truncate, so a width of 120.7 is saved as 120.
            var width = double.IsNaN(button.Width) ? button.ActualWidth : button.Width;
            var height = double.IsNaN(button.Height) ? button.ActualHeight : button.Height;

            // Content wins over the stored text, which is used only when Content is null. Style
            // falls back to ClassicMinimal, and bold falls back to the button's FontWeight, when
            // missing from the dictionaries. Font size is rounded, so 15.6 is saved as 16.
            result.Add(new CustomButtonConfig
            {
                Text = button.Content?.ToString() ?? info.Text ?? "",
                Url = info.Url ?? "",
                X = (int)(double.IsNaN(left) ? 0 : left),
                Y = (int)(double.IsNaN(top) ? 0 : top),
                Width = (int)(width > 0 ? width : button.ActualWidth),
                Height = (int)(height > 0 ? height : button.ActualHeight),
                CornerRadius = GetButtonCornerRadius(button),
                BgColor = GetColorHex(button.Background),
                FgColor = GetColorHex(button.Foreground),
                StyleKey = _customButtonStyles.TryGetValue(button, out var styleKey) ? styleKey : "ClassicMinimal",
                IsBold = _customButtonBold.TryGetValue(button, out var isBold) ? isBold : button.FontWeight == FontWeights.Bold,
                BgOpacity = GetButtonBackgroundOpacityPercent(button),
                HideBorder = GetButtonHideBorder(button),
                DisableHoverGlow = GetButtonDisableHoverGlow(button),
                EnableTextZoom = GetButtonEnableTextZoom(button),
                HoverGlowColor = GetButtonGlowColorHex(button),
                FontSize = (int)Math.Round(button.FontSize > 0 ? button.FontSize : 16)
            });
        }

        return result;
    }

    /// <summary>
    /// Does the same conversion for video placeholders. URL and mute flag come from the tracked
    /// info, not from the labels.
    /// </summary>
    private List<CustomVideoConfig> BuildCustomVideosFromSimulator()
    {
        var result = new List<CustomVideoConfig>();

        foreach (var pair in _customVideos)
        {
            var element = pair.Key;
            var info = pair.Value;

            var left = Canvas.GetLeft(element);
            var top = Canvas.GetTop(element);
            var width = double.IsNaN(element.Width) ? element.ActualWidth : element.Width;
            var height = double.IsNaN(element.Height) ? element.ActualHeight : element.Height;

            result.Add(new CustomVideoConfig
            {
                Url = info.Url ?? "",
                X = (int)(double.IsNaN(left) ? 0 : left),
                Y = (int)(double.IsNaN(top) ? 0 : top),
                Width = (int)(width > 0 ? width : element.ActualWidth),
                Height = (int)(height > 0 ? height : element.ActualHeight),
                StartMuted = info.StartMuted
            });
        }

        return result;
    }

    /// <summary>
    /// Builds a black placeholder border at the given position and size, showing a title, the URL
    /// and the audio state. The Grid holds the Rectangle at index 0 and the StackPanel at index 1,
    /// the order the video edit code indexes into. The border is named from the counter and
    /// registered in _customVideos here, but the caller adds it to the canvas.
    /// </summary>
    private Border CreateSimCustomVideo(string url, bool startMuted, int x, int y, int width, int height)
    {
        var title = new TextBlock
        {
            Text = "VIDEO MP4",
            Foreground = System.Windows.Media.Brushes.White,
            FontWeight = FontWeights.Bold,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            Margin = new System.Windows.Thickness(10, 0, 10, 6)
        };

        var urlText = new TextBlock
        {
            Text = url,
            Foreground = System.Windows.Media.Brushes.White,
            TextWrapping = System.Windows.TextWrapping.Wrap,
            TextTrimming = System.Windows.TextTrimming.CharacterEllipsis,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            VerticalAlignment = System.Windows.VerticalAlignment.Center,
            Margin = new System.Windows.Thickness(10)
        };

        var audioText = new TextBlock
        {
            Text = startMuted ? "Audio: desactivado" : "Audio: activado",
            Foreground = System.Windows.Media.Brushes.DeepSkyBlue,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            Margin = new System.Windows.Thickness(10, 6, 10, 0)
        };

        var border = new Border
        {
            Width = width,
            Height = height,
            Background = System.Windows.Media.Brushes.Black,
            BorderBrush = System.Windows.Media.Brushes.DeepSkyBlue,
            BorderThickness = new System.Windows.Thickness(2),
            Child = new Grid
            {
                Children =
                {
                    new Rectangle
                    {
                        // Alpha 200 out of 255 gives a mostly opaque black layer behind the
                        // labels.
                        Fill = new SolidColorBrush(System.Windows.Media.Color.FromArgb(200, 0, 0, 0))
                    },
                    new StackPanel
                    {
                        VerticalAlignment = System.Windows.VerticalAlignment.Center,
                        Children =
                        {
                            title,
                            urlText,
                            audioText
                        }
                    }
                }
            },
            Cursor = System.Windows.Input.Cursors.Hand,
            Name = $"SimCustomVideo{_customVideoCounter++}"
        };

        Canvas.SetLeft(border, x);
        Canvas.SetTop(border, y);

        border.PreviewMouseLeftButtonDown += Element_MouseDown;
        border.PreviewMouseMove += Element_MouseMove;
        border.PreviewMouseLeftButtonUp += Element_MouseUp;

        _customVideos[border] = new CustomVideoInfo
        {
            Url = url,
            StartMuted = startMuted
        };

        return border;
    }

    /// <summary>
    /// Shows a modal dialog owned by this window and returns true only when Accept passes
    /// validation. The out parameters get the initial values up front, as C# requires, so a
    /// cancelled dialog hands back the inputs with false. The click lambdas write into local result
    /// variables, which are copied out only after ShowDialog returns true.
    /// </summary>
    private bool ShowCustomVideoDialog(string initialUrl, bool initialStartMuted, out string url, out bool startMuted)
    {
        url = initialUrl;
        startMuted = initialStartMuted;

        var resultUrl = initialUrl;
        var resultStartMuted = initialStartMuted;

        var dialog = new Window
        {
            Title = "Configurar video MP4",
            Width = 430,
            Height = 340,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            ResizeMode = ResizeMode.NoResize,
            Owner = this
        };

        var panel = new StackPanel
        {
            Margin = new Thickness(15)
        };

        panel.Children.Add(new TextBlock
        {
            Text = "URL directa del video MP4:",
            Margin = new Thickness(0, 0, 0, 5)
        });

        var txtUrl = new TextBox
        {
            Text = initialUrl,
            Margin = new Thickness(0, 0, 0, 12)
        };
        panel.Children.Add(txtUrl);

        var chkStartMuted = new CheckBox
        {
            Content = "Iniciar con audio desactivado",
            IsChecked = initialStartMuted,
            Margin = new Thickness(0, 0, 0, 12)
        };
        panel.Children.Add(chkStartMuted);

        panel.Children.Add(new TextBlock
        {
            Text = "Importante: los navegadores basados en Chromium bloquean el autoplay cuando el video inicia con audio activo. Por eso, si dejas esta opción marcada, el launcher podrá reproducir el video automáticamente en silencio. Si luego el audio no se escucha, el usuario deberá habilitarlo desde el mezclador de audio de Windows para la sesión de WebView2. Si desactivas esta opción para iniciar con audio activo, el launcher mostrará un botón de reproducir con sonido y el usuario deberá hacer clic manualmente para comenzar la reproducción.",
            TextWrapping = System.Windows.TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 0, 12),
            Foreground = System.Windows.Media.Brushes.DimGray
        });

        var buttons = new StackPanel
        {
            Orientation = System.Windows.Controls.Orientation.Horizontal,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Right
        };

        var btnOk = new Button
        {
            Content = "Aceptar",
            Width = 90,
            Height = 28,
            Margin = new Thickness(0, 0, 10, 0),
            IsDefault = true
        };

        var btnCancel = new Button
        {
            Content = "Cancelar",
            Width = 90,
            Height = 28,
            IsCancel = true
        };

        btnOk.Click += (_, _) =>
        {
            resultUrl = (txtUrl.Text ?? string.Empty).Trim();
            if (!Uri.TryCreate(resultUrl, UriKind.Absolute, out var parsedUri) ||
                (parsedUri.Scheme != Uri.UriSchemeHttp && parsedUri.Scheme != Uri.UriSchemeHttps))
            {
                MessageBox.Show("Ingresa una URL válida HTTP o HTTPS para el video.", "Video", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // An indeterminate (null) checkbox counts as muted; only an explicit false means
            // starting with sound. Setting DialogResult closes the dialog, and ShowDialog then
            // returns true.
            resultStartMuted = chkStartMuted.IsChecked != false;
            dialog.DialogResult = true;
        };

        // Cancel sets DialogResult to false, so ShowDialog returns false and the method reports no
        // change.
        btnCancel.Click += (_, _) => dialog.DialogResult = false;

        buttons.Children.Add(btnOk);
        buttons.Children.Add(btnCancel);
        panel.Children.Add(buttons);

        dialog.Content = panel;

        if (dialog.ShowDialog() == true)
        {
            url = resultUrl;
            startMuted = resultStartMuted;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the string resource for the key. It returns the fallback when FindResource throws,
    /// as it does for a missing key, when the resource is not a string, or when the resource is
    /// blank. Every exception is caught, not only missing-key ones.
    /// </summary>
    private string GetResourceText(string key, string fallback)
    {
        try
        {
            var value = FindResource(key) as string;
            return string.IsNullOrWhiteSpace(value) ? fallback : value;
        }
        catch
        {
            return fallback;
        }
    }
}
