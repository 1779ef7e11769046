/*
 * Lets the admin edit the news configuration, load and save it as XML, size the window per tab,
 * and keep the interface simulator preview in step with the editor. The single _newsConfig object
 * is the shared model. It is replaced on load, edited through the news grid and the controls, and
 * gets simulator positions and sizes written back into it. It is then serialized on save. Most
 * control changes go through OnConfigurationChanged into UpdateSimulatorPreview, which refreshes
 * each preview section in turn. The ranking preview first copies the simulator layout into
 * _newsConfig and then restyles from it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using MuLauncher.Core.Models;

namespace MuLauncher.Admin
{
    public partial class MainWindow
    {
        /// <summary>
        /// Lets the user pick any XML file, suggesting NewsConfigFile as the name, and replaces
        /// _newsConfig with its contents before refreshing the UI. If deserialization throws, the
        /// assignment never runs, so the previous config stays in place and only the error message
        /// is shown.
        /// </summary>
        private void BtnLoadNews_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog();
            openFileDialog.Title = "Cargar archivo de complementos";
            openFileDialog.Filter = "XML Files (*.xml)|*.xml";
            openFileDialog.FileName = NewsConfigFile;

            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    var serializer = new System.Xml.Serialization.XmlSerializer(typeof(NewsConfig));
                    using (var reader = new FileStream(openFileDialog.FileName, FileMode.Open, FileAccess.Read))
                    {
                        // A null deserialization result falls back to a default NewsConfig, so
                        // later code can rely on _newsConfig being non-null after a successful
                        // load.
                        _newsConfig = (NewsConfig)serializer.Deserialize(reader) ?? new NewsConfig();
                    }
                    ApplyNewsConfigToUi();
                    MessageBox.Show("Configuración cargada correctamente.");
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Error al cargar archivo: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Loads NewsConfigFile from the path as given, which is resolved against the current
        /// directory when relative. A missing file yields a default config rather than an error.
        /// Any exception is reported in a message box and not rethrown, and in that case
        /// ApplyNewsConfigToUi is skipped.
        /// </summary>
        private void LoadNewsConfig()
        {
            try
            {
                if (File.Exists(NewsConfigFile))
                {
                    var serializer = new System.Xml.Serialization.XmlSerializer(typeof(NewsConfig));
                    using (var reader = new FileStream(NewsConfigFile, FileMode.Open, FileAccess.Read))
                    {
                        _newsConfig = (NewsConfig)serializer.Deserialize(reader) ?? new NewsConfig();
                    }
                }
                else
                {
                    _newsConfig = new NewsConfig();
                }

                ApplyNewsConfigToUi();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error al cargar configuración de complementos: {ex.Message}");
            }
        }

        private void BindNewsGrid()
        {
            // Clearing the source first forces the grid to rebuild. Assigning the same collection
            // instance again on its own would leave ItemsSource unchanged and the rows stale.
            DgNews.ItemsSource = null;
            DgNews.ItemsSource = _newsConfig.Items;
        }

        private void BtnAddNews_Click(object sender, RoutedEventArgs e)
        {
            // The five-item cap is checked before reading the text boxes, so when the list is full
            // the typed title and URL stay in the boxes.
            if (_newsConfig.Items.Count >= 5)
            {
                MessageBox.Show("Solo se permiten hasta 5 noticias.", "Noticias", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var title = TxtNewNewsTitle.Text.Trim();
            var url = TxtNewNewsUrl.Text.Trim();

            // Both values are trimmed first, so whitespace-only input counts as empty and is
            // rejected.
            if (string.IsNullOrEmpty(title) || string.IsNullOrEmpty(url))
            {
                MessageBox.Show("Debes ingresar un título y una URL.");
                return;
            }

            _newsConfig.Items.Add(new NewsItem
            {
                Title = title,
                Url = url
            });

            // The inputs are cleared only after a successful add, ready for the next entry.
            TxtNewNewsTitle.Text = "";
            TxtNewNewsUrl.Text = "";

            BindNewsGrid();
        }

        private void BtnRemoveNews_Click(object sender, RoutedEventArgs e)
        {
            // The remove button lives inside a grid row, so its DataContext is that row's
            // NewsItem. Any other sender or context is ignored.
            if (sender is FrameworkElement fe && fe.DataContext is NewsItem item)
            {
                _newsConfig.Items.Remove(item);
                BindNewsGrid();
            }
        }

        private void BtnSaveNews_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The UI values are copied into _newsConfig before validation, so the model
                // already holds them even when a check below aborts the save.
                UpdateNewsConfigFromUi();

                // Both checks apply only when the mapped news panel is enabled. With it off, an
                // empty base URL or a zero maximum is saved as is.
                if (_newsConfig.ShowMappedNewsPanel && string.IsNullOrWhiteSpace(_newsConfig.NewsCmsBaseUrl))
                {
                    MessageBox.Show("Debes ingresar la URL base del sitio para extraer noticias.");
                    return;
                }

                if (_newsConfig.ShowMappedNewsPanel && _newsConfig.NewsMaxItems <= 0)
                {
                    MessageBox.Show("La cantidad máxima de noticias debe ser mayor a 0.");
                    return;
                }

                var serializer = new System.Xml.Serialization.XmlSerializer(typeof(NewsConfig));
                // StreamWriter creates or overwrites NewsConfigFile relative to the current
                // directory. The message then shows the resolved absolute path so the user can
                // find the file.
                using (var writer = new StreamWriter(NewsConfigFile))
                {
                    serializer.Serialize(writer, _newsConfig);
                }

                MessageBox.Show($"Configuración guardada exitosamente en:\n{Path.GetFullPath(NewsConfigFile)}\n\nEste archivo debe ser distribuido junto con el Launcher o subido al servidor de updates.");
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error al guardar: {ex.Message}");
            }
        }

        private void InitializeSimulatorButtonStyles()
        {
            // Each simulator button gets its matching stored style field, five pairs in all, so
            // the preview starts with the saved looks.
            ApplyStyleToSimButton(SimStartButton, _startButtonStyle);
            ApplyStyleToSimButton(SimNewsButton, _newsButtonStyle);
            ApplyStyleToSimButton(SimInfoButton, _infoButtonStyle);
            ApplyStyleToSimButton(SimWebsiteButton, _websiteButtonStyle);
            ApplyStyleToSimButton(SimOptionsButton, _optionsButtonStyle);
        }

        private void BtnAbout_Click(object sender, RoutedEventArgs e)
        {
            // Shows a fixed credits message in an information box, with AdminVersion appended at
            // the end.
            MessageBox.Show($"Marco Vidal\nBajo la marca: NovaForge\nSitio web: https://novaforge.example\nPara contratación, visita la web para más información.\n\nVersión: {AdminVersion}",
                "Información", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// SelectionChanged bubbles up from inner selectors such as combo boxes and lists inside
        /// the tabs. The Source check keeps those events from triggering tab logic.
        /// </summary>
        private void MainTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Solo actuar si el evento se origina desde el TabControl mismo, no desde controles internos
            if (!(e.Source is TabControl))
                return;

            if (sender is TabControl tabControl)
            {
                // The interface tab is recognised by comparing its header text with the
                // TabInterfaceConfig resource string. Renaming either side breaks the match.
                var selectedTab = tabControl.SelectedItem as TabItem;

                // Si es la pestaña de Interface Config, maximizar automáticamente
                if (selectedTab != null && selectedTab.Header.ToString() == FindResource("TabInterfaceConfig") as string)
                {
                    // Actualizar el simulador de interfaz al entrar a la pestaña
                    UpdateSimulatorPreview();

                    // The prior state is saved only when this handler does the maximizing. If the
                    // user had already maximized the window, _wasMaximizedByTab stays false and
                    // leaving the tab does not restore anything.
                    if (this.WindowState != System.Windows.WindowState.Maximized)
                    {
                        _previousWindowState = this.WindowState;
                        this.WindowState = System.Windows.WindowState.Maximized;
                        _wasMaximizedByTab = true;
                    }
                }
                else
                {
                    // Si se sale de la pestaña de Interface Config y estaba maximizado por ella, restaurar.
                    if (_wasMaximizedByTab)
                    {
                        // Restores the state saved on entry and clears the flag, so a later tab
                        // switch does not restore it twice.
                        this.WindowState = _previousWindowState;
                        _wasMaximizedByTab = false;
                    }
                }

                // This runs after any restore, so a window returned to Normal gets its per-tab
                // height applied. While the window is maximized the adjuster returns early.
                AdjustWindowSizeForCurrentTab(selectedTab);
            }
        }

        /// <summary>
        /// Adjusts MinHeight and Height for the selected tab while the window is not maximized. A
        /// null tab or a maximized window leaves the size unchanged.
        /// </summary>
        private void AdjustWindowSizeForCurrentTab(TabItem? selectedTab)
        {
            if (selectedTab == null) return;
            if (WindowState == System.Windows.WindowState.Maximized) return;

            // The defaults are captured lazily on the first non-maximized call and kept while
            // positive. They record the window's own designed size before any tab changes it.
            if (_defaultWindowMinHeight <= 0)
                _defaultWindowMinHeight = MinHeight;
            if (_defaultWindowHeight <= 0)
                _defaultWindowHeight = Height;

            bool isUpdatesTab = false;
            // The updates tab is matched by position 0 in its TabControl, or otherwise by its
            // header equalling the TabGenerateUpdates resource under ordinal comparison.
            if (selectedTab.Parent is TabControl tc)
                isUpdatesTab = tc.Items.IndexOf(selectedTab) == 0;

            if (!isUpdatesTab)
            {
                var key = TryFindResource("TabGenerateUpdates") as string;
                isUpdatesTab = string.Equals(selectedTab.Header?.ToString(), key, StringComparison.Ordinal);
            }

            if (isUpdatesTab)
            {
                // Height is rewritten only when it differs from the preferred value by more than
                // 0.5. This avoids assignments caused by rounding noise.
                MinHeight = UpdatesTabMinHeight;
                if (Math.Abs(Height - UpdatesTabPreferredHeight) > 0.5)
                    Height = UpdatesTabPreferredHeight;
            }
            else
            {
                // On other tabs the default MinHeight comes back. Height is reset to the default
                // only when it is below that minimum, so a window the user has enlarged keeps its
                // size.
                MinHeight = _defaultWindowMinHeight;
                if (Height < _defaultWindowMinHeight)
                    Height = _defaultWindowHeight;
            }
        }

        private void OnConfigurationChanged(object sender, RoutedEventArgs e)
        {
            // This is a shared handler for many configuration controls. It does nothing while
            // ApplyNewsConfigToUi is pushing the model into the controls, so loading does not
            // trigger previews mid-way.
            if (_isApplyingNewsConfigToUi) return;
            if (!_syncingSocialOrientation)
            {
                // The two social orientation combos mirror each other. Whichever one raised the
                // event pushes its value to the UI. When _syncingSocialOrientation is set, this
                // step is skipped and only the previews refresh.
                if (ReferenceEquals(sender, CmbSocialOrientation))
                    SelectSocialOrientationInUi(GetSelectedSocialOrientation());
                else if (ReferenceEquals(sender, CmbElemSocialOrientation))
                    SelectSocialOrientationInUi(GetSelectedSocialOrientationFromEditor());
            }

            UpdateRankingCmsUiState();
            UpdateSimulatorPreview();
        }

        private void UpdateRankingCmsUiState()
        {
            // Null-conditional access keeps this working if the event fires before these controls
            // exist. Unchecked or null both hide the base URL label and box.
            var isAzor = RbRankingCmsAzor?.IsChecked == true;
            if (TxtRankingCmsBaseLabel != null)
                TxtRankingCmsBaseLabel.Visibility = isAzor ? Visibility.Visible : Visibility.Collapsed;
            if (TxtRankingCmsBaseUrl != null)
                TxtRankingCmsBaseUrl.Visibility = isAzor ? Visibility.Visible : Visibility.Collapsed;
        }

        private void UpdateSimulatorPreview()
        {
            // Returns until the window has loaded, so change events raised while the XAML is built
            // do not touch simulator elements.
            if (!IsLoaded) return;

            // Header del servidor (alineación en UpdateTransparentSimulatorButtons)
            SimServerHeader.Text = TxtServerHeader.Text;

            // Versión actualizada en panel transparente
            SimVersionText.Text = TxtGameVersion.Text;

            // Actualizar fuente del header si el combo está inicializado
            if (CmbHeaderFont.SelectedItem is System.Windows.Controls.ComboBoxItem fontItem)
            {
                // Any exception while building the font, such as from null content, is swallowed
                // and the header keeps its previous font.
                try { SimServerHeader.FontFamily = new FontFamily(fontItem.Content.ToString()); } catch { }
            }

            // The header text shares the same brush instance that the colour preview swatch uses
            // as its background.
            SimServerHeader.Foreground = HeaderColorPreview.Background;

            // Indicadores Redes Sociales (Si está marcado en Componentes, ponerse visible)
            SimSocialDiscord.Visibility = ChkDiscord.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            SimSocialFacebook.Visibility = ChkFacebook.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            SimSocialTwitter.Visibility = ChkTwitter.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            SimSocialWhatsapp.Visibility = ChkWhatsapp.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            SimSocialTikTok.Visibility = ChkTikTok.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            SimSocialYoutube.Visibility = ChkYoutube.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;

            // Lógica de visibilidad de botones flotantes
            SimNewsButton.Visibility = ChkShowNewsDefaultButton.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            SimWebsiteButton.Visibility = ChkShowWebsiteDefaultButton.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;

            // Actualizar texturas del simulador
            UpdateTransparentSimulatorButtons();
            UpdateSocialContainerVisibility();
            UpdateRankingPreview();
            UpdateCommonDropdownPreview();
            UpdateMappedNewsPanelPreview(updateNewsLayout: true);
            UpdateServerMetricsPreview();
            UpdateMarqueePreviewVisual();
        }

        /// <summary>
        /// Each of the three ranking blocks follows the same steps. It sets visibility from its
        /// checkbox, fills sample rows only when visible, and colours the title and column headers.
        /// It then sets the arrow and body from the collapsed flag, builds the background from
        /// colour and opacity, and picks a height.
        /// </summary>
        private void UpdateRankingPreview(bool syncLayout = true)
        {
            // Guardar posición/tamaño del simulador en NewsConfig.
            if (syncLayout)
                SyncRankingLayoutFromSimulator();

            if (SimRankingResets != null)
            {
                SimRankingResets.Visibility = ChkRankingResets.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
                if (SimRankingResets.Visibility == Visibility.Visible && SimRankingResetsList != null)
                {
                    // The count text is parsed with 10 passed as the fallback, and the list is
                    // rebuilt on every refresh.
                    int n = ParseRankingCount(TxtRankingResetsCount.Text, 10);
                    SimRankingResetsList.ItemsSource = BuildResetRankingPreview(n);
                }

                if (SimRankingResetsTitle != null)
                    SimRankingResetsTitle.Foreground = GetBrushFromHex(_newsConfig.ResetRankingTitleColor, Brushes.White);
                if (SimRankingResetsColCharacter != null)
                    SimRankingResetsColCharacter.Foreground = GetBrushFromHex(_newsConfig.ResetRankingPreTitleColor, Brushes.White);
                if (SimRankingResetsColResets != null)
                    SimRankingResetsColResets.Foreground = GetBrushFromHex(_newsConfig.ResetRankingPreTitleColor, Brushes.White);
                if (SimRankingResetsColLevel != null)
                    SimRankingResetsColLevel.Foreground = GetBrushFromHex(_newsConfig.ResetRankingPreTitleColor, Brushes.White);
                if (SimRankingResetsArrow != null)
                    SimRankingResetsArrow.Text = _newsConfig.ResetRankingCollapsed ? "▶" : "▼";
                if (SimRankingResetsBody != null)
                    SimRankingResetsBody.Visibility = _newsConfig.ResetRankingCollapsed ? Visibility.Collapsed : Visibility.Visible;

                SimRankingResets.Background = CreateRankingBackground(
                    _newsConfig.ResetRankingBgColor,
                    _newsConfig.ResetRankingBgOpacity);
                // Collapsed uses the header height. A stored height larger than the header plus 4
                // is used as is. Anything smaller becomes NaN, which means auto size. Example:
                // header 28 and stored 30 gives 30 > 32 false, so the block auto-sizes.
                if (_newsConfig.ResetRankingCollapsed)
                    SimRankingResets.Height = GetCollapsedHeight(SimRankingResetsHeader);
                else if (_newsConfig.ResetRankingHeight > GetCollapsedHeight(SimRankingResetsHeader) + 4)
                    SimRankingResets.Height = _newsConfig.ResetRankingHeight;
                else
                    SimRankingResets.Height = double.NaN; // auto, igual que guilds
            }

            if (SimRankingGuilds != null)
            {
                SimRankingGuilds.Visibility = ChkRankingGuilds.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
                if (SimRankingGuilds.Visibility == Visibility.Visible && SimRankingGuildsList != null)
                {
                    int n = ParseRankingCount(TxtRankingGuildsCount.Text, 10);
                    SimRankingGuildsList.ItemsSource = BuildGuildRankingPreview(n);
                }

                if (SimRankingGuildsTitle != null)
                    SimRankingGuildsTitle.Foreground = GetBrushFromHex(_newsConfig.GuildRankingTitleColor, Brushes.White);
                if (SimRankingGuildsColGuild != null)
                    SimRankingGuildsColGuild.Foreground = GetBrushFromHex(_newsConfig.GuildRankingPreTitleColor, Brushes.White);
                if (SimRankingGuildsColScore != null)
                    SimRankingGuildsColScore.Foreground = GetBrushFromHex(_newsConfig.GuildRankingPreTitleColor, Brushes.White);
                if (SimRankingGuildsColLogo != null)
                    SimRankingGuildsColLogo.Foreground = GetBrushFromHex(_newsConfig.GuildRankingPreTitleColor, Brushes.White);
                if (SimRankingGuildsArrow != null)
                    SimRankingGuildsArrow.Text = _newsConfig.GuildRankingCollapsed ? "▶" : "▼";
                if (SimRankingGuildsBody != null)
                    SimRankingGuildsBody.Visibility = _newsConfig.GuildRankingCollapsed ? Visibility.Collapsed : Visibility.Visible;

                SimRankingGuilds.Background = CreateRankingBackground(
                    _newsConfig.GuildRankingBgColor,
                    _newsConfig.GuildRankingBgOpacity);
                if (_newsConfig.GuildRankingCollapsed)
                    SimRankingGuilds.Height = GetCollapsedHeight(SimRankingGuildsHeader);
                else if (_newsConfig.GuildRankingHeight > GetCollapsedHeight(SimRankingGuildsHeader) + 4)
                    SimRankingGuilds.Height = _newsConfig.GuildRankingHeight;
                else
                    SimRankingGuilds.Height = double.NaN;
            }

            if (SimRankingMaster != null)
            {
                SimRankingMaster.Visibility = ChkRankingMaster.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
                if (SimRankingMaster.Visibility == Visibility.Visible && SimRankingMasterList != null)
                {
                    int n = ParseRankingCount(TxtRankingMasterCount.Text, 10);
                    SimRankingMasterList.ItemsSource = BuildMasterRankingPreview(n);
                }

                if (SimRankingMasterTitle != null)
                    SimRankingMasterTitle.Foreground = GetBrushFromHex(_newsConfig.MasterRankingTitleColor, Brushes.White);
                if (SimRankingMasterColCharacter != null)
                    SimRankingMasterColCharacter.Foreground = GetBrushFromHex(_newsConfig.MasterRankingPreTitleColor, Brushes.White);
                if (SimRankingMasterColMaster != null)
                    SimRankingMasterColMaster.Foreground = GetBrushFromHex(_newsConfig.MasterRankingPreTitleColor, Brushes.White);
                if (SimRankingMasterColResets != null)
                    SimRankingMasterColResets.Foreground = GetBrushFromHex(_newsConfig.MasterRankingPreTitleColor, Brushes.White);
                if (SimRankingMasterArrow != null)
                    SimRankingMasterArrow.Text = _newsConfig.MasterRankingCollapsed ? "▶" : "▼";
                if (SimRankingMasterBody != null)
                    SimRankingMasterBody.Visibility = _newsConfig.MasterRankingCollapsed ? Visibility.Collapsed : Visibility.Visible;

                SimRankingMaster.Background = CreateRankingBackground(
                    _newsConfig.MasterRankingBgColor,
                    _newsConfig.MasterRankingBgOpacity);
                if (_newsConfig.MasterRankingCollapsed)
                    SimRankingMaster.Height = GetCollapsedHeight(SimRankingMasterHeader);
                else if (_newsConfig.MasterRankingHeight > GetCollapsedHeight(SimRankingMasterHeader) + 4)
                    SimRankingMaster.Height = _newsConfig.MasterRankingHeight;
                else
                    SimRankingMaster.Height = double.NaN;
            }
        }

        /// <summary>Replica X/Y/W/H de los Border del simulador a NewsConfig.</summary>
        private void SyncRankingLayoutFromSimulator()
        {
            // The same steps run for the three ranking blocks and the mapped news panel, writing
            // rounded integer geometry into _newsConfig.
            if (SimRankingResets != null)
            {
                // Canvas.GetLeft and GetTop return NaN when no position was set, and that is
                // stored as 0. A left of 123.6 is stored as 124.
                var left = Canvas.GetLeft(SimRankingResets);
                var top = Canvas.GetTop(SimRankingResets);
                // An unset Width or Height (NaN) falls back to the laid-out ActualWidth or
                // ActualHeight.
                var width = double.IsNaN(SimRankingResets.Width) ? SimRankingResets.ActualWidth : SimRankingResets.Width;
                var height = double.IsNaN(SimRankingResets.Height) ? SimRankingResets.ActualHeight : SimRankingResets.Height;
                _newsConfig.ResetRankingX = (int)Math.Round(double.IsNaN(left) ? 0 : left);
                _newsConfig.ResetRankingY = (int)Math.Round(double.IsNaN(top) ? 0 : top);
                // A width of 0, as before the first layout pass, keeps the previously stored width
                // instead of saving 0.
                _newsConfig.ResetRankingWidth = (int)Math.Round(width > 0 ? width : _newsConfig.ResetRankingWidth);
                // The height is saved only when expanded and more than 4 above the header height.
                // A collapsed or header-only height therefore never overwrites the stored expanded
                // height that UpdateRankingPreview restores.
                if (!_newsConfig.ResetRankingCollapsed
                    && height > GetCollapsedHeight(SimRankingResetsHeader) + 4)
                {
                    _newsConfig.ResetRankingHeight = (int)Math.Round(height);
                }
            }

            if (SimRankingGuilds != null)
            {
                var left = Canvas.GetLeft(SimRankingGuilds);
                var top = Canvas.GetTop(SimRankingGuilds);
                var width = double.IsNaN(SimRankingGuilds.Width) ? SimRankingGuilds.ActualWidth : SimRankingGuilds.Width;
                var height = double.IsNaN(SimRankingGuilds.Height) ? SimRankingGuilds.ActualHeight : SimRankingGuilds.Height;
                _newsConfig.GuildRankingX = (int)Math.Round(double.IsNaN(left) ? 0 : left);
                _newsConfig.GuildRankingY = (int)Math.Round(double.IsNaN(top) ? 0 : top);
                _newsConfig.GuildRankingWidth = (int)Math.Round(width > 0 ? width : _newsConfig.GuildRankingWidth);
                if (!_newsConfig.GuildRankingCollapsed
                    && height > GetCollapsedHeight(SimRankingGuildsHeader) + 4)
                {
                    _newsConfig.GuildRankingHeight = (int)Math.Round(height);
                }
            }

            if (SimRankingMaster != null)
            {
                var left = Canvas.GetLeft(SimRankingMaster);
                var top = Canvas.GetTop(SimRankingMaster);
                var width = double.IsNaN(SimRankingMaster.Width) ? SimRankingMaster.ActualWidth : SimRankingMaster.Width;
                var height = double.IsNaN(SimRankingMaster.Height) ? SimRankingMaster.ActualHeight : SimRankingMaster.Height;
                _newsConfig.MasterRankingX = (int)Math.Round(double.IsNaN(left) ? 0 : left);
                _newsConfig.MasterRankingY = (int)Math.Round(double.IsNaN(top) ? 0 : top);
                _newsConfig.MasterRankingWidth = (int)Math.Round(width > 0 ? width : _newsConfig.MasterRankingWidth);
                if (!_newsConfig.MasterRankingCollapsed
                    && height > GetCollapsedHeight(SimRankingMasterHeader) + 4)
                {
                    _newsConfig.MasterRankingHeight = (int)Math.Round(height);
                }
            }

            if (SimMappedNewsPanel != null)
            {
                var left = Canvas.GetLeft(SimMappedNewsPanel);
                var top = Canvas.GetTop(SimMappedNewsPanel);
                var width = double.IsNaN(SimMappedNewsPanel.Width) ? SimMappedNewsPanel.ActualWidth : SimMappedNewsPanel.Width;
                var height = double.IsNaN(SimMappedNewsPanel.Height) ? SimMappedNewsPanel.ActualHeight : SimMappedNewsPanel.Height;
                _newsConfig.NewsPanelX = (int)Math.Round(double.IsNaN(left) ? 0 : left);
                _newsConfig.NewsPanelY = (int)Math.Round(double.IsNaN(top) ? 0 : top);
                _newsConfig.NewsPanelWidth = (int)Math.Round(width > 0 ? width : _newsConfig.NewsPanelWidth);
                if (!_newsConfig.NewsPanelCollapsed
                    && height > GetCollapsedHeight(SimMappedNewsHeader) + 4)
                {
                    _newsConfig.NewsPanelHeight = (int)Math.Round(height);
                }
            }
        }

        private void UpdateCommonDropdownPreview()
        {
            // Returns silently when the dropdown preview element is missing.
            if (SimDropdownNews == null) return;
            SimDropdownNews.Visibility = ChkShowNews.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;

            if (SimDropdownNewsTitle != null)
            {
                // The title falls back to the NewsDropdownDefaultTitle resource, then to a
                // literal, when the text box is blank or whitespace.
                var fallbackTitle = TryFindResource("NewsDropdownDefaultTitle") as string ?? "Últimas Noticias";
                SimDropdownNewsTitle.Text = string.IsNullOrWhiteSpace(TxtDropdownButtonTitle.Text)
                    ? fallbackTitle
                    : TxtDropdownButtonTitle.Text.Trim();
            }

        }

        /// <summary>
        /// Returns true only for exactly Bold. A missing text block gives false through the lifted
        /// null comparison.
        /// </summary>
        private bool GetSimMarqueeBold() =>
            GetSimMarqueeTextBlock()?.FontWeight == FontWeights.Bold;

        /// <summary>
        /// Applies the size and weight to the marquee text, then refits the marquee height to the
        /// new metrics. A missing text block changes nothing.
        /// </summary>
        private void ApplyMarqueeTypography(double fontSize, bool bold)
        {
            var tb = GetSimMarqueeTextBlock();
            if (tb == null) return;
            tb.FontSize = fontSize;
            tb.FontWeight = bold ? FontWeights.Bold : FontWeights.Normal;
            FitMarqueeToFont();
        }

        /// <summary>
        /// Returns 30 when either marquee element is missing. Otherwise it measures from the
        /// current typography.
        /// </summary>
        private double GetMarqueeRequiredHeight()
        {
            var tb = GetSimMarqueeTextBlock();
            if (tb == null || SimMarquee == null)
                return 30;

            return MeasureMarqueeRequiredHeight(tb, SimMarquee);
        }

        private void FitMarqueeToFont()
        {
            if (SimMarquee == null) return;

            var required = GetMarqueeRequiredHeight();

            // Writes the height only when it differs from the required value by more than 0.5,
            // avoiding layout churn from rounding.
            if (Math.Abs(SimMarquee.Height - required) > 0.5)
                SimMarquee.Height = required;

            // When the marquee is the selected element, the rounded height is mirrored into the
            // height box. _updatingPanel is raised around the write and checked first, so this
            // step is skipped when that flag is already set.
            if (!_updatingPanel && _selectedElement?.Name == "SimMarquee" && TxtElemHeight != null)
            {
                _updatingPanel = true;
                TxtElemHeight.Text = Math.Round(required).ToString();
                _updatingPanel = false;
            }
        }

        /// <summary>Alto mínimo que entra el texto según tipografía (FormattedText).</summary>
        private static double MeasureMarqueeRequiredHeight(TextBlock tb, Border border)
        {
            // A non-positive font size falls back to 14, and a null family falls back to Segoe UI.
            // Style, weight and stretch come from the text block.
            var fontSize = tb.FontSize > 0 ? tb.FontSize : 14;
            var typeface = new Typeface(
                tb.FontFamily ?? new FontFamily("Segoe UI"),
                tb.FontStyle,
                tb.FontWeight,
                tb.FontStretch);
            // Starts at 1.0 and uses the DPI of the text block if it is visible, otherwise of the
            // border. A zero or negative reading, or any exception, keeps 1.0.
            var pixelsPerDip = 1.0;
            try
            {
                Visual dpiVisual = tb.IsVisible ? tb : border;
                var dpiScale = VisualTreeHelper.GetDpi(dpiVisual);
                if (dpiScale.PixelsPerDip > 0)
                    pixelsPerDip = dpiScale.PixelsPerDip;
            }
            catch
            {
                // PresentationSource puede no estar listo en primera carga
            }

            // Sin FormattedText.MaxTextHeight: deja que mida alto completo del glyph.
            var formatted = new FormattedText(
                "Áy",
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                typeface,
                fontSize,
                Brushes.Black,
                pixelsPerDip);

            // The measured line height of the sample string, which has an accented capital and a
            // descender letter, gets extra space added. That extra is the top and bottom border
            // thickness, plus the text margins, plus 8. Example: line height 18.62, borders 1 and
            // 1, zero margins gives 18.62 + 10 = 28.62.
            var chrome =
                border.BorderThickness.Top + border.BorderThickness.Bottom
                + tb.Margin.Top + tb.Margin.Bottom + 8;

            // The result is rounded up and never below 22. The example above gives 29. A line
            // height of 9.3 with the same chrome gives 20, which becomes 22.
            return Math.Max(22, Math.Ceiling(formatted.Height + chrome));
        }
    }
}
