using System.Windows;
using System.Windows.Controls;
using System.Security.Cryptography;
using System.Text.Json;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Windows.Shell;
using System.ComponentModel;
using MuLauncher.Core;

namespace MuLauncher.Admin
{
    /// <summary>
    /// Logica de interaccion para MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, System.Windows.Markup.IComponentConnector
    {
        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "8.0.26.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
            case 1:
                ((MuLauncher.Admin.MainWindow)(target)).KeyDown += new System.Windows.Input.KeyEventHandler(this.Window_KeyDown);
                ((MuLauncher.Admin.MainWindow)(target)).Loaded += new System.Windows.RoutedEventHandler(this.Window_Loaded);
                return;
            case 2:
            this.TxtLicenseInfo = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 3:
            this.TxtExpirationInfo = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 4:
            this.BtnAbout = ((System.Windows.Controls.Button)(target));
            ((System.Windows.Controls.Button)(this.BtnAbout)).Click += new System.Windows.RoutedEventHandler(this.BtnAbout_Click);
            return;
            case 5:
            this.CmbLanguage = ((System.Windows.Controls.ComboBox)(target));
            ((System.Windows.Controls.ComboBox)(this.CmbLanguage)).SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.CmbLanguage_SelectionChanged);
            return;
            case 6:
            this.MainTabs = ((System.Windows.Controls.TabControl)(target));

#pragma warning disable 618
            this.MainTabs.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.MainTabControl_SelectionChanged);
#pragma warning restore 618
            return;
            case 7:
            this.TxtSourceDir = ((System.Windows.Controls.TextBox)(target));
            return;
            case 8:
            System.Windows.Controls.Button btnBrowseSource = ((System.Windows.Controls.Button)(target));

#pragma warning disable 618
            btnBrowseSource.Click += new System.Windows.RoutedEventHandler(this.BtnBrowseSource_Click);
#pragma warning restore 618
            return;
            case 9:
            this.TxtPatchName = ((System.Windows.Controls.TextBox)(target));
            return;
            case 10:
            this.TxtLicenseUpdatesFolder = ((System.Windows.Controls.TextBox)(target));
            return;
            case 11:
            this.TxtDerivedBaseUrl = ((System.Windows.Controls.TextBox)(target));
            return;
            case 12:
            this.TglOneDriveMode = ((System.Windows.Controls.Primitives.ToggleButton)(target));

#pragma warning disable 618
            this.TglOneDriveMode.Checked += new System.Windows.RoutedEventHandler(this.TglOneDriveMode_Changed);
            this.TglOneDriveMode.Unchecked += new System.Windows.RoutedEventHandler(this.TglOneDriveMode_Changed);
#pragma warning restore 618
            return;
            case 13:
            System.Windows.Controls.Button btnSaveSettings = ((System.Windows.Controls.Button)(target));

#pragma warning disable 618
            btnSaveSettings.Click += new System.Windows.RoutedEventHandler(this.BtnSaveSettings_Click);
#pragma warning restore 618
            return;
            case 14:
            this.BtnGeneratePatch = ((System.Windows.Controls.Button)(target));

#pragma warning disable 618
            this.BtnGeneratePatch.Click += new System.Windows.RoutedEventHandler(this.BtnGenerate_Click);
#pragma warning restore 618
            return;
            case 15:
            this.PbGeneratePatch = ((System.Windows.Controls.ProgressBar)(target));
            return;
            case 16:
            this.TxtFtpHost = ((System.Windows.Controls.TextBox)(target));
            return;
            case 17:
            this.TxtFtpUser = ((System.Windows.Controls.TextBox)(target));
            return;
            case 18:
            this.TxtFtpPass = ((System.Windows.Controls.PasswordBox)(target));
            return;
            case 19:
            this.TxtFtpPort = ((System.Windows.Controls.TextBox)(target));
            return;
            case 20:
            this.TxtFtpRemotePath = ((System.Windows.Controls.TextBox)(target));
            return;
            case 21:
            this.BtnUploadFiles = ((System.Windows.Controls.Button)(target));

#pragma warning disable 618
            this.BtnUploadFiles.Click += new System.Windows.RoutedEventHandler(this.BtnUpload_Click);
#pragma warning restore 618
            return;
            case 22:
            this.PbStatus = ((System.Windows.Controls.ProgressBar)(target));
            return;
            case 23:
            this.LblProgressPercent = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 24:
            this.LblStatus = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 25:
            System.Windows.Controls.Button btnLoadConfig = ((System.Windows.Controls.Button)(target));

#pragma warning disable 618
            btnLoadConfig.Click += new System.Windows.RoutedEventHandler(this.BtnLoadConfig_Click);
#pragma warning restore 618
            return;
            case 26:
            this.TxtServerName = ((System.Windows.Controls.TextBox)(target));
            return;
            case 27:
            this.TxtServerHeader = ((System.Windows.Controls.TextBox)(target));

#pragma warning disable 618
            this.TxtServerHeader.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.OnConfigurationChanged);
#pragma warning restore 618
            return;
            case 28:
            this.CmbHeaderFont = ((System.Windows.Controls.ComboBox)(target));

#pragma warning disable 618
            this.CmbHeaderFont.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.OnConfigurationChanged);
#pragma warning restore 618
            return;
            case 29:
            this.HeaderColorPreview = ((System.Windows.Controls.Border)(target));
            return;
            case 30:
            this.BtnSelectHeaderColor = ((System.Windows.Controls.Button)(target));

#pragma warning disable 618
            this.BtnSelectHeaderColor.Click += new System.Windows.RoutedEventHandler(this.BtnSelectHeaderColor_Click);
#pragma warning restore 618
            return;
            case 31:
            this.TxtGameVersion = ((System.Windows.Controls.TextBox)(target));

#pragma warning disable 618
            this.TxtGameVersion.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.OnConfigurationChanged);
