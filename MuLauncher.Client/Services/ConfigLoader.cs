/*
 * Reads launcher settings from a compiled .NET assembly instead of a text file. It loads the
 * assembly's bytes, finds one settings type, and copies that type's public static fields by name
 * into a LauncherConfig through reflection. GetStringValue, GetIntValue and GetBoolValue read the
 * single values and fall back to an empty string or a per-field default when a field is absent or
 * of another type, so a partial settings assembly still loads. Two array fields become lists of
 * custom buttons and videos, built from the public instance fields of each element. A missing file
 * raises FileNotFoundException directly; any other failure during loading is rethrown wrapped in
 * one generic Exception.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using MuLauncher.Core.Utilities;
using MuLauncher.Core.Models;

namespace MuLauncher.Client.Services
{
    /// <summary>
    /// Holds only constants, so each LoadConfig call reads the file again and builds a new
    /// LauncherConfig.
    /// </summary>
    public class ConfigLoader
    {
        /// <summary>
        /// The parameterless LoadConfig looks for this file in AppPaths.AppDirectory. The not-found
        /// message always names this file, together with the folder of whatever path was passed.
        /// </summary>
        private const string ConfigDllName = "Launcher.Config.dll";

        /// <summary>
        /// Namespace-qualified name of the type whose public static fields hold the settings.
        /// Assembly.GetType matches it exactly and case-sensitively, so a renamed or moved class
        /// makes loading fail.
        /// </summary>
        private const string SettingsClass = "MuLauncher.Config.Settings";



        /// <summary>
        /// Default entry point: the settings assembly is expected beside the launcher executable.
        /// </summary>
        public LauncherConfig LoadConfig()
        {
            return LoadConfig(Path.Combine(AppPaths.AppDirectory, ConfigDllName));
        }

        /// <summary>
        /// Precondition: the file exists and is a loadable .NET assembly containing the settings
        /// type. The result has every property set, using defaults where the settings type lacks a
        /// field.
        /// </summary>
        public LauncherConfig LoadConfig(string configPath)
        {
            // Checked before the try so that a missing file reaches the caller as a
            // FileNotFoundException, not wrapped by the catch below.
            if (!File.Exists(configPath))
            {
                // Tells the user how to produce the file and names the folder of configPath.
                throw new FileNotFoundException($"No se encontró el archivo de configuración: {ConfigDllName} en {Path.GetDirectoryName(configPath)}. " +
                                               $"Genere la configuración desde la Central Admin y copie {ConfigDllName} junto a Launcher.exe.");
            }

            try
            {
                // Loading from memory instead of by path leaves the file on disk unlocked, so it
                // can be replaced while the launcher runs. Each call loads another copy of the
                // assembly into the process.
                var bytes = File.ReadAllBytes(configPath);
                // A file that is not a valid assembly throws here, and that exception is wrapped
                // by the catch below.
                var asm = Assembly.Load(bytes);

                // Returns null instead of throwing when the type is not found; the next check
                // turns that into an error.
                var settingsType = asm.GetType(SettingsClass);
                if (settingsType == null)
                {
                    // Thrown inside the try, so the caller sees it wrapped with the "Error al
                    // cargar la configuración: " prefix and this exception as InnerException.
                    throw new Exception("La configuración es inválida. No se encontró la clase MuLauncher.Config.Settings.");
                }

                // Each property is read from a static field with the same name. Strings default to
                // "", and ints and bools take the literal defaults written beside them.
                // OptionsWindowTheme is reduced to two values: "dark" in any letter case (e.g.
                // "DARK") gives "dark", and anything else gives "white", including "Light" or a
                // missing field. Each helper call is independent, so the order of these
                // assignments does not matter.
                var config = new LauncherConfig
                {
                    ServerName = GetStringValue(settingsType, "ServerName"),
                    ServerHeader = GetStringValue(settingsType, "ServerHeader"),
                    HeaderFontFamily = GetStringValue(settingsType, "HeaderFontFamily"),
                    GameVersion = GetStringValue(settingsType, "GameVersion"),
                    NewsUrl = GetStringValue(settingsType, "NewsUrl"),
                    RegisterUrl = GetStringValue(settingsType, "RegisterUrl"),
                    PatchListUrl = GetStringValue(settingsType, "PatchListUrl"),
                    LauncherBackgroundUrl = GetStringValue(settingsType, "LauncherBackgroundUrl"),
                    MainExePath = GetStringValue(settingsType, "MainExePath"),
                    EnableServerStatus = GetBoolValue(settingsType, "EnableServerStatus", false),
                    EnableUserCounter = GetBoolValue(settingsType, "EnableUserCounter", false),
                    EnablePingSimulator = GetBoolValue(settingsType, "EnablePingSimulator", false),
                    OptionsWindowTheme = string.Equals(GetStringValue(settingsType, "OptionsWindowTheme"), "dark", StringComparison.OrdinalIgnoreCase) ? "dark" : "white",
                    ServerStatusIp = GetStringValue(settingsType, "ServerStatusIp"),
                    ServerStatusPort = GetIntValue(settingsType, "ServerStatusPort", 55901),
                    LicenseUser = GetStringValue(settingsType, "LicenseUser"),
                    LicensePassword = GetStringValue(settingsType, "LicensePassword"),
                    LicenseCheckUrl = GetStringValue(settingsType, "LicenseCheckUrl"),
                    LicenseDomain = GetStringValue(settingsType, "LicenseDomain"),
                    LauncherWidth = GetIntValue(settingsType, "LauncherWidth", 800),
                    LauncherHeight = GetIntValue(settingsType, "LauncherHeight", 600),
                    UseCustomInterface = GetBoolValue(settingsType, "UseCustomInterface", false),
                    UseTransparentLauncher = GetBoolValue(settingsType, "UseTransparentLauncher", false),
                    TransparentLauncherImagePath = GetStringValue(settingsType, "TransparentLauncherImagePath"),
                    TransparentDragZoneHeight = GetIntValue(settingsType, "TransparentDragZoneHeight", 48),
                    TransparentMinimizeButtonX = GetIntValue(settingsType, "TransparentMinimizeButtonX", 994),
                    TransparentMinimizeButtonY = GetIntValue(settingsType, "TransparentMinimizeButtonY", 10),
                    TransparentMinimizeButtonWidth = GetIntValue(settingsType, "TransparentMinimizeButtonWidth", 34),
                    TransparentMinimizeButtonHeight = GetIntValue(settingsType, "TransparentMinimizeButtonHeight", 34),
                    TransparentMinimizeButtonOpacity = GetIntValue(settingsType, "TransparentMinimizeButtonOpacity", 67),
                    TransparentCloseButtonX = GetIntValue(settingsType, "TransparentCloseButtonX", 1036),
                    TransparentCloseButtonY = GetIntValue(settingsType, "TransparentCloseButtonY", 10),
                    TransparentCloseButtonWidth = GetIntValue(settingsType, "TransparentCloseButtonWidth", 34),
                    TransparentCloseButtonHeight = GetIntValue(settingsType, "TransparentCloseButtonHeight", 34),
                    TransparentCloseButtonOpacity = GetIntValue(settingsType, "TransparentCloseButtonOpacity", 67),
                    StartButtonX = GetIntValue(settingsType, "StartButtonX", 500),
                    StartButtonY = GetIntValue(settingsType, "StartButtonY", 500),
                    StartButtonWidth = GetIntValue(settingsType, "StartButtonWidth", 200),
                    StartButtonHeight = GetIntValue(settingsType, "StartButtonHeight", 60),
                    StartButtonCornerRadius = GetIntValue(settingsType, "StartButtonCornerRadius", 0),
                    ProgressBarX = GetIntValue(settingsType, "ProgressBarX", 20),
                    ProgressBarY = GetIntValue(settingsType, "ProgressBarY", 550),
                    ProgressBarWidth = GetIntValue(settingsType, "ProgressBarWidth", 760),
                    ProgressBarHeight = GetIntValue(settingsType, "ProgressBarHeight", 20),
                    ServerStatusX = GetIntValue(settingsType, "ServerStatusX", 20),
                    ServerStatusY = GetIntValue(settingsType, "ServerStatusY", 20),
                    UserCounterX = GetIntValue(settingsType, "UserCounterX", 20),
                    UserCounterY = GetIntValue(settingsType, "UserCounterY", 55),
                    PingSimulatorX = GetIntValue(settingsType, "PingSimulatorX", 20),
                    PingSimulatorY = GetIntValue(settingsType, "PingSimulatorY", 90),
                    MarqueeX = GetIntValue(settingsType, "MarqueeX", 20),
                    MarqueeY = GetIntValue(settingsType, "MarqueeY", 20),
                    MarqueeWidth = GetIntValue(settingsType, "MarqueeWidth", 760),
                    MarqueeHeight = GetIntValue(settingsType, "MarqueeHeight", 30),
                    MarqueeCornerRadius = GetIntValue(settingsType, "MarqueeCornerRadius", 5),
                    DropdownNewsX = GetIntValue(settingsType, "DropdownNewsX", 600),
                    DropdownNewsY = GetIntValue(settingsType, "DropdownNewsY", 150),
                    DropdownNewsWidth = GetIntValue(settingsType, "DropdownNewsWidth", 150),
                    DropdownNewsHeight = GetIntValue(settingsType, "DropdownNewsHeight", 30),
                    DropdownNewsCornerRadius = GetIntValue(settingsType, "DropdownNewsCornerRadius", 5),
                    ServerTitleX = GetIntValue(settingsType, "ServerTitleX", 20),
                    ServerTitleY = GetIntValue(settingsType, "ServerTitleY", 100),
                    ServerVersionX = GetIntValue(settingsType, "ServerVersionX", 20),
                    ServerVersionY = GetIntValue(settingsType, "ServerVersionY", 140),
                    SocialMediaX = GetIntValue(settingsType, "SocialMediaX", 650),
                    SocialMediaY = GetIntValue(settingsType, "SocialMediaY", 20),
                    NewsButtonX = GetIntValue(settingsType, "NewsButtonX", 20),
                    NewsButtonY = GetIntValue(settingsType, "NewsButtonY", 500),
                    NewsButtonWidth = GetIntValue(settingsType, "NewsButtonWidth", 100),
                    NewsButtonHeight = GetIntValue(settingsType, "NewsButtonHeight", 30),
                    NewsButtonCornerRadius = GetIntValue(settingsType, "NewsButtonCornerRadius", 0),
                    InfoButtonX = GetIntValue(settingsType, "InfoButtonX", 130),
                    InfoButtonY = GetIntValue(settingsType, "InfoButtonY", 500),
                    InfoButtonWidth = GetIntValue(settingsType, "InfoButtonWidth", 100),
                    InfoButtonHeight = GetIntValue(settingsType, "InfoButtonHeight", 30),
                    InfoButtonCornerRadius = GetIntValue(settingsType, "InfoButtonCornerRadius", 0),
                    WebsiteButtonX = GetIntValue(settingsType, "WebsiteButtonX", 240),
                    WebsiteButtonY = GetIntValue(settingsType, "WebsiteButtonY", 500),
                    WebsiteButtonWidth = GetIntValue(settingsType, "WebsiteButtonWidth", 100),
                    WebsiteButtonHeight = GetIntValue(settingsType, "WebsiteButtonHeight", 30),
                    WebsiteButtonCornerRadius = GetIntValue(settingsType, "WebsiteButtonCornerRadius", 0),
                    ShowNewsDefaultButton = GetBoolValue(settingsType, "ShowNewsDefaultButton", true),
                    ShowWebsiteDefaultButton = GetBoolValue(settingsType, "ShowWebsiteDefaultButton", true),
                    OptionsButtonX = GetIntValue(settingsType, "OptionsButtonX", 350),
                    OptionsButtonY = GetIntValue(settingsType, "OptionsButtonY", 500),
                    OptionsButtonWidth = GetIntValue(settingsType, "OptionsButtonWidth", 100),
                    OptionsButtonHeight = GetIntValue(settingsType, "OptionsButtonHeight", 30),
                    OptionsButtonCornerRadius = GetIntValue(settingsType, "OptionsButtonCornerRadius", 0),

                    StartButtonBgColor = GetStringValue(settingsType, "StartButtonBgColor"),
                    StartButtonFgColor = GetStringValue(settingsType, "StartButtonFgColor"),
                    StartButtonBgOpacity = GetIntValue(settingsType, "StartButtonBgOpacity", 100),
                    StartButtonHideBorder = GetBoolValue(settingsType, "StartButtonHideBorder", false),
                    StartButtonDisableHoverGlow = GetBoolValue(settingsType, "StartButtonDisableHoverGlow", false),
                    StartButtonEnableTextZoom = GetBoolValue(settingsType, "StartButtonEnableTextZoom", false),
                    StartButtonHoverGlowColor = GetStringValue(settingsType, "StartButtonHoverGlowColor"),
                    StartButtonFontSize = GetIntValue(settingsType, "StartButtonFontSize", 24),
                    ProgressBarColor = GetStringValue(settingsType, "ProgressBarColor"),
                    ProgressBarBgColor = GetStringValue(settingsType, "ProgressBarBgColor"),
                    ProgressBarErrorColor = GetStringValue(settingsType, "ProgressBarErrorColor"),
                    ProgressBarStyle = GetStringValue(settingsType, "ProgressBarStyle"),

                    NewsButtonBgColor = GetStringValue(settingsType, "NewsButtonBgColor"),
                    NewsButtonFgColor = GetStringValue(settingsType, "NewsButtonFgColor"),
                    NewsButtonBgOpacity = GetIntValue(settingsType, "NewsButtonBgOpacity", 100),
                    NewsButtonHideBorder = GetBoolValue(settingsType, "NewsButtonHideBorder", false),
                    NewsButtonDisableHoverGlow = GetBoolValue(settingsType, "NewsButtonDisableHoverGlow", false),
                    NewsButtonEnableTextZoom = GetBoolValue(settingsType, "NewsButtonEnableTextZoom", false),
                    NewsButtonHoverGlowColor = GetStringValue(settingsType, "NewsButtonHoverGlowColor"),
                    NewsButtonFontSize = GetIntValue(settingsType, "NewsButtonFontSize", 16),

                    InfoButtonBgColor = GetStringValue(settingsType, "InfoButtonBgColor"),
                    InfoButtonFgColor = GetStringValue(settingsType, "InfoButtonFgColor"),
                    InfoButtonBgOpacity = GetIntValue(settingsType, "InfoButtonBgOpacity", 100),
                    InfoButtonHideBorder = GetBoolValue(settingsType, "InfoButtonHideBorder", false),
                    InfoButtonDisableHoverGlow = GetBoolValue(settingsType, "InfoButtonDisableHoverGlow", false),
                    InfoButtonEnableTextZoom = GetBoolValue(settingsType, "InfoButtonEnableTextZoom", false),
                    InfoButtonHoverGlowColor = GetStringValue(settingsType, "InfoButtonHoverGlowColor"),
                    InfoButtonFontSize = GetIntValue(settingsType, "InfoButtonFontSize", 16),

                    WebsiteButtonBgColor = GetStringValue(settingsType, "WebsiteButtonBgColor"),
                    WebsiteButtonFgColor = GetStringValue(settingsType, "WebsiteButtonFgColor"),
                    WebsiteButtonBgOpacity = GetIntValue(settingsType, "WebsiteButtonBgOpacity", 100),
                    WebsiteButtonHideBorder = GetBoolValue(settingsType, "WebsiteButtonHideBorder", false),
                    WebsiteButtonDisableHoverGlow = GetBoolValue(settingsType, "WebsiteButtonDisableHoverGlow", false),
                    WebsiteButtonEnableTextZoom = GetBoolValue(settingsType, "WebsiteButtonEnableTextZoom", false),
                    WebsiteButtonHoverGlowColor = GetStringValue(settingsType, "WebsiteButtonHoverGlowColor"),
                    WebsiteButtonFontSize = GetIntValue(settingsType, "WebsiteButtonFontSize", 16),

                    OptionsButtonBgColor = GetStringValue(settingsType, "OptionsButtonBgColor"),
                    OptionsButtonFgColor = GetStringValue(settingsType, "OptionsButtonFgColor"),
                    OptionsButtonBgOpacity = GetIntValue(settingsType, "OptionsButtonBgOpacity", 100),
                    OptionsButtonHideBorder = GetBoolValue(settingsType, "OptionsButtonHideBorder", false),
                    OptionsButtonDisableHoverGlow = GetBoolValue(settingsType, "OptionsButtonDisableHoverGlow", false),
                    OptionsButtonEnableTextZoom = GetBoolValue(settingsType, "OptionsButtonEnableTextZoom", false),
                    OptionsButtonHoverGlowColor = GetStringValue(settingsType, "OptionsButtonHoverGlowColor"),
                    OptionsButtonFontSize = GetIntValue(settingsType, "OptionsButtonFontSize", 16),

                    MarqueeBgColor = GetStringValue(settingsType, "MarqueeBgColor"),
                    MarqueeFgColor = GetStringValue(settingsType, "MarqueeFgColor"),
                    MarqueeBorderColor = GetStringValue(settingsType, "MarqueeBorderColor"),
                    MarqueeBgOpacity = GetIntValue(settingsType, "MarqueeBgOpacity", 60),
                    MarqueeHideBorder = GetBoolValue(settingsType, "MarqueeHideBorder", false),
                    MarqueeFontSize = GetIntValue(settingsType, "MarqueeFontSize", 14),
                    MarqueeBold = GetBoolValue(settingsType, "MarqueeBold", false),
                    DropdownNewsBgColor = GetStringValue(settingsType, "DropdownNewsBgColor"),
                    DropdownNewsFgColor = GetStringValue(settingsType, "DropdownNewsFgColor"),
                    ServerStatusBgColor = GetStringValue(settingsType, "ServerStatusBgColor"),
                    ServerStatusLabelFgColor = GetStringValue(settingsType, "ServerStatusLabelFgColor"),
                    ServerStatusBgOpacity = GetIntValue(settingsType, "ServerStatusBgOpacity", 80),
                    ServerStatusBorderColor = GetStringValue(settingsType, "ServerStatusBorderColor"),
                    ServerStatusHideBorder = GetBoolValue(settingsType, "ServerStatusHideBorder", false),
                    UserCounterBgColor = GetStringValue(settingsType, "UserCounterBgColor"),
                    UserCounterFgColor = GetStringValue(settingsType, "UserCounterFgColor"),
                    UserCounterBgOpacity = GetIntValue(settingsType, "UserCounterBgOpacity", 80),
                    PingSimulatorBgColor = GetStringValue(settingsType, "PingSimulatorBgColor"),
                    PingSimulatorFgColor = GetStringValue(settingsType, "PingSimulatorFgColor"),
                    PingSimulatorBgOpacity = GetIntValue(settingsType, "PingSimulatorBgOpacity", 80),
                    ServerTitleColor = GetStringValue(settingsType, "ServerTitleColor"),
                    ServerVersionBgColor = GetStringValue(settingsType, "ServerVersionBgColor"),
                    ServerVersionFgColor = GetStringValue(settingsType, "ServerVersionFgColor"),
                    StartButtonStyle = GetStringValue(settingsType, "StartButtonStyle"),
                    NewsButtonStyle = GetStringValue(settingsType, "NewsButtonStyle"),
                    InfoButtonStyle = GetStringValue(settingsType, "InfoButtonStyle"),
                    WebsiteButtonStyle = GetStringValue(settingsType, "WebsiteButtonStyle"),
                    OptionsButtonStyle = GetStringValue(settingsType, "OptionsButtonStyle"),
                    StartButtonBold = GetBoolValue(settingsType, "StartButtonBold", false),
                    NewsButtonBold = GetBoolValue(settingsType, "NewsButtonBold", false),
                    InfoButtonBold = GetBoolValue(settingsType, "InfoButtonBold", false),
                    WebsiteButtonBold = GetBoolValue(settingsType, "WebsiteButtonBold", false),
                    OptionsButtonBold = GetBoolValue(settingsType, "OptionsButtonBold", false),

                    CustomButtons = GetCustomButtons(settingsType),
                    CustomVideos = GetCustomVideos(settingsType)
                };

                // The values were read once above, so later changes to the settings type's static
                // fields are not reflected in this object.
                return config;
            }
            catch (Exception ex)
            {
                // Catches everything thrown in the try, including reflection errors from the
                // helpers and the invalid-settings error above. It rethrows one generic Exception
                // that prefixes the original message and keeps the original as InnerException.
                throw new Exception($"Error al cargar la configuración: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Returns the field's ToString(), so a non-string field such as an int 5 comes back as
        /// "5". A missing field or a null value gives string.Empty, never null.
        /// </summary>
        private string GetStringValue(Type type, string fieldName)
        {
            // Only fields match, and the name match is case-sensitive. A public static property
            // with this name is ignored.
            var field = type.GetField(fieldName, BindingFlags.Public | BindingFlags.Static);
            if (field == null) return string.Empty;

            // The target is null because the field is static. Exceptions here are not caught
            // locally and reach LoadConfig's catch.
            var value = field.GetValue(null);
            return value?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// Returns the value only when the field holds a boxed int. The unboxing cast throws for
        /// any other type, and the catch turns that into defaultValue. For example, a field
        /// declared long with value 1024, or a string "800", yields defaultValue.
        /// </summary>
        private int GetIntValue(Type type, string fieldName, int defaultValue = 0)
        {
            // The try also covers the lookup, so reflection errors never escape this helper,
            // unlike the string and bool helpers.
            try
            {
                var field = type.GetField(fieldName, BindingFlags.Public | BindingFlags.Static);
                if (field != null)
                {
                    var value = field.GetValue(null);
                    // A null value comes only from reference-typed or nullable fields, and it
                    // falls through to the default.
                    if (value != null)
                        return (int)value;
                }
                // Reached when the field is absent or null.
                return defaultValue;
            }
            catch
            {
                // Reached when the value is not a boxed int or reading the field throws.
                return defaultValue;
            }
        }

        /// <summary>
        /// Accepts a real bool, or any value whose ToString() bool.TryParse accepts, such as "true"
        /// or "False" (case-insensitive, surrounding whitespace allowed). Anything else, such as
        /// "1" or "yes", yields defaultValue.
        /// </summary>
        private bool GetBoolValue(Type type, string fieldName, bool defaultValue = false)
        {
            var field = type.GetField(fieldName, BindingFlags.Public | BindingFlags.Static);
            if (field == null) return defaultValue;

            var value = field.GetValue(null);
            // A genuine bool is returned without going through its string form.
            if (value is bool b) return b;
            // For example, an int field holding 1 becomes "1", which TryParse rejects, so the
            // default is used.
            if (value != null && bool.TryParse(value.ToString(), out bool parsed)) return parsed;

            // Reached for a null value or text that does not parse.
            return defaultValue;
        }

        /// <summary>
        /// Converts each element of the static CustomButtons field into a CustomButtonConfig by
        /// reading its public instance fields. The field must hold an array; a List or other
        /// collection fails the "as Array" test and gives an empty list, as does a missing field or
        /// null.
        /// </summary>
        private List<CustomButtonConfig> GetCustomButtons(Type type)
        {
            var result = new List<CustomButtonConfig>();
            var field = type.GetField("CustomButtons", BindingFlags.Public | BindingFlags.Static);
            if (field == null) return result;

            // "as" yields null instead of throwing when the value is not an array.
            var btnsArray = field.GetValue(null) as Array;
            if (btnsArray != null)
            {
                foreach (var btnObj in btnsArray)
                {
                    // Null entries are skipped, so the result can be shorter than the array. The
                    // remaining buttons keep their order.
                    if (btnObj != null)
                    {
                        // The runtime type of each element is used, so elements may be of
                        // different classes as long as their field names match.
                        var btnType = btnObj.GetType();
                        // Missing fields give "", 0 or false, except BgOpacity (100) and FontSize
                        // (16). Position and size default to 0.
                        result.Add(new CustomButtonConfig
                        {
                            Text = GetFieldString(btnType, btnObj, "Text"),
                            Url = GetFieldString(btnType, btnObj, "Url"),
                            X = GetFieldInt(btnType, btnObj, "X", 0),
                            Y = GetFieldInt(btnType, btnObj, "Y", 0),
                            Width = GetFieldInt(btnType, btnObj, "Width", 0),
                            Height = GetFieldInt(btnType, btnObj, "Height", 0),
                            CornerRadius = GetFieldInt(btnType, btnObj, "CornerRadius", 0),
                            BgColor = GetFieldString(btnType, btnObj, "BgColor"),
                            FgColor = GetFieldString(btnType, btnObj, "FgColor"),
                            StyleKey = GetFieldString(btnType, btnObj, "StyleKey"),
                            IsBold = GetFieldBool(btnType, btnObj, "IsBold"),
                            BgOpacity = GetFieldInt(btnType, btnObj, "BgOpacity", 100),
                            HideBorder = GetFieldBool(btnType, btnObj, "HideBorder"),
                            DisableHoverGlow = GetFieldBool(btnType, btnObj, "DisableHoverGlow"),
                            EnableTextZoom = GetFieldBool(btnType, btnObj, "EnableTextZoom"),
                            HoverGlowColor = GetFieldString(btnType, btnObj, "HoverGlowColor"),
                            FontSize = GetFieldInt(btnType, btnObj, "FontSize", 16)
                        });
                    }
                }
            }
            // Always a list, never null, even when nothing could be read.
            return result;
        }

        /// <summary>
        /// Reads the static CustomVideos array the same way GetCustomButtons reads buttons: only
        /// arrays are accepted and null elements are skipped.
        /// </summary>
        private List<CustomVideoConfig> GetCustomVideos(Type type)
        {
            var result = new List<CustomVideoConfig>();
            var field = type.GetField("CustomVideos", BindingFlags.Public | BindingFlags.Static);
            if (field == null) return result;

            var vidsArray = field.GetValue(null) as Array;
            if (vidsArray != null)
            {
                foreach (var vidObj in vidsArray)
                {
                    if (vidObj != null)
                    {
                        // The element's runtime type is used for lookups.
                        var vidType = vidObj.GetType();
                        // StartMuted has its own rule. If the element type has no public instance
                        // field of that name, the video starts muted (true). If the field exists
                        // but does not hold a bool, GetFieldBool gives false.
                        result.Add(new CustomVideoConfig
                        {
                            Url = GetFieldString(vidType, vidObj, "Url"),
                            X = GetFieldInt(vidType, vidObj, "X", 0),
                            Y = GetFieldInt(vidType, vidObj, "Y", 0),
                            Width = GetFieldInt(vidType, vidObj, "Width", 0),
                            Height = GetFieldInt(vidType, vidObj, "Height", 0),
                            StartMuted = vidType.GetField("StartMuted", BindingFlags.Public | BindingFlags.Instance) == null ? true : GetFieldBool(vidType, vidObj, "StartMuted")
                        });
                    }
                }
            }
            // Empty when the field is missing, not an array, or holds only nulls.
            return result;
        }

        /// <summary>
        /// Instance-field counterpart of GetStringValue: returns the value's ToString(), or "" when
        /// the field is missing or null. Exceptions are not caught and reach LoadConfig's catch.
        /// </summary>
        private string GetFieldString(Type type, object instance, string fieldName)
        {
            var field = type.GetField(fieldName, BindingFlags.Public | BindingFlags.Instance);
            if (field == null) return "";
            return field.GetValue(instance)?.ToString() ?? "";
        }

        /// <summary>
        /// Uses a type pattern instead of a cast, so a value that is not an int returns
        /// defaultValue without throwing. For example, a field of type short holding 5 yields the
        /// default.
        /// </summary>
        private int GetFieldInt(Type type, object instance, string fieldName, int defaultValue = 0)
        {
            var field = type.GetField(fieldName, BindingFlags.Public | BindingFlags.Instance);
            if (field == null) return defaultValue;
            var val = field.GetValue(instance);
            if (val is int i) return i;
            return defaultValue;
        }

        /// <summary>
        /// Returns true only for a boxed bool true. Unlike GetBoolValue, it does not parse strings
        /// such as "true", and missing or other-typed fields give false.
        /// </summary>
        private bool GetFieldBool(Type type, object instance, string fieldName)
        {
            var field = type.GetField(fieldName, BindingFlags.Public | BindingFlags.Instance);
            if (field == null) return false;
            var val = field.GetValue(instance);
            if (val is bool b) return b;
            return false;
        }
    }
}
