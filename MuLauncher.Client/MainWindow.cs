/*
 * Configures the launcher window's appearance from `_config`. It covers the window chrome and
 * overlay layout for a borderless transparent mode versus a framed mode, the background image, and
 * the button click sound. It also sets the styles, colors, placement and font weights of the
 * buttons, progress bar and info panels. Image strings pass through ResolveAssetSource and
 * TryLoadBitmapSource: the configured source is tried first, then fixed fallback files in order.
 * ApplyInterfaceConfiguration is the main entry point: it merges the style dictionaries, applies
 * colors and canvas placement, then queues style and visual work on the dispatcher. Sound state is
 * shared between the click handler and the initializer through `_isButtonClickSoundReady`,
 * `_buttonClickSoundPath` and `_lastButtonSoundAt`, and most steps swallow exceptions so a bad
 * color or missing asset leaves the control as it was.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Win32;
using MuLauncher.Core.Models;
using MuLauncher.Core.Services;
using MuLauncher.Core.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ModelLauncherConfig = MuLauncher.Core.Models.LauncherConfig;

namespace MuLauncher.Client
{
    public partial class MainWindow : System.Windows.Window
    {
        #region Ventana transparente

        /// <summary>
        /// The window is made borderless and transparent-capable in both modes; only the root
        /// frame, title bar and overlay depend on the mode. WPF accepts AllowsTransparency only
        /// before the window is first shown, so this must run before Show.
        /// </summary>
        private void ApplyWindowChrome(bool transparentMode)
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            AllowsTransparency = true;
            Background = System.Windows.Media.Brushes.Transparent;

            // Each named element is null-checked, so a missing element is simply skipped instead
            // of throwing.
            if (RootBorder != null)
            {
                // Transparent mode removes the frame entirely (no border, square corners); framed
                // mode gets a 1 px #333 border with a corner radius of 10.
                RootBorder.BorderThickness = transparentMode ? new Thickness(0) : new Thickness(1);
                RootBorder.CornerRadius = transparentMode ? new CornerRadius(0) : new CornerRadius(10);
                RootBorder.BorderBrush = transparentMode
                    ? System.Windows.Media.Brushes.Transparent
                    : new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#333"));
                RootBorder.Background = System.Windows.Media.Brushes.Transparent;
                RootBorder.ClipToBounds = true;
            }

            if (TitleBarGrid != null)
                TitleBarGrid.Visibility = transparentMode ? Visibility.Collapsed : Visibility.Visible;

            // Collapsing the grid alone would still leave the row reserving 30 px, so the row
            // height is set to 0 as well.
            if (TitleBarRow != null)
                TitleBarRow.Height = transparentMode ? new GridLength(0) : new GridLength(30);

            if (TransparentWindowOverlay != null)
                TransparentWindowOverlay.Visibility = transparentMode ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Positions the overlay minimize and close buttons from config through Canvas attached
        /// properties, and does nothing until `_config` exists. Non-positive widths or heights fall
        /// back to 34. Opacity is a percent clamped to 0..100: 45 gives 0.45, and 150 gives 1.0.
        /// </summary>
        private void ApplyTransparentOverlayLayout(bool transparentMode)
        {
            if (_config == null)
                return;

            if (TransparentDragZone != null)
            {
                // The configured drag height is used only in transparent mode and only if it is
                // positive; framed mode always gets 48. For example, a config value of 0 or -5
                // yields 48.
                var dragHeight = _config.TransparentDragZoneHeight > 0 ? _config.TransparentDragZoneHeight : 48;
                TransparentDragZone.Height = transparentMode ? dragHeight : 48;
            }

            if (TransparentControlsCanvas != null)
                TransparentControlsCanvas.Visibility = transparentMode ? Visibility.Visible : Visibility.Collapsed;

            if (BtnTransparentMinimize != null)
            {
                // X and Y are applied exactly as configured, with no bounds check against the
                // window size.
                System.Windows.Controls.Canvas.SetLeft(BtnTransparentMinimize, _config.TransparentMinimizeButtonX);
                System.Windows.Controls.Canvas.SetTop(BtnTransparentMinimize, _config.TransparentMinimizeButtonY);
                BtnTransparentMinimize.Width = _config.TransparentMinimizeButtonWidth > 0 ? _config.TransparentMinimizeButtonWidth : 34;
                BtnTransparentMinimize.Height = _config.TransparentMinimizeButtonHeight > 0 ? _config.TransparentMinimizeButtonHeight : 34;
                BtnTransparentMinimize.Opacity = Math.Clamp(_config.TransparentMinimizeButtonOpacity, 0, 100) / 100.0;
            }

            if (BtnTransparentClose != null)
            {
                System.Windows.Controls.Canvas.SetLeft(BtnTransparentClose, _config.TransparentCloseButtonX);
                System.Windows.Controls.Canvas.SetTop(BtnTransparentClose, _config.TransparentCloseButtonY);
                BtnTransparentClose.Width = _config.TransparentCloseButtonWidth > 0 ? _config.TransparentCloseButtonWidth : 34;
                BtnTransparentClose.Height = _config.TransparentCloseButtonHeight > 0 ? _config.TransparentCloseButtonHeight : 34;
                BtnTransparentClose.Opacity = Math.Clamp(_config.TransparentCloseButtonOpacity, 0, 100) / 100.0;
            }
        }

        /// <summary>
        /// Returns true only when some image was loaded into ImgBackground. The configured source
        /// is tried first, then each fallback in order, and the first success wins. If everything
        /// fails, the source is cleared so an earlier image does not linger.
        /// </summary>
        private bool LoadBackgroundImage(bool transparentMode)
        {
            if (ImgBackground == null || _config == null)
                return false;

            var appDir = AppPaths.AppDirectory;
            var preferred = transparentMode ? _config.TransparentLauncherImagePath : _config.LauncherBackgroundUrl;
            // Transparent mode looks for transparent_launcher.png in the app folder, then in its
            // Data subfolder. Framed mode looks for fondo.png in the same two places, then as a
            // pack resource built into the application.
            var candidates = transparentMode
                ? new[]
                {
                    Path.Combine(appDir, "transparent_launcher.png"),
                    Path.Combine(appDir, "Data", "transparent_launcher.png")
                }
                : new[]
                {
                    Path.Combine(appDir, "fondo.png"),
                    Path.Combine(appDir, "Data", "fondo.png"),
                    "pack://application:,,,/fondo.png"
                };

            BitmapImage? bitmap;
            // Each TryLoadBitmapSource call reassigns `bitmap` and sets it to null on failure, so
            // after the loop it is null only if every source failed.
            if (!TryLoadBitmapSource(preferred, out bitmap))
            {
                foreach (var candidate in candidates)
                {
                    if (TryLoadBitmapSource(candidate, out bitmap))
                        break;
                }
            }

            if (bitmap == null)
            {
                ImgBackground.Source = null;
                return false;
            }

            ImgBackground.Source = bitmap;
            ImgBackground.Opacity = 1.0;
            // Uniform keeps the image's aspect ratio in transparent mode; framed mode uses Fill to
            // stretch the image to the element even if that distorts it.
            ImgBackground.Stretch = transparentMode ? System.Windows.Media.Stretch.Uniform : System.Windows.Media.Stretch.Fill;
            return true;
        }

        /// <summary>
        /// Returns true only with a bitmap in the out parameter, frozen once loaded (a web image
        /// still downloading stays unfrozen). Any exception, including
        /// invalid base64 or a failed decode, yields false and null instead of propagating.
        /// </summary>
        private bool TryLoadBitmapSource(string source, out BitmapImage? bitmap)
        {
            // The out parameter is cleared first, so every false return below leaves it null.
            bitmap = null;
            if (string.IsNullOrWhiteSpace(source))
                return false;

            try
            {
                var image = new BitmapImage();
                // The "base64:" prefix (case-insensitive) marks inline image data: the remainder
                // is decoded into a memory stream. Malformed base64 throws FormatException, which
                // the catch turns into false.
                if (source.StartsWith("base64:", StringComparison.OrdinalIgnoreCase))
                {
                    var base64 = source.Substring("base64:".Length);
                    image.BeginInit();
                    // OnLoad makes the decoder read the whole image during EndInit, so the bitmap
                    // no longer depends on the stream or file afterwards.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = new MemoryStream(Convert.FromBase64String(base64));
                    image.EndInit();
                }
                else
                {
                    var resolved = ResolveAssetSource(source);
                    if (string.IsNullOrWhiteSpace(resolved))
                        return false;

                    image.BeginInit();
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    // Three forms are accepted: pack URIs, existing local files, and any other
                    // absolute URI such as http. A rooted path to a missing file still parses as
                    // an absolute file URI, so it reaches the third branch rather than the false
                    // return.
                    if (resolved.StartsWith("pack://", StringComparison.OrdinalIgnoreCase))
                    {
                        image.UriSource = new Uri(resolved, UriKind.Absolute);
                    }
                    else if (File.Exists(resolved))
                    {
                        image.UriSource = new Uri(resolved, UriKind.Absolute);
                    }
                    else if (Uri.TryCreate(resolved, UriKind.Absolute, out var externalUri))
                    {
                        image.UriSource = externalUri;
                    }
                    else
                    {
                        return false;
                    }

                    image.EndInit();
                }

                // A remote image may still be downloading after EndInit and cannot be frozen yet,
                // so it stays mutable. Images that are fully loaded are frozen, which makes them
                // read-only and shareable across threads.
                if (!image.IsDownloading)
                    image.Freeze();
                bitmap = image;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Turns a configured string into something TryLoadBitmapSource can load. Empty input gives
        /// "". Pack URIs and non-file absolute URIs pass through unchanged, file URIs become their
        /// local path, and rooted paths pass through. Anything else is taken as relative to the app
        /// folder, with '/' converted; on Windows, "Data/fondo.png" becomes
        /// AppDirectory\Data\fondo.png.
        /// </summary>
        private string ResolveAssetSource(string? source)
        {
            if (string.IsNullOrWhiteSpace(source))
                return "";

            if (source.StartsWith("pack://", StringComparison.OrdinalIgnoreCase))
                return source;

            // Absolute non-file URIs such as http or https are returned unchanged. File URIs fall
            // back to their local path.
            if (Uri.TryCreate(source, UriKind.Absolute, out var absoluteUri) && !absoluteUri.IsFile)
                return source;
            // `absoluteUri` is null when TryCreate failed, hence the null-conditional access
            // compared with true.
            if (absoluteUri?.IsFile == true)
                return absoluteUri.LocalPath;

            // This covers rooted paths that did not parse as absolute URIs above.
            if (Path.IsPathRooted(source))
                return source;

            var normalized = source.Replace('/', Path.DirectorySeparatorChar);
            return Path.Combine(AppPaths.AppDirectory, normalized);
        }

        /// <summary>
        /// Adds a null guard around IsTransparentLauncherMode, so callers can ask before any
        /// configuration is loaded and simply get false.
        /// </summary>
        private bool IsTransparentLauncherModeActive()
        {
            return _config != null && IsTransparentLauncherMode(_config);
        }

        #endregion

        #region Sonido de UI

        /// <summary>
        /// Looks for sound_button.mp3 first in the Launcher subfolder, then in the app folder, and
        /// opens the first one found in the shared player at volume 0.8. The ready flag is reset
        /// first, so a missing file or any exception leaves it false.
        /// </summary>
        private void TryInitializeButtonClickSound()
        {
            try
            {
                _isButtonClickSoundReady = false;

                var launcherDir = Path.Combine(AppPaths.AppDirectory, "Launcher");
                var launcherSoundPath = Path.Combine(launcherDir, "sound_button.mp3");
                var rootSoundPath = Path.Combine(AppPaths.AppDirectory, "sound_button.mp3");
                _buttonClickSoundPath = File.Exists(launcherSoundPath)
                    ? launcherSoundPath
                    : File.Exists(rootSoundPath)
                        ? rootSoundPath
                        : null;

                if (string.IsNullOrWhiteSpace(_buttonClickSoundPath))
                    return;

                _buttonClickPlayer.Open(new Uri(_buttonClickSoundPath, UriKind.Absolute));
                _buttonClickPlayer.Volume = 0.8;
                _isButtonClickSoundReady = true;
            }
            catch
            {
                _isButtonClickSoundReady = false;
            }
        }

        /// <summary>
        /// Handles clicks routed from any button. A click whose original source is named BtnOptions
        /// plays no sound; every other click goes through PlayButtonClickSound.
        /// </summary>
        private void OnAnyButtonClick(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is FrameworkElement source && source.Name == "BtnOptions")
                return;

            PlayButtonClickSound();
        }

        private void PlayButtonClickSound()
        {
            // Clicks less than 120 ms after the last played sound are ignored; for example, two
            // clicks 50 ms apart give one sound. `_lastButtonSoundAt` is updated only after Play
            // succeeds, so failed attempts do not extend this window.
            if ((DateTime.UtcNow - _lastButtonSoundAt).TotalMilliseconds < 120)
                return;

            // If the sound was not ready, for instance because the file was missing at startup,
            // every click retries initialization, so a file added later is picked up.
            if (!_isButtonClickSoundReady)
                TryInitializeButtonClickSound();

            // The file's existence is checked again on each click because it can be removed after
            // initialization.
            if (!_isButtonClickSoundReady || string.IsNullOrWhiteSpace(_buttonClickSoundPath) || !File.Exists(_buttonClickSoundPath))
                return;

            try
            {
                // Stopping and rewinding first makes rapid clicks restart the sound from the
                // beginning instead of letting an already-playing sound run on.
                _buttonClickPlayer.Stop();
                _buttonClickPlayer.Position = TimeSpan.Zero;
                _buttonClickPlayer.Play();
                _lastButtonSoundAt = DateTime.UtcNow;
            }
            catch
            {
            }
        }

        #endregion

        #region Interfaz y estilos

        /// <summary>
        /// Merges both button style dictionaries into the application resources. Load failures for
        /// individual candidates are swallowed inside EnsureButtonStyleDictionaryLoaded, so only
        /// errors outside those attempts reach the message box.
        /// </summary>
        private void EnsureButtonStylesLoaded()
        {
            try
            {
                // Cargar ambos diccionarios de estilos
                EnsureButtonStyleDictionaryLoaded("ButtonStyles.xaml");
                // Loaded second, so for any key defined in both files this dictionary wins,
                // because WPF searches merged dictionaries from last to first.
                EnsureButtonStyleDictionaryLoaded("ButtonStyles2.xaml");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error cargando estilos de botones: " + ex.Message);
            }
        }

        private void EnsureButtonStyleDictionaryLoaded(string fileName)
        {
            // Candidate URIs are tried in order: the pack URI qualified with the assembly name,
            // the pack URI without it, then two relative forms. The first one that loads without
            // an exception is added, and the method returns.
            var candidates = new[]
            {
                new Uri("pack://application:,,,/MuLauncher.Client;component/Resources/" + fileName, UriKind.Absolute),
                new Uri("pack://application:,,,/Resources/" + fileName, UriKind.Absolute),
                new Uri("/Resources/" + fileName, UriKind.Relative),
                new Uri("Resources/" + fileName, UriKind.Relative)
            };

            // Skips loading if any merged dictionary's source already contains the file name
            // (case-insensitive), so repeated calls do not add duplicates. "ButtonStyles.xaml" is
            // not a substring of "ButtonStyles2.xaml", so each of the two files is detected on its
            // own.
            if (Application.Current.Resources.MergedDictionaries.Any(d => d.Source != null && d.Source.ToString().Contains(fileName, StringComparison.OrdinalIgnoreCase)))
                return;

            foreach (var candidate in candidates)
            {
                try
                {
                    // Assigning Source loads the XAML immediately and throws if it cannot be
                    // found; that exception is how a failing candidate is skipped.
                    var dictionary = new ResourceDictionary { Source = candidate };
                    Application.Current.Resources.MergedDictionaries.Add(dictionary);
                    return;
                }
                catch
                {
                }
            }
        }

        private void EnsureProgressBarStylesLoaded()
        {
            try
            {
                var candidates = new[]
                {
                    new Uri("pack://application:,,,/MuLauncher.Client;component/Resources/ProgressBarStyles.xaml", UriKind.Absolute),
                    new Uri("pack://application:,,,/Resources/ProgressBarStyles.xaml", UriKind.Absolute),
                    new Uri("/Resources/ProgressBarStyles.xaml", UriKind.Relative),
                    new Uri("Resources/ProgressBarStyles.xaml", UriKind.Relative)
                };

                // Works the same way as the button dictionaries, but the existing check uses
                // string.Contains without a comparison argument, which is ordinal and
                // case-sensitive. `loaded` only decides whether the loop runs and when it stops.
                var loaded = Application.Current.Resources.MergedDictionaries.Any(d => d.Source != null && d.Source.ToString().Contains("ProgressBarStyles"));

                if (!loaded)
                {
                    foreach (var candidate in candidates)
                    {
                        try
                        {
                            var dictionary = new ResourceDictionary { Source = candidate };
                            Application.Current.Resources.MergedDictionaries.Add(dictionary);
                            loaded = true;
                            break;
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error cargando estilos de barras de progreso: " + ex.Message);
            }
        }

        /// <summary>
        /// Loads the style dictionaries before anything else so that the style keys used later can
        /// resolve; this happens even when there is no config. After that come button visibility,
        /// the header font, colors, optional canvas layout, and deferred style work.
        /// </summary>
        private void ApplyInterfaceConfiguration()
        {
            EnsureButtonStylesLoaded();
            EnsureProgressBarStylesLoaded();

            var config = _config;
            if (config == null)
                return;

            BtnNews.Visibility = config.ShowNewsDefaultButton ? Visibility.Visible : Visibility.Collapsed;
            BtnWeb.Visibility = config.ShowWebsiteDefaultButton ? Visibility.Visible : Visibility.Collapsed;

            if (!string.IsNullOrEmpty(config.HeaderFontFamily))
            {
                try
                {
                    // An unusable font name is swallowed, leaving the header font unchanged.
                    TxtServerHeader.FontFamily = new FontFamily(config.HeaderFontFamily);
                }
                catch
                {
                }
            }

            // Colors are applied before the deferred ApplyButtonStyle calls. That method clears
            // local brushes for styles that are not color-editable, so configured button colors
            // survive only on color-editable styles.
            ApplyColors();

            // Only in custom-interface mode are controls moved onto CustomInterfaceCanvas at
            // configured coordinates; otherwise the XAML layout stays. The status label is placed
            // 20 px above the progress bar's Y position.
            if (config.UseCustomInterface)
            {
                CustomInterfaceCanvas.Visibility = Visibility.Visible;

                MoveToCanvas(TxtServerHeader, config.ServerTitleX, config.ServerTitleY);
                MoveToCanvas(TxtGameVersion, config.ServerVersionX, config.ServerVersionY);

                MoveToCanvas(PbTotal, config.ProgressBarX, config.ProgressBarY, config.ProgressBarWidth, config.ProgressBarHeight);
                MoveToCanvas(LblStatus, config.ProgressBarX, config.ProgressBarY - 20);

                MoveToCanvas(BtnPlay, config.StartButtonX, config.StartButtonY, config.StartButtonWidth, config.StartButtonHeight);
                SetButtonShape(BtnPlay, config.StartButtonCornerRadius);

                MoveToCanvas(BtnNews, config.NewsButtonX, config.NewsButtonY, config.NewsButtonWidth, config.NewsButtonHeight);
                SetButtonShape(BtnNews, config.NewsButtonCornerRadius);
                MoveToCanvas(BtnInfo, config.InfoButtonX, config.InfoButtonY, config.InfoButtonWidth, config.InfoButtonHeight);
                SetButtonShape(BtnInfo, config.InfoButtonCornerRadius);
                MoveToCanvas(BtnWeb, config.WebsiteButtonX, config.WebsiteButtonY, config.WebsiteButtonWidth, config.WebsiteButtonHeight);
                SetButtonShape(BtnWeb, config.WebsiteButtonCornerRadius);
                MoveToCanvas(BtnOptions, config.OptionsButtonX, config.OptionsButtonY, config.OptionsButtonWidth, config.OptionsButtonHeight);
                SetButtonShape(BtnOptions, config.OptionsButtonCornerRadius);

                MoveToCanvas(MarqueeBorder, config.MarqueeX, config.MarqueeY, config.MarqueeWidth, config.MarqueeHeight);
                MoveToCanvas(SocialMediaPanel, config.SocialMediaX, config.SocialMediaY);
                MoveToCanvas(ServerStatusPanel, config.ServerStatusX, config.ServerStatusY);
                MoveToCanvas(UserCounterPanel, config.UserCounterX, config.UserCounterY);
                MoveToCanvas(PingSimulatorPanel, config.PingSimulatorX, config.PingSimulatorY);
                // The dropdown container receives the configured X, Y and width but a height of 0;
                // the configured dropdown height is applied to the toggle button below, and only
                // when it is positive.
                MoveToCanvas(CommonNewsDropdownContainer, config.DropdownNewsX, config.DropdownNewsY, config.DropdownNewsWidth, 0);

                if (config.DropdownNewsHeight > 0)
                    BtnToggleNews.Height = config.DropdownNewsHeight;
            }

            // Styles are assigned through the dispatcher rather than immediately. Bold is applied
            // after each style because ApplyButtonStyle may clear FontWeight, and the configured
            // visuals run last on top of the new styles.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ApplyButtonStyle(BtnPlay, config.StartButtonStyle);
                ApplyButtonStyle(BtnNews, config.NewsButtonStyle);
                ApplyButtonStyle(BtnInfo, config.InfoButtonStyle);
                ApplyButtonStyle(BtnWeb, config.WebsiteButtonStyle);
                ApplyButtonStyle(BtnOptions, config.OptionsButtonStyle);

                ApplyButtonBold(BtnPlay, config.StartButtonBold, config.StartButtonStyle);
                ApplyButtonBold(BtnNews, config.NewsButtonBold, config.NewsButtonStyle);
                ApplyButtonBold(BtnInfo, config.InfoButtonBold, config.InfoButtonStyle);
                ApplyButtonBold(BtnWeb, config.WebsiteButtonBold, config.WebsiteButtonStyle);
                ApplyButtonBold(BtnOptions, config.OptionsButtonBold, config.OptionsButtonStyle);

                ApplyConfiguredButtonVisuals();
            }), DispatcherPriority.Loaded);

            // Render has a higher priority than Loaded in the dispatcher queue, so this call runs
            // before the Loaded-priority block above. That block then calls
            // ApplyConfiguredButtonVisuals again once the styles are in place.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ApplyConfiguredButtonVisuals();
            }), DispatcherPriority.Render);
        }

        /// <summary>
        /// These three helpers only forward to ButtonStyleCatalog.
        /// </summary>
        private bool IsClassicStyle(string style) => ButtonStyleCatalog.IsClassicStyle(style);
        private bool IsPackStyle(string style) => ButtonStyleCatalog.IsPackStyle(style);
        private bool IsColorEditableStyle(string style) => ButtonStyleCatalog.IsColorEditableStyle(style);

        /// <summary>
        /// A null or empty key falls back to "ClassicMinimal", and a key that does not resolve to a
        /// Style leaves the button unchanged. Circular styles get a circle interaction shape and
        /// square bounds; all others get a rounded rectangle.
        /// </summary>
        private void ApplyButtonStyle(System.Windows.Controls.Button button, string styleKey)
        {
            if (button == null)
                return;

            try
            {
                if (string.IsNullOrEmpty(styleKey))
                    styleKey = "ClassicMinimal";

                // TryFindResource returns null for a missing key rather than throwing, and the `as
                // Style` cast also yields null for a resource that is not a Style.
                var resource = Application.Current.TryFindResource(styleKey) as Style;
                if (resource != null)
                {
                    button.Style = resource;
                    var isCircular = ButtonStyleCatalog.IsCircularStyle(styleKey);
                    ButtonInteractionOptions.SetInteractionShape(
                        button,
                        isCircular ? ButtonInteractionShape.Circle : ButtonInteractionShape.RoundedRectangle);
                    ButtonInteractionOptions.SetMaintainSquareBounds(button, isCircular);

                    if (isCircular)
                        ButtonInteractionOptions.NormalizeButtonBounds(button);

                    // Local values outrank style setters in WPF, so the brushes and border
                    // thickness are cleared to let a fixed-color style show its own colors. Pack
                    // styles also lose any local FontWeight.
                    if (!IsColorEditableStyle(styleKey))
                    {
                        button.ClearValue(System.Windows.Controls.Control.BackgroundProperty);
                        button.ClearValue(System.Windows.Controls.Control.ForegroundProperty);
                        button.ClearValue(System.Windows.Controls.Control.BorderBrushProperty);
                        button.ClearValue(System.Windows.Controls.Control.BorderThicknessProperty);

                        if (IsPackStyle(styleKey))
                            button.ClearValue(System.Windows.Controls.Control.FontWeightProperty);
                    }

                    // Forces a layout pass and a redraw so the new template is shown at once.
                    button.UpdateLayout();
                    button.InvalidateVisual();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Applies configured colors to text, progress bar, buttons and panels. An empty color
        /// string leaves that property as it is.
        /// </summary>
        private void ApplyColors()
        {
            var config = _config;
            if (config == null)
                return;

            SetColor(TxtServerHeader, config.ServerTitleColor, false);
            SetColor(TxtGameVersion, config.ServerVersionFgColor, false);

            // A named progress-bar style that resolves replaces the configured colors. A name that
            // does not resolve changes nothing, since the color branch below runs only when the
            // name is empty.
            if (!string.IsNullOrEmpty(config.ProgressBarStyle))
            {
                try
                {
                    var styleResource = Application.Current.TryFindResource(config.ProgressBarStyle);
                    if (styleResource is Style style)
                    {
                        PbTotal.Style = style;

                        PbTotal.ClearValue(System.Windows.Controls.Control.BackgroundProperty);
                        PbTotal.ClearValue(System.Windows.Controls.Control.ForegroundProperty);
                        PbTotal.ClearValue(System.Windows.Controls.Control.BorderBrushProperty);
                        PbTotal.ClearValue(System.Windows.Controls.Control.BorderThicknessProperty);

                        // Clearing Height lets the style's own height apply.
                        // ApplyInterfaceConfiguration calls MoveToCanvas for PbTotal after this,
                        // so a size passed there comes after this clear.
                        PbTotal.ClearValue(System.Windows.FrameworkElement.HeightProperty);

                        PbTotal.UpdateLayout();
                        PbTotal.InvalidateVisual();
                    }
                }
                catch
                {
                }
            }
            else
            {
                SetColor(PbTotal, config.ProgressBarColor, false);
                // Without a configured background, the progress bar's background defaults to
                // black.
                var bgColor = !string.IsNullOrEmpty(config.ProgressBarBgColor) ? config.ProgressBarBgColor : "#000000";
                SetColor(PbTotal, bgColor, true);
            }

            // The error color is parsed only when no named style is used, and it is stored on Tag
            // rather than applied to any brush here. An unparsable value leaves Tag untouched.
            if (string.IsNullOrEmpty(config.ProgressBarStyle) && !string.IsNullOrEmpty(config.ProgressBarErrorColor))
            {
                try
                {
                    var colorConverter = new BrushConverter();
                    var errorBrush = colorConverter.ConvertFromString(config.ProgressBarErrorColor) as System.Windows.Media.SolidColorBrush;
                    if (errorBrush != null)
                        PbTotal.Tag = errorBrush;
                }
                catch
                {
                }
            }

            SetButtonColor(BtnPlay, config.StartButtonBgColor, config.StartButtonFgColor, config.StartButtonStyle);
            SetButtonColor(BtnNews, config.NewsButtonBgColor, config.NewsButtonFgColor, config.NewsButtonStyle);
            SetButtonColor(BtnInfo, config.InfoButtonBgColor, config.InfoButtonFgColor, config.InfoButtonStyle);
            SetButtonColor(BtnWeb, config.WebsiteButtonBgColor, config.WebsiteButtonFgColor, config.WebsiteButtonStyle);
            SetButtonColor(BtnOptions, config.OptionsButtonBgColor, config.OptionsButtonFgColor, config.OptionsButtonStyle);

            ApplyButtonBold(BtnPlay, config.StartButtonBold, config.StartButtonStyle);
            ApplyButtonBold(BtnNews, config.NewsButtonBold, config.NewsButtonStyle);
            ApplyButtonBold(BtnInfo, config.InfoButtonBold, config.InfoButtonStyle);
            ApplyButtonBold(BtnWeb, config.WebsiteButtonBold, config.WebsiteButtonStyle);
            ApplyButtonBold(BtnOptions, config.OptionsButtonBold, config.OptionsButtonStyle);

            ApplyPanelStyleWithOpacity(MarqueeBorder, config.MarqueeBgColor, config.MarqueeBgOpacity);
            // The border color is set here and then passed on to ApplyPanelBorderStyle together
            // with the hide flag and the opacity.
            SetColor(MarqueeBorder, config.MarqueeBorderColor, false, true);

            ApplyPanelBorderStyle(MarqueeBorder, config.MarqueeBorderColor, config.MarqueeHideBorder, config.MarqueeBgOpacity);

            // Aplicar color al texto dentro del marquee
            var grid = MarqueeBorder.Child as System.Windows.Controls.Grid;
            // Only the Grid's first child is recolored, and only if it is a TextBlock; other
            // children keep their colors.
            if (grid != null && grid.Children.Count > 0)
            {
                var textBlock = grid.Children[0] as System.Windows.Controls.TextBlock;
                if (textBlock != null)
                    SetColor(textBlock, config.MarqueeFgColor, false);
            }
            // A non-positive font size falls back to 14.
            TxtMarquee.FontSize = config.MarqueeFontSize > 0 ? config.MarqueeFontSize : 14;
            TxtMarquee.FontWeight = config.MarqueeBold ? FontWeights.Bold : FontWeights.Normal;

            SetColor(BtnToggleNews, config.DropdownNewsBgColor, true);
            SetColor(BtnToggleNews, config.DropdownNewsFgColor, false);
            SetColor(CommonNewsListBorder, config.DropdownNewsBgColor, true);

            ApplyPanelStyleWithOpacity(ServerStatusPanel, config.ServerStatusBgColor, config.ServerStatusBgOpacity);
            SetColor(TxtServerStatusLabel, config.ServerStatusLabelFgColor, false);

            ApplyPanelBorderStyle(ServerStatusPanel, config.ServerStatusBorderColor, config.ServerStatusHideBorder, config.ServerStatusBgOpacity);

            ApplyPanelStyleWithOpacity(UserCounterPanel, config.UserCounterBgColor, config.UserCounterBgOpacity);
            SetColor(UserCounterPanel, config.UserCounterFgColor, false);
            SetColor(TxtUserCounter, config.UserCounterFgColor, false);

            ApplyPanelStyleWithOpacity(PingSimulatorPanel, config.PingSimulatorBgColor, config.PingSimulatorBgOpacity);
            SetColor(PingSimulatorPanel, config.PingSimulatorFgColor, false);
            SetColor(TxtPingSimulator, config.PingSimulatorFgColor, false);
        }

        /// <summary>
        /// BrushConverter accepts WPF color strings such as "#RGB", "#AARRGGBB" or color names.
        /// Empty input is ignored, and unparsable input throws, which is swallowed. When isBorder
        /// is set it takes priority over isBackground.
        /// </summary>
        private void SetColor(System.Windows.Controls.Control control, string hexColor, bool isBackground, bool isBorder = false)
        {
            if (control == null || string.IsNullOrEmpty(hexColor))
                return;
            try
            {
                var colorConverter = new BrushConverter();
                if (colorConverter.ConvertFromString(hexColor) is System.Windows.Media.SolidColorBrush brush)
                {
                    if (isBorder)
                        control.BorderBrush = brush;
                    else if (isBackground)
                        control.Background = brush;
                    else
                        control.Foreground = brush;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// For pack styles, isBold is ignored and any local FontWeight is cleared so the style's
        /// own weight shows. IsPackStyle is also called with a null key when none is given.
        /// </summary>
        private void ApplyButtonBold(System.Windows.Controls.Button button, bool isBold, string? styleKey = null)
        {
            if (button == null)
                return;

            if (IsPackStyle(styleKey))
            {
                button.ClearValue(System.Windows.Controls.Control.FontWeightProperty);
                return;
            }

            button.FontWeight = isBold ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal;
        }

        private void SetColor(System.Windows.Controls.TextBlock control, string hexColor, bool isBackground)
        {
            if (control == null || string.IsNullOrEmpty(hexColor))
                return;
            try
            {
                var colorConverter = new BrushConverter();
                if (colorConverter.ConvertFromString(hexColor) is System.Windows.Media.SolidColorBrush brush)
                {
                    if (isBackground)
                        control.Background = brush;
                    else
                        control.Foreground = brush;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// For a foreground color, a Border has no text of its own, so the brush goes to its child:
        /// a Control or TextBlock directly, or through SetPanelForeground for a Panel.
        /// </summary>
        private void SetColor(System.Windows.Controls.Border control, string hexColor, bool isBackground, bool isBorder = false)
        {
            if (control == null || string.IsNullOrEmpty(hexColor))
                return;
            try
            {
                var colorConverter = new BrushConverter();
                if (colorConverter.ConvertFromString(hexColor) is System.Windows.Media.SolidColorBrush brush)
                {
                    if (isBorder)
                        control.BorderBrush = brush;
                    else if (isBackground)
                        control.Background = brush;
                    else
                    {
                        if (control.Child is System.Windows.Controls.Control childControl)
                            childControl.Foreground = brush;
                        else
                        {
                            if (control.Child is System.Windows.Controls.TextBlock childTextBlock)
                                childTextBlock.Foreground = brush;
                            else
                            {
                                if (control.Child is System.Windows.Controls.Panel panel)
                                    SetPanelForeground(panel, brush);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Walks a panel's children recursively. Controls and TextBlocks get the brush, and nested
        /// panels are walked. A Border's single child is handled the same way, but a Border inside
        /// a Border is not descended into, nor is a Control's own content.
        /// </summary>
        private void SetPanelForeground(System.Windows.Controls.Panel panel, System.Windows.Media.Brush brush)
        {
            foreach (var child in panel.Children)
            {
                if (child is System.Windows.Controls.Control control)
                    control.Foreground = brush;
                else
                {
                    if (child is System.Windows.Controls.TextBlock textBlock)
                        textBlock.Foreground = brush;
                    else
                    {
                        if (child is System.Windows.Controls.Panel childPanel)
                            SetPanelForeground(childPanel, brush);
                        else
                        {
                            if (child is System.Windows.Controls.Border border && border.Child != null)
                            {
                                if (border.Child is System.Windows.Controls.Control childControl)
                                    childControl.Foreground = brush;
                                else
                                {
                                    if (border.Child is System.Windows.Controls.TextBlock childTextBlock)
                                        childTextBlock.Foreground = brush;
                                    else
                                    {
                                        if (border.Child is System.Windows.Controls.Panel borderChildPanel)
                                            SetPanelForeground(borderChildPanel, brush);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets only the background brush's alpha instead of the panel's Opacity, so child text
        /// stays fully opaque. The percent is clamped to 0..100: 50 gives 0.5 × 255 = 127.5, which
        /// the byte cast truncates to 127. The source color's own alpha is discarded, and an empty
        /// color means black.
        /// </summary>
        private void ApplyPanelStyleWithOpacity(System.Windows.Controls.Border panel, string hexColor, int opacityPercent)
        {
            if (panel == null)
                return;
            try
            {
                double opacity = System.Math.Clamp(opacityPercent, 0, 100) / 100.0;
                var colorConverter = new BrushConverter();
                var brush = colorConverter.ConvertFromString(string.IsNullOrWhiteSpace(hexColor) ? "#000000" : hexColor) as System.Windows.Media.SolidColorBrush;
                if (brush == null)
                    return;
                var color = brush.Color;
                panel.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb((byte)(opacity * 255), color.R, color.G, color.B));
            }
            catch
            {
            }
        }

        #endregion
    }
}