#pragma warning restore 618
            return;
            case 32:
            this.TxtNewsDomain = ((System.Windows.Controls.TextBox)(target));
            return;
            case 33:
            this.TxtNewsPath = ((System.Windows.Controls.TextBox)(target));
            return;
            case 34:
            this.TxtRegisterDomain = ((System.Windows.Controls.TextBox)(target));
            return;
            case 35:
            this.TxtRegisterPath = ((System.Windows.Controls.TextBox)(target));
            return;
            case 36:
            this.TxtDerivedManifestUrl = ((System.Windows.Controls.TextBox)(target));
            return;
            case 37:
            this.ChkEnableServerStatus = ((System.Windows.Controls.CheckBox)(target));

#pragma warning disable 618
            this.ChkEnableServerStatus.Checked += new System.Windows.RoutedEventHandler(this.ChkEnableServerStatus_Checked);
            this.ChkEnableServerStatus.Unchecked += new System.Windows.RoutedEventHandler(this.ChkEnableServerStatus_Unchecked);
#pragma warning restore 618
            return;
            case 38:
            this.PanelServerStatus = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 39:
            this.TxtServerStatusIp = ((System.Windows.Controls.TextBox)(target));
            return;
            case 40:
            this.TxtServerStatusPort = ((System.Windows.Controls.TextBox)(target));
            return;
            case 41:
            this.ChkEnableUserCounter = ((System.Windows.Controls.CheckBox)(target));

#pragma warning disable 618
            this.ChkEnableUserCounter.Checked += new System.Windows.RoutedEventHandler(this.ChkEnableUserCounter_Checked);
            this.ChkEnableUserCounter.Unchecked += new System.Windows.RoutedEventHandler(OnConfigurationChanged);
#pragma warning restore 618
            return;
            case 42:
            this.ChkEnablePingSimulator = ((System.Windows.Controls.CheckBox)(target));

#pragma warning disable 618
            this.ChkEnablePingSimulator.Checked += new System.Windows.RoutedEventHandler(OnConfigurationChanged);
            this.ChkEnablePingSimulator.Unchecked += new System.Windows.RoutedEventHandler(OnConfigurationChanged);
#pragma warning restore 618
            return;
            case 43:
            this.TxtMainExePath = ((System.Windows.Controls.TextBox)(target));
            return;
            case 44:
            this.RbOptionsThemeWhite = ((System.Windows.Controls.RadioButton)(target));

#pragma warning disable 618
            this.RbOptionsThemeWhite.Checked += new System.Windows.RoutedEventHandler(this.OnConfigurationChanged);
#pragma warning restore 618
            return;
            case 45:
            this.RbOptionsThemeDark = ((System.Windows.Controls.RadioButton)(target));

#pragma warning disable 618
            this.RbOptionsThemeDark.Checked += new System.Windows.RoutedEventHandler(this.OnConfigurationChanged);
#pragma warning restore 618
            return;
            case 46:
            this.GroupLicenseBox = ((System.Windows.Controls.GroupBox)(target));
            return;
            case 47:
            this.TxtLicenseUser = ((System.Windows.Controls.TextBox)(target));
            return;
            case 48:
            this.TxtLicensePass = ((System.Windows.Controls.PasswordBox)(target));
            return;
            case 49:
            this.TxtLicenseUrl = ((System.Windows.Controls.TextBox)(target));
            return;
            case 50:
            this.TxtLicenseDomain = ((System.Windows.Controls.TextBox)(target));
            return;
            case 51:
            System.Windows.Controls.Button btnGenerateConfig = ((System.Windows.Controls.Button)(target));

#pragma warning disable 618
            btnGenerateConfig.Click += new System.Windows.RoutedEventHandler(this.BtnGenerateConfig_Click);
#pragma warning restore 618
            return;
            case 52:
            this.RbDefaultInterface = ((System.Windows.Controls.RadioButton)(target));

#pragma warning disable 618
            this.RbDefaultInterface.Checked += new System.Windows.RoutedEventHandler(this.RbInterfaceMode_Checked);
#pragma warning restore 618
            return;
            case 53:
            this.RbCustomInterface = ((System.Windows.Controls.RadioButton)(target));

#pragma warning disable 618
            this.RbCustomInterface.Checked += new System.Windows.RoutedEventHandler(this.RbInterfaceMode_Checked);
#pragma warning restore 618
            return;
            case 54:
            this.PanelCustomInterfaceControls = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 55:
            this.TxtCustomBackground = ((System.Windows.Controls.TextBox)(target));

#pragma warning disable 618
            this.TxtCustomBackground.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.TxtCustomBackground_TextChanged);
#pragma warning restore 618
            return;
            case 56:
            System.Windows.Controls.Button btnBrowseBackground = ((System.Windows.Controls.Button)(target));

#pragma warning disable 618
            btnBrowseBackground.Click += new System.Windows.RoutedEventHandler(this.BtnBrowseBackground_Click);
#pragma warning restore 618
            return;
            case 57:
            System.Windows.Controls.Button btnPreviewBackground = ((System.Windows.Controls.Button)(target));

#pragma warning disable 618
            btnPreviewBackground.Click += new System.Windows.RoutedEventHandler(this.BtnPreviewBackground_Click);
#pragma warning restore 618
            return;
            case 58:
            this.TxtBackgroundFormatNote = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 59:
            this.RbDimensionDefault = ((System.Windows.Controls.RadioButton)(target));

#pragma warning disable 618
            this.RbDimensionDefault.Checked += new System.Windows.RoutedEventHandler(this.RbDimension_Checked);
#pragma warning restore 618
            return;
            case 60:
            this.RbDimensionHD = ((System.Windows.Controls.RadioButton)(target));

#pragma warning disable 618
            this.RbDimensionHD.Checked += new System.Windows.RoutedEventHandler(this.RbDimension_Checked);
#pragma warning restore 618
            return;
            case 61:
            this.RbDimensionHDTransparent = ((System.Windows.Controls.RadioButton)(target));

#pragma warning disable 618
            this.RbDimensionHDTransparent.Checked += new System.Windows.RoutedEventHandler(this.RbDimension_Checked);
#pragma warning restore 618
            return;
            case 62:
            this.TxtTransparentModeLicenseNote = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 63:
            this.ChkFullscreenPreview = ((System.Windows.Controls.CheckBox)(target));

