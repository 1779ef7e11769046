/*
 * Adds to the main window the startup license gate, the launcher's self-update, helpers that place
 * and style controls on the custom canvas, and the lookup of the game server's address and
 * online-user count. ValidateLicenseOrExitAsync posts the configured credentials, and any failure
 * shuts the application down. When the reply reports a newer launcher_version,
 * ApplySelfLauncherUpdateAsync downloads the ZIP through DownloadSelfUpdateZipAsync, extracts it
 * under _selfupdate_pending, picks the payload folder and writes a batch script. That script is
 * started with this process's id, and the app then shuts down so the script can overwrite the
 * install folder with robocopy and restart Launcher.exe. InitializeServerStatus starts a
 * five-second status timer, and TryGetUniqueOnlineUsersAsync probes web pages derived from the
 * configured URLs and parses the first usable count.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Media;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Text.RegularExpressions;
using System.Windows.Media.Animation;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using System.Collections.Generic;
using Microsoft.Web.WebView2.Wpf;
using MuLauncher.Core.Models;
using MuLauncher.Core.Services;
using MuLauncher.Client.Services;
using MuLauncher.Core.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MuLauncher.Client
{
    public partial class MainWindow : Window
    {
        private void ApplyPanelBorderStyle(Border panel, string borderHex, bool hideBorder, int bgOpacity)
        {
            // The border is removed only when hiding is requested and the background opacity is
            // below 10. For example, hideBorder true with opacity 5 gives thickness 0, while the
            // same flag with opacity 40 keeps a 1-unit border.
            bool bgNearlyTransparent = bgOpacity < 10;
            if (hideBorder && bgNearlyTransparent)
            {
                panel.BorderThickness = new Thickness(0);
                return;
            }

            // Every other case gets a 1-unit border. A blank hex leaves the current border brush
            // untouched, so only the thickness changes.
            panel.BorderThickness = new Thickness(1);
            if (!string.IsNullOrWhiteSpace(borderHex))
            {
                SetColor(panel, borderHex, isBackground: false, isBorder: true);
            }
        }

        private void SetButtonColor(Button button, string bgHex, string fgHex, string style)
        {
            if (button == null)
            {
                return;
            }

            // Colors are applied only to styles that IsColorEditableStyle accepts. For any other
            // style the button keeps its styled look and both hex values are ignored.
            if (IsColorEditableStyle(style))
            {
                SetColor(button, bgHex, isBackground: true);
                SetColor(button, fgHex, isBackground: false);
            }
        }
        private void SetButtonShape(Button button, int cornerRadius)
        {
            if (button == null)
            {
                return;
            }

            // Negative radii are clamped, so -4 becomes 0 (square corners) and is not passed on as
            // a negative CornerRadius.
            ButtonVisualOptions.SetCornerRadius(button, new CornerRadius(Math.Max(0, cornerRadius)));
        }

        private void MoveToCanvas(FrameworkElement element, int x, int y, int width = -1, int height = -1)
        {
            if (element == null)
            {
                return;
            }

            // A WPF element can have only one logical parent, so it is detached from its current
            // Panel, Decorator or ContentControl before it is added to the canvas. Adding an
            // element that still has a parent throws.
            if (element.Parent is Panel panel)
            {
                panel.Children.Remove(element);
            }
            else if (element.Parent is Decorator decorator)
            {
                decorator.Child = null;
            }
            else if (element.Parent is ContentControl contentControl)
            {
                contentControl.Content = null;
            }

            if (!CustomInterfaceCanvas.Children.Contains(element))
            {
                CustomInterfaceCanvas.Children.Add(element);
            }

            // Position comes only from Canvas.Left and Canvas.Top, so the margin is reset to stop
            // an old layout offset from shifting the element.
            element.Margin = new Thickness(0);
            Canvas.SetLeft(element, x);
            Canvas.SetTop(element, y);

            // Width and height keep their current values unless a positive size is passed. The
            // default of -1 means the size is left unchanged.
            if (width > 0)
            {
                element.Width = width;
            }
            if (height > 0)
            {
                element.Height = height;
            }
        }

        private async Task ValidateLicenseOrExitAsync()
        {
            // With no configuration loaded, the check is skipped and startup continues.
            if (_config == null)
            {
                return;
            }

            // All four settings are required. Any blank one ends the application before a request
            // is sent.
            if (string.IsNullOrWhiteSpace(_config.LicenseUser) ||
                string.IsNullOrWhiteSpace(_config.LicensePassword) ||
                string.IsNullOrWhiteSpace(_config.LicenseCheckUrl) ||
                string.IsNullOrWhiteSpace(_config.LicenseDomain))
            {
                MessageBox.Show(
                    "La configuración de licencia está incompleta. Debes configurar usuario, contraseña, URL y dominio de licencia.",
                    "Licencia",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                Application.Current.Shutdown();
                return;
            }

            // IsValidDomain decides the format. As RunLicenseValidationTests expects,
            // launcher.midominio.com passes and text containing a space fails.
            if (!IsValidDomain(_config.LicenseDomain))
            {
                MessageBox.Show(
                    "El dominio de licencia es inválido. Usa un dominio como launcher.midominio.com.",
                    "Licencia",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                Application.Current.Shutdown();
                return;
            }

            try
            {
                // A short-lived client serves this single request. It is separate from the shared
                // _http used by the download and status code.
                using var http = new HttpClient();

                // The form sends user, pass, domain and client_type=launcher as URL-encoded
                // fields. The empty-domain fallback cannot apply, because blank domains were
                // rejected above.
                var form = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    ["user"] = _config.LicenseUser,
                    ["pass"] = _config.LicensePassword,
                    ["domain"] = _config.LicenseDomain ?? string.Empty,
                    ["client_type"] = "launcher"
                });

                // Whatever the HTTP status, the body goes to the JSON parser. A non-JSON error
                // page therefore ends in the inner catch, while a network failure or a bad URL
                // ends in the outer one.
                var response = await http.PostAsync(_config.LicenseCheckUrl, form);
                string json = await response.Content.ReadAsStringAsync();

                try
                {
                    var obj = JObject.Parse(json);
                    // Missing fields default to "error" and a generic message. A reply without a
                    // status is therefore treated as a rejection, and its message (or the default)
                    // is shown before shutdown.
                    string status = obj["status"]?.ToString() ?? "error";
                    string message = obj["message"]?.ToString() ?? "Error de licencia";
                    if (status != "ok")
                    {
                        MessageBox.Show(
                            message,
                            "Licencia",
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                        Application.Current.Shutdown();
                        return;
                    }

                    // --- SELF-UPDATE CHECK BLOQUEANTE ---
                    string latestVersion = (obj["launcher_version"]?.ToString() ?? "").Trim().Replace("v", "");
                    // Replace removes every lowercase v, not only a prefix, so v1.4.2 becomes
                    // 1.4.2. An empty server value skips the update check entirely.
                    string currentVersion = LauncherVersion.Trim().Replace("v", "");

                    // Only a strictly older current version triggers the update. Equal or newer
                    // versions fall through, and startup continues normally.
                    if (!string.IsNullOrWhiteSpace(latestVersion) &&
                        CompareVersionStrings(currentVersion, latestVersion) < 0)
                    {
                        LauncherDiagnosticLog.Write($"[SelfUpdate] Nueva versión detectada. Actual={currentVersion}, servidor={latestVersion}.");
                        string updateUrl = obj["launcher_update_url"]?.ToString() ?? "";
                        if (string.IsNullOrWhiteSpace(updateUrl))
                        {
                            LauncherDiagnosticLog.Write("[SelfUpdate] El servidor no devolvió 'launcher_update_url'.");
                            MessageBox.Show(
                                "No hay un archivo de actualización disponible en el servidor.",
                                "Actualización",
                                MessageBoxButton.OK,
                                MessageBoxImage.Warning);
                            Application.Current.Shutdown();
                            return;
                        }

                        // On success ApplySelfLauncherUpdateAsync has already called Shutdown.
                        // Both outcomes therefore return here without continuing startup, and only
                        // the false case needs its own Shutdown.
                        bool applied = await ApplySelfLauncherUpdateAsync(updateUrl, latestVersion);
                        if (!applied)
                        {
                            LauncherDiagnosticLog.Write("[SelfUpdate] La actualización no se aplicó; se cierra el launcher.");
                            Application.Current.Shutdown();
                        }
                        return;
                    }
                }
                catch
                {
                    // Reached on malformed JSON or on any other exception thrown while handling
                    // the reply, including from the update path.
                    MessageBox.Show(
                        "Error al validar respuesta de licencia.",
                        "Licencia",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                    Application.Current.Shutdown();
                    return;
                }
            }
            catch
            {
                // Reached when the request itself fails, for example with no connection, a DNS
                // failure or an invalid LicenseCheckUrl.
                MessageBox.Show(
                    "No se pudo validar la licensia.\nVerifica tu conexión o la URL de licencia.",
                    "Licencia",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Returns a negative value when current is older, 0 when the versions are equal and a
        /// positive value when current is newer. When both parse, System.Version ordering applies,
        /// so 1.2 against 1.10 gives a negative value because 2 is less than 10.
        /// </summary>
        private static int CompareVersionStrings(string currentVersion, string latestVersion)
        {
            bool currentParsed = TryParseVersion(currentVersion, out var current);
            bool latestParsed = TryParseVersion(latestVersion, out var latest);

            if (currentParsed && latestParsed)
            {
                return current.CompareTo(latest);
            }

            // Si no se pudo parsear como System.Version, asumir actualización requerida
            // cuando el string es distinto (ej. "2.0" vs "2")
            bool sameString = string.Equals((currentVersion ?? "").Trim(), (latestVersion ?? "").Trim(), StringComparison.OrdinalIgnoreCase);
            return sameString ? 0 : -1;
        }

        private static bool TryParseVersion(string versionValue, out Version version)
        {
            // The out value is 0.0 on every false return, so callers must rely on the bool.
            version = new Version(0, 0);
            // Both v and V prefixes are stripped, so V2.1 becomes 2.1.
            string normalized = (versionValue ?? "").Trim().TrimStart('v', 'V');
            if (string.IsNullOrWhiteSpace(normalized))
            {
                return false;
            }

            // Version.TryParse needs at least major.minor. A bare 3 therefore fails both here and
            // after sanitizing.
            if (Version.TryParse(normalized, out var parsed))
            {
                version = NormalizeVersionParts(parsed);
                return true;
            }

            // The second attempt keeps only digits and dots, so 1.5.0-rc becomes 1.5.0 and then
            // parses.
            string sanitized = Regex.Replace(normalized, @"[^0-9.]", "");
            if (!Version.TryParse(sanitized, out parsed))
            {
                return false;
            }

            version = NormalizeVersionParts(parsed);
            return true;
        }

        private static Version NormalizeVersionParts(Version version)
        {
            int build = version.Build < 0 ? 0 : version.Build;
            int revision = version.Revision < 0 ? 0 : version.Revision;
            return new Version(version.Major, version.Minor, build, revision);
        }

        /// <summary>
        /// Self-check of IsValidDomain with one accepted value and one rejected value. It throws on
        /// the first mismatch.
        /// </summary>
        private void RunLicenseValidationTests()
        {
            if (!IsValidDomain("launcher.midominio.com"))
            {
                throw new Exception("Validación de dominio falló para un dominio válido.");
            }
            if (IsValidDomain("dominio inválido"))
            {
                throw new Exception("Validación de dominio aceptó un valor inválido.");
            }
        }

        /// <summary>
        /// Starts Updater.exe from the Launcher subfolder with elevation, passing the versions, the
        /// URL, the install folder and this process id. It does nothing if the updater is absent,
        /// and it swallows any start failure, including a declined elevation prompt.
        /// </summary>
        private void LaunchUpdater(string updateUrl, string latestVersion)
        {
            try
            {
                string exeDir = AppPaths.AppDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                // A drive root such as C: gets its separator back, so Path.Combine builds
                // C:\Launcher and not the drive-relative C:Launcher.
                if (exeDir.EndsWith(":"))
                {
                    exeDir += Path.DirectorySeparatorChar;
                }

                string updaterPath = Path.Combine(exeDir, "Launcher", "Updater.exe");
                if (!File.Exists(updaterPath))
                {
                    return;
                }

                // Double quotes are removed so that each value stays inside its own quoted
                // argument.
                string safeLatest = (latestVersion ?? "").Replace("\"", "");
                string safeUrl = (updateUrl ?? "").Replace("\"", "");
                // UseShellExecute with the runas verb asks Windows for elevation. This request
                // needs shell execution and cannot be made with UseShellExecute set to false.
                var psi = new ProcessStartInfo
                {
                    FileName = updaterPath,
                    Arguments = $"--mode launcher --current {LauncherVersion} --latest \"{safeLatest}\" --url \"{safeUrl}\" --launch Launcher.exe --target \"{exeDir}\" --waitpid {Process.GetCurrentProcess().Id}",
                    UseShellExecute = true,
                    Verb = "runas"
                };
                Process.Start(psi);
            }
            catch { }
        }

        /// <summary>
        /// Returns true only after the update script has started and Shutdown has been requested.
        /// Every false return leaves the current install untouched, and the caller decides whether
        /// to exit.
        /// </summary>
        private async Task<bool> ApplySelfLauncherUpdateAsync(string updateUrl, string latestVersion)
        {
            try
            {
                // AppDirectory is normalized as in LaunchUpdater, with the drive root handled the
                // same way. An empty result aborts before anything is written.
                string targetDir = (AppPaths.AppDirectory ?? "").TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                if (targetDir.EndsWith(":"))
                {
                    targetDir += Path.DirectorySeparatorChar;
                }
                if (string.IsNullOrWhiteSpace(targetDir))
                {
                    MessageBox.Show("No se pudo determinar la carpeta del launcher.", "Actualización del launcher", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }

                // Files are written straight into the install folder. A read-only location is
                // therefore caught up front with a probe file, before the update can fail halfway.
                if (!IsDirectoryWritable(targetDir))
                {
                    LauncherDiagnosticLog.Write($"[SelfUpdate] Abortado: sin permisos de escritura en '{targetDir}'.");
                    MessageBox.Show(
                        "El launcher está instalado en una carpeta de solo lectura.\nHaz clic derecho y elige \"Ejecutar como administrador\" para poder actualizar.",
                        "Actualización del launcher",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                    return false;
                }

                // All staged data lives under _selfupdate_pending inside the install folder. The
                // script excludes that folder from the copy and deletes it after a successful
                // copy.
                string root = Path.Combine(targetDir, "_selfupdate_pending");
                string zipPath = Path.Combine(root, "launcher_update.zip");
                string extractDir = Path.Combine(root, "payload");

                Directory.CreateDirectory(root);
                // The payload folder is recreated empty on each run because
                // ZipFile.ExtractToDirectory throws when a file it extracts already exists.
                // Leftovers from an earlier attempt would otherwise mix into the copy.
                if (Directory.Exists(extractDir))
                {
                    Directory.Delete(extractDir, recursive: true);
                }
                Directory.CreateDirectory(extractDir);

                LauncherDiagnosticLog.Write($"[SelfUpdate] Iniciando. latest='{latestVersion}', url='{updateUrl}', target='{targetDir}'.");

                await UpdateMainWindowProgressOnlyAsync("Actualizando launcher...", null);

                // The callback appends a rounded percentage to the status text the downloader
                // sends and forwards both to the progress display. The percent is null when the
                // download size is unknown.
                string downloadedZipPath = await DownloadSelfUpdateZipAsync(updateUrl, async (statusText, percent) =>
                {
                    string message = statusText;
                    if (percent.HasValue)
                    {
                        message += $" {Math.Round(percent.Value, 0)}%";
                    }
                    await UpdateMainWindowProgressOnlyAsync(message, percent);
                });

                // A zip left by a previous run is deleted first, because File.Move fails when the
                // destination exists. The temp download is then moved into the staging folder.
                if (File.Exists(zipPath))
                {
                    File.Delete(zipPath);
                }
                File.Move(downloadedZipPath, zipPath);

                await UpdateMainWindowProgressOnlyAsync("Extrayendo actualización...", 100);
                ZipFile.ExtractToDirectory(zipPath, extractDir);
                // Picks the folder inside the extracted tree whose layout mirrors the install
                // folder. The robocopy step later copies from that folder.
                string payloadDir = GetSelfUpdateExtractRoot(extractDir, targetDir);

                await UpdateMainWindowProgressOnlyAsync("Reiniciando launcher...", 100);

                string scriptPath = Path.Combine(root, "selfupdate.cmd");
                // The script embeds targetDir, payloadDir and the staging root as literal paths,
                // and it receives the process id as its first argument.
                WriteSelfUpdateScript(scriptPath, targetDir, payloadDir, root);

                // The script uses this id to poll until the launcher has exited before it copies
                // anything.
                int currentPid = Process.GetCurrentProcess().Id;
                if (!StartSelfUpdateScript(scriptPath, currentPid))
                {
                    // El script no pudo lanzarse: no cerrar el launcher para no
                    // dejarlo "desaparecido" sin actualización. Se avisa y sigue,
                    // sin cambios aplicados.
                    await UpdateMainWindowProgressOnlyAsync(null, 0);
                    MessageBox.Show(
                        "No se pudo iniciar el proceso de actualización del launcher.\n\nEl launcher seguirá funcionando con la versión actual.",
                        "Actualización abortada",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                    return false;
                }

                // El script espera a que este proceso termine para copiar los archivos y reiniciar.
                Application.Current.Shutdown();
                return true;
            }
            catch (Exception ex)
            {
                // Any exception in staging, download, extraction or script writing is logged and
                // shown with its message, and the progress display is reset. Staged files stay in
                // place, and the next attempt recreates the payload folder.
                LauncherDiagnosticLog.Write($"[SelfUpdate] Excepción: {ex.Message}");
                MessageBox.Show(
                    $"No se pudo actualizar el launcher.\n\nError: {ex.Message}",
                    "Actualización del launcher",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                await UpdateMainWindowProgressOnlyAsync(null, 0);
                return false;
            }
        }

        /// <summary>
        /// Tries each candidate URL in order and returns the path of the first download that is
        /// non-empty and opens as a ZIP with at least one entry. The caller receives that temp file
        /// and moves it. If every candidate fails, the method throws with the last recorded error.
        /// </summary>
        private async Task<string> DownloadSelfUpdateZipAsync(string url, Func<string, double?, System.Threading.Tasks.Task> onProgress = null)
        {
            var candidates = BuildSelfUpdateDownloadCandidates(url);
            if (candidates.Count == 0)
            {
                throw new Exception("URL de actualización inválida.");
            }

            string lastError = "No se pudo descargar el archivo de actualización.";
            foreach (var candidate in candidates)
            {
                // A fresh GUID name for each attempt keeps downloads in the temp folder from
                // colliding.
                string tempFile = Path.Combine(Path.GetTempPath(), $"mu_launcher_update_{Guid.NewGuid():N}.zip");
                try
                {
                    LauncherDiagnosticLog.Write($"[SelfUpdate] Intentando descarga desde '{candidate}'.");
                    using var request = new HttpRequestMessage(HttpMethod.Get, candidate);
                    // ResponseHeadersRead returns as soon as the headers arrive. The body is then
                    // streamed to disk in 64 KB chunks instead of being buffered in memory.
                    using var response = await _http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
                    if (!response.IsSuccessStatusCode)
                    {
                        LauncherDiagnosticLog.Write($"[SelfUpdate] Fallback por HTTP {(int)response.StatusCode} en '{candidate}'.");
                        lastError = $"El servidor respondió HTTP {(int)response.StatusCode} al intentar descargar el launcher.";
                        continue;
                    }

                    using (var stream = await response.Content.ReadAsStreamAsync())
                    using (var file = File.Create(tempFile))
                    {
                        // Without a Content-Length header, totalBytes is -1 and no progress is
                        // reported. With one, for example 5,000,000 bytes total and 1,250,000
                        // received, percent is 25. Math.Min caps the value at 100 if more data
                        // arrives than announced.
                        var totalBytes = response.Content.Headers.ContentLength ?? -1L;
                        var buffer = new byte[1024 * 64];
                        long received = 0L;
                        int read;
                        while ((read = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                        {
                            await file.WriteAsync(buffer, 0, read);
                            received += read;
                            if (totalBytes > 0 && onProgress != null)
                            {
                                double percent = Math.Min(100.0, (received * 100.0) / totalBytes);
                                await onProgress($"Descargando launcher ({percent:0}%)", percent);
                            }
                        }
                    }

                    // Checked after the streams are disposed, so the length reflects everything
                    // written to disk.
                    var info = new FileInfo(tempFile);
                    if (!info.Exists || info.Length == 0)
                    {
                        lastError = "El archivo descargado está vacío.";
                        continue;
                    }

                    // ZipFile.OpenRead throws on data that is not a ZIP, such as an HTML error
                    // page. The catch below records that as this candidate's error.
                    using (var zip = ZipFile.OpenRead(tempFile))
                    {
                        if (!zip.Entries.Any())
                        {
                            lastError = "El ZIP descargado no contiene archivos.";
                            continue;
                        }
                    }

                    LauncherDiagnosticLog.Write($"[SelfUpdate] Descarga OK desde '{candidate}', bytes={info.Length}.");

                    return tempFile;
                }
                catch (Exception ex)
                {
                    // A throwing candidate's partial temp file is deleted. Its message becomes the
                    // error reported if no later candidate succeeds.
                    LauncherDiagnosticLog.Write($"[SelfUpdate] Error en candidato '{candidate}': {ex.Message}");
                    lastError = ex.Message;
                    if (File.Exists(tempFile))
                    {
                        File.Delete(tempFile);
                    }
                }
            }

            throw new Exception(lastError);
        }

        /// <summary>
        /// Builds the list of download URLs. A blank input gives an empty list; any other input
        /// gives a single entry: the trimmed URL, or its https form when the URL uses http.
        /// </summary>
        private List<string> BuildSelfUpdateDownloadCandidates(string url)
        {
            var result = new List<string>();
            if (string.IsNullOrWhiteSpace(url))
            {
                return result;
            }

            string trimmed = url.Trim();
            result.Add(trimmed);
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                return result.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            }

            if (uri.Scheme.Equals(Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase))
            {
                var ub = new UriBuilder(uri)
                {
                    Scheme = Uri.UriSchemeHttps,
                    Port = uri.IsDefaultPort ? -1 : uri.Port
                };
                result[0] = ub.Uri.ToString();
            }

            return result.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// Finds the folder in the extracted archive to copy from. A ZIP whose only top-level entry
        /// is a folder is unwrapped. Otherwise the choice is the first folder that exists and holds
        /// Launcher.exe, checked in this order: the install folder's own name (MyMu for
        /// C:\Games\MyMu), Launcher, then net8.0-windows. If none qualifies, the extraction root
        /// itself is used.
        /// </summary>
        private string GetSelfUpdateExtractRoot(string extractDir, string targetDir)
        {
            var entries = Directory.GetFileSystemEntries(extractDir);
            if (entries.Length == 1 && Directory.Exists(entries[0]))
            {
                return entries[0];
            }

            string targetName = Path.GetFileName(targetDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
            var candidates = new List<string>();
            if (!string.IsNullOrWhiteSpace(targetName))
            {
                candidates.Add(targetName);
            }

            candidates.Add("Launcher");
            candidates.Add("net8.0-windows");

            foreach (string candidate in candidates.Distinct(StringComparer.OrdinalIgnoreCase))
            {
                string candidateDir = Path.Combine(extractDir, candidate);
                if (Directory.Exists(candidateDir) && File.Exists(Path.Combine(candidateDir, "Launcher.exe")))
                {
                    return candidateDir;
                }
            }

            return extractDir;
        }

        /// <summary>
        /// Copies a selected subset of an extracted payload into targetDir: the root Launcher.exe,
        /// the files under the Launcher subfolder that IsSelfUpdateSkipped allows, four fixed
        /// shared files, and Data/fondo.png. Existing files are overwritten, source files that are
        /// absent are skipped, and anything not listed is left as it is.
        /// </summary>
        private void CopyDirectoryForSelfUpdate(string sourceDir, string targetDir)
        {
            Directory.CreateDirectory(targetDir);

            string rootLauncherExe = Path.Combine(sourceDir, "Launcher.exe");
            if (File.Exists(rootLauncherExe))
            {
                File.Copy(rootLauncherExe, Path.Combine(targetDir, "Launcher.exe"), overwrite: true);
            }

            string launcherSourceDir = Path.Combine(sourceDir, "Launcher");
            if (Directory.Exists(launcherSourceDir))
            {
                foreach (string sourceFile in Directory.GetFiles(launcherSourceDir, "*", SearchOption.AllDirectories))
                {
                    // The path is checked with a Launcher/ prefix so the rules see it as it will
                    // sit in the install folder. For example, Launcher/Updater.exe is skipped by
                    // its file name.
                    string relativePath = Path.GetRelativePath(launcherSourceDir, sourceFile);
                    if (IsSelfUpdateSkipped(Path.Combine("Launcher", relativePath)))
                    {
                        continue;
                    }

                    string destinationFile = Path.Combine(targetDir, "Launcher", relativePath);
                    // Creates nested subfolders before copying. GetDirectoryName returns null only
                    // for a root path, in which case targetDir is used.
                    Directory.CreateDirectory(Path.GetDirectoryName(destinationFile) ?? targetDir);
                    File.Copy(sourceFile, destinationFile, overwrite: true);
                }
            }

            var sharedFiles = new[]
            {
                "sound_button.mp3",
                "WebView2Loader.dll",
                "fondo.png",
                "transparent_launcher.png"
            };

            foreach (string fileName in sharedFiles)
            {
                string sourceFile = Path.Combine(sourceDir, fileName);
                if (File.Exists(sourceFile))
                {
                    File.Copy(sourceFile, Path.Combine(targetDir, fileName), overwrite: true);
                }
            }

            string nestedDataBackground = Path.Combine(sourceDir, "Data", "fondo.png");
            if (File.Exists(nestedDataBackground))
            {
                string destinationDataDir = Path.Combine(targetDir, "Data");
                Directory.CreateDirectory(destinationDataDir);
                File.Copy(nestedDataBackground, Path.Combine(destinationDataDir, "fondo.png"), overwrite: true);
            }
        }

        /// <summary>
        /// Decides which relative paths a self-update must not overwrite. Backslashes become
        /// forward slashes and leading slashes are dropped before matching. All comparisons ignore
        /// case, and an empty path is not skipped.
        /// </summary>
        private bool IsSelfUpdateSkipped(string relativePath)
        {
            string normalized = (relativePath ?? "").Replace('\\', '/').Trim().TrimStart('/');
            if (string.IsNullOrWhiteSpace(normalized))
            {
                return false;
            }

            // Prefix rules match only paths that start at the install root. A path such as
            // Launcher/Data/x begins with Launcher/, so the file-name rules below decide it.
            if (normalized.StartsWith("_selfupdate_pending/", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            if (normalized.StartsWith("updater/", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // Everything under Data stays local except fondo.png and transparent_launcher.png,
            // which the update may replace. For example, Data/config.ini is skipped.
            if (normalized.Equals("Data", StringComparison.OrdinalIgnoreCase) ||
                normalized.StartsWith("Data/", StringComparison.OrdinalIgnoreCase))
            {
                if (!normalized.Equals("Data/fondo.png", StringComparison.OrdinalIgnoreCase) &&
                    !normalized.Equals("Data/transparent_launcher.png", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            // File-name rules apply at any depth. They skip Launcher.Config.dll, the diagnostic
            // and self-update logs, Main.exe, manifest.json and any file whose name starts with
            // Updater.
            string fileName = Path.GetFileName(normalized);
            if (string.Equals(fileName, "Launcher.Config.dll", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (string.Equals(fileName, LauncherDiagnosticLog.LogFileName, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (string.Equals(fileName, "launcher_diagnostic.log", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (string.Equals(fileName, "selfupdate.log", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (string.Equals(fileName, "Main.exe", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (string.Equals(fileName, "manifest.json", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (fileName.StartsWith("Updater.", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (string.Equals(fileName, "Updater.exe", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Writes a batch script with four steps. It waits for the launcher process to exit, copies
        /// the payload over the install folder with robocopy, and logs each step to selfupdate.log.
        /// It then restarts Launcher.exe whether or not the copy succeeded.
        /// </summary>
        private void WriteSelfUpdateScript(string scriptPath, string targetDir, string payloadDir, string pendingRoot)
        {
            string logPath = Path.Combine(targetDir, "selfupdate.log");
            // The wait loop runs up to 180 times, and each tasklist check is followed by ping -n
            // 2, about one second, so the wait lasts roughly three minutes. findstr matches the id
            // with spaces around it, so 12 does not match inside 123. A non-match jumps to :apply.
            // After the loop, including on timeout, ping -n 3 adds about two more seconds.
            var lines = new[]
            {
                "@echo off",
                "setlocal EnableExtensions",
                "set \"PID=%~1\"",
                "set \"TARGET=" + (targetDir ?? string.Empty) + "\"",
                "set \"PAYLOAD=" + (payloadDir ?? string.Empty) + "\"",
                "set \"PENDING=" + (pendingRoot ?? string.Empty) + "\"",
                "set \"LOG=" + (logPath ?? string.Empty) + "\"",
                "echo ===== Self-update %date% %time% ===== >> \"%LOG%\"",
                "echo TARGET=%TARGET% >> \"%LOG%\"",
                "echo PAYLOAD=%PAYLOAD% >> \"%LOG%\"",
                "echo Esperando cierre del launcher (PID %PID%)... >> \"%LOG%\"",
                "for /l %%i in (1,1,180) do (",
                "  tasklist /FI \"PID eq %PID%\" 2>nul | findstr /I /C:\" %PID% \" >nul",
                "  if errorlevel 1 goto apply",
                "  ping 127.0.0.1 -n 2 >nul",
                ")",
                ":apply",
                "ping 127.0.0.1 -n 3 >nul",
                "cd /d \"%TARGET%\"",
                "echo Copiando archivos con robocopy... >> \"%LOG%\"",
                "robocopy \"%PAYLOAD%\" \"%TARGET%\" /E /R:12 /W:2 /NP /NDL /NJH /NJS /XF Launcher.Config.dll launcher_diagnostic launcher_diagnostic.log selfupdate.log Main.exe manifest.json /XD \"_selfupdate_pending\" >> \"%LOG%\" 2>&1",
                "set \"RC=%ERRORLEVEL%\"",
                "echo robocopy termino con codigo %RC% >> \"%LOG%\"",
                "if %RC% GEQ 8 goto fail",
                "echo Copia correcta. Limpiando temporales... >> \"%LOG%\"",
                "rmdir /S /Q \"%PENDING%\" >nul 2>nul",
                "echo Reiniciando Launcher.exe... >> \"%LOG%\"",
                "start \"\" /D \"%TARGET%\" \"%TARGET%\\Launcher.exe\"",
                "exit /b 0",
                ":fail",
                "echo ERROR: la copia de archivos fallo (codigo %RC%). El launcher se reiniciara sin cambios. >> \"%LOG%\"",
                "start \"\" /D \"%TARGET%\" \"%TARGET%\\Launcher.exe\"",
                "exit /b 1"
            };

            // In the script, robocopy copies subfolders (/E) and retries a locked file 12 times at
            // 2-second intervals. It excludes the listed config, log, Main.exe and manifest files
            // and the staging folder. Following robocopy's convention, exit codes of 8 and above
            // count as failure, while lower codes clear the staging folder before the restart.
            File.WriteAllLines(scriptPath, lines);
        }

        /// <summary>
        /// Starts the script through cmd /c start, so it runs in its own minimized console and
        /// keeps running after this process exits. True means the process started, not that the
        /// update will succeed.
        /// </summary>
        private bool StartSelfUpdateScript(string scriptPath, int currentPid)
        {
            try
            {
                // A missing script is reported as a start failure, so the caller keeps the
                // launcher running.
                if (!File.Exists(scriptPath))
                {
                    LauncherDiagnosticLog.Write($"[SelfUpdate] Script no encontrado: '{scriptPath}'.");
                    return false;
                }

                var psi = new ProcessStartInfo
                {
                    FileName = "cmd.exe",
                    Arguments = "/c start \"\" /min \"" + scriptPath + "\" " + currentPid.ToString(),
                    UseShellExecute = true,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    WorkingDirectory = Path.GetDirectoryName(scriptPath) ?? AppPaths.AppDirectory
                };
                Process.Start(psi);
                LauncherDiagnosticLog.Write($"[SelfUpdate] Lanzado script desacoplado. path='{scriptPath}', pidArg={currentPid}.");
                return true;
            }
            catch (Exception ex)
            {
                LauncherDiagnosticLog.Write($"[SelfUpdate] No se pudo lanzar cmd.exe: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Tests write access by creating and then deleting a randomly named probe file. A blank or
        /// missing path, or any exception such as access denied, returns false.
        /// </summary>
        private static bool IsDirectoryWritable(string directory)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(directory) || !Directory.Exists(directory))
                {
                    return false;
                }
                string probe = Path.Combine(directory, ".mu_write_probe_" + Guid.NewGuid().ToString("N"));
                using (File.Create(probe)) { }
                File.Delete(probe);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Shows the status panel and polls CheckServerStatusAsync every five seconds on the UI
        /// dispatcher. One extra check runs at once, so the first result does not wait for the
        /// first tick.
        /// </summary>
        private void InitializeServerStatus()
        {
            if (_config == null)
            {
                return;
            }

            ServerStatusPanel.Visibility = Visibility.Visible;
            // The user counter and ping panels each need their own flag plus EnableServerStatus.
            // The main status panel is shown whenever a configuration exists.
            UserCounterPanel.Visibility = _config.EnableUserCounter && _config.EnableServerStatus ? Visibility.Visible : Visibility.Collapsed;
            PingSimulatorPanel.Visibility = _config.EnablePingSimulator && _config.EnableServerStatus ? Visibility.Visible : Visibility.Collapsed;

            _serverStatusTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(5)
            };
            _serverStatusTimer.Tick += async (_, _) => await CheckServerStatusAsync();
            _serverStatusTimer.Start();
            // This first call is not awaited, so InitializeServerStatus returns before the check
            // finishes.
            _ = CheckServerStatusAsync();
        }

        /// <summary>
        /// Determina {host, port} del servidor MU a consultar ("ping").
        /// Acepta 'ServerStatusIp' como host:port, IP o URL.
        /// </summary>
        private bool TryGetServerStatusTarget(out string host, out int port)
        {
            // The outputs are reset first, so a false return always leaves an empty host and port
            // 0.
            host = "";
            port = 0;

            if (_config == null)
            {
                return false;
            }

            string rawAddress = (_config.ServerStatusIp ?? "").Trim();
            if (string.IsNullOrWhiteSpace(rawAddress))
            {
                return false;
            }

            // Puerto por defecto si no se especifica.
            int defaultPort = _config.ServerStatusPort > 0 ? _config.ServerStatusPort : 55901;

            // Starts from the raw text and the default port. The branches below narrow both.
            string candidateHost = rawAddress;
            int candidatePort = defaultPort;

            // Si viene con protocolo, extraer el host/puerto de la URL.
            if (rawAddress.Contains("://") && Uri.TryCreate(rawAddress, UriKind.Absolute, out var uri))
            {
                candidateHost = uri.Host;
                if (uri.Port > 0 && uri.Port <= 65535)
                {
                    candidatePort = uri.Port;
                }
            }
            else
            {
                // Soporta 'host:puerto' embebido, IPv4 o dominio sin puerto.
                string[] parts = rawAddress.Split('/', 2);
                string hostPort = parts[0].Trim();

                candidateHost = hostPort;
                int lastColon = hostPort.LastIndexOf(':');
                if (lastColon > 0 && lastColon < hostPort.Length - 1 && !hostPort.Contains("]")
                    && int.TryParse(hostPort.Substring(lastColon + 1), out int embeddedPort))
                {
                    candidatePort = embeddedPort;
                    candidateHost = hostPort.Substring(0, lastColon);
                }
            }

            if (string.IsNullOrWhiteSpace(candidateHost))
            {
                return false;
            }

            host = candidateHost;
            port = candidatePort;
            return true;
        }

        /// <summary>
        /// Returns the first online-user count that any probed page yields, or null when no base
        /// URL can be built or no page parses. For each base in order it tries the cache file, the
        /// site root and then index.php. HTTP errors, empty bodies and exceptions all move on to
        /// the next URL.
        /// </summary>
        private async Task<int?> TryGetUniqueOnlineUsersAsync()
        {
            if (_config == null)
            {
                return null;
            }

            var baseCandidates = BuildWebEngineBaseUrls(_config);
            if (baseCandidates.Count == 0)
            {
                return null;
            }

            foreach (string baseUrl in baseCandidates)
            {
                foreach (string endpoint in new[] { "/includes/cache/server_info.cache", "/", "/index.php" })
                {
                    try
                    {
                        using var response = await _http.GetAsync(baseUrl + endpoint);
                        if (!response.IsSuccessStatusCode)
                        {
                            continue;
                        }

                        string content = await response.Content.ReadAsStringAsync();
                        if (string.IsNullOrWhiteSpace(content))
                        {
                            continue;
                        }

                        int? parsed = TryParseUniqueUsersFromContent(content);
                        if (parsed.HasValue)
                        {
                            return parsed.Value;
                        }
                    }
                    catch
                    {
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Builds base URLs from LicenseDomain, NewsUrl and RegisterUrl, in that order. Trailing
        /// slashes are removed and case-insensitive duplicates dropped, keeping the first
        /// occurrence, so earlier sources are probed first.
        /// </summary>
        private List<string> BuildWebEngineBaseUrls(LauncherConfig config)
        {
            var urls = new List<string>();
            AddWebEngineCandidates(urls, config.LicenseDomain);
            AddWebEngineCandidates(urls, config.NewsUrl);
            AddWebEngineCandidates(urls, config.RegisterUrl);

            return urls
                .Where(u => !string.IsNullOrWhiteSpace(u))
                .Select(u => u.TrimEnd('/'))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        private void AddWebEngineCandidates(List<string> list, string rawValue)
        {
            string value = (rawValue ?? "").Trim();
            if (string.IsNullOrWhiteSpace(value))
            {
                return;
            }

            // A value that parses with a scheme is used as given. A bare host such as
            // site.example/web yields https candidates first and then http ones.
            if (value.Contains("://") && Uri.TryCreate(value, UriKind.Absolute, out var uri))
            {
                AddCandidatesFromAbsoluteUri(list, uri);
                return;
            }

            if (Uri.TryCreate("https://" + value, UriKind.Absolute, out var uriHttps))
            {
                AddCandidatesFromAbsoluteUri(list, uriHttps);
            }
            if (Uri.TryCreate("http://" + value, UriKind.Absolute, out var uriHttp))
            {
                AddCandidatesFromAbsoluteUri(list, uriHttp);
            }
        }

        private void AddCandidatesFromAbsoluteUri(List<string> list, Uri uri)
        {
            string root = uri.Scheme + "://" + uri.Authority;
            list.Add(root);

            string path = (uri.AbsolutePath ?? "").Trim();
            if (string.IsNullOrWhiteSpace(path) || path == "/")
            {
                return;
            }

            var parts = path.Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries).ToList();
            if (parts.Count == 0)
            {
                return;
            }

            // A dot in the last segment marks it as a file name. Without a dot, as in /web/news,
            // both web and web/news are added, and lastDir adds web again.
            int takeCount = parts[parts.Count - 1].Contains('.', StringComparison.OrdinalIgnoreCase)
                ? parts.Count - 1
                : parts.Count;

            for (int i = 1; i <= takeCount; i++)
            {
                string candidate = string.Join("/", parts.Take(i));
                if (!string.IsNullOrWhiteSpace(candidate))
                {
                    list.Add(root + "/" + candidate);
                }
            }

            if (parts.Count > 1)
            {
                string lastDir = string.Join("/", parts.Take(parts.Count - 1));
                if (!string.IsNullOrWhiteSpace(lastDir))
                {
                    list.Add(root + "/" + lastDir);
                }
            }
        }

        /// <summary>
        /// Tries formats in a fixed order and returns the first count found. The order is: the web
        /// engine cache line, a bare non-negative integer, JSON through ExtractOnlineCountFromJson,
        /// an element marked online-count, an element styled color #00aa00, the sidebar tables, and
        /// finally a keyword followed by a number.
        /// </summary>
        private int? TryParseUniqueUsersFromContent(string content)
        {
            if (string.IsNullOrWhiteSpace(content))
            {
                return null;
            }

            string trimmed = content.Trim();

            int? fromCacheLine = TryParseWebEngineServerInfoCache(trimmed);
            if (fromCacheLine.HasValue)
            {
                return fromCacheLine.Value;
            }

            // A body of 42 returns 42. A negative number such as -1 is rejected here and falls
            // through to the remaining parsers.
            if (int.TryParse(trimmed, out int asNumber) && asNumber >= 0)
            {
                return asNumber;
            }

            try
            {
                // HTML or plain text makes JToken.Parse throw. The exception is ignored, so the
                // regex parsers below still run.
                var token = JToken.Parse(content);
                int? fromJson = ExtractOnlineCountFromJson(token);
                if (fromJson.HasValue)
                {
                    return fromJson.Value;
                }
            }
            catch
            {
            }

            // Matches the first tag containing online-count, skips any nested opening tags, and
            // captures digits with separators. For example, <span
            // class="online-count"><b>1,234</b></span> captures 1,234 and hands it to
            // ParseFormattedNumber.
            var spanMatch = Regex.Match(content, @"online-count[^>]*>\s*(?:<[^>]+>\s*)*([0-9][0-9\.,\s]*)\s*<",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (spanMatch.Success)
            {
                int? parsed = ParseFormattedNumber(spanMatch.Groups[1].Value);
                if (parsed.HasValue)
                {
                    return parsed.Value;
                }
            }

            // Same approach, keyed on an inline color #00aa00 followed directly by the number
            // text.
            var autumnMatch = Regex.Match(content, @"color\s*:\s*#00aa00[^>]*>\s*([0-9][0-9\.,\s]*)\s*<",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (autumnMatch.Success)
            {
                int? parsed = ParseFormattedNumber(autumnMatch.Groups[1].Value);
                if (parsed.HasValue)
                {
                    return parsed.Value;
                }
            }

            int? fromSidebarTables = TryParseOnlineCountFromSidebarTables(content);
            if (fromSidebarTables.HasValue)
            {
                return fromSidebarTables.Value;
            }

            // Last resort: one of the words online, users, jugadores or conectados, then : or =,
            // then up to six digits. For example, Online: 57 returns 57.
            var legacyMatch = Regex.Match(content, @"(?i)\b(online|users|jugadores|conectados)\b\s*[:=]\s*(\d{1,6})\b");
            if (legacyMatch.Success && int.TryParse(legacyMatch.Groups[2].Value, out int legacyValue))
            {
                return Math.Max(0, legacyValue);
            }

            // Null tells TryGetUniqueOnlineUsersAsync to try the next endpoint.
            return null;
        }
    }
}
