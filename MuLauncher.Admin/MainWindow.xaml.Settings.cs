/*
 * Saves and reads the admin settings JSON file, loads settings from a chosen DLL, drives the
 * launcher preview simulator, and builds the update URLs. Saving maps the form into a new
 * AdminSettings object, while UpdateStoredSettings does a read, change and write of the existing
 * file. The simulator code looks up button and progress-bar styles in the window's resources and
 * then the application's, and applies hex colors through BrushConverter. Window_Loaded merges the
 * style dictionaries before the simulator starts styling its controls. The base and manifest URLs
 * come from the _licenseDomainHost and _licenseUpdatesFolder fields.
 */
using Assembly = System.Reflection.Assembly;
using BindingFlags = System.Reflection.BindingFlags;
using Brushes = System.Windows.Media.Brushes;
using ButtonInteractionShape = MuLauncher.Core.Models.ButtonInteractionShape;
using CheckBox = System.Windows.Controls.CheckBox;
using CommonDialog = Microsoft.Win32.CommonDialog;
using ComboBox = System.Windows.Controls.ComboBox;
using CommonItemDialog = Microsoft.Win32.CommonItemDialog;
using ComboBoxItem = System.Windows.Controls.ComboBoxItem;
using ButtonStyleCatalog = MuLauncher.Core.Models.ButtonStyleCatalog;
using Control = System.Windows.Controls.Control;
using ControlTemplate = System.Windows.Controls.ControlTemplate;
using Convert = System.Convert;
using CornerRadius = System.Windows.CornerRadius;
using Decorator = System.Windows.Controls.Decorator;
using DependencyObject = System.Windows.DependencyObject;
using Directory = System.IO.Directory;
using DoubleAnimation = System.Windows.Media.Animation.DoubleAnimation;
using DropShadowEffect = System.Windows.Media.Effects.DropShadowEffect;
using File = System.IO.File;
using FileDialog = Microsoft.Win32.FileDialog;
using FontWeight = System.Windows.FontWeight;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;
using Panel = System.Windows.Controls.Panel;
using Path = System.IO.Path;
using Style = System.Windows.Style;
using TextBlock = System.Windows.Controls.TextBlock;
using Thickness = System.Windows.Thickness;
using Uri = System.Uri;
using FrameworkElement = System.Windows.FrameworkElement;
using VisualTreeHelper = System.Windows.Media.VisualTreeHelper;
using Stretch = System.Windows.Media.Stretch;
using CornerRadiusConverter = System.Windows.CornerRadiusConverter;
using BrushConverter = System.Windows.Media.BrushConverter;
using Rect = System.Windows.Rect;

namespace MuLauncher.Admin;

public partial class MainWindow
{
    /// <summary>
    /// Reads the stored settings, lets the caller change them, and writes them back, so fields the
    /// caller does not touch keep their saved values.
    /// </summary>
    private void UpdateStoredSettings(Action<AdminSettings> mutate)
    {
        try
        {
            // A missing file starts from defaults; the ?? also covers a file whose JSON
            // deserializes to null, for example the literal text null.
            var settings = File.Exists(SettingsFile)
                ? (Newtonsoft.Json.JsonConvert.DeserializeObject<AdminSettings>(File.ReadAllText(SettingsFile)) ?? new AdminSettings())
                : new AdminSettings();
            // Any exception from reading, parsing, the callback or writing is swallowed by the
            // catch below, so a failed update is lost without notice.
            mutate(settings);
            File.WriteAllText(SettingsFile, Newtonsoft.Json.JsonConvert.SerializeObject(settings, Newtonsoft.Json.Formatting.Indented));
        }
        catch
        {
            // Silent
        }
    }

