/*
 * Exercises the admin deploy chain end to end against the fixture's FTP and PHP servers.
 * FtpDeployService uploads files and PHP scripts, and the tests then call those scripts over HTTP
 * and inspect the served folder on disk. Each test instance gets its own temporary local folder
 * and HttpClient, both removed in Dispose. The hosting is shared by every test in the class
 * through IClassFixture, so most tests use their own remote subfolder; the main deploy test works
 * in updates. The main test follows the chain's order: prepare .htaccess, probe disk space, upload
 * zip and manifest, upload the deploy script, then trigger extraction.
 */
using System.IO.Compression;
using System.Net;
using System.Text.RegularExpressions;
using FluentFTP;
using MuLauncher.Admin.Services;
using Xunit;

namespace MuLauncher.Tests;

/// <summary>
/// The upload button's deploy chain (BtnUpload_Click) against the local hosting: FTP through
/// FtpDeployService, then the PHP scripts it uploads answering over HTTP.
/// </summary>
public sealed class DeployTests : IClassFixture<HostingFixture>, IDisposable
{
    /// <summary>
    /// The token the uploaded PHP scripts expect in their query string, read from the service so
    /// the test and the scripts agree.
    /// </summary>
    private static readonly string Token = FtpDeployService.DeployScriptToken;
    private readonly HostingFixture _host;
    private readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(60) };
    /// <summary>
    /// The GUID suffix keeps each test instance's local files apart from those of other instances
    /// and runs.
    /// </summary>
    private readonly string _local = Path.Combine(Path.GetTempPath(), "mulauncher-deploy-" + Guid.NewGuid().ToString("N"));

    public DeployTests(HostingFixture host)
    {
        _host = host;
        Directory.CreateDirectory(_local);
    }

    public void Dispose()
    {
        _http.Dispose();
        // Cleanup failures are swallowed so that a leftover file cannot turn a passing test into a
        // failing one.
        try { Directory.Delete(_local, true); } catch { }
    }

    [Fact]
    public async Task Deploy_UploadButtonChain_ExtractsThePatchBesideTheScriptAndServesIt()
    {
        // Remote paths are relative to the FTP root, which the fixture sets to its Root folder, so
        // this path is PublicHtml/updates on disk.
        const string remote = "/public_html/updates";
        string served = Path.Combine(_host.PublicHtml, "updates");
        // A pre-existing .htaccess lets the test check that EnsureDeployCanRunAsync adds its block
        // after the existing rules instead of replacing them.
        File.WriteAllText(Path.Combine(served, ".htaccess"), "Options -Indexes\n");
        var ftp = _host.CreateFtpService();

        await ftp.EnsureDeployCanRunAsync(remote);
        string htaccess = File.ReadAllText(Path.Combine(served, ".htaccess"));
        // The original line stays first, followed by a blank line and the marked MuLauncher block,
        // which must end the file.
        Assert.StartsWith("Options -Indexes\n\n# BEGIN MuLauncher Updates", htaccess);
        Assert.EndsWith("# END MuLauncher Updates", htaccess);

        await ftp.EnsureDiskCheckScriptAsync(remote);
        string disk = await _http.GetStringAsync($"{_host.HttpBase}/updates/check_disk.php?token={Token}");
        // The probe answers with one line: a numeric free value, one of three sources and a 0 or 1
        // reliability flag. The diag field's content is not checked.
        Assert.Matches(new Regex(@"^OK free=\d+ source=(quota|df|disk) reliable=[01] diag="), disk);
        // The probe script is deleted right after the check so it does not stay in the served
        // folder.
        await ftp.DeleteRemoteFileAsync(remote, FtpDeployService.DiskCheckScriptFileName);

        string source = Path.Combine(_local, "source");
        Directory.CreateDirectory(Path.Combine(source, "Data"));
        // These are 5000 non-text bytes, i*7 truncated to a byte: i=37 gives 259, stored as 3. Any
        // text-mode transfer or re-encoding would show up as a byte mismatch.
        byte[] item = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
        File.WriteAllBytes(Path.Combine(source, "Data", "Item.bmd"), item);
        File.WriteAllText(Path.Combine(source, "main.ini"), "[Main]\nVersion=2\n");
        var builder = new ManifestBuilderService();
        string manifestPath = Path.Combine(_local, "manifest.json");
        // The manifest's base URL is the served updates folder, where a client would download the
        // files from.
        builder.SaveSignedManifest(builder.BuildAndSignManifest(source, _host.HttpBase + "/updates"), manifestPath);
        string zipPath = Path.Combine(_local, "patch.zip");
        // With includeBaseDirectory false, Data/Item.bmd and main.ini sit at the zip root, so
        // extracting beside the script recreates them directly under updates.
        ZipFile.CreateFromDirectory(source, zipPath, CompressionLevel.Optimal, false);

        await ftp.UploadZipAndManifestAsync(zipPath, manifestPath, remote, new Progress<FtpProgress>());
        await ftp.EnsureDeployScriptAsync(remote);
        // deploy_patch.php extracts the zip named in file into its own folder, once the token
        // matches.
        var response = await _http.GetAsync($"{_host.HttpBase}/updates/deploy_patch.php?file=patch.zip&token={Token}");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("OK", (await response.Content.ReadAsStringAsync()).Trim());
        // After a successful run, both the zip and the script itself are gone from the served
        // folder.
        Assert.False(File.Exists(Path.Combine(served, "patch.zip")));
        Assert.False(File.Exists(Path.Combine(served, FtpDeployService.DeployScriptFileName)));
        Assert.True(await ftp.WasDeployLikelyAppliedAsync(remote, "patch.zip"));
        // The extracted file must come back through the web server byte for byte. The manifest
        // uploaded by FTP must be served unchanged.
        Assert.Equal(item, await _http.GetByteArrayAsync($"{_host.HttpBase}/updates/Data/Item.bmd"));
        Assert.Equal(File.ReadAllText(manifestPath), await _http.GetStringAsync($"{_host.HttpBase}/updates/manifest.json"));
    }

    [Fact]
    public async Task DeployScript_WithAWrongToken_Answers403AndStays()
    {
        const string remote = "/public_html/token";
        var ftp = _host.CreateFtpService();
        await ftp.EnsureDeployScriptAsync(remote);

        var response = await _http.GetAsync($"{_host.HttpBase}/token/deploy_patch.php?file=patch.zip&token=wrong");
        // The literal placeholder value is refused just like an arbitrary wrong token.
        var placeholder = await _http.GetAsync($"{_host.HttpBase}/token/deploy_patch.php?file=patch.zip&token=YOUR_DEPLOY_TOKEN");

        Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, placeholder.StatusCode);
        // No zip was uploaded here, so (true, false) means the script is still present and there
        // is no zip: a refused request leaves the script in place.
        Assert.Equal((true, false), await ftp.CheckDeployArtifactsAsync(remote, "patch.zip"));
    }

    [Fact]
    public async Task ManifestAndMirror_KeepTheManifestFromOutsideTheSourceFolder()
    {
        const string remote = "/public_html/mirror";
        string source = Path.Combine(_local, "mirror");
        Directory.CreateDirectory(source);
        File.WriteAllText(Path.Combine(source, "main.ini"), "[Main]\n");
        string manifestPath = Path.Combine(_local, "manifest.json");
        File.WriteAllText(manifestPath, "{}");

        // The manifest lives outside the source folder, yet it must still land at the remote root
        // beside the mirrored files.
        await _host.CreateFtpService().UploadManifestAndUpdateAsync(manifestPath, source, remote, new Progress<FtpProgress>());

        Assert.True(File.Exists(Path.Combine(_host.PublicHtml, "mirror", "main.ini")));
        Assert.Equal("{}", File.ReadAllText(Path.Combine(_host.PublicHtml, "mirror", "manifest.json")));
    }

    [Fact]
    public async Task DeployScript_WithADotDotEntry_Answers400AndWritesNothing()
    {
        const string remote = "/public_html/unsafe";
        string zipPath = Path.Combine(_local, "evil.zip");
        using (var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
        {
            using (var w = new StreamWriter(zip.CreateEntry("ok.txt").Open())) w.Write("ok");
            // This entry climbs out of the extraction folder, and the script must reject the whole
            // archive because of it.
            using (var w = new StreamWriter(zip.CreateEntry("../escaped.txt").Open())) w.Write("out");
        }
        string manifestPath = Path.Combine(_local, "manifest.json");
        File.WriteAllText(manifestPath, "{}");
        var ftp = _host.CreateFtpService();
        await ftp.UploadZipAndManifestAsync(zipPath, manifestPath, remote, new Progress<FtpProgress>());
        await ftp.EnsureDeployScriptAsync(remote);

        var response = await _http.GetAsync($"{_host.HttpBase}/unsafe/deploy_patch.php?file=evil.zip&token={Token}");

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Contains("Invalid entry path in ZIP: ../escaped.txt", await response.Content.ReadAsStringAsync());
        Assert.False(File.Exists(Path.Combine(_host.PublicHtml, "escaped.txt")));
        // ok.txt is also absent, so entry paths are checked before any entry is written.
        Assert.False(File.Exists(Path.Combine(_host.PublicHtml, "unsafe", "ok.txt")));
    }

    [Fact]
    public async Task CpanelServices_WithNothingListening_ReportUnreachableAndNoExtraction()
    {
        // The FTP host, the download URL and an empty licence domain, as the upload button passes
        // them; all of them resolve to 127.0.0.1, where nothing listens on cPanel's port.
        var hosts = new List<string> { "127.0.0.1", $"{_host.HttpBase}/updates", "" };

        CpanelQuotaResult quota = await new CpanelQuotaService(HostingFixture.FtpUser, HostingFixture.FtpPass)
            .TryGetQuotaAsync(hosts);
        CpanelExtractResult extract = await new CpanelExtractService(HostingFixture.FtpUser, HostingFixture.FtpPass)
            .TryExtractAsync(hosts, "/public_html/updates", "patch.zip", new Progress<int>(), CancellationToken.None);

        // With nothing listening, both services report failure through their results instead of
        // throwing, and each detail names the address that was tried.
        Assert.Equal(CpanelQuotaStatus.Unreachable, quota.Status);
        Assert.Contains("127.0.0.1", quota.Detail);
        Assert.False(extract.Success);
        Assert.Contains("127.0.0.1", extract.Detail);
    }
}
