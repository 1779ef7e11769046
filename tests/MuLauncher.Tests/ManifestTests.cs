/*
 * Builds and signs a manifest for a small temporary tree, saves it, and reads it back the way the
 * client does. It then checks which entries are listed, their sizes and CRC32 values, and that the
 * HMAC signature covers the compact JSON of the manifest. The extra files check which names the
 * builder leaves out of the listing.
 */
using MuLauncher.Admin.Services;
using MuLauncher.Core.Models;
using MuLauncher.Core.Utilities;
using Newtonsoft.Json;
using Xunit;

namespace MuLauncher.Tests;

public class ManifestTests
{
    [Fact]
    public void SignedManifest_ListsFilesAndDirectories_AndChangeBreaksSignature()
    {
        var dir = Directory.CreateTempSubdirectory("mulauncher-manifest").FullName;
        Directory.CreateDirectory(Path.Combine(dir, "Data", "Empty"));
        File.WriteAllText(Path.Combine(dir, "main.exe"), "123456789");
        File.WriteAllText(Path.Combine(dir, "Data", "Item.bmd"), "abc");
        // None of these names may appear among the manifest entries, including the upper-case
        // MANIFEST.json.
        foreach (var skipped in new[] { "cache.tmp", "local.db", "MANIFEST.json", "version.dat", "launcher_log.txt" })
            File.WriteAllText(Path.Combine(dir, skipped), "x");
        var output = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".json");
        try
        {
            var service = new ManifestBuilderService();
            service.SaveSignedManifest(service.BuildAndSignManifest(dir, "https://updates.example.test/game"), output);

            // Read back as the client does, from the saved file.
            var signed = JsonConvert.DeserializeObject<SignedUpdateManifest>(File.ReadAllText(output))!;
            var entries = signed.Manifest.Files.ToDictionary(f => f.RelativePath);

            // Directories get their own entries, even Data/Empty with no files, and paths use
            // forward slashes.
            Assert.Equal(new[] { "Data", "Data/Empty", "Data/Item.bmd", "main.exe" }, entries.Keys.Order());
            Assert.Equal("CBF43926", entries["main.exe"].Crc32); // CRC32 check value of "123456789"
            Assert.Equal(9, entries["main.exe"].Size);
            Assert.Equal("352441C2", entries["Data/Item.bmd"].Crc32);
            Assert.True(entries["Data/Empty"].IsDirectory);
            // Directory entries carry "0" as their CRC value.
            Assert.Equal("0", entries["Data"].Crc32);
            Assert.Equal("HMAC-SHA256", signed.Algorithm);
            // The signature is recomputed over the Formatting.None serialization, so admin and
            // client must serialize the manifest identically for it to match.
            Assert.Equal(signed.Signature, ManifestSecurity.ComputeSignature(JsonConvert.SerializeObject(signed.Manifest, Formatting.None)));

            // Changing a single field, here one size, must change the signature.
            entries["main.exe"].Size = 10;
            Assert.NotEqual(signed.Signature, ManifestSecurity.ComputeSignature(JsonConvert.SerializeObject(signed.Manifest, Formatting.None)));
        }
        finally
        {
            Directory.Delete(dir, true);
            File.Delete(output);
        }
    }
}
