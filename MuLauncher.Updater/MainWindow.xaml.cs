/*
 * Runs a one-shot update when the window loads. It reads the command-line options, optionally
 * replaces the target version and package URL with values from a JSON metadata file, and compares
 * the target version with the current one. If an update is needed, it downloads the zip with
 * retries, waits for a given process to end and extracts the zip to a temporary folder. It then
 * picks the folder inside the zip that holds the program and copies it over the target directory,
 * leaving out the updater's own files. Afterwards it can start an executable and ends the process:
 * exit code 0 means nothing to install, 1 a failed check, download or install, and 10 a finished
 * install.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;

namespace MuLauncher.Updater
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// A single client serves both the metadata request and the package download, with gzip and
        /// deflate responses decompressed automatically.
        /// </summary>
        private readonly HttpClient _http;

        public MainWindow()
        {
            InitializeComponent();
            _http = new HttpClient(new HttpClientHandler
            {
                AutomaticDecompression = System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate
            })
            {
                Timeout = TimeSpan.FromSeconds(90)
            };
            _http.DefaultRequestHeaders.UserAgent.ParseAdd("MuLauncher-Updater/2.9");
        }

        /// <summary>
        /// RunAsync ends the process itself through Environment.Exit on each of its normal paths,
        /// so the window never has to be closed by the user.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            await RunAsync();
        }

        private async Task RunAsync()
        {
            var args = Environment.GetCommandLineArgs().Skip(1).ToArray();
            var options = ParseArgs(args);
            // The fallback target comes from the program's base directory; when GetParent yields
            // null the base directory itself is used.
            var baseDir = Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory)?.FullName ?? AppDomain.CurrentDomain.BaseDirectory;
            var targetDir = NormalizeTargetDir(options.TargetDir, baseDir);
            var latestVersion = options.LatestVersion;
            var updateUrl = options.UpdateUrl;

            // Metadata, when it loads, takes priority over --latest and --url. When it fails, the
            // command-line values are still used if both are present; otherwise the run stops with
            // exit code 1.
            if (!string.IsNullOrWhiteSpace(options.MetaUrl))
            {
                TxtStatus.Text = "Verificando actualizaciones...";
                var meta = await LoadMetaAsync(options.MetaUrl!);
                if (meta != null)
                {
                    latestVersion = meta.Version;
                    updateUrl = meta.Url;
                }
                else if (string.IsNullOrWhiteSpace(latestVersion) || string.IsNullOrWhiteSpace(updateUrl))
                {
                    TxtStatus.Text = "No se pudo verificar si hay actualizaciones.";
                    await Task.Delay(2000);
                    Environment.Exit(1);
                    return;
                }
            }

            // A missing version or URL is treated as nothing to install. This also covers metadata
            // whose "version" or "url" is JSON null, which LoadMetaAsync turns into an empty
            // string.
            if (string.IsNullOrWhiteSpace(latestVersion) || string.IsNullOrWhiteSpace(updateUrl))
            {
                TxtStatus.Text = "El programa está actualizado.";
                await Task.Delay(1200);
                Environment.Exit(0);
                return;
            }

            // Equal or newer means no update. For example, current "v1.2" against latest "1.2.0"
            // gives [1,2] and [1,2,0]; the missing third part counts as 0, so they compare equal
            // and the program exits with 0.
            if (CompareVersions(options.CurrentVersion, latestVersion) >= 0)
            {
                TxtStatus.Text = "El programa está actualizado.";
                await Task.Delay(1200);
                Environment.Exit(0);
                return;
            }

            TxtStatus.Text = "Descargando actualización...";
            var tempZip = await DownloadFileAsync(updateUrl!);
            if (string.IsNullOrWhiteSpace(tempZip))
            {
                TxtStatus.Text = "No se pudo descargar la actualización.";
                // DownloadFileAsync may already have logged the real HTTP error beside the
                // program; this writes a generic entry into the target directory.
                WriteErrorLog(new Exception("Download failed"), targetDir);
                await Task.Delay(2000);
                Environment.Exit(1);
                return;
            }

            TxtStatus.Text = "Instalando actualización...";
            // Each run extracts into its own uniquely named temporary folder, so leftovers from an
            // earlier run cannot mix with the new files.
            var extractDir = Path.Combine(Path.GetTempPath(), "mu_updater_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(extractDir);

            try
            {
                // A positive --waitpid makes the install wait, for up to 60 seconds, until that
                // process has ended, so its files are not in use while they are overwritten.
                if (options.WaitPid > 0)
                {
                    await WaitForProcessExitAsync(options.WaitPid, TimeSpan.FromSeconds(60));
                }

                // Existing files in the temporary folder are overwritten during extraction.
                ZipFile.ExtractToDirectory(tempZip, extractDir, true);
                var sourceRoot = GetExtractRoot(extractDir, targetDir, options.Mode);

                CopyDirectory(sourceRoot, targetDir);
            }
            catch (Exception ex)
            {
                TxtStatus.Text = "Error al instalar la actualización.";
                // WriteErrorLog returns an empty string when neither location could be written,
                // and then the message does not point to a log file.
                var logPath = WriteErrorLog(ex, targetDir);
                if (!string.IsNullOrWhiteSpace(logPath))
                {
                    TxtStatus.Text = "Error al instalar la actualización. Revisa updater_error.log";
                }
                await Task.Delay(2500);
                Environment.Exit(1);
                return;
            }
            finally
            {
                // Cleanup errors are swallowed, so a locked temporary file never turns a finished
                // install into a failure.
                try { File.Delete(tempZip); } catch { }
                try { Directory.Delete(extractDir, true); } catch { }
            }

            TxtStatus.Text = "Actualización completada.";
            await Task.Delay(1000);

            if (!string.IsNullOrWhiteSpace(options.LaunchExe))
            {
                // LaunchExe is relative to the target directory. Only the exact mode string
                // "admin" adds --skip-updater to the started program.
                var exePath = Path.Combine(targetDir, options.LaunchExe!);
                var launchArgs = options.Mode == "admin" ? "--skip-updater" : "";
                try
                {
                    // UseShellExecute starts the file through the shell. A failed start is
                    // ignored, so the install still counts as complete.
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = exePath,
                        Arguments = launchArgs,
                        WorkingDirectory = Path.GetDirectoryName(exePath) ?? targetDir,
                        UseShellExecute = true
                    });
                }
                catch { }
            }

            // Exit code 10 marks a finished install, whether or not the launch above succeeded.
            Environment.Exit(10);
        }

        /// <summary>
        /// The response must be a JSON object with string "version" and "url" properties. A missing
        /// property, a non-string value, a non-object root, bad JSON or a network error all return
        /// null.
        /// </summary>
        private async Task<UpdateMeta?> LoadMetaAsync(string url)
        {
            try
            {
                var json = await _http.GetStringAsync(url);
                if (string.IsNullOrWhiteSpace(json)) return null;
                using var doc = JsonDocument.Parse(json);
                if (!doc.RootElement.TryGetProperty("version", out var verElement)) return null;
                if (!doc.RootElement.TryGetProperty("url", out var urlElement)) return null;
                return new UpdateMeta
                {
                    Version = verElement.GetString() ?? "",
                    Url = urlElement.GetString() ?? ""
                };
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Tries each candidate URL up to four times. After a failed attempt it waits 700, 1400 and
        /// then 2100 ms before the next try. It returns the path of a complete, non-empty zip, or
        /// null after every attempt fails.
        /// </summary>
        private async Task<string?> DownloadFileAsync(string url)
        {
            var candidates = BuildDownloadCandidates(url);
            Exception? lastError = null;

            foreach (var candidate in candidates)
            {
                for (int attempt = 1; attempt <= 4; attempt++)
                {
                    try
                    {
                        // ResponseHeadersRead lets the body be streamed straight to disk instead
                        // of being buffered in memory first.
                        using var response = await _http.GetAsync(candidate, HttpCompletionOption.ResponseHeadersRead);
                        response.EnsureSuccessStatusCode();

                        var tempFinal = Path.Combine(Path.GetTempPath(), "mu_update_" + Guid.NewGuid().ToString("N") + ".zip");
                        // The data is written to a ".download" file and renamed only after the
                        // copy finishes, so the final name only ever points at a complete file.
                        var tempPartial = tempFinal + ".download";
                        await using (var fs = new FileStream(tempPartial, FileMode.Create, FileAccess.Write, FileShare.Read))
                        {
                            await response.Content.CopyToAsync(fs);
                            await fs.FlushAsync();
                        }

                        var info = new FileInfo(tempPartial);
                        // An empty body is retried at once, with no delay. It does not set
                        // lastError, so a run that only ever got empty bodies writes no log.
                        if (!info.Exists || info.Length <= 0)
                        {
                            try { File.Delete(tempPartial); } catch { }
                            continue;
                        }

                        if (File.Exists(tempFinal))
                        {
                            try { File.Delete(tempFinal); } catch { }
                        }

                        File.Move(tempPartial, tempFinal);
                        return tempFinal;
                    }
                    catch (Exception ex)
                    {
                        lastError = ex;
                        if (attempt < 4)
                            await Task.Delay(TimeSpan.FromMilliseconds(700 * attempt));
                    }
                }
            }

            if (lastError != null)
            {
                // Download errors are logged in the updater's own base directory, not in the
                // target directory.
                WriteErrorLog(lastError, AppDomain.CurrentDomain.BaseDirectory);
            }

            return null;
        }

        /// <summary>
        /// Returns one candidate at most. A blank URL gives an empty list, so DownloadFileAsync
        /// returns null without trying anything.
        /// </summary>
        private List<string> BuildDownloadCandidates(string url)
        {
            var list = new List<string>();
            if (string.IsNullOrWhiteSpace(url)) return list;

            list.Add(url.Trim());
            if (Uri.TryCreate(url, UriKind.Absolute, out var parsed))
            {
                if (parsed.Scheme.Equals("http", StringComparison.OrdinalIgnoreCase))
                {
                    var httpsUrl = new UriBuilder(parsed) { Scheme = "https", Port = parsed.IsDefaultPort ? -1 : parsed.Port }.Uri.ToString();
                    list[0] = httpsUrl;
                }
            }

            return list.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// A zip whose only top-level entry is a folder uses that folder, whatever the mode.
        /// Otherwise the folder named like the target directory, then "Launcher", then
        /// "net8.0-windows", is taken if it matches the mode; failing all of these, the extraction
        /// root itself is used.
        /// </summary>
        private string GetExtractRoot(string extractDir, string targetDir, string? mode)
        {
            var entries = Directory.GetFileSystemEntries(extractDir);
            if (entries.Length == 1 && Directory.Exists(entries[0]))
            {
                return entries[0];
            }

            // The separators are trimmed first, so "C:\Games\Launcher\" gives "Launcher". In that
            // case the Distinct below removes the duplicate "Launcher" entry.
            var baseName = Path.GetFileName(targetDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
            var candidates = new List<string>();
            if (!string.IsNullOrWhiteSpace(baseName)) candidates.Add(baseName);
            candidates.Add("Launcher");
            candidates.Add("net8.0-windows");

            foreach (var name in candidates.Distinct(StringComparer.OrdinalIgnoreCase))
            {
                var p = Path.Combine(extractDir, name);
                if (Directory.Exists(p) && MatchesMode(p, mode))
                    return p;
            }

            return extractDir;
        }

        /// <summary>
        /// Fixes a target path that took in extra arguments or quotes. For example, C:\Game" --mode
        /// admin is cut at " --" to C:\Game", and the quote is then trimmed off. A result that ends
        /// up empty falls back to fallbackDir.
        /// </summary>
        private string NormalizeTargetDir(string targetDir, string fallbackDir)
        {
            var dir = string.IsNullOrWhiteSpace(targetDir) ? fallbackDir : targetDir;
            dir = dir.Trim();

            var markerIndex = dir.IndexOf(" --", StringComparison.Ordinal);
            if (markerIndex >= 0)
                dir = dir.Substring(0, markerIndex);

            dir = dir.Trim().Trim('"');
            dir = TrimTrailingSeparatorSafe(dir);
            return string.IsNullOrWhiteSpace(dir) ? fallbackDir : dir;
        }

        private string TrimTrailingSeparatorSafe(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return path;

            var dir = path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // A bare drive such as "C:" gets its separator back, because on Windows "C:" means the
            // current directory on drive C, not its root.
            if (dir.EndsWith(":"))
                dir = dir + Path.DirectorySeparatorChar;

            return dir;
        }

        /// <summary>
        /// Mode names are compared without regard to case. An unknown or empty mode accepts any
        /// folder that holds at least one .exe at its top level.
        /// </summary>
        private bool MatchesMode(string dir, string? mode)
        {
            if (string.Equals(mode, "launcher", StringComparison.OrdinalIgnoreCase))
                return File.Exists(Path.Combine(dir, "Launcher.exe"));
            if (string.Equals(mode, "admin", StringComparison.OrdinalIgnoreCase))
                return File.Exists(Path.Combine(dir, "MuLauncher.Internal.exe"));
            return Directory.GetFiles(dir, "*.exe", SearchOption.TopDirectoryOnly).Length > 0;
        }

        /// <summary>
        /// All folders are created first, so empty folders are copied too, and then each file is
        /// overwritten in place. Files in the target that the package lacks are left alone.
        /// </summary>
        private void CopyDirectory(string sourceDir, string targetDir)
        {
            foreach (var dir in Directory.GetDirectories(sourceDir, "*", SearchOption.AllDirectories))
            {
                var rel = Path.GetRelativePath(sourceDir, dir);
                if (IsSkipped(rel)) continue;
                Directory.CreateDirectory(Path.Combine(targetDir, rel));
            }

            foreach (var file in Directory.GetFiles(sourceDir, "*", SearchOption.AllDirectories))
            {
                var rel = Path.GetRelativePath(sourceDir, file);
                if (IsSkipped(rel)) continue;

                var dest = Path.Combine(targetDir, rel);
                Directory.CreateDirectory(Path.GetDirectoryName(dest) ?? targetDir);
                CopyWithRetry(file, dest, 5, TimeSpan.FromMilliseconds(500));
            }
        }

        /// <summary>
        /// A first segment of "updater" excludes that whole subtree. Any file name starting with
        /// "Updater." is excluded as well, so names such as Updater.exe and Updater.dll in the
        /// target are never replaced.
        /// </summary>
        private bool IsSkipped(string relativePath)
        {
            var parts = relativePath.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (parts.Length > 0 && parts[0].Equals("updater", StringComparison.OrdinalIgnoreCase))
                return true;

            var fileName = Path.GetFileName(relativePath);
            if (fileName.StartsWith("Updater.", StringComparison.OrdinalIgnoreCase))
                return true;
            if (string.Equals(fileName, "Updater.exe", StringComparison.OrdinalIgnoreCase))
                return true;

            return false;
        }

        /// <summary>
        /// Returns a negative number, zero or a positive number as current is older than, equal to
        /// or newer than latest, comparing part by part as integers. For example, "1.10" against
        /// "1.9" gives 10 &gt; 9, which is positive, so 1.10 is newer.
        /// </summary>
        private int CompareVersions(string? current, string? latest)
        {
            var c = NormalizeVersion(current);
            var l = NormalizeVersion(latest);
            var max = Math.Max(c.Count, l.Count);
            for (int i = 0; i < max; i++)
            {
                var cVal = i < c.Count ? c[i] : 0;
                var lVal = i < l.Count ? l[i] : 0;
                if (cVal != lVal)
                    return cVal.CompareTo(lVal);
            }
            return 0;
        }

        /// <summary>
        /// Polls every 300 ms until the timeout runs out, then asks the process to close its main
        /// window, waits 1.5 seconds and finally kills it. If no process has that id,
        /// GetProcessById throws, the exception is caught and the method returns at once.
        /// </summary>
        private async Task WaitForProcessExitAsync(int pid, TimeSpan timeout)
        {
            try
            {
                var process = Process.GetProcessById(pid);
                if (process == null) return;

                var start = DateTime.UtcNow;
                while (!process.HasExited)
                {
                    if (DateTime.UtcNow - start > timeout)
                        break;
                    await Task.Delay(300);
                }
                if (!process.HasExited)
                {
                    try
                    {
                        process.CloseMainWindow();
                        await Task.Delay(1500);
                    }
                    catch { }
                }
                if (!process.HasExited)
                {
                    try { process.Kill(); } catch { }
                }
            }
            catch { }
        }

        /// <summary>
        /// With retries 5 the copy is tried up to six times, 500 ms apart, on IO or access errors.
        /// The last failure, or any other exception type, propagates to RunAsync, which reports an
        /// install error.
        /// </summary>
        private void CopyWithRetry(string source, string dest, int retries, TimeSpan delay)
        {
            for (int i = 0; i <= retries; i++)
            {
                try
                {
                    File.Copy(source, dest, true);
                    return;
                }
                catch (IOException) when (i < retries)
                {
                    System.Threading.Thread.Sleep(delay);
                }
                catch (UnauthorizedAccessException) when (i < retries)
                {
                    System.Threading.Thread.Sleep(delay);
                }
            }
        }

        /// <summary>
        /// Overwrites updater_error.log in the target directory, or in LocalApplicationData if that
        /// fails. It returns the path it wrote, or an empty string when both writes fail.
        /// </summary>
        private string? WriteErrorLog(Exception ex, string targetDir)
        {
            try
            {
                var path = Path.Combine(targetDir, "updater_error.log");
                Directory.CreateDirectory(targetDir);
                File.WriteAllText(path, ex.ToString());
                return path;
            }
            catch
            {
                try
                {
                    var fallback = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "updater_error.log");
                    File.WriteAllText(fallback, ex.ToString());
                    return fallback;
                }
                catch
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Every "v" is removed and parts that are not integers are dropped. For example,
        /// "v2.9-beta" gives [2], because "9-beta" does not parse. Blank or fully non-numeric input
        /// gives [0].
        /// </summary>
        private List<int> NormalizeVersion(string? version)
        {
            var parts = (version ?? "").Trim().ToLowerInvariant()
                .Replace("v", "")
                .Split('.', StringSplitOptions.RemoveEmptyEntries);

            var list = new List<int>();
            foreach (var part in parts)
            {
                if (int.TryParse(part, out var num))
                    list.Add(num);
            }
            return list.Count == 0 ? new List<int> { 0 } : list;
        }

        /// <summary>
        /// Flags must match exactly, including case. A flag with no following value, and any
        /// unknown argument, is ignored, and a repeated flag keeps its last value. A --waitpid
        /// value that is not an integer is consumed but leaves WaitPid at 0.
        /// </summary>
        private UpdaterOptions ParseArgs(string[] args)
        {
            var options = new UpdaterOptions();

            for (int i = 0; i < args.Length; i++)
            {
                var arg = args[i];
                if (arg == "--meta" && i + 1 < args.Length) options.MetaUrl = args[++i];
                else if (arg == "--url" && i + 1 < args.Length) options.UpdateUrl = args[++i];
                else if (arg == "--latest" && i + 1 < args.Length) options.LatestVersion = args[++i];
                else if (arg == "--current" && i + 1 < args.Length) options.CurrentVersion = args[++i];
                else if (arg == "--target" && i + 1 < args.Length) options.TargetDir = args[++i];
                else if (arg == "--launch" && i + 1 < args.Length) options.LaunchExe = args[++i];
                else if (arg == "--mode" && i + 1 < args.Length) options.Mode = args[++i];
                else if (arg == "--waitpid" && i + 1 < args.Length)
                {
                    if (int.TryParse(args[++i], out var pid))
                        options.WaitPid = pid;
                }
            }

            return options;
        }

        private class UpdaterOptions
        {
            /// <summary>
            /// A value of 0 means no process is waited for before installing.
            /// </summary>
            public int WaitPid { get; set; }
            public string MetaUrl { get; set; } = "";
            public string UpdateUrl { get; set; } = "";
            public string LatestVersion { get; set; } = "";
            public string CurrentVersion { get; set; } = "";
            public string TargetDir { get; set; } = "";
            public string LaunchExe { get; set; } = "";
            public string Mode { get; set; } = "";
        }

        private class UpdateMeta
        {
            public string Version { get; set; } = "";
            public string Url { get; set; } = "";
        }
    }
}
