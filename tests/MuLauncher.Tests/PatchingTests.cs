/*
 * Runs the client's UpdateManager against a signed manifest served by an in-process HttpListener
 * on a free loopback port. The constructor fills two folders under a unique root. The server
 * folder holds the newest files plus an empty directory; the client folder holds one identical
 * file and one stale file of equal length. The constructor then starts serving and writes the
 * signed manifest into the served folder. ServeAsync records each request path in a concurrent
 * queue, which the tests read to see what the updater fetched. Dispose closes the listener, which
 * ends ServeAsync, and deletes the root.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using MuLauncher.Admin.Services;
using MuLauncher.Client.Services;
using MuLauncher.Core.Utilities;
using Newtonsoft.Json;
using MuLauncher.Core.Models;
using Xunit;

namespace MuLauncher.Tests;

/// <summary>
/// The admin builds and signs a folder's manifest; the client's UpdateManager patches an
/// out-of-date folder from it, served over HTTP on 127.0.0.1.
/// </summary>
public class PatchingTests : IDisposable
{
    private readonly string _root = Path.Combine(Path.GetTempPath(), "mu_patch_" + Guid.NewGuid().ToString("N"));
    private readonly string _served;
    private readonly string _client;
    private readonly HttpListener _listener = new HttpListener();
    private readonly ConcurrentQueue<string> _requests = new();
    private readonly string _baseUrl;

    public PatchingTests()
    {
        _served = Path.Combine(_root, "server");
        _client = Path.Combine(_root, "client");

        // Admin's folder: one file up to date, one changed (same size), one missing in a new folder.
        Write(_served, "Readme.txt", "igual en ambos");
        // This text has the same length as the client's stale copy, so only the CRC can reveal
        // that the file changed.
        Write(_served, "Data/Item.bmd", "version nueva");
        Write(_served, "Data/Local/Text.bmd", "archivo nuevo");
        Directory.CreateDirectory(Path.Combine(_served, "Data/Vacia"));

        Write(_client, "Readme.txt", "igual en ambos");
        Write(_client, "Data/Item.bmd", "version vieja");

        // A probe listener finds a free port and releases it so HttpListener can take it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _baseUrl = $"http://127.0.0.1:{port}/updates";
        _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        _listener.Start();
        // Serving starts before the manifest is written, but no request arrives until a test runs.
        _ = Task.Run(ServeAsync);

        var builder = new ManifestBuilderService();
        // The manifest is built once every server file exists, and saved inside the served folder
        // so it is served at /updates/manifest.json.
        builder.SaveSignedManifest(builder.BuildAndSignManifest(_served, _baseUrl), Path.Combine(_served, "manifest.json"));
    }

    [Fact]
    public async Task OutOfDateFolder_IsBroughtToManifestState()
    {
        var updater = new UpdateManager();
        var progress = new List<double>();
        var status = new List<string>();
        updater.OnProgressChanged += progress.Add;
        updater.OnStatusChanged += status.Add;

        // The updater fetches and verifies the manifest, then brings _client in line with it.
        await updater.CheckAndUpdateAsync(_baseUrl + "/manifest.json", _client);

        foreach (string rel in new[] { "Readme.txt", "Data/Item.bmd", "Data/Local/Text.bmd" })
        {
            Assert.Equal(File.ReadAllText(Path.Combine(_served, rel)), File.ReadAllText(Path.Combine(_client, rel)));
        }
        Assert.True(Directory.Exists(Path.Combine(_client, "Data/Vacia")));
        // No leftover .tmp files may remain anywhere in the client tree.
        Assert.Empty(Directory.GetFiles(_client, "*.tmp", SearchOption.AllDirectories));
        // The up-to-date file is not downloaded again.
        Assert.Equal(new[] { "/updates/Data/Item.bmd", "/updates/Data/Local/Text.bmd", "/updates/manifest.json" },
            _requests.OrderBy(r => r, StringComparer.Ordinal));
        // The last progress report must be exactly 100.
        Assert.Equal(100, progress.Last());
        Assert.Contains(status, s => s.Contains("Data/Local/Text.bmd"));
    }

    [Fact]
    public async Task ManifestWithChangedEntryOrWrongSignature_ChangesNothingAndThrows()
    {
        string manifestPath = Path.Combine(_served, "manifest.json");
        // The first tampering changes an entry but keeps the old signature. The second keeps the
        // entries but signs an empty object. Both must fail verification.
        var tamperings = new Action<SignedUpdateManifest>[]
        {
            m => m.Manifest.Files.First(f => f.RelativePath == "Readme.txt").Crc32 = "00000000",
            m => m.Signature = ManifestSecurity.ComputeSignature("{}"),
        };

        foreach (var tamper in tamperings)
        {
            var signed = JsonConvert.DeserializeObject<SignedUpdateManifest>(File.ReadAllText(manifestPath))!;
            tamper(signed);
            // This overwrites the served manifest, so the second pass still carries the first
            // tampering as well as the new one.
            File.WriteAllText(manifestPath, JsonConvert.SerializeObject(signed, Formatting.Indented));

            await Assert.ThrowsAsync<InvalidDataException>(() => new UpdateManager().CheckAndUpdateAsync(_baseUrl + "/manifest.json", _client));

            // The client tree must be untouched: no new folders or files appear.
            Assert.Equal(new[] { "Data", Path.Combine("Data", "Item.bmd"), "Readme.txt" },
                Directory.GetFileSystemEntries(_client, "*", SearchOption.AllDirectories)
                    .Select(p => Path.GetRelativePath(_client, p)).OrderBy(p => p, StringComparer.Ordinal));
            // The stale file keeps its old content.
            Assert.Equal("version vieja", File.ReadAllText(Path.Combine(_client, "Data/Item.bmd")));
        }
        // Only the manifest was ever requested, so verification happens before any file is
        // downloaded.
        Assert.All(_requests, r => Assert.Equal("/updates/manifest.json", r));
    }

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext ctx;
            // GetContextAsync throws once Dispose closes the listener, and that ends the loop.
            try { ctx = await _listener.GetContextAsync(); }
            catch { return; }

            string path = ctx.Request.Url!.AbsolutePath;
            _requests.Enqueue(path);
            // Paths outside /updates/ get 404. The rest map into the served folder, with URL
            // escapes decoded.
            string? file = path.StartsWith("/updates/") ? Path.Combine(_served, Uri.UnescapeDataString(path["/updates/".Length..])) : null;
            if (file != null && File.Exists(file))
            {
                byte[] bytes = File.ReadAllBytes(file);
                // The length is set before the body is written, so the response goes out with an
                // explicit Content-Length.
                ctx.Response.ContentLength64 = bytes.Length;
                await ctx.Response.OutputStream.WriteAsync(bytes);
            }
            else
            {
                ctx.Response.StatusCode = 404;
            }
            ctx.Response.Close();
        }
    }

    private static void Write(string folder, string relativePath, string content)
    {
        string path = Path.Combine(folder, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, content);
    }

    public void Dispose()
    {
        _listener.Close();
        try { Directory.Delete(_root, recursive: true); } catch { }
    }
}
