/*
 * Saves a LastPatchInfo record through PatchOutputService's static registry and loads it back.
 * Loading must yield null once the zip the record points to is gone. The registry file at
 * LastPatchRegistryPath is shared state, so the test deletes it in finally.
 */
using MuLauncher.Admin.Services;
using Xunit;

namespace MuLauncher.Tests;

public class PatchOutputTests
{
    [Fact]
    public void LastPatch_IsSavedAndReadBackOnlyWhileItsFilesExist()
    {
        var dir = Directory.CreateTempSubdirectory("mulauncher-patch").FullName;
        var manifest = Path.Combine(dir, "manifest.json");
        // The zip's file name goes through NormalizeZipFileName, starting from a padded name with
        // no extension.
        var zip = Path.Combine(dir, PatchOutputService.NormalizeZipFileName(" v2 "));
        File.WriteAllText(manifest, "{}");
        File.WriteAllText(zip, "zip");
        try
        {
            PatchOutputService.SaveLastPatch(new LastPatchInfo
            {
                ManifestPath = manifest,
                ZipPath = zip,
                ZipFileName = "v2.zip",
                GeneratedAtUtc = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc),
                UsedOneDriveMode = true
            });

            var info = PatchOutputService.LoadLastPatch();
            Assert.NotNull(info);
            Assert.Equal(zip, info.ZipPath);
            Assert.Equal("v2.zip", info.ZipFileName);
            Assert.True(info.UsedOneDriveMode);

            File.Delete(zip);
            // Deleting only the zip is enough for LoadLastPatch to drop the saved record.
            Assert.Null(PatchOutputService.LoadLastPatch());
        }
        finally
        {
            File.Delete(PatchOutputService.LastPatchRegistryPath);
            Directory.Delete(dir, true);
        }
    }
}
