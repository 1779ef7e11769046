using System;
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MuLauncher.Admin.Services
{
    public sealed class LastPatchInfo
    {
        public string ManifestPath { get; set; } = "";
        public string ZipPath { get; set; } = "";
        public string ZipFileName { get; set; } = "";
        public DateTime GeneratedAtUtc { get; set; }
        public bool UsedOneDriveMode { get; set; }
    }

    /// <summary>
    /// Every workspace path sits under Path.GetTempPath(), so staging, patches and the registry
    /// share one fixed location.
    /// </summary>
    public static class PatchOutputService
    {
        /// <summary>
        /// Raíz de trabajo local para OneDrive (carpeta temporal).
        /// </summary>
        public static string WorkspaceRoot => Path.Combine(
            Path.GetTempPath(), "GartaTor", "MuLauncherAdmin");

        /// <summary>
        /// Carpeta de salida para parches ZIP (modo OneDrive).
        /// </summary>
        public static string OneDriveOutputDirectory => Path.Combine(WorkspaceRoot, "Patches");

        /// <summary>
        /// Carpeta de staging local para copiar archivos antes de ZIP.
        /// </summary>
        public static string StagingDirectory => Path.Combine(WorkspaceRoot, "Staging", "current");

        /// <summary>
        /// Archivo JSON con referencia al último parche OneDrive generado.
        /// </summary>
        public static string LastPatchRegistryPath => Path.Combine(WorkspaceRoot, "last_patch.json");

        /// <summary>
        /// Directorio de salida estándar (carpeta actual).
        /// </summary>
        public static string GetStandardOutputDirectory()
        {
            // Relative to the process working directory, so the result changes if that directory
            // changes.
            return Path.Combine(Environment.CurrentDirectory, "GeneratedUpdates");
        }

        /// <summary>
        /// Devuelve el directorio de salida apropiado según el modo.
        /// </summary>
        public static string GetOutputDirectory(bool oneDriveMode)
        {
            if (!oneDriveMode)
                return GetStandardOutputDirectory();

            return OneDriveOutputDirectory;
        }

        /// <summary>
        /// Prepara el directorio de trabajo: en modo OneDrive copia a staging local;
        /// en modo estándar devuelve el directorio de entrada directamente.
        /// Usa reintentos para evitar bloqueos de OneDrive.
        /// </summary>
        public static string PrepareWorkingSourceDirectory(
            string sourceDir,
            bool oneDriveMode,
            Action<string> reportProgress = null)
        {
            // With the flag off, the caller reads the source folder in place and no copy is made.
            if (!oneDriveMode)
                return sourceDir;

            reportProgress?.Invoke("Copiando archivos a carpeta temporal (modo OneDrive)...");

            // Limpiar staging previo
            if (Directory.Exists(StagingDirectory))
                Directory.Delete(StagingDirectory, true);

            // The staging folder is deleted first so files removed from the source since the last
            // run do not linger in the copy.
            CopyDirectoryWithRetry(sourceDir, StagingDirectory, reportProgress);

            return StagingDirectory;
        }

        /// <summary>
        /// Guarda la ruta del último ZIP generado con éxito.
        /// </summary>
        public static void SaveLastPatch(LastPatchInfo info)
        {
            // Creates the workspace root on first use; WriteAllText would fail on a missing
            // directory.
            Directory.CreateDirectory(WorkspaceRoot);
            string json = JsonConvert.SerializeObject(info, Formatting.Indented);
            File.WriteAllText(LastPatchRegistryPath, json);
        }

        /// <summary>
        /// Carga el último ZIP generado (si existe y los archivos siguen en disco).
        /// </summary>
        public static LastPatchInfo LoadLastPatch()
        {
            // Returns null for a missing or unreadable registry, JSON that deserializes to null,
            // or when either the manifest or the ZIP no longer exists. ZipFileName is not checked.
            try
            {
                if (!File.Exists(LastPatchRegistryPath))
                    return null;

                string json = File.ReadAllText(LastPatchRegistryPath);
                var info = JsonConvert.DeserializeObject<LastPatchInfo>(json);
                if (info == null)
                    return null;

                if (!File.Exists(info.ManifestPath) || !File.Exists(info.ZipPath))
                    return null;

                return info;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Normaliza el nombre del archivo ZIP con extensión .zip automático.
        /// </summary>
        public static string NormalizeZipFileName(string patchName)
        {
            // Examples: null or "  " gives "patch.zip", " v2 " gives "v2.zip", and "Patch.ZIP" is
            // kept as is.
            if (string.IsNullOrWhiteSpace(patchName))
                return "patch.zip";

            var trimmed = patchName.Trim();
            if (!trimmed.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                return trimmed + ".zip";

            return trimmed;
        }

        // =========================================================
        // Métodos auxiliares
        // =========================================================

        /// <summary>
        /// Copia un directorio completo con reintentos por archivo bloqueado (OneDrive/AV).
        /// </summary>
        private static void CopyDirectoryWithRetry(
            string sourceDir,
            string targetDir,
            Action<string> reportProgress = null)
        {
            // Crear estructura de carpetas primero
            foreach (var dir in Directory.GetDirectories(sourceDir, "*", SearchOption.AllDirectories))
            {
                // Creating every folder first also reproduces empty folders, which the file loop
                // alone would skip.
                var relDir = Path.GetRelativePath(sourceDir, dir);
                Directory.CreateDirectory(Path.Combine(targetDir, relDir));
            }

            // Copiar archivos con reintento
            foreach (var file in Directory.GetFiles(sourceDir, "*", SearchOption.AllDirectories))
            {
                var relFile = Path.GetRelativePath(sourceDir, file);
                var destFile = Path.Combine(targetDir, relFile);
                Directory.CreateDirectory(Path.GetDirectoryName(destFile) ?? targetDir);

                reportProgress?.Invoke($"Copiando: {relFile}");

                CopyFileWithRetry(file, destFile, retries: 5, delay: TimeSpan.FromMilliseconds(400));
            }
        }

        /// <summary>
        /// Copia un archivo con reintentos para soportar bloqueos temporales de OneDrive.
        /// </summary>
        private static void CopyFileWithRetry(string source, string dest, int retries, TimeSpan delay)
        {
            // Six attempts in all (i = 0 to 5). Each of the first five IOException or
            // UnauthorizedAccessException failures sleeps 400 ms, about 2 s in total. A failure on
            // the last attempt is not caught and propagates.
            for (int i = 0; i <= retries; i++)
            {
                try
                {
                    // FileShare.ReadWrite lets the read open succeed while another process still
                    // has the file open for writing.
                    using var srcStream = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    // FileMode.Create truncates the target, so a partial copy from an earlier
                    // attempt is overwritten.
                    using var dstStream = new FileStream(dest, FileMode.Create, FileAccess.Write, FileShare.None);
                    srcStream.CopyTo(dstStream);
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

            // Intentar la copia estándar como último recurso
            File.Copy(source, dest, overwrite: true);
        }
    }
}