#pragma warning disable 618
            this.ChkFullscreenPreview.Checked += new System.Windows.RoutedEventHandler(this.ChkFullscreenPreview_Checked);
            this.ChkFullscreenPreview.Unchecked += new System.Windows.RoutedEventHandler(this.ChkFullscreenPreview_Checked);
#pragma warning restore 618
            return;
            case 64:
            this.PanelTransparentLauncherConfig = ((System.Windows.Controls.GroupBox)(target));
            return;
            case 65:
            this.TxtTransparentLauncherImage = ((System.Windows.Controls.TextBox)(target));

#pragma warning disable 618
            this.TxtTransparentLauncherImage.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.TxtTransparentLauncherImage_TextChanged);
#pragma warning restore 618
            return;
            case 66:
            this.TxtTransparentDragZoneHeight = ((System.Windows.Controls.TextBox)(target));
            return;
            case 67:
            this.TxtTransparentMinimizeX = ((System.Windows.Controls.TextBox)(target));
            return;
            case 68:
            this.TxtTransparentMinimizeY = ((System.Windows.Controls.TextBox)(target));
            return;
            case 69:
            this.TxtTransparentMinimizeWidth = ((System.Windows.Controls.TextBox)(target));
            return;
            case 70:
            this.TxtTransparentMinimizeHeight = ((System.Windows.Controls.TextBox)(target));
            return;
            case 71:
            this.TxtTransparentMinimizeOpacity = ((System.Windows.Controls.TextBox)(target));
            return;
            case 72:
            this.TxtTransparentCloseX = ((System.Windows.Controls.TextBox)(target));
            return;
            case 73:
            this.TxtTransparentCloseY = ((System.Windows.Controls.TextBox)(target));
            return;
            case 74:
            this.TxtTransparentCloseWidth = ((System.Windows.Controls.TextBox)(target));
            return;
            case 75:
            this.TxtTransparentCloseHeight = ((System.Windows.Controls.TextBox)(target));
            return;
            case 76:
            this.TxtTransparentCloseOpacity = ((System.Windows.Controls.TextBox)(target));
            return;
            case 77:
            this.ChkShowNewsDefaultButton = ((System.Windows.Controls.CheckBox)(target));

#pragma warning disable 618
            this.ChkShowNewsDefaultButton.Checked += new System.Windows.RoutedEventHandler(this.OnConfigurationChanged);
            this.ChkShowNewsDefaultButton.Unchecked += new System.Windows.RoutedEventHandler(this.OnConfigurationChanged);
#pragma warning restore 618
            return;
            case 78:
            this.ChkShowWebsiteDefaultButton = ((System.Windows.Controls.CheckBox)(target));

#pragma warning disable 618
            this.ChkShowWebsiteDefaultButton.Checked += new System.Windows.RoutedEventHandler(this.OnConfigurationChanged);
            this.ChkShowWebsiteDefaultButton.Unchecked += new System.Windows.RoutedEventHandler(this.OnConfigurationChanged);
#pragma warning restore 618
            return;
            case 79:
            this.BtnAddCustomButton = ((System.Windows.Controls.Button)(target));

#pragma warning disable 618
            this.BtnAddCustomButton.Click += new System.Windows.RoutedEventHandler(this.BtnAddCustomButton_Click);
#pragma warning restore 618
            return;
            case 80:
            this.BtnAddCustomVideo = ((System.Windows.Controls.Button)(target));

#pragma warning disable 618
            this.BtnAddCustomVideo.Click += new System.Windows.RoutedEventHandler(this.BtnAddCustomVideo_Click);
#pragma warning restore 618
            return;
            case 81:
            this.PanelElementProperties = ((System.Windows.Controls.GroupBox)(target));
            return;
            case 82:
            this.TxtSelectedElement = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 83:
            this.TxtElemX = ((System.Windows.Controls.TextBox)(target));

#pragma warning disable 618
            this.TxtElemX.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.TxtElemSize_TextChanged);
#pragma warning restore 618
            return;
            case 84:
            this.TxtElemY = ((System.Windows.Controls.TextBox)(target));

#pragma warning disable 618
            this.TxtElemY.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.TxtElemSize_TextChanged);
#pragma warning restore 618
            return;
            case 85:
            this.TxtElemWidth = ((System.Windows.Controls.TextBox)(target));

#pragma warning disable 618
            this.TxtElemWidth.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.TxtElemSize_TextChanged);
#pragma warning restore 618
            return;
            case 86:
            this.TxtElemHeight = ((System.Windows.Controls.TextBox)(target));

#pragma warning disable 618
            this.TxtElemHeight.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.TxtElemSize_TextChanged);
#pragma warning restore 618
            return;
            case 87:
            this.ChkDisableAutoSnap = ((System.Windows.Controls.CheckBox)(target));

#pragma warning disable 618
            this.ChkDisableAutoSnap.Checked += new System.Windows.RoutedEventHandler(this.ChkDisableAutoSnap_CheckedChanged);
            this.ChkDisableAutoSnap.Unchecked += new System.Windows.RoutedEventHandler(this.ChkDisableAutoSnap_CheckedChanged);
#pragma warning restore 618
            return;
            case 88:
            this.CmbElemStyle = ((System.Windows.Controls.ComboBox)(target));

#pragma warning disable 618
            this.CmbElemStyle.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.CmbElemStyle_SelectionChanged);
#pragma warning restore 618
            return;
            case 89:
            this.PanelSocialOrientationEditor = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 90:
            this.CmbElemSocialOrientation = ((System.Windows.Controls.ComboBox)(target));

#pragma warning disable 618
            this.CmbElemSocialOrientation.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.OnConfigurationChanged);
#pragma warning restore 618
            return;
            case 91:
            this.PanelVisualButtonStyle = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 92:
            this.CmbVisualButtonStyle = ((System.Windows.Controls.ComboBox)(target));

#pragma warning disable 618
            this.CmbVisualButtonStyle.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.CmbVisualButtonStyle_SelectionChanged);
#pragma warning restore 618
            return;
            case 93:
            this.ChkVisualButtonBold = ((System.Windows.Controls.CheckBox)(target));

