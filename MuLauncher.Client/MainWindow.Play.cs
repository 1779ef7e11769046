/*
 * Holds two MainWindow handlers: a mandatory launcher self-update and the Play button. The
 * self-update runs in stages. It downloads a zip and extracts it to a unique temp folder. It
 * copies the extracted files into "_selfupdate_pending/payload" inside the launcher folder and
 * writes an "apply_update.cmd" script there. It then starts that script with the current process
 * id and shuts the application down. The temp zip and extraction folder are removed whether
 * staging succeeds or not. Play runs the patch check first and launches the game only after it
 * succeeds, using PbTotal.Tag as the error colour.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using MuLauncher.Client.Services;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;

namespace MuLauncher.Client
{
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Returns true only after the apply script has started and shutdown was requested. Every
        /// false result has already shown the user a message box, and any exception is caught,
        /// logged and turned into false.
        /// </summary>
        private async Task<bool> TryAutoUpdateSelfIfNeededAsync(string latestVersion, string updateUrl)
        {
            LauncherDiagnosticLog.Write($"[SelfUpdate] Inicio de actualización. Actual={LauncherVersion}, última={latestVersion}, url='{updateUrl}'.");
            MessageBox.Show($"Hay una actualización obligatoria del Launcher (actual: {LauncherVersion}, última: {latestVersion}).\nSe descargará y aplicará automáticamente.", "Actualización obligatoria", MessageBoxButton.OK, MessageBoxImage.Information);

            SelfUpdateProgressWindow? progressWindow = null;
            try
            {
                progressWindow = new SelfUpdateProgressWindow { Owner = this };
                progressWindow.Show();
                progressWindow.SetStatus("Descargando actualización...");
                progressWindow.SetProgress(0);

                // The download helper calls this local function; it pushes status and percent onto
                // the progress window's dispatcher, and a null percent is passed through to
                // SetProgress unchanged.
                async Task OnProgress(string status, double? percent)
                {
                    if (progressWindow == null) return;
                    await progressWindow.Dispatcher.InvokeAsync(() =>
                    {
                        progressWindow.SetStatus(status);
                        progressWindow.SetProgress(percent);
                    });
                }

                var updateZip = await DownloadSelfUpdateZipAsync(updateUrl, OnProgress);
                // An empty path and a path whose file is missing both count as a failed download.
                if (string.IsNullOrWhiteSpace(updateZip) || !File.Exists(updateZip))
                {
                    progressWindow.SetStatus("No se pudo descargar la actualización.");
                    progressWindow.SetProgress(null);
                    LauncherDiagnosticLog.Write("[SelfUpdate] No se pudo descargar el paquete de actualización.");
                    MessageBox.Show("No se pudo descargar la actualización del launcher.\n\nVerifica tu conexión a internet o si un antivirus/cortafuegos está bloqueando la descarga.\nDetalles técnicos guardados en 'launcher_diagnostic'.", "Actualización", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }

                // The "N" GUID format is 32 hex digits with no dashes, so each attempt gets its
                // own extraction folder.
                var tempExtractDir = Path.Combine(Path.GetTempPath(), "mu_client_selfupdate_" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(tempExtractDir);

                try
                {
                    progressWindow.SetStatus("Preparando instalación...");
                    progressWindow.SetProgress(100);

                    System.IO.Compression.ZipFile.ExtractToDirectory(updateZip, tempExtractDir, overwriteFiles: true);

                    // Trailing separators are trimmed so later paths are built the same way; a
                    // drive root such as "C:\" trims to "C:", which would mean the drive's current
                    // directory, so the separator is added back.
                    var currentDir = MuLauncher.Core.Utilities.AppPaths.AppDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                    if (currentDir.EndsWith(":"))
                    {
                        currentDir += Path.DirectorySeparatorChar;
                    }
                    var sourceRoot = GetSelfUpdateExtractRoot(tempExtractDir, currentDir);
                    LauncherDiagnosticLog.Write($"[SelfUpdate] Paquete extraído. Origen='{sourceRoot}', destino='{currentDir}', ProcessPath='{Environment.ProcessPath}'.");

                    // Staging lives inside the launcher folder, so the apply script finds the
                    // files at a fixed relative location.
                    var pendingRoot = Path.Combine(currentDir, "_selfupdate_pending");
                    var pendingPayload = Path.Combine(pendingRoot, "payload");
                    // Any earlier staging folder is removed first so files from a previous attempt
                    // cannot mix into the new payload.
                    if (Directory.Exists(pendingRoot))
                    {
                        Directory.Delete(pendingRoot, recursive: true);
                    }

                    Directory.CreateDirectory(pendingPayload);
                    CopyDirectoryForSelfUpdate(sourceRoot, pendingPayload);

                    // The check runs on the staged copy, so it reflects what the script would
                    // actually install.
                    if (!File.Exists(Path.Combine(pendingPayload, "Launcher.exe")))
                    {
                        LauncherDiagnosticLog.Write("[SelfUpdate] El paquete descargado no contiene Launcher.exe.");
                        MessageBox.Show("La actualización descargada no contiene Launcher.exe válido.", "Actualización", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }

                    // This exits before the apply script is written, so no script is created for a
                    // folder that is not writable.
                    if (!IsDirectoryWritable(currentDir))
                    {
                        LauncherDiagnosticLog.Write($"[SelfUpdate] Sin permisos de escritura en '{currentDir}'.");
                        MessageBox.Show("No se pueden escribir los archivos de actualización en la carpeta del launcher.\n\nMueve el launcher a una carpeta con permisos (por ejemplo, fuera de 'Archivos de programa') o ejecútalo como administrador e inténtalo de nuevo.", "Actualización", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }

                    var scriptPath = Path.Combine(pendingRoot, "apply_update.cmd");
                    // The script receives the install folder, the payload folder and the staging
                    // root.
                    WriteSelfUpdateScript(scriptPath, currentDir, pendingPayload, pendingRoot);
                    LauncherDiagnosticLog.Write($"[SelfUpdate] Archivos temporales listos en '{pendingPayload}'.");
                }
                finally
                {
                    // This cleanup runs on success and on each early return; errors are swallowed
                    // so cleanup cannot replace the result or the exception in flight.
                    try
                    {
                        File.Delete(updateZip);
                    }
                    catch
                    {
                    }

                    try
                    {
                        Directory.Delete(tempExtractDir, recursive: true);
                    }
                    catch
                    {
                    }
                }

                // Reached only when staging finished without returning early.
                MessageBox.Show("Actualización descargada. El launcher se cerrará para aplicar los cambios y reiniciarse.", "Actualización", MessageBoxButton.OK, MessageBoxImage.Information);

                // The script path is rebuilt from AppDirectory without the trimming above;
                // Path.Combine does not double a trailing separator, so this names the same staged
                // script.
                var launcherDir = MuLauncher.Core.Utilities.AppPaths.AppDirectory;
                var applyScriptPath = Path.Combine(launcherDir, "_selfupdate_pending", "apply_update.cmd");

                // The current process id is handed to the starter together with the script path.
                if (!StartSelfUpdateScript(applyScriptPath, Environment.ProcessId))
                {
                    LauncherDiagnosticLog.Write("[SelfUpdate] No se pudo iniciar el script de actualización.");
                    MessageBox.Show("No se pudo iniciar el proceso de actualización.\n\nEs posible que un antivirus esté bloqueando la ejecución. Añade el launcher a las excepciones e inténtalo de nuevo.", "Actualización", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }

                LauncherDiagnosticLog.Write("[SelfUpdate] Script de actualización iniciado. Cerrando launcher.");
                // The application shuts down only after the script has started; the true result
                // tells the caller that shutdown is under way.
                Application.Current.Shutdown();
                return true;
            }
            catch (Exception ex)
            {
                LauncherDiagnosticLog.Write($"[SelfUpdate] Excepción al aplicar la actualización: {ex}");
                MessageBox.Show($"No se pudo aplicar la actualización automática.\n{ex.Message}\n\nDetalles guardados en 'launcher_diagnostic'.", "Actualización", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            finally
            {
                // Errors while closing the progress window are ignored so they cannot override the
                // value already being returned.
                try
                {
                    progressWindow?.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Patches the game folder and then starts the game. The button stays disabled while it
        /// works; any failure is shown and the button comes back.
        /// </summary>
        private async void BtnPlay_Click(object sender, RoutedEventArgs e)
        {
            // Disabling the button stops a second click from starting a parallel patch or launch
            // while this one is awaited.
            BtnPlay.IsEnabled = false;
            // A Brush in PbTotal.Tag is the configured error colour, and the same check is reused
            // in the catch block.
            if (PbTotal.Tag is System.Windows.Media.Brush)
            {
                // A failed Play left the bar in the error colour; each Play starts from the configured one.
                PbTotal.ClearValue(Control.ForegroundProperty);
                SetColor(PbTotal, _config.ProgressBarColor, false);
            }
            try
            {
                // The game launches only after patching completes; if patching throws, LaunchGame
                // is skipped and the catch block reports the error.
                await _updateManager.CheckAndUpdateAsync(_config.PatchListUrl);
                _gameService.LaunchGame(_config.MainExePath);
            }
            catch (Exception ex)
            {
                LauncherDiagnosticLog.Write($"[Play] Error al actualizar o iniciar el juego: {ex}");
                // The bar shows the error colour only when one was stored in Tag; otherwise it
                // keeps its current colour.
                if (PbTotal.Tag is System.Windows.Media.Brush errorBrush)
                    PbTotal.Foreground = errorBrush;
                MessageBox.Show($"No se pudo iniciar el juego.\n{ex.Message}", "Jugar", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // The button is re-enabled after both success and failure.
                BtnPlay.IsEnabled = true;
            }
        }
    }
}
