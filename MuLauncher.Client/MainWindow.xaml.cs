/*
 * Builds the launcher's main window from the loaded launcher config: size, title, header texts,
 * interface, custom buttons, embedded videos, window appearance and, if enabled, server status.
 * Any exception during that setup shows an error box and shuts the application down, and the
 * constructor returns before the update and game services are created. Update-manager status and
 * progress events are sent to the UI thread to drive the status label and progress bar. Each
 * custom video is a canvas-placed grid holding a WebView2 and a fallback text. The WebView2 loads
 * generated HTML whose script reports its state back as string messages, and ClearCustomVideos
 * disposes and removes these grids so ApplyCustomVideos can be run again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MuLauncher.Client.Services;
using MuLauncher.Core.Models;
using System.IO;
using System.Net.Http;
using System.IO.Compression;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Security.Cryptography;
using System.IO.Pipes;
using System.Collections.Generic;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Win32;
using System.Windows.Threading;
using Path = System.IO.Path;

namespace MuLauncher.Client
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Assigned at the end of the constructor; stays null if configuration setup throws,
        /// because the constructor returns before reaching that point.
        /// </summary>
        private MuLauncher.Client.Services.UpdateManager _updateManager = null!;
        private GameService _gameService = null!;
        /// <summary>
        /// Set from ConfigLoader in the constructor and read by every Apply method; those methods
        /// return early while it is still null.
        /// </summary>
        private LauncherConfig _config = null!;
        private DispatcherTimer? _serverStatusTimer;
        private bool _isCheckingServerStatus = false;
        private DispatcherTimer? _marqueeTimer;
        private double _marqueeX = 0;
        private DispatcherTimer? _rankingTimer;
        private bool _isRankingRefreshing = false;
        /// <summary>
        /// One client shared by the window. Its timeout is set in the constructor before any
        /// request is sent, because HttpClient refuses timeout changes once it has started sending.
        /// </summary>
        private readonly HttpClient _http = new HttpClient();
        private readonly MediaPlayer _buttonClickPlayer = new MediaPlayer();
        private DateTime _lastButtonSoundAt = DateTime.MinValue;
        private string? _buttonClickSoundPath;
        /// <summary>
        /// Tracks whether the click sound opened successfully; the MediaOpened and MediaFailed
        /// handlers wired in the constructor set and clear it.
        /// </summary>
        private bool _isButtonClickSoundReady;
        private NewsConfig? _newsConfig;
        /// <summary>
        /// The three ranking caches start as empty entries rather than null.
        /// </summary>
        private RankingCacheEntry<ResetRankingItem> _resetRankingCache = new();
        private RankingCacheEntry<GuildRankingItem> _guildRankingCache = new();
        private RankingCacheEntry<MasterRankingItem> _masterRankingCache = new();
        /// <summary>
        /// Video grids that ApplyCustomVideos put on CustomInterfaceCanvas, kept so
        /// ClearCustomVideos can dispose their WebView2 controls and remove them.
        /// </summary>
        private readonly List<FrameworkElement> _customVideoElements = new();
        private readonly List<Button> _customButtonControls = new();

        public MainWindow()
        {
            InitializeComponent();
            // Registering with handledEventsToo set to true means OnAnyButtonClick still runs for
            // clicks that a button's own handler already marked as handled, so it sees every
            // button click in the window.
            AddHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, new RoutedEventHandler(OnAnyButtonClick), handledEventsToo: true);
            // These handlers are attached before the sound is initialized, so the ready flag
            // follows the result of that first open attempt.
            _buttonClickPlayer.MediaFailed += (_, _) => _isButtonClickSoundReady = false;
            _buttonClickPlayer.MediaOpened += (_, _) => _isButtonClickSoundReady = true;
            TryInitializeButtonClickSound();
            // Requests through this shared client give up after 6 seconds.
            _http.Timeout = TimeSpan.FromSeconds(6);
            try
            {
                var loader = new Services.ConfigLoader();
                // Everything from here to the license check is inside the try block, so a failure
                // in any of these steps ends the application.
                _config = loader.LoadConfig();

                // Aplicar Resolución
                this.Width = _config.LauncherWidth;
                this.Height = _config.LauncherHeight;
                // The title is fixed here and does not come from the config.
                this.Title = "GartaTor Launcher";

                TxtServerHeader.Text = _config.ServerHeader;
                TxtGameVersion.Text = _config.GameVersion;

                // Aplicar configuración de interfaz
                ApplyInterfaceConfiguration();
                ApplyCustomButtons();
                ApplyCustomVideos();
                ApplyWindowAppearance();

                // Inicializar estado del servidor
                if (_config.EnableServerStatus)
                {
                    InitializeServerStatus();
                }
                RunLicenseValidationTests();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error Crítico", MessageBoxButton.OK, MessageBoxImage.Error);
                Application.Current.Shutdown();
                // Shutdown does not stop this constructor from running. Without the return, the
                // services would be created and their events subscribed even though the
                // application is closing.
                return; // Evita seguir el constructor en caso de error
            }

            _updateManager = new Services.UpdateManager();
            _gameService = new Services.GameService();

            // These events may be raised off the UI thread. Dispatcher.Invoke runs the update on
            // the UI thread and blocks the raising thread until the label or bar has changed.
            _updateManager.OnStatusChanged += (status) => 
            {
                Dispatcher.Invoke(() => 
                {
                    LblStatus.Text = status;
                });
            };

            _updateManager.OnProgressChanged += (progress) => 
            {
                Dispatcher.Invoke(() => 
                {
                    PbTotal.Value = progress;
                });
            };
        }

        /// <summary>
        /// Tries transparent mode first. If the background image does not load in that mode, it
        /// reapplies the opaque chrome and layout and loads the background again, ignoring whether
        /// that second load succeeds.
        /// </summary>
        private void ApplyWindowAppearance()
        {
            if (_config == null) return;

            bool isTransparentMode = IsTransparentLauncherMode(_config);
            ApplyWindowChrome(isTransparentMode);
            ApplyTransparentOverlayLayout(isTransparentMode);

            bool backgroundLoaded = LoadBackgroundImage(isTransparentMode);
            if (isTransparentMode && !backgroundLoaded)
            {
                ApplyWindowChrome(false);
                ApplyTransparentOverlayLayout(false);
                LoadBackgroundImage(false);
            }
        }

        /// <summary>
        /// Transparent mode needs the flag and exactly 1080 by 720. For example, 1280 by 720 with
        /// UseTransparentLauncher set still gives false.
        /// </summary>
        private bool IsTransparentLauncherMode(LauncherConfig config)
            => config.UseTransparentLauncher
               && config.LauncherWidth == 1080
               && config.LauncherHeight == 720;

        /// <summary>
        /// Passes the same six per-button options (opacity, hidden border, glow color, font size,
        /// glow switch, text zoom) to each of the five fixed buttons.
        /// </summary>
        private void ApplyConfiguredButtonVisuals()
        {
            var config = _config;
            if (config == null) return;

            ApplyButtonVisualOptions(BtnPlay,
                config.StartButtonBgOpacity,
                config.StartButtonHideBorder,
                config.StartButtonHoverGlowColor,
                config.StartButtonFontSize,
                config.StartButtonDisableHoverGlow,
                config.StartButtonEnableTextZoom);
            ApplyButtonVisualOptions(BtnNews,
                config.NewsButtonBgOpacity,
                config.NewsButtonHideBorder,
                config.NewsButtonHoverGlowColor,
                config.NewsButtonFontSize,
                config.NewsButtonDisableHoverGlow,
                config.NewsButtonEnableTextZoom);
            ApplyButtonVisualOptions(BtnInfo,
                config.InfoButtonBgOpacity,
                config.InfoButtonHideBorder,
                config.InfoButtonHoverGlowColor,
                config.InfoButtonFontSize,
                config.InfoButtonDisableHoverGlow,
                config.InfoButtonEnableTextZoom);
            ApplyButtonVisualOptions(BtnWeb,
                config.WebsiteButtonBgOpacity,
                config.WebsiteButtonHideBorder,
                config.WebsiteButtonHoverGlowColor,
                config.WebsiteButtonFontSize,
                config.WebsiteButtonDisableHoverGlow,
                config.WebsiteButtonEnableTextZoom);
            ApplyButtonVisualOptions(BtnOptions,
                config.OptionsButtonBgOpacity,
                config.OptionsButtonHideBorder,
                config.OptionsButtonHoverGlowColor,
                config.OptionsButtonFontSize,
                config.OptionsButtonDisableHoverGlow,
                config.OptionsButtonEnableTextZoom);
        }

        /// <summary>
        /// Clears the existing videos first, so calling this again does not stack duplicates. If
        /// the custom interface is now off, that clearing is what removes videos left from an
        /// earlier call.
        /// </summary>
        private void ApplyCustomVideos()
        {
            ClearCustomVideos();

            var config = _config;
            if (config == null || !config.UseCustomInterface)
            {
                return;
            }

            if (config.CustomVideos == null || config.CustomVideos.Count == 0)
            {
                return;
            }

            foreach (var item in config.CustomVideos)
            {
                if (string.IsNullOrWhiteSpace(item.Url)) continue;
                if (!Uri.TryCreate(item.Url, UriKind.Absolute, out var uri)) continue;

                var webView = new Microsoft.Web.WebView2.Wpf.WebView2
                {
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                    VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
                    DefaultBackgroundColor = System.Drawing.Color.Black
                };

                var fallbackText = new TextBlock
                {
                    Text = "Cargando video...",
                    Foreground = Brushes.White,
                    FontSize = 18,
                    FontWeight = FontWeights.SemiBold,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                    TextWrapping = TextWrapping.Wrap,
                    TextAlignment = TextAlignment.Center,
                    Margin = new Thickness(20)
                };

                // Non-positive sizes fall back to 320 by 180. For example, Width 0 and Height 250
                // give a 320 by 250 grid.
                var videoGrid = new Grid
                {
                    Width = item.Width > 0 ? item.Width : 320,
                    Height = item.Height > 0 ? item.Height : 180,
                    ClipToBounds = true,
                    Background = Brushes.Black
                };

                videoGrid.Children.Add(webView);
                // The text is added after the WebView2, so it sits in front of it until a
                // "video-ready" message collapses it.
                videoGrid.Children.Add(fallbackText);

                _customVideoElements.Add(videoGrid);
                // Placement uses the resolved grid size, so the defaults above apply here too.
                MoveToCanvas(videoGrid, item.X, item.Y, (int)videoGrid.Width, (int)videoGrid.Height);

                // Attached before the Loaded handler calls EnsureCoreWebView2Async, so the
                // completion result is always seen. On failure the fallback text shows why and no
                // page is loaded.
                webView.CoreWebView2InitializationCompleted += (_, args) =>
                {
                    if (!args.IsSuccess)
                    {
                        fallbackText.Text = "No se pudo inicializar el reproductor de video.";
                        return;
                    }

                    webView.CoreWebView2.IsMuted = false;
                    // Turns off the context menu, browser shortcut keys, status bar and zoom, so
                    // the page behaves as an embedded player rather than a browser.
                    webView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                    webView.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
                    webView.CoreWebView2.Settings.IsStatusBarEnabled = false;
                    webView.CoreWebView2.Settings.IsZoomControlEnabled = false;

                    // The generated page's script sends three kinds of messages: "video-ready"
                    // hides the overlay, "video-loading" shows the loading text again, and
                    // "video-error:" followed by text shows that text.
                    webView.CoreWebView2.WebMessageReceived += (_, messageArgs) =>
                    {
                        var message = messageArgs.TryGetWebMessageAsString();
                        if (message == "video-ready")
                        {
                            fallbackText.Visibility = Visibility.Collapsed;
                        }
                        else if (message == "video-loading")
                        {
                            fallbackText.Text = "Cargando video...";
                            fallbackText.Visibility = Visibility.Visible;
                        }
                        else if (message.StartsWith("video-error:", StringComparison.Ordinal))
                        {
                            // Only the part after the prefix is shown. For example,
                            // "video-error:Timeout" displays "Timeout".
                            fallbackText.Text = message.Substring("video-error:".Length);
                            fallbackText.Visibility = Visibility.Visible;
                        }
                    };

                    // This covers failure to load the generated page itself; playback errors
                    // inside the page arrive as web messages instead.
                    webView.NavigationCompleted += (_, navArgs) =>
                    {
                        if (!navArgs.IsSuccess)
                        {
                            fallbackText.Text = "No se pudo cargar el video desde la URL indicada.";
                            fallbackText.Visibility = Visibility.Visible;
                        }
                    };

                    webView.NavigateToString(BuildVideoHtml(uri.AbsoluteUri, item.StartMuted));
                };

                // WebView2 is created only once the grid is loaded into the visual tree. All the
                // launcher's videos share one user-data folder under LocalApplicationData, and any
                // failure while creating the environment or core leaves a text message instead of
                // throwing.
                videoGrid.Loaded += async (_, _) =>
                {
                    try
                    {
                        var userDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GartaTorLauncher", "WebView2");
                        Directory.CreateDirectory(userDataFolder);

                        // The autoplay switch lets the page's script call play() without a user
                        // gesture. The page still asks for a click before playing with sound when
                        // StartMuted is off.
                        var options = new CoreWebView2EnvironmentOptions(
                            additionalBrowserArguments: "--autoplay-policy=no-user-gesture-required",
                            language: null,
                            targetCompatibleBrowserVersion: null,
                            allowSingleSignOnUsingOSPrimaryAccount: false,
                            customSchemeRegistrations: null);

                        var environment = await CoreWebView2Environment.CreateAsync(
                            browserExecutableFolder: null,
                            userDataFolder: userDataFolder,
                            options: options);

                        await webView.EnsureCoreWebView2Async(environment);
                    }
                    catch
                    {
                        fallbackText.Text = "No se pudo iniciar el motor del video.";
                    }

                };
            }
        }

        /// <summary>
        /// WebView2 disposal errors are swallowed, so one failing control cannot stop the rest from
        /// being removed from the canvas and the list from being emptied.
        /// </summary>
        private void ClearCustomVideos()
        {
            foreach (var element in _customVideoElements)
            {
                if (element is Grid grid)
                {
                    foreach (var child in grid.Children)
                    {
                        if (child is Microsoft.Web.WebView2.Wpf.WebView2 webView)
                        {
                            try { webView.Dispose(); } catch { /* ignore */ }
                        }
                    }
                }
                CustomInterfaceCanvas.Children.Remove(element);
            }
            _customVideoElements.Clear();
        }

        /// <summary>
        /// Returns a full HTML page that plays the given URL as a looping MP4. It also lets the
        /// user mute and unmute it, and reports its state to the host through
        /// chrome.webview.postMessage.
        /// </summary>
        private string BuildVideoHtml(string videoUrl, bool startMuted)
        {
            // & is replaced first so the entities added by the later replacements are not escaped
            // a second time. For example, a&b"c becomes a&amp;b&quot;c, not a&amp;amp;b....
            var safeUrl = videoUrl
                .Replace("&", "&amp;")
                .Replace("\"", "&quot;")
                .Replace("'", "&#39;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;");

            // Becomes a bare JavaScript boolean literal inside the script, not a quoted string.
            string initialMuted = startMuted ? "true" : "false";

            // In this verbatim interpolated string, doubled braces produce literal CSS and
            // JavaScript braces, and doubled quotes produce attribute quotes. When muted, the
            // script autoplays and shows an error if no data has arrived after 8000 ms. Otherwise
            // it shows a play-with-sound overlay, and startedByUser turns true only on that
            // button's click. The pause and ended handlers restart playback, so the video keeps
            // looping and cannot stay paused.
            return $@"<!DOCTYPE html>
<html>
<head>
<meta charset=""utf-8"">
<meta http-equiv=""X-UA-Compatible"" content=""IE=edge"">
<meta name=""viewport"" content=""width=device-width, initial-scale=1.0"">
<style>
html, body {{
    margin: 0;
    width: 100%;
    height: 100%;
    overflow: hidden;
    background: #000;
}}
#wrap {{
    position: fixed;
    inset: 0;
    background: #000;
    overflow: hidden;
}}
video {{
    width: 100%;
    height: 100%;
    object-fit: fill;
    background: #000;
    pointer-events: none;
}}
#loading,
#error {{
    position: absolute;
    inset: 0;
    z-index: 3;
    display: flex;
    align-items: center;
    justify-content: center;
    color: #fff;
    font: 600 16px Segoe UI, Arial, sans-serif;
    text-align: center;
    background: rgba(0,0,0,.55);
    padding: 18px;
}}
#error {{
    display: none;
    background: rgba(60,0,0,.82);
    color: #ffd0d0;
}}
#controls {{
    position: absolute;
    right: 12px;
    bottom: 12px;
    z-index: 4;
    opacity: 0;
    transition: opacity .2s ease;
}}
#wrap:hover #controls {{
    opacity: 1;
}}
#playOverlay {{
    position: absolute;
    inset: 0;
    z-index: 5;
    display: none;
    align-items: center;
    justify-content: center;
    background: rgba(0,0,0,.45);
}}
#playButton {{
    border: 0;
    border-radius: 999px;
    background: rgba(0,0,0,.78);
    color: #fff;
    font: 700 15px Segoe UI, Arial, sans-serif;
    padding: 14px 22px;
    cursor: pointer;
    box-shadow: 0 0 18px rgba(0,0,0,.35);
}}
#playButton:hover {{
    background: rgba(20,20,20,.94);
}}
#muteBtn {{
    border: 0;
    border-radius: 999px;
    background: rgba(0,0,0,.72);
    color: #fff;
    font: 600 12px Segoe UI, Arial, sans-serif;
    padding: 8px 12px;
    cursor: pointer;
}}
#muteBtn:hover {{
    background: rgba(20,20,20,.9);
}}
</style>
</head>
<body>
<div id=""wrap"">
    <video id=""mp4video"" loop playsinline preload=""auto"" disablepictureinpicture controlslist=""nodownload noplaybackrate noremoteplayback"">
        <source src=""{safeUrl}"" type=""video/mp4"">
    </video>
    <div id=""loading"">Cargando video...</div>
    <div id=""error"">No se pudo cargar el video desde la URL indicada.</div>
    <div id=""playOverlay"">
        <button id=""playButton"" type=""button"">Reproducir con sonido</button>
    </div>
    <div id=""controls"">
        <button id=""muteBtn"" type=""button""></button>
    </div>
