using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using MuLauncher.Core.Models;
using MuLauncher.Core.Utilities;

namespace MuLauncher.Client.Services
{
    /// <summary>
    /// Brings the game folder to the state of the signed manifest.json the admin deploys:
    /// checks the signature, then downloads every file whose size or CRC32 differs.
    /// </summary>
    public class UpdateManager
    {
        public event Action<string>? OnStatusChanged;
        public event Action<double>? OnProgressChanged;

        /// <summary>
        /// The manifest is verified before anything is written, so a manifest that fails the check
        /// leaves the folder untouched. Errors are raised to the caller. An empty URL means there is
        /// nothing to patch.
        /// </summary>
        public async Task CheckAndUpdateAsync(string patchListUrl, string? targetFolder = null)
        {
            targetFolder ??= AppPaths.AppDirectory;

            if (string.IsNullOrWhiteSpace(patchListUrl))
            {
                OnStatusChanged?.Invoke("No hay lista de parches configurada.");
                OnProgressChanged?.Invoke(100);
                return;
            }

            OnStatusChanged?.Invoke("Buscando actualizaciones...");
            OnProgressChanged?.Invoke(0);
            LauncherDiagnosticLog.Write($"[Patch] Descargando manifiesto '{patchListUrl}' Carpeta='{targetFolder}'");

            using var http = new HttpClient();
            string json = await http.GetStringAsync(patchListUrl).ConfigureAwait(false);

            var signed = JsonConvert.DeserializeObject<SignedUpdateManifest>(json);
            if (signed?.Manifest == null)
            {
                throw new InvalidDataException("El manifiesto de actualización está vacío o no es válido.");
            }

            // La firma cubre el JSON compacto del manifiesto, igual que al generarlo en la Central.
            string expected = ManifestSecurity.ComputeSignature(JsonConvert.SerializeObject(signed.Manifest, Formatting.None));
            if (!string.Equals(expected, signed.Signature, StringComparison.Ordinal))
            {
                LauncherDiagnosticLog.Write("[Patch] Firma del manifiesto no válida. No se aplica ningún parche.");
                throw new InvalidDataException("La firma del manifiesto de actualización no es válida.\nNo se ha aplicado ningún parche.");
            }

            OnStatusChanged?.Invoke("Verificando archivos...");
            List<FileEntry> pending = await Task.Run(() => FindPendingFiles(signed.Manifest, targetFolder)).ConfigureAwait(false);

            string baseUrl = signed.Manifest.BaseDownloadUrl.TrimEnd('/');
            for (int i = 0; i < pending.Count; i++)
            {
                FileEntry entry = pending[i];
                OnStatusChanged?.Invoke($"Descargando {entry.RelativePath} ({i + 1}/{pending.Count})...");

                string localPath = ToLocalPath(targetFolder, entry.RelativePath);
                string tempPath = localPath + ".tmp";

                using (HttpResponseMessage response = await http.GetAsync(baseUrl + "/" + entry.RelativePath, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                    await using Stream input = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
                    await using FileStream output = File.Create(tempPath);
                    await input.CopyToAsync(output).ConfigureAwait(false);
                }

                File.Move(tempPath, localPath, overwrite: true);
                OnProgressChanged?.Invoke((i + 1) * 100.0 / pending.Count);
            }

            LauncherDiagnosticLog.Write($"[Patch] Actualización completada. Archivos descargados: {pending.Count}");
            OnStatusChanged?.Invoke("El juego está actualizado.");
            OnProgressChanged?.Invoke(100);
        }

        /// <summary>
        /// Creates the directory entries first (the admin lists them after the files) and returns
        /// the files that are missing or differ in size or CRC32.
        /// </summary>
        private static List<FileEntry> FindPendingFiles(UpdateManifest manifest, string targetFolder)
        {
            foreach (FileEntry dir in manifest.Files.Where(f => f.IsDirectory))
            {
                Directory.CreateDirectory(ToLocalPath(targetFolder, dir.RelativePath));
            }

            var pending = new List<FileEntry>();
            foreach (FileEntry file in manifest.Files.Where(f => !f.IsDirectory))
            {
                string localPath = ToLocalPath(targetFolder, file.RelativePath);
                var info = new FileInfo(localPath);
                if (!info.Exists || info.Length != file.Size ||
                    !string.Equals(Crc32Helper.Compute(localPath), file.Crc32, StringComparison.OrdinalIgnoreCase))
                {
                    pending.Add(file);
                }
            }
            return pending;
        }

        private static string ToLocalPath(string targetFolder, string relativePath)
        {
            return Path.Combine(targetFolder, relativePath.Replace('/', Path.DirectorySeparatorChar));
        }
    }
}