#pragma warning disable 618
            this.ChkVisualButtonBold.Checked += new System.Windows.RoutedEventHandler(this.ChkVisualButtonBold_CheckedChanged);
            this.ChkVisualButtonBold.Unchecked += new System.Windows.RoutedEventHandler(this.ChkVisualButtonBold_CheckedChanged);
#pragma warning restore 618
            return;
            case 94:
            this.PanelProgressBarStyle = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 95:
            this.CmbProgressBarStyle = ((System.Windows.Controls.ComboBox)(target));

#pragma warning disable 618
            this.CmbProgressBarStyle.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.CmbProgressBarStyle_SelectionChanged);
#pragma warning restore 618
            return;
            case 96:
            this.LblBgColor = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 97:
            this.TxtElemBgColor = ((MuLauncher.Admin.Controls.ColorPickerButton)(target));
            return;
            case 98:
            this.LblFgColor = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 99:
            this.TxtElemFgColor = ((MuLauncher.Admin.Controls.ColorPickerButton)(target));
            return;
            case 100:
            this.PanelClassicButtonVisuals = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 101:
            this.SldClassicButtonBgOpacity = ((System.Windows.Controls.Slider)(target));

#pragma warning disable 618
            this.SldClassicButtonBgOpacity.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.ClassicButtonBgOpacity_Changed);
#pragma warning restore 618
            return;
            case 102:
            this.TxtClassicButtonBgOpacityValue = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 103:
            this.ChkClassicButtonHideBorder = ((System.Windows.Controls.CheckBox)(target));

#pragma warning disable 618
            this.ChkClassicButtonHideBorder.Checked += new System.Windows.RoutedEventHandler(this.ClassicButtonHideBorder_CheckedChanged);
            this.ChkClassicButtonHideBorder.Unchecked += new System.Windows.RoutedEventHandler(this.ClassicButtonHideBorder_CheckedChanged);
#pragma warning restore 618
            return;
            case 104:
            this.ChkClassicButtonDisableHoverGlow = ((System.Windows.Controls.CheckBox)(target));

#pragma warning disable 618
            this.ChkClassicButtonDisableHoverGlow.Checked += new System.Windows.RoutedEventHandler(this.ClassicButtonDisableHoverGlow_CheckedChanged);
            this.ChkClassicButtonDisableHoverGlow.Unchecked += new System.Windows.RoutedEventHandler(this.ClassicButtonDisableHoverGlow_CheckedChanged);
#pragma warning restore 618
            return;
            case 105:
            this.ChkClassicButtonTextZoom = ((System.Windows.Controls.CheckBox)(target));

#pragma warning disable 618
            this.ChkClassicButtonTextZoom.Checked += new System.Windows.RoutedEventHandler(this.ClassicButtonTextZoom_CheckedChanged);
            this.ChkClassicButtonTextZoom.Unchecked += new System.Windows.RoutedEventHandler(this.ClassicButtonTextZoom_CheckedChanged);
#pragma warning restore 618
            return;
            case 106:
            this.TxtClassicButtonFontSize = ((System.Windows.Controls.TextBox)(target));

#pragma warning disable 618
            this.TxtClassicButtonFontSize.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.ClassicButtonFontSize_TextChanged);
#pragma warning restore 618
            return;
            case 107:
            this.TxtClassicButtonGlowColor = ((MuLauncher.Admin.Controls.ColorPickerButton)(target));
            return;
            case 108:
            this.LblErrorColor = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 109:
            this.TxtElemErrorColor = ((MuLauncher.Admin.Controls.ColorPickerButton)(target));
            return;
            case 110:
            this.PanelTransparentButtonOpacity = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 111:
            this.SldTransparentButtonOpacity = ((System.Windows.Controls.Slider)(target));

#pragma warning disable 618
            this.SldTransparentButtonOpacity.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.TransparentButtonOpacity_Changed);
#pragma warning restore 618
            return;
            case 112:
            this.TxtTransparentButtonOpacityValue = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 113:
            this.PanelMarqueeTypography = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 114:
            this.TxtMarqueeFontSize = ((System.Windows.Controls.TextBox)(target));

#pragma warning disable 618
            this.TxtMarqueeFontSize.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.MarqueeFontSize_TextChanged);
#pragma warning restore 618
            return;
            case 115:
            this.ChkMarqueeBold = ((System.Windows.Controls.CheckBox)(target));

#pragma warning disable 618
            this.ChkMarqueeBold.Checked += new System.Windows.RoutedEventHandler(this.MarqueeBold_CheckedChanged);
            this.ChkMarqueeBold.Unchecked += new System.Windows.RoutedEventHandler(this.MarqueeBold_CheckedChanged);
#pragma warning restore 618
            return;
            case 116:
            this.PanelRankingOptions = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 117:
            this.LblRankingTitleColorEditor = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 118:
            this.TxtRankingTitleColor = ((MuLauncher.Admin.Controls.ColorPickerButton)(target));
            return;
            case 119:
            this.LblRankingPreTitleColorEditor = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 120:
            this.TxtRankingPreTitleColor = ((MuLauncher.Admin.Controls.ColorPickerButton)(target));
            return;
            case 121:
            this.LblRankingBgColorEditor = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 122:
            this.TxtRankingBgColor = ((MuLauncher.Admin.Controls.ColorPickerButton)(target));
            return;
            case 123:
            this.LblRankingBorderColorEditor = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 124:
            this.TxtRankingBorderColor = ((MuLauncher.Admin.Controls.ColorPickerButton)(target));
            return;
            case 125:
            this.SldRankingBgOpacity = ((System.Windows.Controls.Slider)(target));

#pragma warning disable 618
            this.SldRankingBgOpacity.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.RankingOpacity_Changed);
#pragma warning restore 618
            return;
            case 126:
            this.TxtRankingBgOpacityValue = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 127:
            this.ChkRankingHideBorder = ((System.Windows.Controls.CheckBox)(target));

#pragma warning disable 618
            this.ChkRankingHideBorder.Checked += new System.Windows.RoutedEventHandler(this.RankingHideBorder_CheckedChanged);
            this.ChkRankingHideBorder.Unchecked += new System.Windows.RoutedEventHandler(this.RankingHideBorder_CheckedChanged);