</div>
<script>
const video = document.getElementById('mp4video');
const loading = document.getElementById('loading');
const error = document.getElementById('error');
const playOverlay = document.getElementById('playOverlay');
const playButton = document.getElementById('playButton');
const muteBtn = document.getElementById('muteBtn');
const startMuted = {initialMuted};
let hasLoaded = false;
let startedByUser = startMuted;

const sendMessage = (message) => {{
    try {{
        if (window.chrome && window.chrome.webview) {{
            window.chrome.webview.postMessage(message);
        }}
    }} catch (e) {{
    }}
}};

const updateMuteButton = () => {{
    muteBtn.textContent = video.muted ? 'Activar sonido' : 'Silenciar';
}};

const showError = (message) => {{
    loading.style.display = 'none';
    playOverlay.style.display = 'none';
    error.style.display = 'flex';
    error.textContent = message || 'No se pudo cargar el video desde la URL indicada.';
    sendMessage('video-error:' + error.textContent);
}};

const showVideo = () => {{
    hasLoaded = true;
    loading.style.display = 'none';
    error.style.display = 'none';
    if (startMuted || startedByUser) {{
        playOverlay.style.display = 'none';
    }}
    sendMessage('video-ready');
}};

const showManualPlay = () => {{
    loading.style.display = 'none';
    error.style.display = 'none';
    playOverlay.style.display = 'flex';
}};