    private void BtnSaveSettings_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Builds a fresh object from the form, so the file is overwritten with exactly these
            // values. A port box holding "2121" saves 2121, while "abc" or an empty box saves 21.
            // BaseUrl comes from the license domain and updates folder fields, not from a text
            // box.
            var mapped = new AdminSettings
            {
                SourceDir = TxtSourceDir.Text,
                PatchName = TxtPatchName.Text,
                BaseUrl = BuildUpdatesBaseUrl(),
                FtpHost = TxtFtpHost.Text,
                FtpUser = TxtFtpUser.Text,
                FtpPort = int.TryParse(TxtFtpPort.Text, out var port) ? port : 21,
                FtpPassword = TxtFtpPass.Password,
                FtpRemotePath = TxtFtpRemotePath.Text,
                DetectedHostingFreeBytes = _detectedHostingFreeBytes,
                CpanelApiUnavailable = _cpanelApiUnavailable,
                LicenseUser = TxtLicenseUser.Text,
                LicensePassword = TxtLicensePass.Password,
                LicenseUrl = TxtLicenseUrl.Text,
                LicenseDomain = _licenseDomainHost,
                LicenseUpdatesFolder = _licenseUpdatesFolder,
                UsesOneDriveMode = TglOneDriveMode?.IsChecked == true
            };
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(mapped, Newtonsoft.Json.Formatting.Indented);
            File.WriteAllText(SettingsFile, json);
            MessageBox.Show("Configuración guardada correctamente.");
            // License validation starts without being awaited, after the file is written and the
            // confirmation has been shown.
            _ = ValidateLicenseAsync();
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Error al guardar configuración: {ex.Message}");
        }
    }

    private void BtnBrowseSource_Click(object sender, RoutedEventArgs e)
    {
        // Single-folder picker; the chosen path only fills the text box and is persisted when the
        // settings are saved.
        var dialog = new Microsoft.Win32.OpenFolderDialog
        {
            Title = "Seleccionar carpeta de archivos para el update",
            Multiselect = false
        };

        if (dialog.ShowDialog() == true)
        {
            TxtSourceDir.Text = dialog.FolderName;
        }
    }

    private void BtnLoadConfig_Click(object sender, RoutedEventArgs e)
    {
        var openFileDialog = new OpenFileDialog
        {
            Title = "Seleccionar Launcher.Config.dll",
            Filter = "DLL Files (*.dll)|*.dll",
            FileName = "Launcher.Config.dll"
        };

        if (openFileDialog.ShowDialog() == true)
        {
            try
            {
                // Any exception from reading the DLL reaches the catch below and is shown to the
                // user instead of the success message.
                LoadConfigFromDll(openFileDialog.FileName);
                MessageBox.Show("Configuración cargada correctamente en los campos.");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error al leer la DLL: " + ex.Message);
            }
        }
    }

    // SIMULATOR LOGIC
    private void ApplyStyleToSimProgressBar(string styleKey)
    {
        if (SimProgressBar == null) return;

        // An empty key falls back to the application-level CustomProgressBarStyle; if that
        // resource is missing, the current style stays.
        if (string.IsNullOrEmpty(styleKey))
        {
            if (Application.Current.TryFindResource("CustomProgressBarStyle") is Style gStyle)
                SimProgressBar.Style = gStyle;
            return;
        }

        try
        {
            // Window resources are searched before application resources, so a window-level style
            // with the same key wins.
            var styleObj = TryFindResource(styleKey) as Style;
            if (styleObj == null) styleObj = Application.Current.TryFindResource(styleKey) as Style;

            if (styleObj != null)
            {
                SimProgressBar.Style = styleObj;

                // Local values, such as colors set by SetElementColor, take precedence over style
                // setters in WPF, so they are cleared to let the new style's colors show.
                SimProgressBar.ClearValue(Control.BackgroundProperty);
                SimProgressBar.ClearValue(Control.ForegroundProperty);
                SimProgressBar.ClearValue(Control.BorderBrushProperty);
                SimProgressBar.ClearValue(Control.BorderThicknessProperty);
                SimProgressBar.UpdateLayout();
                SimProgressBar.InvalidateVisual();
            }
        }
        catch
        {
            // Silent
        }
    }

    private void ApplyStyleToSimButton(Button? btn, string? styleKey)
    {
        if (btn == null) return;


        // A null or empty key is treated as ClassicMinimal, so every button ends up with some
        // style if that resource exists.
        if (string.IsNullOrEmpty(styleKey)) styleKey = "ClassicMinimal";


        try
        {
            var styleObj = TryFindResource(styleKey) as Style;

            if (styleObj == null)
                styleObj = Application.Current.TryFindResource(styleKey) as Style;

            if (styleObj != null)
            {
                btn.Style = styleObj;
                // Circular styles switch the interaction shape to Circle and keep the button
                // square; rectangular styles turn square bounds off again.
                var isCircularStyle = ButtonStyleCatalog.IsCircularStyle(styleKey);
                ButtonInteractionOptions.SetInteractionShape(
                    btn,
                    isCircularStyle ? ButtonInteractionShape.Circle : ButtonInteractionShape.Rectangle);
                ButtonInteractionOptions.SetMaintainSquareBounds(btn, isCircularStyle);
                if (isCircularStyle)
                {
                    ButtonInteractionOptions.NormalizeButtonBounds(btn);
                }


                // Styles without editable colors drop any locally set colors so the style's own
                // brushes appear. Editable styles keep the custom colors LoadElementColors
                // applied.
                if (!IsColorEditableStyle(styleKey))
                {
                    btn.ClearValue(Control.BackgroundProperty);
                    btn.ClearValue(Control.ForegroundProperty);
                    btn.ClearValue(Control.BorderBrushProperty);
                    btn.ClearValue(Control.BorderThicknessProperty);

                    // Pack styles also reset a locally set font weight.
                    if (IsPackStyle(styleKey))
                    {
                        btn.ClearValue(Control.FontWeightProperty);
                    }
                }


                btn.UpdateLayout();
                btn.InvalidateVisual();
            }
            else
            {
                // A missing style is only logged, and the button keeps its previous style.
                App.LogInfo($"No se pudo encontrar el estilo: {styleKey}");
            }
        }
        catch (Exception ex)
        {
            App.LogInfo($"Error aplicando estilo {styleKey} al botón {btn.Name}: {ex}");
        }
    }

    /// <summary>
    /// These three helpers pass straight through to ButtonStyleCatalog, so style classification
    /// lives in one place.
    /// </summary>
    private bool IsClassicStyle(string style)
    {
        return ButtonStyleCatalog.IsClassicStyle(style);
    }

    private bool IsPackStyle(string style)
    {
        return ButtonStyleCatalog.IsPackStyle(style);
    }

    private bool IsColorEditableStyle(string style)
    {
        return ButtonStyleCatalog.IsColorEditableStyle(style);
    }

    /// <summary>
    /// getVal maps a setting key such as StartButtonBgColor to a color string. Button colors are
    /// applied only when the button's current style field is color-editable, so those fields must
    /// hold the right styles before this runs.
    /// </summary>
    private void LoadElementColors(Func<string, string> getVal)
    {
        // Cargar colores personalizados para cada tipo de botón (solo si es editable)
        if (IsColorEditableStyle(_startButtonStyle))
        {
            // Background is applied first, then foreground; an empty or unparsable value leaves
            // that property as it was.
            SetElementColor(SimStartButton, getVal("StartButtonBgColor"), true);
            SetElementColor(SimStartButton, getVal("StartButtonFgColor"), false);
        }

        if (IsColorEditableStyle(_newsButtonStyle))
        {
            SetElementColor(SimNewsButton, getVal("NewsButtonBgColor"), true);
            SetElementColor(SimNewsButton, getVal("NewsButtonFgColor"), false);
        }

        if (IsColorEditableStyle(_infoButtonStyle))
        {
            SetElementColor(SimInfoButton, getVal("InfoButtonBgColor"), true);
            SetElementColor(SimInfoButton, getVal("InfoButtonFgColor"), false);
        }

        if (IsColorEditableStyle(_websiteButtonStyle))
        {
            SetElementColor(SimWebsiteButton, getVal("WebsiteButtonBgColor"), true);
            SetElementColor(SimWebsiteButton, getVal("WebsiteButtonFgColor"), false);
        }

        if (IsColorEditableStyle(_optionsButtonStyle))
        {
            SetElementColor(SimOptionsButton, getVal("OptionsButtonBgColor"), true);
            SetElementColor(SimOptionsButton, getVal("OptionsButtonFgColor"), false);
        }

        // ProgressBar
        SetElementColor(SimProgressBar, getVal("ProgressBarBgColor"), true);
        // ProgressBarBgColor sets the track background and ProgressBarColor sets the foreground
        // fill.
        SetElementColor(SimProgressBar, getVal("ProgressBarColor"), false);

        // ProgressBar error color (store it for later use)
        var errorColor = getVal("ProgressBarErrorColor");
        // The error color is kept as a raw string in Tag and not applied now; an empty value
        // leaves any earlier Tag in place.
        if (!string.IsNullOrEmpty(errorColor))
        {
            SimProgressBar.Tag = errorColor;
        }

        // Marquee
        SetElementColor(SimMarquee, getVal("MarqueeBgColor"), true);
        SetElementColor(SimMarquee, getVal("MarqueeFgColor"), false);
        // Border color is set separately because SetElementColor only handles background and
        // foreground.
        SetElementBorderColor(SimMarquee, getVal("MarqueeBorderColor"));

        // Dropdown News
        SetElementColor(SimDropdownNews, getVal("DropdownNewsBgColor"), true);
        SetElementColor(SimDropdownNews, getVal("DropdownNewsFgColor"), false);

        // Server Status
        SetElementColor(SimServerStatus, getVal("ServerStatusBgColor"), true);
        // The server status label's text color goes to its own text element, not through the
        // status container.
        SetElementColor(SimServerStatusLabelText, getVal("ServerStatusLabelFgColor"), false);
        SetElementBorderColor(SimServerStatus, getVal("ServerStatusBorderColor"));

        // User Counter
        SetElementColor(SimUserCounter, getVal("UserCounterBgColor"), true);
        SetElementColor(SimUserCounter, getVal("UserCounterFgColor"), false);

        // Ping Simulator
        SetElementColor(SimPingSimulator, getVal("PingSimulatorBgColor"), true);
        SetElementColor(SimPingSimulator, getVal("PingSimulatorFgColor"), false);

        // Server Title - aplicar color explícitamente si está presente
        if (SimServerTitle != null && !string.IsNullOrEmpty(getVal("ServerTitleColor")))
        {
            // Only applied when a title color is present, so the title keeps its style color
            // otherwise.
            SetElementColor(SimServerTitle, getVal("ServerTitleColor"), false);
        }

        // Server Version
        if (SimServerVersion != null)
        {
            SetElementColor(SimServerVersion, getVal("ServerVersionFgColor"), false);
        }
    }

    /// <summary>
    /// Accepts any string BrushConverter understands, such as "#FF8800", "#80FF8800" or a named
    /// color like "Red". Null elements, empty strings, non-solid results and parse errors leave the
    /// element unchanged.
    /// </summary>
    private void SetElementColor(FrameworkElement element, string colorHex, bool isBackground)
    {
        if (element == null || string.IsNullOrEmpty(colorHex)) return;

        try
        {
            var brushConverter = new System.Windows.Media.BrushConverter();
            if (brushConverter.ConvertFrom(colorHex) is not System.Windows.Media.SolidColorBrush brush)
                return;

            // Type checks run in this order, so a Control is always handled as a Control. A Border
            // passes a foreground color to its child, and a Panel passes it to all descendants
            // through SetPanelForeground.
            if (element is Control control)
            {
                if (isBackground)
                {
                    control.Background = brush;
                }
                else
                {
                    control.Foreground = brush;
                }
            }
            else if (element is Border border)
            {
                if (isBackground)
                {
                    border.Background = brush;
                }
                else
                {
                    // Para Border, el color del texto está en el contenido
                    if (border.Child is Control childControl)
                    {
                        childControl.Foreground = brush;
                    }
                    else if (border.Child is TextBlock tb)
                    {
                        tb.Foreground = brush;
                    }
                    else if (border.Child is Panel panel)
                    {
                        SetPanelForeground(panel, brush);
                    }
                }
            }
            else if (element is Panel panel)
            {
                if (isBackground)
                {
                    panel.Background = brush;
                }
                else
                {
                    SetPanelForeground(panel, brush);
                }
            }
            else if (element is TextBlock tb && !isBackground)
            {
                // A TextBlock only takes foreground colors; a background request for a TextBlock
                // does nothing.
                tb.Foreground = brush;
            }
        }
        catch
        {
            // Silent - ignorar errores en conversión de color
        }
    }

    /// <summary>
    /// Sets only BorderBrush; an invalid color string is ignored by the catch.
    /// </summary>
    private void SetElementBorderColor(Border element, string colorHex)
    {
        if (element == null || string.IsNullOrEmpty(colorHex)) return;

        try
        {
            var brushConverter = new System.Windows.Media.BrushConverter();
            if (brushConverter.ConvertFrom(colorHex) is System.Windows.Media.SolidColorBrush brush)
            {
                element.BorderBrush = brush;
            }
        }
        catch
        {
            // Silent
        }
    }

    /// <summary>
    /// Recurses into nested panels. A Border child is colored only when its child is a Control or
    /// TextBlock, so a panel inside a Border is left alone.
    /// </summary>
    private void SetPanelForeground(Panel panel, System.Windows.Media.Brush brush)
    {
        foreach (var child in panel.Children)
        {
            if (child is Control control)
            {
                control.Foreground = brush;
            }
            else if (child is TextBlock tb)
            {
                tb.Foreground = brush;
            }
            else if (child is Panel childPanel)
            {
                SetPanelForeground(childPanel, brush);
            }
            else if (child is Border border)
            {
                if (border.Child is Control borderChildControl)
                {
                    borderChildControl.Foreground = brush;
                }
                else if (border.Child is TextBlock borderChildTb)
                {
                    borderChildTb.Foreground = brush;
                }
            }
        }
    }

    private string ExtractPathFromUrl(string url, string domainHost)
    {
        var normalized = (url ?? string.Empty).Trim();
        if (normalized == string.Empty) return string.Empty;

        var domain = (domainHost ?? string.Empty).Trim();
        if (domain != string.Empty)
        {
            // The match is the first case-insensitive substring occurrence anywhere in the URL,
            // not a parsed host comparison.
            var idx = normalized.IndexOf(domain, StringComparison.OrdinalIgnoreCase);
            if (idx >= 0)
            {
                var path = normalized[(idx + domain.Length)..];
                if (path == string.Empty) return "/";
                if (!path.StartsWith("/", StringComparison.Ordinal))
                {
                    path = "/" + path;
                }
                return path;
            }
        }

        if (Uri.TryCreate(normalized, UriKind.Absolute, out var uri))
        {
            var path = uri.PathAndQuery;
            if (string.IsNullOrEmpty(path)) return "/";
            return path;
        }

        // A relative value only gets a leading slash, so "updates" becomes "/updates".
        if (normalized.StartsWith("/", StringComparison.Ordinal))
        {
            return normalized;
        }

        return "/" + normalized;
    }

    private string BuildUrlFromDomainAndPath(string domainHost, string path)
    {
        var normalizedDomain = (domainHost ?? string.Empty).Trim();
        var normalizedPath = (path ?? string.Empty).Trim();

        if (string.IsNullOrWhiteSpace(normalizedDomain)) return string.Empty;

        var baseUrl = normalizedDomain;
        if (!baseUrl.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
            !baseUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
            // Trailing slashes are removed from the domain so that adding the path leaves exactly
            // one slash between them.
            baseUrl = "https://" + normalizedDomain.TrimEnd('/');
        }
        else
        {
            baseUrl = normalizedDomain.TrimEnd('/');
        }

        if (string.IsNullOrWhiteSpace(normalizedPath))
        {
            return baseUrl;
        }

        if (!normalizedPath.StartsWith("/", StringComparison.Ordinal))
        {
            normalizedPath = "/" + normalizedPath;
        }

        // The path is not trimmed at its end, so a trailing slash in the folder stays in the URL.
        return baseUrl + normalizedPath;
    }

    /// <summary>
    /// Shows or hides the server status settings panel and refreshes the preview to match.
    /// </summary>
    private void ChkEnableServerStatus_Checked(object sender, RoutedEventArgs e)
    {
        PanelServerStatus.Visibility = Visibility.Visible;
        UpdateSimulatorPreview();
    }

    private void ChkEnableServerStatus_Unchecked(object sender, RoutedEventArgs e)
    {
        PanelServerStatus.Visibility = Visibility.Collapsed;
        UpdateSimulatorPreview();
    }

    /// <summary>
    /// The configuration change is recorded first, so it happens even when no notice is shown.
    /// </summary>
    private void ChkEnableUserCounter_Checked(object sender, RoutedEventArgs e)
    {
        OnConfigurationChanged(sender, e);

        if (sender is not CheckBox chk || chk.IsChecked != true)
        {
            return;
        }

        // Requiring keyboard focus inside the checkbox means the notice appears on a user click,
        // not when settings are loaded into the form.
        if (!IsLoaded || !chk.IsKeyboardFocusWithin)
        {
            return;
        }

        // The flag limits the notice to one showing per window instance.
        if (_userCounterWebEngineNoticeShown)
        {
            return;
        }

        _userCounterWebEngineNoticeShown = true;
        string noticeText = TryFindResource("UserCounterWebEngineNotice") as string
            ?? "Habilitado solo para WebEngineCMS";

        MessageBox.Show(
            noticeText,
            "Información",
            MessageBoxButton.OK,
            MessageBoxImage.Information);
    }

    /// <summary>
    /// Returns the color in #AARRGGBB form for solid brushes and an empty string for any other
    /// brush.
    /// </summary>
    private string GetColorHex(System.Windows.Media.Brush brush)
    {
        if (brush is System.Windows.Media.SolidColorBrush solid)
            return solid.Color.ToString();
        return "";
    }

    /// <summary>
    /// The dialog title and filter depend on the transparent launcher mode, which sets the allowed
    /// image formats.
    /// </summary>
    private void BtnBrowseBackground_Click(object sender, RoutedEventArgs e)
    {
        var dlg = new OpenFileDialog
        {
            Title = IsTransparentLauncherModeSelected() ? "Seleccionar PNG Transparente" : "Seleccionar Imagen de Fondo",
            Filter = GetBackgroundBrowseFilter()
        };
        if (dlg.ShowDialog() == true)
        {
            // Setting this text fires TxtCustomBackground_TextChanged, which mirrors the path and
            // runs a silent preview update.
            TxtCustomBackground.Text = dlg.FileName;
            if (TxtTransparentLauncherImage is not null && IsTransparentLauncherModeSelected())
            {
                TxtTransparentLauncherImage.Text = dlg.FileName;
            }
            // Repeats the preview update without silent mode, so a wrong format or load error is
            // reported to the user.
            UpdateSimulatorBackground(dlg.FileName);
        }
    }

    private void BtnPreviewBackground_Click(object sender, RoutedEventArgs e)
    {
        UpdateSimulatorBackground(GetUnifiedBackgroundSource());
    }

    /// <summary>
    /// Keeps the transparent-launcher box in sync while that mode is on, and previews silently so
    /// typing a partial path shows no message boxes.
    /// </summary>
    private void TxtCustomBackground_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
        if (TxtTransparentLauncherImage is not null && IsTransparentLauncherModeSelected())
        {
            TxtTransparentLauncherImage.Text = TxtCustomBackground?.Text ?? string.Empty;
        }

        UpdateSimulatorBackground(TxtCustomBackground?.Text, true);
    }

    /// <summary>
    /// Reuses the background browse dialog, so both buttons share one image setting.
    /// </summary>
    private void BtnBrowseTransparentLauncherImage_Click(object sender, RoutedEventArgs e)
    {
        BtnBrowseBackground_Click(sender, e);
    }

    private void BtnPreviewTransparentLauncherImage_Click(object sender, RoutedEventArgs e)
    {
        UpdateSimulatorBackground(GetUnifiedBackgroundSource());
    }

    private void TxtTransparentLauncherImage_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
    }

    /// <summary>
    /// Silent refresh used after a mode or panel change; it reloads the current unified background
    /// source.
    /// </summary>
    private void RefreshSelectedSimulatorBackground()
    {
        UpdateSimulatorBackground(GetUnifiedBackgroundSource(), true);
    }

    /// <summary>
    /// Accepts a file path, an absolute URI, or a "base64:" prefix followed by encoded image bytes.
    /// With silent set, errors clear or keep the preview without showing a message.
    /// </summary>
    private void UpdateSimulatorBackground(string? pathOrUrl, bool silent = false)
    {
        if (SimBackgroundImage is not null)
        {
            // Stretch and opacity are set before any path checks, so switching modes updates the
            // preview even when the image is then cleared.
            var isTransparentLauncherMode = IsTransparentLauncherModeSelected();
            SimBackgroundImage.Stretch = isTransparentLauncherMode ? Stretch.Uniform : Stretch.Fill;
            SimBackgroundImage.Opacity = isTransparentLauncherMode ? 1.0 : 0.65;
        }

        if (SimulatorCanvas is not null)
        {
            SimulatorCanvas.Background = Brushes.Transparent;
        }

        // An empty source clears the preview image.
        if (string.IsNullOrWhiteSpace(pathOrUrl))
        {
            if (SimBackgroundImage is not null)
                SimBackgroundImage.Source = null;
            return;
        }

        // A format not allowed for the current mode clears the image before the message, so the
        // preview never shows a rejected file.
        if (!IsAllowedUnifiedBackgroundFormat(pathOrUrl))
        {
            if (SimBackgroundImage is not null)
                SimBackgroundImage.Source = null;

            if (!silent)
            {
                if (IsTransparentLauncherModeSelected())
                    MessageBox.Show("En 1080x720 Fondo Transparente solo se permite PNG (selecciónalo en Imagen de Fondo).");
                else
                    MessageBox.Show("En Default y HD solo se permiten JPG, JPEG o BMP. El PNG solo está disponible en 1080x720 Fondo Transparente (Gold).");
            }

            return;
        }

        try
        {
            var src = new System.Windows.Media.Imaging.BitmapImage();

            // The base64 payload is decoded into memory; invalid base64 throws and is reported by
            // the catch below.
            if (pathOrUrl.StartsWith("base64:"))
            {
                var base64 = pathOrUrl["base64:".Length..];
                var bytes = Convert.FromBase64String(base64);
                using var ms = new MemoryStream(bytes);
                src.BeginInit();
                // OnLoad makes the bitmap read all its data during EndInit, so the memory stream
                // can be disposed when the using scope ends.
                src.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                src.StreamSource = ms;
                src.EndInit();
            }
            else
            {
                var value = pathOrUrl;
                // An existing file path is tried first; other text must parse as an absolute URI.
                var isFile = File.Exists(value);

                src.BeginInit();
                if (isFile)
                {
                    src.UriSource = new Uri(value, UriKind.Absolute);
                }
                else if (Uri.TryCreate(value, UriKind.Absolute, out var parsedUri))
                {
                    src.UriSource = parsedUri;
                }
                else
                {
                    if (!silent) MessageBox.Show("La ruta de la imagen no es válida.");
                    // Returns without changing Source, so the previous preview image stays
                    // visible.
                    return;
                }
                src.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                src.EndInit();
            }

            if (SimBackgroundImage is not null)
                SimBackgroundImage.Source = src;
        }
        catch (Exception ex)
        {
            if (!silent) MessageBox.Show("Error al cargar imagen: " + ex.Message);
        }
    }

    /// <summary>
    /// Startup order matters: the license domain is applied, button style dictionaries are merged,
    /// and the background is refreshed before the simulator styles and preview are built.
    /// </summary>
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // Temporalmente cargar noticias aquí mismo para evitar problemas de inicialización
        LoadNewsConfig();

        // A blank license URL, or one still containing the tu-subdominio.com text, is replaced
        // with the default check URL.
        if (string.IsNullOrWhiteSpace(TxtLicenseUrl.Text) || TxtLicenseUrl.Text.Contains("tu-subdominio.com"))
        {
            TxtLicenseUrl.Text = "https://licencias.example/check_license.php";
        }

        ApplyLicenseDomainToUi();
        // Merges the style dictionaries before the simulator initialization calls that follow.
        EnsureButtonStylesLoaded();
        UpdateTransparentLauncherPanelVisibility();
        RefreshSelectedSimulatorBackground();
        InitializeSimulatorButtonStyles();
        UpdateSimulatorPreview();
        UpdateFullscreenPreviewState();

        if (MainTabs is not null)
        {
            AdjustWindowSizeForCurrentTab(MainTabs.SelectedItem as TabItem);
        }
        // License validation runs in the background after the UI is set up.
        _ = ValidateLicenseAsync();
    }

    /// <summary>
    /// Loads both style dictionaries, then checks that six key styles resolve at application scope
    /// and shows a diagnostic listing of the available keys if any are missing.
    /// </summary>
    private void EnsureButtonStylesLoaded()
    {
        try
        {
            EnsureSingleButtonStyleDictionaryLoaded("ButtonStyles.xaml");
            EnsureSingleButtonStyleDictionaryLoaded("ButtonStyles2.xaml");

            // Verificar directamente cada estilo; si falta alguno se avisa.
            var criticalStyles = new[] { "ClassicMinimal", "CrystalDeep", "GoldenRoyal", "CyberNeon", "MetallicSteel", "EarthStone" };
            // TryFindResource searches the application resources and their merged dictionaries, so
            // a style found in either dictionary counts.
            var missingStyles = criticalStyles
                .Where(s => Application.Current.TryFindResource(s) == null)
                .ToList();

            if (missingStyles.Any())
            {
                // The listing only scans string keys in the top-level merged dictionaries that
                // contain Style, Classic or Crystal.
                var allKeys = Application.Current.Resources.MergedDictionaries
                    .SelectMany(d => d.Keys.OfType<string>())
                    .Where(k => k.Contains("Style") || k.Contains("Classic") || k.Contains("Crystal"))
                    .ToList();

                MessageBox.Show(
                    $"ESTILOS FALTANTES:\n{string.Join(", ", missingStyles)}\n\n" +
                    $"RECURSOS DISPONIBLES:\n{string.Join("\n", allKeys)}\n\n" +
                    $"Verifica que ButtonStyles.xaml esté en la carpeta Resources y tenga Build Action = Resource");
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Error cargando estilos de botones: {ex.Message}\n\nStackTrace:\n{ex.StackTrace}");
        }
    }

    /// <summary>
    /// Merges one resource dictionary into the application, trying four URI forms in order and
    /// keeping the first one that loads.
    /// </summary>
    private void EnsureSingleButtonStyleDictionaryLoaded(string fileName)
    {
        // Múltiples intentos de URI para resolverlo
        var uris = new[]
        {
            new Uri($"Resources/{fileName}", UriKind.Relative),
            new Uri($"/MuLauncher.Admin;component/Resources/{fileName}", UriKind.Relative),
            new Uri($"pack://application:,,,/Resources/{fileName}"),
            new Uri($"pack://application:,,,/MuLauncher.Admin;component/Resources/{fileName}")
        };


        // Skips the load if a merged dictionary's source already contains the file name, so
        // repeated calls add nothing. "ButtonStyles.xaml" does not match a source ending in
        // "ButtonStyles2.xaml", so both files are loaded.
        if (Application.Current.Resources.MergedDictionaries.Any(d => d.Source != null && d.Source.ToString().Contains(fileName, StringComparison.OrdinalIgnoreCase)))
            return;


        ResourceDictionary? loadedDict = null;
        Exception? lastException = null;

        // Setting Source loads the dictionary right away and throws if the URI cannot be resolved,
        // so the first URI that does not throw ends the loop.
        foreach (var uri in uris)
        {
            try
            {
                loadedDict = new ResourceDictionary { Source = uri };
                break;
            }
            catch (Exception ex)
            {
                lastException = ex;
                continue;
            }
        }

        if (loadedDict != null)
        {
            Application.Current.Resources.MergedDictionaries.Add(loadedDict);
        }
        else
        {
            MessageBox.Show($"No se pudo cargar {fileName} desde ninguna ruta.\nÚltimo error: {lastException?.Message}");
        }
    }

    private string NormalizeUpdatesFolder(string value)
    {
        var normalized = (value ?? string.Empty).Trim();
        if (string.IsNullOrWhiteSpace(normalized)) return "updates";

        // Backslashes become slashes before any URL handling, and a full http or https URL is cut
        // down to its path.
        normalized = normalized.Replace("\\", "/");
        if (normalized.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
            normalized.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
            if (Uri.TryCreate(normalized, UriKind.Absolute, out var uri))
            {
                normalized = uri.AbsolutePath ?? string.Empty;
            }
        }

        // Each segment keeps only letters, digits, hyphens, underscores and dots; segments left
        // empty are dropped.
        var parts = normalized
            .Trim('/')
            .Split('/', StringSplitOptions.RemoveEmptyEntries)
            .Select(s => new string(s.Where(ch => char.IsLetterOrDigit(ch) || ch == '-' || ch == '_' || ch == '.').ToArray()))
            .Where(s => !string.IsNullOrWhiteSpace(s))
            .ToList();

        if (parts.Count == 0) return "updates";
        return string.Join("/", parts);
    }

    /// <summary>
    /// The base URL combines the license domain and updates folder fields, so it is empty while no
    /// domain is set.
    /// </summary>
    private string BuildUpdatesBaseUrl()
    {
        return BuildUrlFromDomainAndPath(_licenseDomainHost, _licenseUpdatesFolder);
    }

    private string BuildManifestUrl()
    {
        var baseUrl = BuildUpdatesBaseUrl().TrimEnd('/');
        if (string.IsNullOrWhiteSpace(baseUrl)) return string.Empty;
        return baseUrl + "/manifest.json";
    }
}