#pragma warning restore 618
            return;
            case 128:
            this.LblRankingPreviewMode = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 129:
            this.PanelRankingPreviewMode = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 130:
            this.RbRankingExpanded = ((System.Windows.Controls.RadioButton)(target));

#pragma warning disable 618
            this.RbRankingExpanded.Checked += new System.Windows.RoutedEventHandler(this.RankingPreview_Checked);
#pragma warning restore 618
            return;
            case 131:
            this.RbRankingCollapsed = ((System.Windows.Controls.RadioButton)(target));

#pragma warning disable 618
            this.RbRankingCollapsed.Checked += new System.Windows.RoutedEventHandler(this.RankingPreview_Checked);
#pragma warning restore 618
            return;
            case 132:
            this.BtnEditCustomButton = ((System.Windows.Controls.Button)(target));

#pragma warning disable 618
            this.BtnEditCustomButton.Click += new System.Windows.RoutedEventHandler(this.BtnEditCustomButton_Click);
#pragma warning restore 618
            return;
            case 133:
            this.BtnDeleteCustomButton = ((System.Windows.Controls.Button)(target));

#pragma warning disable 618
            this.BtnDeleteCustomButton.Click += new System.Windows.RoutedEventHandler(this.BtnDeleteCustomButton_Click);
#pragma warning restore 618
            return;
            case 134:
            this.AlignHelperBox = ((System.Windows.Controls.GroupBox)(target));
            return;
            case 135:
            this.TxtAlignHints = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 136:
            this.SimulatorScrollViewer = ((System.Windows.Controls.ScrollViewer)(target));

#pragma warning disable 618
            this.SimulatorScrollViewer.SizeChanged += new System.Windows.SizeChangedEventHandler(this.SimulatorScrollViewer_SizeChanged);
#pragma warning restore 618
            return;
            case 137:
            this.SimulatorHostGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 138:
            this.SimulatorCanvas = ((System.Windows.Controls.Canvas)(target));

#pragma warning disable 618
            this.SimulatorCanvas.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.SimulatorCanvas_MouseDown);
#pragma warning restore 618
            return;
            case 139:
            this.SimReservedHeaderArea = ((System.Windows.Controls.Border)(target));
            return;
            case 140:
            this.SimBackgroundImage = ((System.Windows.Controls.Image)(target));
            return;
            case 141:
            this.SimMarquee = ((System.Windows.Controls.Border)(target));

#pragma warning disable 618
            this.SimMarquee.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Element_MouseDown);
            this.SimMarquee.PreviewMouseMove += new System.Windows.Input.MouseEventHandler(this.Element_MouseMove);
            this.SimMarquee.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.Element_MouseUp);
#pragma warning restore 618
            return;
            case 142:
            this.SimServerTitle = ((System.Windows.Controls.StackPanel)(target));

#pragma warning disable 618
            this.SimServerTitle.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Element_MouseDown);
            this.SimServerTitle.PreviewMouseMove += new System.Windows.Input.MouseEventHandler(this.Element_MouseMove);
            this.SimServerTitle.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.Element_MouseUp);
#pragma warning restore 618
            return;
            case 143:
            this.SimServerHeader = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 144:
            this.SimServerVersion = ((System.Windows.Controls.Border)(target));

#pragma warning disable 618
            this.SimServerVersion.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Element_MouseDown);
            this.SimServerVersion.PreviewMouseMove += new System.Windows.Input.MouseEventHandler(this.Element_MouseMove);
            this.SimServerVersion.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.Element_MouseUp);
#pragma warning restore 618
            return;
            case 145:
            this.SimVersionText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 146:
            this.SimSocialMedia = ((System.Windows.Controls.Border)(target));

#pragma warning disable 618
            this.SimSocialMedia.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Element_MouseDown);
            this.SimSocialMedia.PreviewMouseMove += new System.Windows.Input.MouseEventHandler(this.Element_MouseMove);
            this.SimSocialMedia.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.Element_MouseUp);
#pragma warning restore 618
            return;
            case 147:
            this.SimSocialButtonsPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 148:
            this.SimSocialDiscord = ((System.Windows.Controls.Border)(target));
            return;
            case 149:
            this.SimSocialFacebook = ((System.Windows.Controls.Border)(target));
            return;
            case 150:
            this.SimSocialTwitter = ((System.Windows.Controls.Border)(target));
            return;
            case 151:
            this.SimSocialWhatsapp = ((System.Windows.Controls.Border)(target));
            return;
            case 152:
            this.SimSocialTikTok = ((System.Windows.Controls.Border)(target));
            return;
            case 153:
            this.SimSocialYoutube = ((System.Windows.Controls.Border)(target));
            return;
            case 154:
            this.SimRankingResets = ((System.Windows.Controls.Border)(target));

#pragma warning disable 618
            this.SimRankingResets.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Element_MouseDown);
            this.SimRankingResets.PreviewMouseMove += new System.Windows.Input.MouseEventHandler(this.Element_MouseMove);
            this.SimRankingResets.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.Element_MouseUp);
#pragma warning restore 618
            return;
            case 155:
            this.SimRankingResetsHeader = ((System.Windows.Controls.Border)(target));
            return;
            case 156:
            this.SimRankingResetsTitle = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 157:
            this.SimRankingResetsArrow = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 158:
            this.SimRankingResetsBody = ((System.Windows.Controls.Border)(target));
            return;
            case 159:
            this.SimRankingResetsColCharacter = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 160:
            this.SimRankingResetsColResets = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 161:
            this.SimRankingResetsColLevel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 162:
            this.SimRankingResetsList = ((System.Windows.Controls.ItemsControl)(target));
            return;
            case 163:
            this.SimRankingGuilds = ((System.Windows.Controls.Border)(target));

#pragma warning disable 618
            this.SimRankingGuilds.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Element_MouseDown);
            this.SimRankingGuilds.PreviewMouseMove += new System.Windows.Input.MouseEventHandler(this.Element_MouseMove);
            this.SimRankingGuilds.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.Element_MouseUp);