const forcePlay = () => {{
    const p = video.play();
    if (p && typeof p.catch === 'function') {{
        p.catch(() => {{
            if (!hasLoaded && startMuted) {{
                sendMessage('video-loading');
            }}
        }});
    }}
}};
video.controls = false;
video.disablePictureInPicture = true;
video.defaultMuted = startMuted;
video.muted = startMuted;
video.volume = 1;
video.loop = true;
video.autoplay = startMuted;
if (startMuted) {{
    video.setAttribute('autoplay', 'autoplay');
}} else {{
    video.removeAttribute('autoplay');
}}
updateMuteButton();
video.addEventListener('ended', () => {{
    video.currentTime = 0;
    forcePlay();
}});
video.addEventListener('pause', () => {{
    forcePlay();
}});
video.addEventListener('loadeddata', () => {{
    if (startMuted || startedByUser) {{
        showVideo();
        forcePlay();
    }} else {{
        showManualPlay();
    }}
}});
video.addEventListener('canplay', () => {{
    if (startMuted || startedByUser) {{
        showVideo();
        forcePlay();
    }} else {{
        showManualPlay();
    }}
}});
video.addEventListener('playing', () => {{
    if (startMuted || startedByUser) {{
        showVideo();
    }}
}});
video.addEventListener('error', () => showError());
video.addEventListener('stalled', () => {{
    if (!hasLoaded) showError('El servidor no respondió correctamente al video.');
}});
muteBtn.addEventListener('click', () => {{
    video.muted = !video.muted;
    if (!video.muted && video.volume <= 0) {{
        video.volume = 1;
    }}
    updateMuteButton();
    forcePlay();
}});
playButton.addEventListener('click', () => {{
    startedByUser = true;
    video.muted = false;
    video.volume = 1;
    updateMuteButton();
    playOverlay.style.display = 'none';
    showVideo();
    forcePlay();
}});
window.addEventListener('load', () => {{
    if (startMuted) {{
        sendMessage('video-loading');
        forcePlay();
    }} else {{
        showManualPlay();
    }}
}});
document.addEventListener('visibilitychange', () => {{
    if (!document.hidden && (startMuted || startedByUser)) forcePlay();
}});
setTimeout(() => {{
    if (!hasLoaded && startMuted) showError();
}}, 8000);
</script>
</body>
</html>";
        }

    }
}
