/*
 * Finds the game executable next to the launcher and starts it as a separate process. LaunchGame
 * calls ResolveGameExecutable, which normalizes the configured name, tries an ordered list of
 * paths from BuildCandidates and then a case-insensitive scan of the folder's .exe files. The
 * first existing file wins, and null means nothing was found. Each step is logged through
 * LauncherDiagnosticLog, and a failed lookup or start is raised to the caller after logging.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using MuLauncher.Core.Utilities;

namespace MuLauncher.Client.Services
{
    public class GameService
    {


        /// <summary>
        /// Returns as soon as the process has started, without waiting for it to exit.
        /// </summary>
        public void LaunchGame(string exeName)
        {
            string appDir = AppPaths.AppDirectory;
            LauncherDiagnosticLog.Write($"LaunchGame llamado. exeName='{exeName}' AppDir='{appDir}' BaseDir='{AppDomain.CurrentDomain.BaseDirectory}'");

            string resolved = ResolveGameExecutable(exeName, appDir);
            if (resolved == null)
            {
                string candidates = DescribeCandidates(exeName, appDir);
                LauncherDiagnosticLog.Write($"Archivo no encontrado. Candidatos: {candidates}");

                throw new FileNotFoundException(
                    "No se encuentra el ejecutable del juego junto al launcher.\n\n" +
                    $"Buscado: {NormalizeConfiguredName(exeName)}\n" +
                    $"Carpeta del launcher: {appDir}\n\n" +
                    $"Asegúrate de que Main.exe (o el nombre configurado en la Central) esté en la misma carpeta que Launcher.exe.",
                    NormalizeConfiguredName(exeName));
            }

            // GetDirectoryName returns null only for a root path; the launcher folder is used as
            // the working directory in that case.
            string workDir = Path.GetDirectoryName(resolved) ?? appDir;
            LauncherDiagnosticLog.Write($"Ruta resuelta: '{resolved}' WorkingDir='{workDir}'");

            // Siempre usamos la ruta absoluta ya validada (FileName sin ambigüedad)
            var startInfo = new ProcessStartInfo
            {
                FileName = resolved,
                WorkingDirectory = workDir,
                UseShellExecute = false
            };

            // Heredamos el PATH del launcher y anteponemos el directorio
            // del juego (evita problemas con DLLs en la carpeta del juego).
            string pathEnv = Environment.GetEnvironmentVariable("PATH") ?? "";
            // Environment is applied only because UseShellExecute is false. For example, on
            // Windows a workDir of C:\Game and a PATH of A;B give C:\Game;A;B.
            startInfo.Environment["PATH"] = $"{workDir}{Path.PathSeparator}{pathEnv}";

            try
            {
                Process? process = Process.Start(startInfo);
                if (process != null)
                {
                    LauncherDiagnosticLog.Write($"Proceso iniciado correctamente. Id={process.Id}");
                }
                else
                {
                    LauncherDiagnosticLog.Write("Process.Start devolvió null.");
                    // Thrown inside the try, so the catch below logs it a second time before it
                    // propagates.
                    throw new InvalidOperationException("No se pudo iniciar el proceso del juego.");
                }
            }
            catch (Exception ex)
            {
                LauncherDiagnosticLog.Write($"Error al iniciar el juego: {ex.Message}");
                // A bare throw keeps the original stack trace.
                throw;
            }
        }


        /// <summary>
        /// Returns an absolute path, or null when nothing is found. For example, "bin/Game.exe"
        /// with baseDir D:\Mu tries D:\Mu\bin\Game.exe, D:\Mu\Game.exe and D:\Mu\Main.exe, then any
        /// D:\Mu\*.exe whose name equals Game.exe in any letter case.
        /// </summary>
        public static string? ResolveGameExecutable(string configured, string? baseDir = null)
        {
            baseDir ??= AppPaths.AppDirectory;
            string name = NormalizeConfiguredName(configured);

            foreach (string candidate in BuildCandidates(name, baseDir))
            {
                try
                {
                    string full = Path.GetFullPath(candidate);
                    if (File.Exists(full))
                    {
                        return full;
                    }
                }
                catch
                {
                    // candidato inválido, probar el siguiente
                }
            }

            // Only the bare file name is matched, case-insensitively, among .exe files directly in
            // baseDir; subfolders are not searched. This helps where File.Exists is
            // case-sensitive.
            string fileName = Path.GetFileName(name);
            if (string.IsNullOrWhiteSpace(fileName))
            {
                // Reached only when the name ends in a separator, since NormalizeConfiguredName
                // never returns a blank name.
                fileName = "Main.exe";
            }

            try
            {
                if (Directory.Exists(baseDir))
                {
                    string? found = Directory.EnumerateFiles(baseDir, "*.exe")
                        .FirstOrDefault(f => string.Equals(Path.GetFileName(f), fileName, StringComparison.OrdinalIgnoreCase));
                    if (found != null)
                    {
                        return Path.GetFullPath(found);
                    }
                }
            }
            catch
            {
                // I/O inaccesible, devolver null como "no encontrado"
            }

            return null;
        }

        private static string NormalizeConfiguredName(string? configured)
        {
            // Whitespace is trimmed before quotes, so a value of "Main.exe" with spaces around the
            // quotes becomes Main.exe. Spaces inside the quotes stay.
            string name = (configured ?? string.Empty).Trim().Trim('"');
            if (string.IsNullOrWhiteSpace(name))
            {
                name = "Main.exe";
            }

            // Separadores al estilo Windows; se normaliza luego con Path.
            return name.Replace('/', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Yields, in order: the name itself if rooted, otherwise the name under baseDir. Next
        /// comes the bare file name under baseDir when the name had a folder part. Last is Main.exe
        /// under baseDir, unless the file name already is Main.exe. For example, "Main.exe" yields
        /// only baseDir\Main.exe. It is lazy, so the caller's loop stops at the first hit.
        /// </summary>
        private static IEnumerable<string> BuildCandidates(string name, string baseDir)
        {
            if (Path.IsPathRooted(name))
            {
                yield return name;
            }
            else
            {
                yield return Path.Combine(baseDir, name);
            }

            // Siempre en la carpeta del launcher
            string fileName = Path.GetFileName(name);
            if (!string.IsNullOrWhiteSpace(fileName) &&
                !string.Equals(fileName, name, StringComparison.OrdinalIgnoreCase))
            {
                yield return Path.Combine(baseDir, fileName);
            }

            // Los instaladores antiguos usan Main.exe: sé tolerante.
            if (!string.Equals(fileName, "Main.exe", StringComparison.OrdinalIgnoreCase))
            {
                yield return Path.Combine(baseDir, "Main.exe");
            }
        }

        /// <summary>
        /// Lists only these direct candidates for the log, not the folder scan done by
        /// ResolveGameExecutable.
        /// </summary>
        private static string DescribeCandidates(string? configured, string baseDir)
        {
            string name = NormalizeConfiguredName(configured);
            return string.Join(" | ", BuildCandidates(name, baseDir));
        }
    }
}