#pragma warning restore 618
            return;
            case 164:
            this.SimRankingGuildsHeader = ((System.Windows.Controls.Border)(target));
            return;
            case 165:
            this.SimRankingGuildsTitle = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 166:
            this.SimRankingGuildsArrow = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 167:
            this.SimRankingGuildsBody = ((System.Windows.Controls.Border)(target));
            return;
            case 168:
            this.SimRankingGuildsColGuild = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 169:
            this.SimRankingGuildsColScore = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 170:
            this.SimRankingGuildsColLogo = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 171:
            this.SimRankingGuildsList = ((System.Windows.Controls.ItemsControl)(target));
            return;
            case 172:
            this.SimRankingMaster = ((System.Windows.Controls.Border)(target));

#pragma warning disable 618
            this.SimRankingMaster.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Element_MouseDown);
            this.SimRankingMaster.PreviewMouseMove += new System.Windows.Input.MouseEventHandler(this.Element_MouseMove);
            this.SimRankingMaster.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.Element_MouseUp);
#pragma warning restore 618
            return;
            case 173:
            this.SimRankingMasterHeader = ((System.Windows.Controls.Border)(target));
            return;
            case 174:
            this.SimRankingMasterTitle = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 175:
            this.SimRankingMasterArrow = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 176:
            this.SimRankingMasterBody = ((System.Windows.Controls.Border)(target));
            return;
            case 177:
            this.SimRankingMasterColCharacter = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 178:
            this.SimRankingMasterColMaster = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 179:
            this.SimRankingMasterColResets = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 180:
            this.SimRankingMasterList = ((System.Windows.Controls.ItemsControl)(target));
            return;
            case 181:
            this.SimServerStatus = ((System.Windows.Controls.Border)(target));

#pragma warning disable 618
            this.SimServerStatus.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Element_MouseDown);
            this.SimServerStatus.PreviewMouseMove += new System.Windows.Input.MouseEventHandler(this.Element_MouseMove);
            this.SimServerStatus.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.Element_MouseUp);
#pragma warning restore 618
            return;
            case 182:
            this.SimServerStatusLabelText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 183:
            this.SimServerStatusValueText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 184:
            this.SimUserCounter = ((System.Windows.Controls.Border)(target));

#pragma warning disable 618
            this.SimUserCounter.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Element_MouseDown);
            this.SimUserCounter.PreviewMouseMove += new System.Windows.Input.MouseEventHandler(this.Element_MouseMove);
            this.SimUserCounter.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.Element_MouseUp);
#pragma warning restore 618
            return;
            case 185:
            this.SimUserCounterText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 186:
            this.SimPingSimulator = ((System.Windows.Controls.Border)(target));

#pragma warning disable 618
            this.SimPingSimulator.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Element_MouseDown);
            this.SimPingSimulator.PreviewMouseMove += new System.Windows.Input.MouseEventHandler(this.Element_MouseMove);
            this.SimPingSimulator.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.Element_MouseUp);
#pragma warning restore 618
            return;
            case 187:
            this.SimPingSimulatorText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 188:
            this.SimDropdownNews = ((System.Windows.Controls.Border)(target));

#pragma warning disable 618
            this.SimDropdownNews.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Element_MouseDown);
            this.SimDropdownNews.PreviewMouseMove += new System.Windows.Input.MouseEventHandler(this.Element_MouseMove);
            this.SimDropdownNews.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.Element_MouseUp);
#pragma warning restore 618
            return;
            case 189:
            this.SimDropdownNewsTitle = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 190:
            this.SimDropdownNewsArrow = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 191:
            this.SimMappedNewsPanel = ((System.Windows.Controls.Border)(target));

#pragma warning disable 618
            this.SimMappedNewsPanel.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Element_MouseDown);
            this.SimMappedNewsPanel.PreviewMouseMove += new System.Windows.Input.MouseEventHandler(this.Element_MouseMove);
            this.SimMappedNewsPanel.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.Element_MouseUp);
#pragma warning restore 618
            return;
            case 192:
            this.SimMappedNewsHeader = ((System.Windows.Controls.Border)(target));
            return;
            case 193:
            this.SimMappedNewsTitle = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 194:
            this.SimMappedNewsArrow = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 195:
            this.SimMappedNewsBody = ((System.Windows.Controls.Border)(target));
            return;
            case 196:
            this.SimMappedNewsColTitle = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 197:
            this.SimMappedNewsList = ((System.Windows.Controls.ItemsControl)(target));
            return;
            case 198:
            this.SimStartButton = ((System.Windows.Controls.Button)(target));

#pragma warning disable 618
            this.SimStartButton.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Element_MouseDown);
            this.SimStartButton.PreviewMouseMove += new System.Windows.Input.MouseEventHandler(this.Element_MouseMove);
            this.SimStartButton.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.Element_MouseUp);
#pragma warning restore 618
            return;
            case 199:
            this.SimProgressBar = ((System.Windows.Controls.ProgressBar)(target));

#pragma warning disable 618
            this.SimProgressBar.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Element_MouseDown);
            this.SimProgressBar.PreviewMouseMove += new System.Windows.Input.MouseEventHandler(this.Element_MouseMove);
            this.SimProgressBar.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.Element_MouseUp);
#pragma warning restore 618
            return;
            case 200:
            this.SimNewsButton = ((System.Windows.Controls.Button)(target));

#pragma warning disable 618
            this.SimNewsButton.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Element_MouseDown);
            this.SimNewsButton.PreviewMouseMove += new System.Windows.Input.MouseEventHandler(this.Element_MouseMove);
            this.SimNewsButton.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.Element_MouseUp);
#pragma warning restore 618
            return;
            case 201:
            this.SimInfoButton = ((System.Windows.Controls.Button)(target));

#pragma warning disable 618
            this.SimInfoButton.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Element_MouseDown);
            this.SimInfoButton.PreviewMouseMove += new System.Windows.Input.MouseEventHandler(this.Element_MouseMove);
            this.SimInfoButton.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.Element_MouseUp);
#pragma warning restore 618
            return;
            case 202:
            this.SimWebsiteButton = ((System.Windows.Controls.Button)(target));

#pragma warning disable 618
            this.SimWebsiteButton.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Element_MouseDown);
            this.SimWebsiteButton.PreviewMouseMove += new System.Windows.Input.MouseEventHandler(this.Element_MouseMove);
            this.SimWebsiteButton.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.Element_MouseUp);
