/*
 * Builds a patch manifest describing every file and subdirectory under a source folder, then signs
 * it. Each file entry records a forward-slash relative path, a CRC32 checksum and a size.
 * Directory entries carry "0" and 0 in place of these. The compact JSON of the manifest is passed
 * to ManifestSecurity.ComputeSignature, and SaveSignedManifest writes the signed wrapper out as
 * indented JSON.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using MuLauncher.Core.Models;
using MuLauncher.Core.Utilities;

namespace MuLauncher.Admin.Services
{
    public class ManifestBuilderService
    {
        public SignedUpdateManifest BuildAndSignManifest(string sourceFolder, string baseUrl)
        {
            var manifest = new UpdateManifest
            {
                CreatedAt = DateTime.UtcNow,
                BaseDownloadUrl = baseUrl
            };

            // The search is recursive, so the files in every nested subfolder become entries too.
            var files = Directory.GetFiles(sourceFolder, "*", SearchOption.AllDirectories);
            foreach (var file in files)
            {
                // Paths are normalised to forward slashes, so "Data\\a.bmd" is stored as
                // "Data/a.bmd".
                var relativePath = Path.GetRelativePath(sourceFolder, file).Replace("\\", "/");

                // Exclude system/launcher metadata and temp/db files from manifest patching
                var fileName = Path.GetFileName(relativePath);
                // The .tmp and .db checks are case-sensitive suffix tests. The exact-name checks
                // ignore case, so "Version.DAT" is skipped as well.
                if (relativePath.EndsWith(".tmp") || relativePath.EndsWith(".db") ||
                    fileName.Equals("manifest.json", StringComparison.OrdinalIgnoreCase) ||
                    fileName.Equals("launcher_log.txt", StringComparison.OrdinalIgnoreCase) ||
                    fileName.Equals("launcher_diagnostic", StringComparison.OrdinalIgnoreCase) ||
                    fileName.Equals("launcher_diagnostic.txt", StringComparison.OrdinalIgnoreCase) ||
                    fileName.Equals("version.dat", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                var fileInfo = new FileInfo(file);
                // A checksum is computed for every file that is kept, so the build time grows with
                // the total size of the folder.
                var crc32 = Crc32Helper.Compute(file);

                manifest.Files.Add(new FileEntry
                {
                    RelativePath = relativePath,
                    Crc32 = crc32,
                    Size = fileInfo.Length,
                    IsDirectory = false
                });
            }

            // Add directories as well
            var dirs = Directory.GetDirectories(sourceFolder, "*", SearchOption.AllDirectories);
            foreach (var dir in dirs)
            {
                // Directories are added after all the files, and none of the exclusion rules apply
                // to them.
                var relativePath = Path.GetRelativePath(sourceFolder, dir).Replace("\\", "/");
                manifest.Files.Add(new FileEntry
                {
                    RelativePath = relativePath,
                    Crc32 = "0",
                    Size = 0,
                    IsDirectory = true
                });
            }

            // The signature covers this compact serialization of the inner manifest, not the
            // indented wrapper that is saved later. Checking it therefore means re-serializing
            // Manifest with Formatting.None.
            string manifestJson = JsonConvert.SerializeObject(manifest, Formatting.None);
            string signature = ManifestSecurity.ComputeSignature(manifestJson);

            return new SignedUpdateManifest
            {
                Manifest = manifest,
                Signature = signature,
                Algorithm = "HMAC-SHA256"
            };
        }

        public void SaveSignedManifest(SignedUpdateManifest manifest, string outputPath)
        {
            string json = JsonConvert.SerializeObject(manifest, Formatting.Indented);
            // Any existing file at outputPath is overwritten.
            System.IO.File.WriteAllText(outputPath, json);
        }
    }
}
