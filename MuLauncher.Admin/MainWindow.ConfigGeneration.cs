/*
 * Builds a launcher configuration from the admin window's simulator and form controls and compiles
 * it into a Launcher.Config.dll. The click handler first settles the license domain and checks the
 * license tier and image format rules, then reads every simulated element's position, size,
 * colours and flags into one LauncherConfig. It validates server status and domain settings, picks
 * an output folder, and embeds the chosen background or transparent image as base64 when it is
 * small enough, also copying it under Data. Finally the config is handed to _compilerService, and
 * every outcome is reported through message boxes, with an outer catch for anything unexpected.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using MuLauncher.Admin.Services;

using MuLauncher.Core.Models;
using MuLauncher.Core.Services;
using MuLauncher.Core.Utilities;
using System.Net.Http;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

using System.Runtime.CompilerServices;

namespace MuLauncher.Admin
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Runs the whole generation in one pass; each failed check shows a message and returns
        /// before any file is written, so image copying and compiling happen only once every check
        /// has passed.
        /// </summary>
        private void BtnGenerateConfig_Click(object sender, RoutedEventArgs e)
        {
            // The outer try makes any unexpected exception end in a single "Error crítico" message
            // instead of escaping the event handler.
            try
            {
                // The stored host field is the first source of the domain; only when it is blank
                // does the text box get consulted below.
                var licenseDomain = _licenseDomainHost.Trim();
                if (string.IsNullOrWhiteSpace(licenseDomain))
                {
                    // Falls back to the text box contents, passed through NormalizeLicenseDomain,
                    // so a value typed but not yet applied can still be used.
                    var normalizedSaved = NormalizeLicenseDomain(TxtLicenseDomain.Text);
                    if (!string.IsNullOrWhiteSpace(normalizedSaved))
                    {
                        // Writes the recovered domain back into the field and refreshes the UI so
                        // the window and the generated config agree on the same host.
                        _licenseDomainHost = normalizedSaved;
                        ApplyLicenseDomainToUi();
                        licenseDomain = _licenseDomainHost;
                    }
                }

                // Still blank after both sources means there is no domain to build the news and
                // register URLs from, so generation stops here.
                if (string.IsNullOrWhiteSpace(licenseDomain))
                {
                    MessageBox.Show("Debes configurar el dominio permitido para el launcher en tu panel de licencias web.");
                    return;
                }

                // The null-conditional makes a missing radio button count as not checked, so
                // transparent mode stays off in that case.
                var transparentEnabled = RbDimensionHDTransparent?.IsChecked == true;
                // The unified background source feeds both modes: it becomes LauncherBackgroundUrl
                // in normal mode or TransparentLauncherImagePath in transparent mode, never both.
                var selectedSource = GetUnifiedBackgroundSource();

                // Transparent mode is gated on the Gold license flag; any other tier is rejected
                // before the config is built.
                if (transparentEnabled && !_isGoldLicense)
                {
                    MessageBox.Show("1080x720 Fondo Transparente está habilitado solo para cuentas Gold.");
                    return;
                }

                // An empty source skips the format check entirely, so generating without any
                // background image is allowed.
                if (!string.IsNullOrWhiteSpace(selectedSource) && !IsAllowedUnifiedBackgroundFormat(selectedSource))
                {
                    // The message depends on the mode: transparent mode accepts PNG, while Default
                    // and HD accept JPG, JPEG or BMP, matching the messages shown.
                    if (transparentEnabled)
                        MessageBox.Show("En 1080x720 Fondo Transparente solo se permite PNG. Selecciónalo en Imagen de Fondo.");
                    else
                        MessageBox.Show("En Default y HD solo se permiten JPG, JPEG o BMP. El PNG solo está disponible en 1080x720 Fondo Transparente (Gold).");
                    // Returning here leaves the config unbuilt and writes no files.
                    return;
                }

                // Reads the simulator into the config. Numbers parsed from text fall back to fixed
                // defaults when parsing fails, so "abc" in the drag zone box gives 48. Widths and
                // heights use the explicit value unless it is NaN (auto-sized), then ActualWidth;
                // casts to int truncate, so 120.9 becomes 120. Corner radii come from each
                // element's Tag, with null giving 0. Marquee and server status keep their border
                // hidden only when the flag is set and opacity is below 10, so opacity 5 hides it
                // and opacity 10 keeps it.
                var config = new LauncherConfig
                {
                    LauncherWidth = (int)SimulatorHostGrid.Width,
                    LauncherHeight = (int)SimulatorHostGrid.Height,
                    ServerName = this.TxtServerName.Text ?? "",
                    ServerHeader = this.TxtServerHeader.Text ?? "",
                    HeaderFontFamily = (this.CmbHeaderFont.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Content?.ToString() ?? "Arial",
                    GameVersion = this.TxtGameVersion.Text ?? "",
                    NewsUrl = BuildUrlFromDomainAndPath(licenseDomain, TxtNewsPath.Text ?? ""),
                    RegisterUrl = BuildUrlFromDomainAndPath(licenseDomain, TxtRegisterPath.Text ?? ""),
                    PatchListUrl = BuildManifestUrl(),
                    LauncherBackgroundUrl = transparentEnabled ? "" : selectedSource,
                    UseTransparentLauncher = transparentEnabled,
                    TransparentLauncherImagePath = transparentEnabled ? selectedSource : "",
                    TransparentDragZoneHeight = int.TryParse(TxtTransparentDragZoneHeight?.Text, out var tdh) ? tdh : 48,
                    TransparentMinimizeButtonX = int.TryParse(TxtTransparentMinimizeX?.Text, out var tmx) ? tmx : 994,
                    TransparentMinimizeButtonY = int.TryParse(TxtTransparentMinimizeY?.Text, out var tmy) ? tmy : 10,
                    TransparentMinimizeButtonWidth = int.TryParse(TxtTransparentMinimizeWidth?.Text, out var tmw) ? tmw : 34,
                    TransparentMinimizeButtonHeight = int.TryParse(TxtTransparentMinimizeHeight?.Text, out var tmh) ? tmh : 34,
                    TransparentMinimizeButtonOpacity = int.TryParse(TxtTransparentMinimizeOpacity?.Text, out var tmo) ? tmo : 67,
                    TransparentCloseButtonX = int.TryParse(TxtTransparentCloseX?.Text, out var tcx) ? tcx : 1036,
                    TransparentCloseButtonY = int.TryParse(TxtTransparentCloseY?.Text, out var tcy) ? tcy : 10,
                    TransparentCloseButtonWidth = int.TryParse(TxtTransparentCloseWidth?.Text, out var tcw) ? tcw : 34,
                    TransparentCloseButtonHeight = int.TryParse(TxtTransparentCloseHeight?.Text, out var tch) ? tch : 34,
                    TransparentCloseButtonOpacity = int.TryParse(TxtTransparentCloseOpacity?.Text, out var tco) ? tco : 67,
                    MainExePath = NormalizeMainExePathForConfig(TxtMainExePath.Text),
                    EnableServerStatus = ChkEnableServerStatus.IsChecked == true,
                    EnableUserCounter = ChkEnableUserCounter.IsChecked == true,
                    EnablePingSimulator = ChkEnablePingSimulator.IsChecked == true,
                    OptionsWindowTheme = RbOptionsThemeDark.IsChecked == true ? "dark" : "white",
                    ServerStatusIp = this.TxtServerStatusIp.Text ?? "",
                    ServerStatusPort = int.TryParse(this.TxtServerStatusPort.Text, out var p) ? p : 55901,
                    LicenseUser = this.TxtLicenseUser.Text ?? "",
                    LicensePassword = this.TxtLicensePass.Password ?? "",
                    LicenseCheckUrl = this.TxtLicenseUrl.Text ?? "",

                    LicenseDomain = licenseDomain,
                    UseCustomInterface = RbCustomInterface.IsChecked == true,
                    StartButtonX = (int)Canvas.GetLeft(SimStartButton),
                    StartButtonY = (int)Canvas.GetTop(SimStartButton),
                    StartButtonWidth = (int)((!double.IsNaN(SimStartButton.Width)) ? SimStartButton.Width : SimStartButton.ActualWidth),
                    StartButtonHeight = (int)((!double.IsNaN(SimStartButton.Height)) ? SimStartButton.Height : SimStartButton.ActualHeight),
                    StartButtonCornerRadius = Convert.ToInt32(SimStartButton.Tag ?? 0),

                    ProgressBarX = (int)Canvas.GetLeft(SimProgressBar),
                    ProgressBarY = (int)Canvas.GetTop(SimProgressBar),
                    ProgressBarWidth = (int)((!double.IsNaN(SimProgressBar.Width)) ? SimProgressBar.Width : SimProgressBar.ActualWidth),
                    ProgressBarHeight = (int)((!double.IsNaN(SimProgressBar.Height)) ? SimProgressBar.Height : SimProgressBar.ActualHeight),

                    ServerStatusX = (int)Canvas.GetLeft(SimServerStatus),
                    ServerStatusY = (int)Canvas.GetTop(SimServerStatus),
                    UserCounterX = (int)Canvas.GetLeft(SimUserCounter),
                    UserCounterY = (int)Canvas.GetTop(SimUserCounter),
                    PingSimulatorX = (int)Canvas.GetLeft(SimPingSimulator),
                    PingSimulatorY = (int)Canvas.GetTop(SimPingSimulator),

                    // --- NEWS / Marquee ---
                    MarqueeX = (int)Canvas.GetLeft(SimMarquee),
                    MarqueeY = (int)Canvas.GetTop(SimMarquee),
                    MarqueeWidth = (int)((!double.IsNaN(SimMarquee.Width)) ? SimMarquee.Width : SimMarquee.ActualWidth),
                    MarqueeHeight = (int)((!double.IsNaN(SimMarquee.Height)) ? SimMarquee.Height : SimMarquee.ActualHeight),
                    MarqueeCornerRadius = Convert.ToInt32(SimMarquee.Tag ?? 0),

                    DropdownNewsX = (int)Canvas.GetLeft(SimDropdownNews),
                    DropdownNewsY = (int)Canvas.GetTop(SimDropdownNews),
                    DropdownNewsWidth = (int)((!double.IsNaN(SimDropdownNews.Width)) ? SimDropdownNews.Width : SimDropdownNews.ActualWidth),
                    DropdownNewsHeight = (int)((!double.IsNaN(SimDropdownNews.Height)) ? SimDropdownNews.Height : SimDropdownNews.ActualHeight),
                    DropdownNewsCornerRadius = Convert.ToInt32(SimDropdownNews.Tag ?? 0),

                    // --- OTROS ELEMENTOS ---
                    ServerTitleX = (int)Canvas.GetLeft(SimServerTitle),
                    ServerTitleY = (int)Canvas.GetTop(SimServerTitle),

                    ServerVersionX = (int)Canvas.GetLeft(SimServerVersion),
                    ServerVersionY = (int)Canvas.GetTop(SimServerVersion),

                    SocialMediaX = (int)Canvas.GetLeft(SimSocialMedia),
                    SocialMediaY = (int)Canvas.GetTop(SimSocialMedia),
                    NewsButtonX = (int)Canvas.GetLeft(SimNewsButton),
                    NewsButtonY = (int)Canvas.GetTop(SimNewsButton),
                    NewsButtonWidth = (int)((!double.IsNaN(SimNewsButton.Width)) ? SimNewsButton.Width : SimNewsButton.ActualWidth),
                    NewsButtonHeight = (int)((!double.IsNaN(SimNewsButton.Height)) ? SimNewsButton.Height : SimNewsButton.ActualHeight),
                    NewsButtonCornerRadius = Convert.ToInt32(SimNewsButton.Tag ?? 0),

                    // --- INFO (mismo estilo que News) ---
                    InfoButtonX = (int)Canvas.GetLeft(SimInfoButton),
                    InfoButtonY = (int)Canvas.GetTop(SimInfoButton),
                    InfoButtonWidth = (int)((!double.IsNaN(SimInfoButton.Width)) ? SimInfoButton.Width : SimInfoButton.ActualWidth),
                    InfoButtonHeight = (int)((!double.IsNaN(SimInfoButton.Height)) ? SimInfoButton.Height : SimInfoButton.ActualHeight),
                    InfoButtonCornerRadius = Convert.ToInt32(SimInfoButton.Tag ?? 0),

                    // --- WEBSITE (mismo estilo que News) ---
                    WebsiteButtonX = (int)Canvas.GetLeft(SimWebsiteButton),
                    WebsiteButtonY = (int)Canvas.GetTop(SimWebsiteButton),
                    WebsiteButtonWidth = (int)((!double.IsNaN(SimWebsiteButton.Width)) ? SimWebsiteButton.Width : SimWebsiteButton.ActualWidth),
                    WebsiteButtonHeight = (int)((!double.IsNaN(SimWebsiteButton.Height)) ? SimWebsiteButton.Height : SimWebsiteButton.ActualHeight),
                    WebsiteButtonCornerRadius = Convert.ToInt32(SimWebsiteButton.Tag ?? 0),

                    // Default buttons visibility
                    ShowNewsDefaultButton = ChkShowNewsDefaultButton.IsChecked == true,
                    ShowWebsiteDefaultButton = ChkShowWebsiteDefaultButton.IsChecked == true,

                    // --- OPTIONS (mismo estilo que News) ---
                    OptionsButtonX = (int)Canvas.GetLeft(SimOptionsButton),
                    OptionsButtonY = (int)Canvas.GetTop(SimOptionsButton),
                    OptionsButtonWidth = (int)((!double.IsNaN(SimOptionsButton.Width)) ? SimOptionsButton.Width : SimOptionsButton.ActualWidth),
                    OptionsButtonHeight = (int)((!double.IsNaN(SimOptionsButton.Height)) ? SimOptionsButton.Height : SimOptionsButton.ActualHeight),
                    OptionsButtonCornerRadius = Convert.ToInt32(SimOptionsButton.Tag ?? 0),

                    // Button styles
                    StartButtonStyle = _startButtonStyle,
                    NewsButtonStyle = _newsButtonStyle,
                    InfoButtonStyle = _infoButtonStyle,
                    WebsiteButtonStyle = _websiteButtonStyle,
                    OptionsButtonStyle = _optionsButtonStyle,
                    // Button bold
                    StartButtonBold = _startButtonBold,
                    NewsButtonBold = _newsButtonBold,
                    InfoButtonBold = _infoButtonBold,
                    WebsiteButtonBold = _websiteButtonBold,
                    OptionsButtonBold = _optionsButtonBold,
                    // ProgressBar style
                    ProgressBarStyle = _progressBarStyle,

                    // Colores de los botones

                    StartButtonBgColor = GetColorHex(SimStartButton.Background),
                    StartButtonFgColor = GetColorHex(SimStartButton.Foreground),
                    StartButtonBgOpacity = GetButtonBackgroundOpacityPercent(SimStartButton),
                    StartButtonHideBorder = GetButtonHideBorder(SimStartButton),
                    StartButtonDisableHoverGlow = GetButtonDisableHoverGlow(SimStartButton),
                    StartButtonEnableTextZoom = GetButtonEnableTextZoom(SimStartButton),
                    StartButtonHoverGlowColor = GetButtonGlowColorHex(SimStartButton),
                    StartButtonFontSize = (int)Math.Round(SimStartButton.FontSize > 0 ? SimStartButton.FontSize : 24),

                    // Colores de la barra de progreso
                    ProgressBarBgColor = GetColorHex(SimProgressBar.Background),
                    ProgressBarColor = GetColorHex(SimProgressBar.Foreground),
                    ProgressBarErrorColor = SimProgressBar.Tag?.ToString() ?? "#FF0000",

                    NewsButtonBgColor = GetColorHex(SimNewsButton.Background),
                    NewsButtonFgColor = GetColorHex(SimNewsButton.Foreground),
                    NewsButtonBgOpacity = GetButtonBackgroundOpacityPercent(SimNewsButton),
                    NewsButtonHideBorder = GetButtonHideBorder(SimNewsButton),
                    NewsButtonDisableHoverGlow = GetButtonDisableHoverGlow(SimNewsButton),
                    NewsButtonEnableTextZoom = GetButtonEnableTextZoom(SimNewsButton),
                    NewsButtonHoverGlowColor = GetButtonGlowColorHex(SimNewsButton),
                    NewsButtonFontSize = (int)Math.Round(SimNewsButton.FontSize > 0 ? SimNewsButton.FontSize : 16),

                    // Colores de Info
                    InfoButtonBgColor = GetColorHex(SimInfoButton.Background),
                    InfoButtonFgColor = GetColorHex(SimInfoButton.Foreground),
                    InfoButtonBgOpacity = GetButtonBackgroundOpacityPercent(SimInfoButton),
                    InfoButtonHideBorder = GetButtonHideBorder(SimInfoButton),
                    InfoButtonDisableHoverGlow = GetButtonDisableHoverGlow(SimInfoButton),
                    InfoButtonEnableTextZoom = GetButtonEnableTextZoom(SimInfoButton),
                    InfoButtonHoverGlowColor = GetButtonGlowColorHex(SimInfoButton),
                    InfoButtonFontSize = (int)Math.Round(SimInfoButton.FontSize > 0 ? SimInfoButton.FontSize : 16),

                    // Colores de Website
                    WebsiteButtonBgColor = GetColorHex(SimWebsiteButton.Background),
                    WebsiteButtonFgColor = GetColorHex(SimWebsiteButton.Foreground),
                    WebsiteButtonBgOpacity = GetButtonBackgroundOpacityPercent(SimWebsiteButton),
                    WebsiteButtonHideBorder = GetButtonHideBorder(SimWebsiteButton),
                    WebsiteButtonDisableHoverGlow = GetButtonDisableHoverGlow(SimWebsiteButton),
                    WebsiteButtonEnableTextZoom = GetButtonEnableTextZoom(SimWebsiteButton),
                    WebsiteButtonHoverGlowColor = GetButtonGlowColorHex(SimWebsiteButton),
                    WebsiteButtonFontSize = (int)Math.Round(SimWebsiteButton.FontSize > 0 ? SimWebsiteButton.FontSize : 16),

                    // Colores de Options
                    OptionsButtonBgColor = GetColorHex(SimOptionsButton.Background),
                    OptionsButtonFgColor = GetColorHex(SimOptionsButton.Foreground),
                    OptionsButtonBgOpacity = GetButtonBackgroundOpacityPercent(SimOptionsButton),
                    OptionsButtonHideBorder = GetButtonHideBorder(SimOptionsButton),
                    OptionsButtonDisableHoverGlow = GetButtonDisableHoverGlow(SimOptionsButton),
                    OptionsButtonEnableTextZoom = GetButtonEnableTextZoom(SimOptionsButton),
                    OptionsButtonHoverGlowColor = GetButtonGlowColorHex(SimOptionsButton),
                    OptionsButtonFontSize = (int)Math.Round(SimOptionsButton.FontSize > 0 ? SimOptionsButton.FontSize : 16),

                    // Colores de Marquee (Noticias) — leer del sim
                    MarqueeBgColor = GetColorHex(SimMarquee.Background),
                    MarqueeFgColor = GetElementForeground(SimMarquee),
                    MarqueeBorderColor = GetColorHex(SimMarquee.BorderBrush),
                    MarqueeBgOpacity = _configForPreviewOpacityMarquee,
                    MarqueeHideBorder = _configHideBorderMarquee && _configForPreviewOpacityMarquee < 10,
                    MarqueeFontSize = GetSimMarqueeFontSize(),
                    MarqueeBold = GetSimMarqueeBold(),

                    DropdownNewsBgColor = GetColorHex(SimDropdownNews.Background),
                    DropdownNewsFgColor = GetElementForeground(SimDropdownNews),

                    // Colores de Server Status
                    ServerStatusBgColor = GetColorHex(SimServerStatus.Background),
                    ServerStatusLabelFgColor = GetColorHex(SimServerStatusLabelText.Foreground),
                    ServerStatusBgOpacity = _configForPreviewOpacityServerStatus,
                    ServerStatusBorderColor = GetColorHex(SimServerStatus.BorderBrush),
                    ServerStatusHideBorder = _configHideBorderServerStatus && _configForPreviewOpacityServerStatus < 10,

                    // Colores del resto de secciones del simulador
                    UserCounterBgColor = GetColorHex(SimUserCounter.Background),
                    UserCounterFgColor = GetElementForeground(SimUserCounter),
                    UserCounterBgOpacity = _configForPreviewOpacityUserCounter,

                    PingSimulatorBgColor = GetColorHex(SimPingSimulator.Background),
                    PingSimulatorFgColor = GetElementForeground(SimPingSimulator),
                    PingSimulatorBgOpacity = _configForPreviewOpacityPingSimulator,
                    ServerTitleColor = GetColorHex(HeaderColorPreview.Background),
                    ServerVersionBgColor = GetColorHex(SimServerVersion.Background),
                    ServerVersionFgColor = GetElementForeground(SimServerVersion),

                    // Custom buttons
                    CustomButtons = BuildCustomButtonsFromSimulator(),

                    // Custom videos
                    CustomVideos = BuildCustomVideosFromSimulator()
                };

                // Validaciones
                if (config.EnableServerStatus)
                {
                    // These checks run only when server status is enabled; otherwise IP and port
                    // may be empty or arbitrary.
                    if (string.IsNullOrWhiteSpace(config.ServerStatusIp))
                    {
                        // Stops generation when status display is on but no IP was given.
                        MessageBox.Show("Debes especificar la IP del servidor cuando el status está activado.");
                        return;
                    }
                    // Ports must fall in 1–65535. A non-numeric port box already became 55901 in
                    // the initializer, so only typed numbers such as 0 or 70000 reach this
                    // rejection.
                    if (config.ServerStatusPort <= 0 || config.ServerStatusPort > 65535)
                    {
                        // Returning here leaves no DLL and no copied images behind.
                        MessageBox.Show("Debes especificar un puerto válido para el servidor.");
                        return;
                    }
                }

                // Rechecks the domain as stored in the built config before it is used as the
                // launcher's allowed domain.
                if (string.IsNullOrWhiteSpace(config.LicenseDomain))
                {
                    // Shown only when the config's LicenseDomain is empty or whitespace.
                    MessageBox.Show("Debes especificar el dominio permitido para el launcher.");
                    return;
                }

                // IsValidDomain decides the accepted format; the message suggests a plain host
                // name such as launcher.midominio.com.
                if (!IsValidDomain(config.LicenseDomain))
                {
                    // Rejecting here still happens before any file work, so an invalid domain
                    // never produces output.
                    MessageBox.Show("El dominio permitido para el launcher es inválido. Usa un dominio como launcher.midominio.com.");
                    return;
                }

                // Preparar directorio y archivos extra (Fondo)
                var outputDir = AppPaths.AppDirectory;

                // Si estamos ejecutando desde la carpeta Data (caso vivo), subir un nivel
                try
                {
                    // When the app runs from a folder named Data, output moves one level up, so a
                    // path ending in Launcher\Data becomes Launcher and the later Data subfolder
                    // is not nested twice.
                    var dirInfo = new System.IO.DirectoryInfo(outputDir);
                    // The name compare ignores case, so "data" and "DATA" also trigger the move; a
                    // Data folder with no parent keeps the original path.
                    if (dirInfo.Name.Equals("Data", StringComparison.OrdinalIgnoreCase) && dirInfo.Parent != null)
                    {
                        outputDir = dirInfo.Parent.FullName;
                    }
                }
                catch { /* Ignorar errores de permisos al leer path */ }

                // Reads the selected source again for the file steps; only one of the two branches
                // below can use it, depending on transparentEnabled.
                var unifiedSelectedSource = GetUnifiedBackgroundSource();
                // In transparent mode bgPath is empty, so the normal-background branch is skipped.
                var bgPath = !transparentEnabled ? unifiedSelectedSource : "";
                // Only an existing local file is embedded or copied; any other non-empty source
                // text stays in LauncherBackgroundUrl as set in the initializer.
                if (!transparentEnabled && !string.IsNullOrWhiteSpace(bgPath) && System.IO.File.Exists(bgPath))
                {
                    // Errors from reading or copying the background are caught here so they end in
                    // a warning instead of aborting generation.
                    try
                    {
                        // The file length decides between embedding and leaving the URL empty.
                        var fileInfo = new System.IO.FileInfo(bgPath);
                        // 5242880 bytes is 5 × 1024 × 1024; a 3 MB JPG is embedded, while a 6 MB
                        // one is not.
                        if (fileInfo.Length < 5242880) // Si es menor a 5MB, incrustar
                        {
                            // The whole file is read into memory for encoding; base64 text is
                            // about four thirds of the file size, so a 3 MB image gives roughly 4
                            // MB of text in the config.
                            var bytes = System.IO.File.ReadAllBytes(bgPath);
                            var base64 = Convert.ToBase64String(bytes);
                            // The "base64:" prefix marks the value as embedded image data rather
                            // than a URL or path.
                            config.LauncherBackgroundUrl = "base64:" + base64;
                        }
                        else
                        {
                            // For large files the config carries an empty background URL, and the
                            // copy written below is the image's only output.
                            config.LauncherBackgroundUrl = "";
                            MessageBox.Show("La imagen de fondo es demasiado grande para incrustarse en la configuración (>5MB).\nSe usará el modo archivo externo (debes copiar Data/fondo.png junto con el launcher).");
                        }

                        // Siempre guardar copia en Data/fondo.png como fallback o referencia
                        var destDir = System.IO.Path.Combine(outputDir, "Data");
                        // The copy is always named fondo.png whatever the source extension, so a
                        // JPG or BMP source is saved under that name too.
                        var destPath = System.IO.Path.Combine(destDir, "fondo.png");

                        // GetDirectoryName of destPath is destDir, so this checks whether the Data
                        // folder exists yet.
                        if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(destPath)))
                        {
                            // If the Data folder cannot be created, the copy goes straight into
                            // the output folder instead.
                            try { System.IO.Directory.CreateDirectory(destDir); }
                            catch { destPath = System.IO.Path.Combine(outputDir, "fondo.png"); }
                        }

                        // The copy runs for both small and large images, and overwrite is true, so
                        // an earlier fondo.png is replaced.
                        System.IO.File.Copy(bgPath, destPath, true);
                    }
                    catch (Exception ex)
                    {
                        // Only a warning: generation continues to compile, and
                        // LauncherBackgroundUrl keeps whatever value it held when the error
                        // happened.
                        MessageBox.Show("Advertencia: Error al procesar imagen de fondo.\n" + ex.Message);
                    }
                }

                // Non-empty only in transparent mode, where the selected source is the transparent
                // image.
                var transparentImagePath = transparentEnabled ? unifiedSelectedSource : "";
                // As with the background, only an existing local file is embedded or copied;
                // otherwise the path from the initializer stays in the config.
                if (!string.IsNullOrWhiteSpace(transparentImagePath) && System.IO.File.Exists(transparentImagePath))
                {
                    // Failures here are caught so they end in a warning and compilation still
                    // runs.
                    try
                    {
                        // The length decides between embedding and pointing the config at a
                        // relative file path.
                        var fileInfo = new System.IO.FileInfo(transparentImagePath);
                        // Same 5 MB limit as the background; images at or above it are referenced
                        // as Data/transparent_launcher.png instead of embedded.
                        if (fileInfo.Length < 5242880) // Si es menor a 5MB, incrustar
                        {
                            // The PNG bytes are read whole and base64-encoded with the same
                            // "base64:" prefix used for the background.
                            var bytes = System.IO.File.ReadAllBytes(transparentImagePath);
                            var base64 = Convert.ToBase64String(bytes);
                            config.TransparentLauncherImagePath = "base64:" + base64;
                        }
                        else
                        {
                            // Si es muy grande, usar el archivo externo
                            config.TransparentLauncherImagePath = "Data/transparent_launcher.png";
                        }

                        // Siempre guardar copia en Data/transparent_launcher.png
                        var destDir = System.IO.Path.Combine(outputDir, "Data");
                        // The transparent image is always saved as transparent_launcher.png in the
                        // Data folder, whether it was embedded or not.
                        var destPath = System.IO.Path.Combine(destDir, "transparent_launcher.png");

                        // Checks the Data folder exists before copying, as with the background
                        // image.
                        if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(destPath)))
                        {
                            // If Data cannot be created, the copy falls back to the output folder;
                            // for large images the config path is changed to the bare file name so
                            // it points at where the file actually lands.
                            try { System.IO.Directory.CreateDirectory(destDir); }
                            catch { destPath = System.IO.Path.Combine(outputDir, "transparent_launcher.png"); if (fileInfo.Length >= 5242880) config.TransparentLauncherImagePath = "transparent_launcher.png"; }
                        }

                        // Overwrites any existing transparent_launcher.png at the chosen
                        // destination.
                        System.IO.File.Copy(transparentImagePath, destPath, true);
                    }
                    catch (Exception ex)
                    {
                        // Warns but does not stop; the config keeps the path value it had when the
                        // error happened.
                        MessageBox.Show("Advertencia: Error al procesar PNG transparente.\n" + ex.Message);
                    }
                }

                // Compilar la DLL
                var outDllPath = System.IO.Path.Combine(outputDir, "Launcher.Config.dll");
                // The DLL is written next to the Data folder in outputDir; on failure the service
                // returns false and its message comes back in error.
                if (_compilerService.CompileConfigDll(config, outDllPath, out var error))
                {
                    // The success message lists only the DLL path, even though image copies may
                    // also have been written under Data.
                    MessageBox.Show($"✅ Configuración generada correctamente.\n\nArchivos creados:\n- {outDllPath}\n\nPasos simples:\n1) Copia Launcher.Config.dll a la carpeta del Launcher.\n", "Configuración", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    // Shows the compiler's own error text so the admin can see why the DLL was not
                    // produced.
                    MessageBox.Show($"Error al compilar configuración:\n{error}");
                }
            }
            catch (Exception ex)
            {
                // Catches anything not handled above, including exceptions thrown while reading
                // controls into the config.
                MessageBox.Show($"Error crítico: {ex.Message}");
            }
        }
    }
}