#pragma warning restore 618
            return;
            case 203:
            this.SimOptionsButton = ((System.Windows.Controls.Button)(target));

#pragma warning disable 618
            this.SimOptionsButton.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Element_MouseDown);
            this.SimOptionsButton.PreviewMouseMove += new System.Windows.Input.MouseEventHandler(this.Element_MouseMove);
            this.SimOptionsButton.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.Element_MouseUp);
#pragma warning restore 618
            return;
            case 204:
            this.SimTransparentMinimizeButton = ((System.Windows.Controls.Button)(target));

#pragma warning disable 618
            this.SimTransparentMinimizeButton.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Element_MouseDown);
            this.SimTransparentMinimizeButton.PreviewMouseMove += new System.Windows.Input.MouseEventHandler(this.Element_MouseMove);
            this.SimTransparentMinimizeButton.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.Element_MouseUp);
#pragma warning restore 618
            return;
            case 205:
            this.SimTransparentCloseButton = ((System.Windows.Controls.Button)(target));

#pragma warning disable 618
            this.SimTransparentCloseButton.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Element_MouseDown);
            this.SimTransparentCloseButton.PreviewMouseMove += new System.Windows.Input.MouseEventHandler(this.Element_MouseMove);
            this.SimTransparentCloseButton.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.Element_MouseUp);
#pragma warning restore 618
            return;
            case 206:
            this.AlignmentCanvas = ((System.Windows.Controls.Canvas)(target));
            return;
            case 207:
            System.Windows.Controls.Button btnLoadNews = ((System.Windows.Controls.Button)(target));

#pragma warning disable 618
            btnLoadNews.Click += new System.Windows.RoutedEventHandler(this.BtnLoadNews_Click);
#pragma warning restore 618
            return;
            case 208:
            this.TxtMainMarquee = ((System.Windows.Controls.TextBox)(target));

#pragma warning disable 618
            this.TxtMainMarquee.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.TxtMainMarquee_TextChanged);
#pragma warning restore 618
            return;
            case 209:
            this.ChkDisableMarquee = ((System.Windows.Controls.CheckBox)(target));

#pragma warning disable 618
            this.ChkDisableMarquee.Checked += new System.Windows.RoutedEventHandler(this.OnConfigurationChanged);
            this.ChkDisableMarquee.Unchecked += new System.Windows.RoutedEventHandler(this.OnConfigurationChanged);
#pragma warning restore 618
            return;
            case 210:
            this.ChkDiscord = ((System.Windows.Controls.CheckBox)(target));

#pragma warning disable 618
            this.ChkDiscord.Checked += new System.Windows.RoutedEventHandler(this.OnConfigurationChanged);
            this.ChkDiscord.Unchecked += new System.Windows.RoutedEventHandler(this.OnConfigurationChanged);
#pragma warning restore 618
            return;
            case 211:
            this.TxtDiscordUrl = ((System.Windows.Controls.TextBox)(target));
            return;
            case 212:
            this.ChkFacebook = ((System.Windows.Controls.CheckBox)(target));

#pragma warning disable 618
            this.ChkFacebook.Checked += new System.Windows.RoutedEventHandler(this.OnConfigurationChanged);
            this.ChkFacebook.Unchecked += new System.Windows.RoutedEventHandler(this.OnConfigurationChanged);
#pragma warning restore 618
            return;
            case 213:
            this.TxtFacebookUrl = ((System.Windows.Controls.TextBox)(target));
            return;
            case 214:
            this.ChkTwitter = ((System.Windows.Controls.CheckBox)(target));

#pragma warning disable 618
            this.ChkTwitter.Checked += new System.Windows.RoutedEventHandler(this.OnConfigurationChanged);
            this.ChkTwitter.Unchecked += new System.Windows.RoutedEventHandler(this.OnConfigurationChanged);
#pragma warning restore 618
            return;
            case 215:
            this.TxtTwitterUrl = ((System.Windows.Controls.TextBox)(target));
            return;
            case 216:
            this.ChkWhatsapp = ((System.Windows.Controls.CheckBox)(target));

#pragma warning disable 618
            this.ChkWhatsapp.Checked += new System.Windows.RoutedEventHandler(this.OnConfigurationChanged);
            this.ChkWhatsapp.Unchecked += new System.Windows.RoutedEventHandler(this.OnConfigurationChanged);
#pragma warning restore 618
            return;
            case 217:
            this.TxtWhatsappUrl = ((System.Windows.Controls.TextBox)(target));
            return;
            case 218:
            this.ChkTikTok = ((System.Windows.Controls.CheckBox)(target));

#pragma warning disable 618
            this.ChkTikTok.Checked += new System.Windows.RoutedEventHandler(this.OnConfigurationChanged);
            this.ChkTikTok.Unchecked += new System.Windows.RoutedEventHandler(this.OnConfigurationChanged);
#pragma warning restore 618
            return;
            case 219:
            this.TxtTikTokUrl = ((System.Windows.Controls.TextBox)(target));
            return;
            case 220:
            this.ChkYoutube = ((System.Windows.Controls.CheckBox)(target));

#pragma warning disable 618
            this.ChkYoutube.Checked += new System.Windows.RoutedEventHandler(this.OnConfigurationChanged);
            this.ChkYoutube.Unchecked += new System.Windows.RoutedEventHandler(this.OnConfigurationChanged);
#pragma warning restore 618
            return;
            case 221:
            this.TxtYoutubeUrl = ((System.Windows.Controls.TextBox)(target));
            return;
            case 222:
            this.CmbSocialOrientation = ((System.Windows.Controls.ComboBox)(target));

#pragma warning disable 618
            this.CmbSocialOrientation.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.OnConfigurationChanged);
#pragma warning restore 618
            return;
            case 223:
            this.RbRankingCmsWebEngine = ((System.Windows.Controls.RadioButton)(target));

#pragma warning disable 618
            this.RbRankingCmsWebEngine.Checked += new System.Windows.RoutedEventHandler(this.OnConfigurationChanged);
