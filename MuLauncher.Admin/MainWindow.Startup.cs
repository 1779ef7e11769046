/*
 * Sets up the admin window and fills it from saved data. The constructor builds the services and
 * an empty news config, hooks the colour pickers, then restores the JSON settings stored beside
 * the executable. License validation posts the credentials, and only an "ok" reply fills the
 * domain, the updates folder and the Gold flag that the URL fields and transparent-mode note read.
 * LoadConfigFromDll pushes a compiled launcher config into the form and simulator in a fixed
 * order, so dependent values are set last. The background checks accept PNG in transparent mode
 * and JPG/JPEG/BMP otherwise, judged by extension or by embedded image bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MuLauncher.Admin.Services;
using MuLauncher.Core.Models;
using MuLauncher.Core.Services;
using MuLauncher.Core.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ConfigLoader = MuLauncher.Client.Services.ConfigLoader;

namespace MuLauncher.Admin;

public partial class MainWindow
{
    // Ajustes de la Central (JSON de AdminSettings) junto al ejecutable.
    private static readonly string SettingsFile = Path.Combine(AppPaths.AppDirectory, "admin_settings.json");

    // Archivo de complementos (noticias, redes, rankings) junto al ejecutable; el Launcher lo lee desde su carpeta.
    private static readonly string NewsConfigFile = Path.Combine(AppPaths.AppDirectory, "news_config.xml");

    // Alto de la ventana en la pestaña de updates.
    private const double UpdatesTabMinHeight = 640;
    private const double UpdatesTabPreferredHeight = 760;

    /// <summary>
    /// Not readonly: it starts as an empty NewsConfig in the constructor and can be replaced later.
    /// </summary>
    private NewsConfig _newsConfig;
    private readonly ManifestBuilderService _builderService;
    private readonly ConfigCompilerService _compilerService;

    // Dominio y carpeta de updates que entrega el panel de licencias.
    private string _licenseDomainHost = "";
    /// <summary>
    /// Defaults to "updates". LoadSettings replaces it with the normalized stored value, and a
    /// valid license reply replaces it only when "updates_folder" is non-blank. Unlike the domain,
    /// it is not cleared when a validation starts or fails.
    /// </summary>
    private string _licenseUpdatesFolder = "updates";
    /// <summary>
    /// True only after an "ok" license reply whose plan equals "gold", ignoring case. Every
    /// validation start and every refusal resets it to false.
    /// </summary>
    private bool _isGoldLicense;

    /// <summary>
    /// Both values come from the settings file and change through the Persist methods below, which
    /// keep this field and the stored settings in step.
    /// </summary>
    private long _detectedHostingFreeBytes;
    private bool _cpanelApiUnavailable;

    private bool _wasMaximizedByTab;
    private WindowState _previousWindowState = WindowState.Normal;
    private double _defaultWindowMinHeight;
    private double _defaultWindowHeight;
    private bool _userCounterWebEngineNoticeShown;
    private bool _isApplyingNewsConfigToUi;
    private bool _syncingSocialOrientation;

    /// <summary>
    /// InitializeComponent must run first, because HookColorPickers and LoadSettings use named XAML
    /// controls. LoadSettings runs before the window is loaded, so handlers guarded by IsLoaded
    /// ignore the changes it makes.
    /// </summary>
    public MainWindow()
    {
        InitializeComponent();

        _builderService = new ManifestBuilderService();
        _compilerService = new ConfigCompilerService();
        _newsConfig = new NewsConfig();

        HookColorPickers();
        LoadSettings();
    }

    /// <summary>
    /// Carga lo que guardó BtnSaveSettings_Click. Un archivo ausente o ilegible deja los valores
    /// por defecto del formulario.
    /// </summary>
    private void LoadSettings()
    {
        AdminSettings? settings;
        try
        {
            // A missing file is not an error: it returns before reading and leaves the XAML
            // defaults.
            if (!File.Exists(SettingsFile)) return;
            // A read failure or malformed JSON is caught below and also returns, so a corrupt file
            // never stops the window from opening. A file holding only "null" deserializes to null
            // and is caught by the next check.
            settings = JsonConvert.DeserializeObject<AdminSettings>(File.ReadAllText(SettingsFile));
        }
        catch
        {
            return;
        }

        if (settings == null) return;

        // Null string fields become "", so no text box holds null. The port is a number and is
        // written as its decimal text.
        TxtSourceDir.Text = settings.SourceDir ?? "";
        TxtPatchName.Text = settings.PatchName ?? "";
        TxtFtpHost.Text = settings.FtpHost ?? "";
        TxtFtpUser.Text = settings.FtpUser ?? "";
        TxtFtpPort.Text = settings.FtpPort.ToString();
        TxtFtpPass.Password = settings.FtpPassword ?? "";
        TxtFtpRemotePath.Text = settings.FtpRemotePath ?? "";
        TxtLicenseUser.Text = settings.LicenseUser ?? "";
        TxtLicensePass.Password = settings.LicensePassword ?? "";
        TxtLicenseUrl.Text = settings.LicenseUrl ?? "";
        TglOneDriveMode.IsChecked = settings.UsesOneDriveMode;

        _detectedHostingFreeBytes = settings.DetectedHostingFreeBytes;
        _cpanelApiUnavailable = settings.CpanelApiUnavailable;
        // Stored as the domain to send on the next license check, not as a confirmed one:
        // ValidateLicenseAsync clears it before posting and restores it only on an "ok" reply.
        _licenseDomainHost = NormalizeLicenseDomain(settings.LicenseDomain);
        _licenseUpdatesFolder = NormalizeUpdatesFolder(settings.LicenseUpdatesFolder);
    }

    /// <summary>
    /// Both Persist methods set the in-memory field first, then pass UpdateStoredSettings a setter
    /// for the matching property, so the field and the stored copy hold the same value.
    /// </summary>
    private void PersistCpanelApiUnavailable(bool value)
    {
        _cpanelApiUnavailable = value;
        UpdateStoredSettings(s => s.CpanelApiUnavailable = value);
    }

    private void PersistDetectedHostingFreeBytes(long bytes)
    {
        _detectedHostingFreeBytes = bytes;
        UpdateStoredSettings(s => s.DetectedHostingFreeBytes = bytes);
    }

    private void TglOneDriveMode_Changed(object sender, RoutedEventArgs e)
    {
        // Mientras se cargan los ajustes no se reescribe el archivo.
        if (!IsLoaded) return;
        // IsChecked is nullable, and only true counts as enabled, so a null or indeterminate state
        // is stored as false.
        var enabled = TglOneDriveMode?.IsChecked == true;
        UpdateStoredSettings(s => s.UsesOneDriveMode = enabled);
    }

    private void CmbLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // La selección inicial del XAML coincide con el diccionario que App ya cargó.
        if (!IsLoaded) return;
        // Only an item whose Tag is a string is applied. A null selection or an item without a
        // string Tag is ignored.
        if ((sender as ComboBox)?.SelectedItem is ComboBoxItem item && item.Tag is string code)
        {
            ResourceLanguage.Apply(code);
        }
    }

    // -----------------------------------------------------------------------
    // Licencia
    // -----------------------------------------------------------------------

    /// <summary>
    /// Valida la licencia contra TxtLicenseUrl (POST user, pass, domain, client_type=admin). Solo
    /// una respuesta JSON con status "ok" la da por válida; en ese caso el panel entrega el plan
    /// ("plan": "gold"), el vencimiento ("expires"), el dominio ("domain") y la carpeta de updates
    /// ("updates_folder"). Cualquier otra respuesta o error muestra el rechazo ("message").
    /// </summary>
    private async Task ValidateLicenseAsync()
    {
        // The stored domain is only sent: until an "ok" reply no job may use it.
        var sentDomain = _licenseDomainHost ?? "";
        // Clearing the domain and Gold before the request, and pushing that to the UI, keeps the
        // derived URL fields empty if any step below fails.
        _licenseDomainHost = "";
        _isGoldLicense = false;
        UpdateTransparentModeLicenseNote();
        ApplyLicenseDomainToUi();

        var user = (TxtLicenseUser.Text ?? "").Trim();
        var pass = TxtLicensePass.Password ?? "";
        var url = (TxtLicenseUrl.Text ?? "").Trim();

        // Blank credentials or a blank URL return without a request or a dialog, leaving the
        // domain cleared and Gold off.
        if (string.IsNullOrWhiteSpace(user) || string.IsNullOrWhiteSpace(pass) || string.IsNullOrWhiteSpace(url))
        {
            TxtLicenseInfo.Text = "Licencia no configurada: ingresa usuario, contraseña y URL de licencia.";
            TxtExpirationInfo.Text = "";
            return;
        }

        TxtLicenseInfo.Text = "Verificando licencia...";
        TxtExpirationInfo.Text = "";

        JObject reply;
        try
        {
            // A new client is created for each call and disposed when the try block ends. Any
            // exception from the request, such as a bad URL or an unreachable host, goes to the
            // outer catch.
            using var http = new HttpClient();
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["user"] = user,
                ["pass"] = pass,
                ["domain"] = sentDomain,
                ["client_type"] = "admin"
            });

            var response = await http.PostAsync(url, form);
            var json = await response.Content.ReadAsStringAsync();
            // A status outside the success range is refused with its number, for example 403,
            // before the body is parsed.
            if (!response.IsSuccessStatusCode)
            {
                ShowLicenseRefusal($"El servidor de licencias respondió {(int)response.StatusCode}.");
                return;
            }

            // Parsing has its own catch, so a malformed body gets a different message from a
            // network failure. JObject.Parse also throws when the body is a JSON array or a bare
            // value instead of an object.
            try
            {
                reply = JObject.Parse(json);
            }
            catch
            {
                ShowLicenseRefusal("Error al validar respuesta de licencia.");
                return;
            }
        }
        catch
        {
            ShowLicenseRefusal("No se pudo validar la licencia.\nVerifica tu conexión o la URL de licencia.");
            return;
        }

        // A missing status counts as "error", and a missing message falls back to a generic text.
        // The comparison is exact, so "OK" in capitals is refused.
        var status = reply["status"]?.ToString() ?? "error";
        var message = reply["message"]?.ToString() ?? "Error de licencia";
        if (status != "ok")
        {
            ShowLicenseRefusal(message);
            return;
        }

        // The plan is trimmed and compared ignoring case, so " Gold " makes this a Gold license.
        var plan = (reply["plan"]?.ToString() ?? "").Trim();
        _isGoldLicense = string.Equals(plan, "gold", StringComparison.OrdinalIgnoreCase);

        var domain = NormalizeLicenseDomain(reply["domain"]?.ToString() ?? "");
        // If the reply's domain normalizes to blank, the domain that was sent is restored, so a
        // panel that omits "domain" keeps the stored host.
        _licenseDomainHost = string.IsNullOrWhiteSpace(domain) ? sentDomain : domain;

        var folder = reply["updates_folder"]?.ToString();
        if (!string.IsNullOrWhiteSpace(folder))
        {
            _licenseUpdatesFolder = NormalizeUpdatesFolder(folder);
        }

        // The label is "Gold" for a gold plan, "Estándar" for an empty plan, and otherwise the
        // plan text as returned.
        var planLabel = _isGoldLicense ? "Gold" : (string.IsNullOrWhiteSpace(plan) ? "Estándar" : plan);
        TxtLicenseInfo.Text = $"Licencia válida: {user} ({planLabel})";
        var expires = (reply["expires"]?.ToString() ?? "").Trim();
        TxtExpirationInfo.Text = string.IsNullOrWhiteSpace(expires) ? "Vencimiento: no informado" : $"Vence: {expires}";

        // The note and URL fields are refreshed again now that Gold and the domain hold the
        // accepted values.
        UpdateTransparentModeLicenseNote();
        ApplyLicenseDomainToUi();
    }

    private void UpdateTransparentModeLicenseNote()
    {
        TxtTransparentModeLicenseNote.Text = _isGoldLicense
            ? "Licencia Gold activa: el fondo transparente está disponible."
            : "El fondo transparente solo está disponible para cuentas Gold.";
    }

    /// <summary>
    /// A refusal resets only Gold and the texts. The domain was already cleared at the start of
    /// validation, and the updates folder is left unchanged. The dialog is modal, so the awaited
    /// validation does not finish until it is closed.
    /// </summary>
    private void ShowLicenseRefusal(string message)
    {
        _isGoldLicense = false;
        UpdateTransparentModeLicenseNote();
        TxtLicenseInfo.Text = "Licencia no válida: " + message;
        TxtExpirationInfo.Text = "";
        MessageBox.Show(message, "Licencia", MessageBoxButton.OK, MessageBoxImage.Warning);
    }

    private void ApplyLicenseDomainToUi()
    {
        // Every displayed URL field is recomputed here, so call this after changing the domain or
        // the updates folder. An empty path gives the bare base URL shared by the news and
        // register boxes.
        var domainUrl = BuildUrlFromDomainAndPath(_licenseDomainHost, "");
        TxtLicenseDomain.Text = _licenseDomainHost ?? "";
        TxtNewsDomain.Text = domainUrl;
        TxtRegisterDomain.Text = domainUrl;
        TxtLicenseUpdatesFolder.Text = _licenseUpdatesFolder ?? "";
        TxtDerivedBaseUrl.Text = BuildUpdatesBaseUrl();
        TxtDerivedManifestUrl.Text = BuildManifestUrl();
    }

    /// <summary>
    /// Reduce lo escrito a "host[:puerto]": sin esquema, ruta ni espacios, en minúsculas.
    /// </summary>
    private string NormalizeLicenseDomain(string raw)
    {
        var value = (raw ?? "").Trim();
        var schemeIndex = value.IndexOf("://", StringComparison.Ordinal);
        if (schemeIndex >= 0)
        {
            value = value[(schemeIndex + 3)..];
        }

        // The cut is made at the first path, query, fragment or backslash character, whichever
        // comes first.
        var pathIndex = value.IndexOfAny(new[] { '/', '?', '#', '\\' });
        if (pathIndex >= 0)
        {
            value = value[..pathIndex];
        }

        return value.Trim().ToLowerInvariant();
    }

    // -----------------------------------------------------------------------
    // Fondo unificado (Default/HD: JPG, JPEG o BMP; 1080x720 Fondo Transparente: PNG)
    // -----------------------------------------------------------------------

    private bool IsTransparentLauncherModeSelected()
    {
        // The null-conditional returns false if this is called before the radio button exists.
        return RbDimensionHDTransparent?.IsChecked == true;
    }

    private string GetUnifiedBackgroundSource()
    {
        return (TxtCustomBackground?.Text ?? "").Trim();
    }

    private string GetBackgroundBrowseFilter()
    {
        return IsTransparentLauncherModeSelected()
            ? "PNG (*.png)|*.png"
            : "Imágenes (*.jpg;*.jpeg;*.bmp)|*.jpg;*.jpeg;*.bmp";
    }

    private bool IsAllowedUnifiedBackgroundFormat(string pathOrUrl)
    {
        var value = (pathOrUrl ?? "").Trim();
        // An empty or blank value is never an allowed background.
        if (value.Length == 0) return false;

        var transparent = IsTransparentLauncherModeSelected();

        // Imagen incrustada ("base64:"): el formato se reconoce por sus primeros bytes.
        if (value.StartsWith("base64:"))
        {
            byte[] head;
            try
            {
                var data = value["base64:".Length..];
                // Only the first 12 base64 characters, at most 9 bytes, are decoded, which is
                // enough for each signature checked below. A prefix that is not valid base64
                // throws, and the image is rejected.
                head = Convert.FromBase64String(data[..Math.Min(data.Length, 12)]);
            }
            catch
            {
                return false;
            }

            var isPng = head.Length >= 4 && head[0] == 0x89 && head[1] == 0x50 && head[2] == 0x4E && head[3] == 0x47;
            var isJpeg = head.Length >= 3 && head[0] == 0xFF && head[1] == 0xD8 && head[2] == 0xFF;
            var isBmp = head.Length >= 2 && head[0] == 0x42 && head[1] == 0x4D;
            // Transparent mode accepts only PNG data, and the other modes accept only JPEG or BMP,
            // so the same image can pass in one mode and fail in the other.
            return transparent ? isPng : (isJpeg || isBmp);
        }

        // For an absolute non-file URI, the extension is taken from its path, so a query does not
        // hide it: a web address ending "/bg.jpg?v=2" gives ".jpg". Local paths and file URIs are
        // checked as written.
        var path = Uri.TryCreate(value, UriKind.Absolute, out var uri) && !uri.IsFile ? uri.AbsolutePath : value;
        // The extension is lowercased, so ".JPG" is accepted like ".jpg".
        var extension = Path.GetExtension(path).ToLowerInvariant();
        return transparent
            ? extension == ".png"
            : extension is ".jpg" or ".jpeg" or ".bmp";
    }

    // -----------------------------------------------------------------------
    // Cargar Launcher.Config.dll en el formulario y el simulador
    // -----------------------------------------------------------------------

    private void LoadConfigFromDll(string dllPath)
    {
        // The DLL is read before any control changes, so if loading throws, the form is left
        // untouched.
        var config = new ConfigLoader().LoadConfig(dllPath);

        // Dimensiones y modo de interfaz primero: de ellos dependen el fondo y el simulador.
        if (config.UseTransparentLauncher)
            RbDimensionHDTransparent.IsChecked = true;
        else if (config.LauncherWidth > 800 || config.LauncherHeight > 600)
            RbDimensionHD.IsChecked = true;
        else
            RbDimensionDefault.IsChecked = true;
        // The mode is chosen first: transparent wins, otherwise any dimension above 800x600 picks
        // HD (1024x600 is HD, 800x600 is Default). A size of 0 keeps the simulator's current width
        // or height.
        if (config.LauncherWidth > 0) SimulatorHostGrid.Width = config.LauncherWidth;
        if (config.LauncherHeight > 0) SimulatorHostGrid.Height = config.LauncherHeight;

        if (config.UseCustomInterface)
            RbCustomInterface.IsChecked = true;
        else
            RbDefaultInterface.IsChecked = true;

        // Datos generales
        TxtServerName.Text = config.ServerName;
        TxtServerHeader.Text = config.ServerHeader;
        // The font is matched against each item's text, ignoring case. With no match, the current
        // selection stays.
        foreach (var item in CmbHeaderFont.Items)
        {
            if (item is ComboBoxItem fontItem &&
                string.Equals(fontItem.Content?.ToString(), config.HeaderFontFamily, StringComparison.OrdinalIgnoreCase))
            {
                CmbHeaderFont.SelectedItem = fontItem;
                break;
            }
        }
        TxtGameVersion.Text = config.GameVersion;
        TxtMainExePath.Text = config.MainExePath;
        // Only the exact lowercase "dark" selects the dark theme; "Dark", null or any other value
        // selects white.
        if (config.OptionsWindowTheme == "dark")
            RbOptionsThemeDark.IsChecked = true;
        else
            RbOptionsThemeWhite.IsChecked = true;

        // Only the path boxes are filled from the stored URLs. The domain boxes come from the
        // license through ApplyLicenseDomainToUi.
        TxtNewsPath.Text = ExtractPathFromUrl(config.NewsUrl, config.LicenseDomain);
        TxtRegisterPath.Text = ExtractPathFromUrl(config.RegisterUrl, config.LicenseDomain);

        // Estado del servidor y contadores
        ChkEnableServerStatus.IsChecked = config.EnableServerStatus;
        ChkEnableUserCounter.IsChecked = config.EnableUserCounter;
        ChkEnablePingSimulator.IsChecked = config.EnablePingSimulator;
        TxtServerStatusIp.Text = config.ServerStatusIp;
        TxtServerStatusPort.Text = config.ServerStatusPort.ToString();
        ChkShowNewsDefaultButton.IsChecked = config.ShowNewsDefaultButton;
        ChkShowWebsiteDefaultButton.IsChecked = config.ShowWebsiteDefaultButton;

        // Fondo: una ruta relativa se busca junto a la DLL.
        var background = config.UseTransparentLauncher ? config.TransparentLauncherImagePath : config.LauncherBackgroundUrl;
        // Embedded base64, rooted paths and absolute URIs are kept as stored. A relative name such
        // as "bg.png" becomes the full path beside the DLL only if that file exists; otherwise the
        // relative text stays.
        if (!string.IsNullOrWhiteSpace(background) && !background.StartsWith("base64:") &&
            !Path.IsPathRooted(background) && !Uri.IsWellFormedUriString(background, UriKind.Absolute))
        {
            // GetFullPath resolves a relative dllPath against the current directory before its
            // folder is taken.
            var besideDll = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(dllPath)) ?? "", background);
            if (File.Exists(besideDll)) background = besideDll;
        }
        TxtCustomBackground.Text = background;

        // Botones transparentes de ventana: UpdateSimulatorPreview los coloca desde estas cajas.
        TxtTransparentDragZoneHeight.Text = config.TransparentDragZoneHeight.ToString();
        TxtTransparentMinimizeX.Text = config.TransparentMinimizeButtonX.ToString();
        TxtTransparentMinimizeY.Text = config.TransparentMinimizeButtonY.ToString();
        TxtTransparentMinimizeWidth.Text = config.TransparentMinimizeButtonWidth.ToString();
        TxtTransparentMinimizeHeight.Text = config.TransparentMinimizeButtonHeight.ToString();
        TxtTransparentMinimizeOpacity.Text = config.TransparentMinimizeButtonOpacity.ToString();
        TxtTransparentCloseX.Text = config.TransparentCloseButtonX.ToString();
        TxtTransparentCloseY.Text = config.TransparentCloseButtonY.ToString();
        TxtTransparentCloseWidth.Text = config.TransparentCloseButtonWidth.ToString();
        TxtTransparentCloseHeight.Text = config.TransparentCloseButtonHeight.ToString();
        TxtTransparentCloseOpacity.Text = config.TransparentCloseButtonOpacity.ToString();

        // Estilos, antes de los colores: LoadElementColors solo pinta los estilos editables.
        _startButtonStyle = StyleKeyOrDefault(config.StartButtonStyle);
        _newsButtonStyle = StyleKeyOrDefault(config.NewsButtonStyle);
        _infoButtonStyle = StyleKeyOrDefault(config.InfoButtonStyle);
        _websiteButtonStyle = StyleKeyOrDefault(config.WebsiteButtonStyle);
        _optionsButtonStyle = StyleKeyOrDefault(config.OptionsButtonStyle);
        _startButtonBold = config.StartButtonBold;
        _newsButtonBold = config.NewsButtonBold;
        _infoButtonBold = config.InfoButtonBold;
        _websiteButtonBold = config.WebsiteButtonBold;
        _optionsButtonBold = config.OptionsButtonBold;
        // A null progress-bar style is kept as "".
        _progressBarStyle = config.ProgressBarStyle ?? "";
        InitializeSimulatorButtonStyles();
        ApplyStyleToSimProgressBar(_progressBarStyle);

        // Each colour is read by property name through reflection on LauncherConfig. An unknown
        // name or a null value yields "", so the lookup always returns a string.
        LoadElementColors(name => typeof(LauncherConfig).GetProperty(name)?.GetValue(config)?.ToString() ?? "");
        SetElementColor(SimServerVersion, config.ServerVersionBgColor, true);
        SetElementColor(HeaderColorPreview, config.ServerTitleColor, true);

        // Opacidades y bordes de las secciones del simulador
        _configForPreviewOpacityMarquee = config.MarqueeBgOpacity;
        // These opacity and border values are only stored in fields; nothing in this method
        // applies them to controls.
        _configHideBorderMarquee = config.MarqueeHideBorder;
        _configForPreviewOpacityServerStatus = config.ServerStatusBgOpacity;
        _configHideBorderServerStatus = config.ServerStatusHideBorder;
        _configForPreviewOpacityUserCounter = config.UserCounterBgOpacity;
        _configForPreviewOpacityPingSimulator = config.PingSimulatorBgOpacity;

        // Botones principales: negrita, opciones visuales, esquinas, posición y tamaño.
        RestoreSimButton(SimStartButton, _startButtonStyle, config.StartButtonBold, config.StartButtonBgOpacity,
            config.StartButtonHideBorder, config.StartButtonHoverGlowColor, config.StartButtonFontSize > 0 ? config.StartButtonFontSize : 24,
            config.StartButtonDisableHoverGlow, config.StartButtonEnableTextZoom, config.StartButtonCornerRadius,
            config.StartButtonX, config.StartButtonY, config.StartButtonWidth, config.StartButtonHeight);
        // A font size of 0 or less falls back to 24 for the start button and 16 for the other four
        // buttons.
        RestoreSimButton(SimNewsButton, _newsButtonStyle, config.NewsButtonBold, config.NewsButtonBgOpacity,
            config.NewsButtonHideBorder, config.NewsButtonHoverGlowColor, config.NewsButtonFontSize > 0 ? config.NewsButtonFontSize : 16,
            config.NewsButtonDisableHoverGlow, config.NewsButtonEnableTextZoom, config.NewsButtonCornerRadius,
            config.NewsButtonX, config.NewsButtonY, config.NewsButtonWidth, config.NewsButtonHeight);
        RestoreSimButton(SimInfoButton, _infoButtonStyle, config.InfoButtonBold, config.InfoButtonBgOpacity,
            config.InfoButtonHideBorder, config.InfoButtonHoverGlowColor, config.InfoButtonFontSize > 0 ? config.InfoButtonFontSize : 16,
            config.InfoButtonDisableHoverGlow, config.InfoButtonEnableTextZoom, config.InfoButtonCornerRadius,
            config.InfoButtonX, config.InfoButtonY, config.InfoButtonWidth, config.InfoButtonHeight);
        RestoreSimButton(SimWebsiteButton, _websiteButtonStyle, config.WebsiteButtonBold, config.WebsiteButtonBgOpacity,
            config.WebsiteButtonHideBorder, config.WebsiteButtonHoverGlowColor, config.WebsiteButtonFontSize > 0 ? config.WebsiteButtonFontSize : 16,
            config.WebsiteButtonDisableHoverGlow, config.WebsiteButtonEnableTextZoom, config.WebsiteButtonCornerRadius,
            config.WebsiteButtonX, config.WebsiteButtonY, config.WebsiteButtonWidth, config.WebsiteButtonHeight);
        RestoreSimButton(SimOptionsButton, _optionsButtonStyle, config.OptionsButtonBold, config.OptionsButtonBgOpacity,
            config.OptionsButtonHideBorder, config.OptionsButtonHoverGlowColor, config.OptionsButtonFontSize > 0 ? config.OptionsButtonFontSize : 16,
            config.OptionsButtonDisableHoverGlow, config.OptionsButtonEnableTextZoom, config.OptionsButtonCornerRadius,
            config.OptionsButtonX, config.OptionsButtonY, config.OptionsButtonWidth, config.OptionsButtonHeight);

        // Marquesina: la tipografía ajusta el alto, así que va antes del tamaño guardado.
        ApplyMarqueeTypography(config.MarqueeFontSize > 0 ? config.MarqueeFontSize : 14, config.MarqueeBold);
        // A marquee font size of 0 or less falls back to 14.
        PlaceSimElement(SimMarquee, config.MarqueeX, config.MarqueeY, config.MarqueeWidth, config.MarqueeHeight);
        // Tag keeps the raw radius, even when negative, while the drawn radius is clamped at zero:
        // -5 draws square corners but Tag still holds -5.
        SimMarquee.Tag = config.MarqueeCornerRadius;
        SimMarquee.CornerRadius = new CornerRadius(Math.Max(0, config.MarqueeCornerRadius));

        PlaceSimElement(SimDropdownNews, config.DropdownNewsX, config.DropdownNewsY, config.DropdownNewsWidth, config.DropdownNewsHeight);
        SimDropdownNews.Tag = config.DropdownNewsCornerRadius;
        SimDropdownNews.CornerRadius = new CornerRadius(Math.Max(0, config.DropdownNewsCornerRadius));

        PlaceSimElement(SimProgressBar, config.ProgressBarX, config.ProgressBarY, config.ProgressBarWidth, config.ProgressBarHeight);
        // Passing 0 for the size leaves these elements at their current size, so only their
        // position comes from the config.
        PlaceSimElement(SimServerStatus, config.ServerStatusX, config.ServerStatusY, 0, 0);
        PlaceSimElement(SimUserCounter, config.UserCounterX, config.UserCounterY, 0, 0);
        PlaceSimElement(SimPingSimulator, config.PingSimulatorX, config.PingSimulatorY, 0, 0);
        PlaceSimElement(SimServerTitle, config.ServerTitleX, config.ServerTitleY, 0, 0);
        PlaceSimElement(SimServerVersion, config.ServerVersionX, config.ServerVersionY, 0, 0);
        PlaceSimElement(SimSocialMedia, config.SocialMediaX, config.SocialMediaY, 0, 0);

        RestoreCustomButtonsFromConfig(config.CustomButtons);
        RestoreCustomVideosFromConfig(config.CustomVideos);

        // The preview is refreshed once, after every value has been set, so it never shows a
        // half-applied config.
        UpdateSimulatorPreview();
    }

    /// <summary>
    /// A blank or null key falls back to "ClassicMinimal". A non-blank key is returned as is,
    /// without checking it against known styles.
    /// </summary>
    private static string StyleKeyOrDefault(string? styleKey)
    {
        return string.IsNullOrWhiteSpace(styleKey) ? "ClassicMinimal" : styleKey;
    }

    /// <summary>
    /// Posición en el lienzo y, si es mayor que 0, el tamaño guardado.
    /// </summary>
    private static void PlaceSimElement(FrameworkElement element, int x, int y, int width, int height)
    {
        // Coordinates are not clamped, so negative or off-canvas values are applied as given.
        Canvas.SetLeft(element, x);
        Canvas.SetTop(element, y);
        if (width > 0) element.Width = width;
        if (height > 0) element.Height = height;
    }

    /// <summary>
    /// Saved state is applied in order: weight, visual options, corners, then position and size.
    /// fontSize arrives already defaulted by the caller.
    /// </summary>
    private void RestoreSimButton(Button button, string styleKey, bool bold, int bgOpacity, bool hideBorder,
        string hoverGlowColor, double fontSize, bool disableHoverGlow, bool enableTextZoom, int cornerRadius,
        int x, int y, int width, int height)
    {
        // Los estilos de pack fijan su propia tipografía.
        if (!IsPackStyle(styleKey))
            button.FontWeight = bold ? FontWeights.Bold : FontWeights.Normal;

        ApplyButtonVisualOptions(button, bgOpacity, hideBorder, hoverGlowColor, fontSize, disableHoverGlow, enableTextZoom);
        SetButtonCornerRadius(button, cornerRadius);
        PlaceSimElement(button, x, y, width, height);
    }
}