#pragma warning restore 618
            return;
            case 224:
            this.RbRankingCmsAzor = ((System.Windows.Controls.RadioButton)(target));

#pragma warning disable 618
            this.RbRankingCmsAzor.Checked += new System.Windows.RoutedEventHandler(this.OnConfigurationChanged);
#pragma warning restore 618
            return;
            case 225:
            this.TxtRankingCmsBaseLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 226:
            this.TxtRankingCmsBaseUrl = ((System.Windows.Controls.TextBox)(target));

#pragma warning disable 618
            this.TxtRankingCmsBaseUrl.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.OnConfigurationChanged);
#pragma warning restore 618
            return;
            case 227:
            this.ChkRankingResets = ((System.Windows.Controls.CheckBox)(target));

#pragma warning disable 618
            this.ChkRankingResets.Checked += new System.Windows.RoutedEventHandler(this.OnConfigurationChanged);
            this.ChkRankingResets.Unchecked += new System.Windows.RoutedEventHandler(this.OnConfigurationChanged);
#pragma warning restore 618
            return;
            case 228:
            this.TxtRankingResetsUrl = ((System.Windows.Controls.TextBox)(target));

#pragma warning disable 618
            this.TxtRankingResetsUrl.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.OnConfigurationChanged);
#pragma warning restore 618
            return;
            case 229:
            this.TxtRankingResetsCount = ((System.Windows.Controls.TextBox)(target));

#pragma warning disable 618
            this.TxtRankingResetsCount.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.OnConfigurationChanged);
#pragma warning restore 618
            return;
            case 230:
            this.ChkRankingGuilds = ((System.Windows.Controls.CheckBox)(target));

#pragma warning disable 618
            this.ChkRankingGuilds.Checked += new System.Windows.RoutedEventHandler(this.OnConfigurationChanged);
            this.ChkRankingGuilds.Unchecked += new System.Windows.RoutedEventHandler(this.OnConfigurationChanged);
#pragma warning restore 618
            return;
            case 231:
            this.TxtRankingGuildsUrl = ((System.Windows.Controls.TextBox)(target));

#pragma warning disable 618
            this.TxtRankingGuildsUrl.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.OnConfigurationChanged);
#pragma warning restore 618
            return;
            case 232:
            this.TxtRankingGuildsCount = ((System.Windows.Controls.TextBox)(target));

#pragma warning disable 618
            this.TxtRankingGuildsCount.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.OnConfigurationChanged);
#pragma warning restore 618
            return;
            case 233:
            this.ChkRankingMaster = ((System.Windows.Controls.CheckBox)(target));

#pragma warning disable 618
            this.ChkRankingMaster.Checked += new System.Windows.RoutedEventHandler(this.OnConfigurationChanged);
            this.ChkRankingMaster.Unchecked += new System.Windows.RoutedEventHandler(this.OnConfigurationChanged);
#pragma warning restore 618
            return;
            case 234:
            this.TxtRankingMasterUrl = ((System.Windows.Controls.TextBox)(target));

#pragma warning disable 618
            this.TxtRankingMasterUrl.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.OnConfigurationChanged);
#pragma warning restore 618
            return;
            case 235:
            this.TxtRankingMasterCount = ((System.Windows.Controls.TextBox)(target));

#pragma warning disable 618
            this.TxtRankingMasterCount.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.OnConfigurationChanged);
#pragma warning restore 618
            return;
            case 236:
            this.ChkShowNews = ((System.Windows.Controls.CheckBox)(target));

#pragma warning disable 618
            this.ChkShowNews.Checked += new System.Windows.RoutedEventHandler(this.OnConfigurationChanged);
            this.ChkShowNews.Unchecked += new System.Windows.RoutedEventHandler(this.OnConfigurationChanged);
#pragma warning restore 618
            return;
            case 237:
            this.TxtDropdownButtonTitle = ((System.Windows.Controls.TextBox)(target));

#pragma warning disable 618
            this.TxtDropdownButtonTitle.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.OnConfigurationChanged);
#pragma warning restore 618
            return;
            case 238:
            this.TxtNewNewsTitle = ((System.Windows.Controls.TextBox)(target));
            return;
            case 239:
            this.TxtNewNewsUrl = ((System.Windows.Controls.TextBox)(target));
            return;
            case 240:
            System.Windows.Controls.Button btnAddNews = ((System.Windows.Controls.Button)(target));

#pragma warning disable 618
            btnAddNews.Click += new System.Windows.RoutedEventHandler(this.BtnAddNews_Click);
#pragma warning restore 618
            return;
            case 241:
            this.DgNews = ((System.Windows.Controls.DataGrid)(target));
            return;
            case 243:
            this.ChkShowMappedNews = ((System.Windows.Controls.CheckBox)(target));

#pragma warning disable 618
            this.ChkShowMappedNews.Checked += new System.Windows.RoutedEventHandler(this.OnConfigurationChanged);
            this.ChkShowMappedNews.Unchecked += new System.Windows.RoutedEventHandler(this.OnConfigurationChanged);
#pragma warning restore 618
            return;
            case 244:
            this.CmbNewsCmsProvider = ((System.Windows.Controls.ComboBox)(target));

#pragma warning disable 618
            this.CmbNewsCmsProvider.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.OnConfigurationChanged);
#pragma warning restore 618
            return;
            case 245:
            this.TxtNewsCmsBaseUrl = ((System.Windows.Controls.TextBox)(target));

#pragma warning disable 618
            this.TxtNewsCmsBaseUrl.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.OnConfigurationChanged);
#pragma warning restore 618
            return;
            case 246:
            this.TxtNewsMaxItems = ((System.Windows.Controls.TextBox)(target));

#pragma warning disable 618
            this.TxtNewsMaxItems.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.OnConfigurationChanged);
#pragma warning restore 618
            return;
            case 247:
            System.Windows.Controls.Button btnSaveNews = ((System.Windows.Controls.Button)(target));

#pragma warning disable 618
            btnSaveNews.Click += new System.Windows.RoutedEventHandler(this.BtnSaveNews_Click);
#pragma warning restore 618
            return;
            }
            this._contentLoaded = true;
        }
    }
}
