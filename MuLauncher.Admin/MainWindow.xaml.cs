/*
 * Supports the deploy tools with remote checks: it polls a cPanel quota service with growing
 * pauses, asks a server-side disk check script for free space, and formats byte sizes. Script URLs
 * are guessed by combining hosts with web paths. The hosts are the base URL, the license domain
 * host and the FTP host with any "ftp." prefix removed. The web paths come from the remote FTP
 * path with common document-root prefixes stripped. TryReadDiskCheckAsync tries these URLs in
 * order and keeps the first usable answer; it reads TxtFtpHost and _licenseDomainHost from the
 * window.
 */
using Microsoft.Win32;
using MuLauncher.Admin.Services;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace MuLauncher.Admin;

public partial class MainWindow
{
    // -----------------------------------------------------------------------
    // cPanel quota with WAF block handling
    // -----------------------------------------------------------------------

    private async Task<CpanelQuotaResult> TryGetCpanelQuotaWithRetriesAsync(
        CpanelQuotaService cpanel,
        IEnumerable<string> hosts,
        int retries)
    {
        CpanelQuotaResult last = new() { Status = CpanelQuotaStatus.Unreachable, Detail = "sin intento" };
        // Zero or negative retries still give one attempt, so the loop always runs and last is
        // always a real result.
        int attempts = Math.Max(1, retries);
        for (int i = 1; i <= attempts; i++)
        {
            if (i > 1) await Task.Delay(1200 * (i - 1)); // 1.2s, 2.4s, ...
            last = await cpanel.TryGetQuotaAsync(hosts);
            // Unlimited is treated like Success and ends the retries at once.
            if (last.Status is CpanelQuotaStatus.Success or CpanelQuotaStatus.Unlimited)
                return last; // Success
            
            // If it's 401 but looks like a WAF block, retry anyway
            if (last.Status == CpanelQuotaStatus.Unauthorized && !CpanelHttp.LooksLikeWafBlock(last.Detail))
                return last; // Actual wrong password, stop instantly
            
            // Other failures, including a 401 that looks like a WAF block, are logged and retried;
            // after the final attempt the last result is returned as is.
            AdminDiagnosticLog.Write($"[Deploy] cPanel UAPI intento {i}/{attempts} no fiable: {last.Status} {last.Detail}");
        }
        return last;
    }

    // -----------------------------------------------------------------------
    // Disk / hosting space check (check_disk.php)
    // -----------------------------------------------------------------------

    private async Task<HostingSpaceInfo?> TryReadDiskCheckAsync(HttpClient httpClient, string baseUrl, string remotePath, string query)
    {
        foreach (Uri diskUri in BuildDiskCheckScriptUrlCandidates(baseUrl, TxtFtpHost.Text, remotePath))
        {
            try
            {
                // The query is appended as raw text, so the caller must include its own leading
                // "?" separator.
                HttpResponseMessage response = await httpClient.GetAsync(diskUri?.ToString() + query);
                string body = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode) continue;
                // A reply that succeeds but has no digits after "free=" is skipped in favour of
                // the next candidate.
                if (!TryReadNumericField(body, "free=", out long freeBytes)) continue;
                // The figure counts as the account quota only when "reliable=" reads exactly 1; a
                // missing field means a partition figure.
                bool isReliable = TryReadNumericField(body, "reliable=", out long reliable) && reliable == 1;
                return new HostingSpaceInfo
                {
                    Reliable = isReliable,
                    FreeBytes = freeBytes,
                    Source = isReliable ? "cuota del servidor" : "partición del servidor (no es tu cuota)",
                    Detail = body.Trim(),
                };
            }
            catch { }
        }
        return null;
    }

    /// <summary>
    /// Finds the first case-insensitive match of key and reads the digits right after it:
    /// "free=2048 reliable=1" with "free=" gives 2048. A sign or space after the key gives false
    /// with value -1, and digits that overflow a long give false with value 0.
    /// </summary>
    private static bool TryReadNumericField(string body, string key, out long value)
    {
        value = -1;
        if (string.IsNullOrWhiteSpace(body)) return false;
        int idx = body.IndexOf(key, StringComparison.OrdinalIgnoreCase);
        if (idx < 0) return false;
        string rest = body[(idx + key.Length)..];
        int i = 0;
        while (i < rest.Length && char.IsDigit(rest[i])) i++;
        return i > 0 && long.TryParse(rest[..i], out value);
    }

    /// <summary>
    /// Adds up the declared uncompressed length of every entry; a missing or invalid zip throws
    /// from OpenRead.
    /// </summary>
    private static long GetZipUncompressedSize(string zipPath)
    {
        long total = 0;
        using ZipArchive archive = ZipFile.OpenRead(zipPath);
        foreach (ZipArchiveEntry entry in archive.Entries)
            total += entry.Length;
        return total;
    }

    private static string FormatByteSize(long bytes)
    {
        if (bytes < 0) return "desconocido";
        string[] units = ["B", "KB", "MB", "GB", "TB"];
        double len = bytes;
        int order = 0;
        // Divides by 1024 until the value drops below 1024 or reaches TB, so 1536 gives "1.5 KB",
        // shown with at most two decimals.
        while (len >= 1024 && order < units.Length - 1) { len /= 1024; order++; }
        return $"{len:0.##} {units[order]}";
    }

    // -----------------------------------------------------------------------
    // deploy_patch.php URL candidates
    // -----------------------------------------------------------------------

    private List<Uri> BuildDeployScriptUrlCandidates(string baseUrl, string ftpHost, string remotePath)
        => BuildScriptUrlCandidates(baseUrl, ftpHost, remotePath, FtpDeployService.DeployScriptFileName);

    private List<Uri> BuildDiskCheckScriptUrlCandidates(string baseUrl, string ftpHost, string remotePath)
        => BuildScriptUrlCandidates(baseUrl, ftpHost, remotePath, FtpDeployService.DiskCheckScriptFileName);

    /// <summary>
    /// Order is the base URL, then license host paths, then stripped FTP host paths, each with
    /// https before http; Distinct keeps the first copy, so earlier guesses are tried first.
    /// </summary>
    private List<Uri> BuildScriptUrlCandidates(string baseUrl, string ftpHost, string remotePath, string scriptFileName)
    {
        List<string> scriptUrls = [];
        List<string> webPathCandidates = BuildWebPathCandidates(remotePath);

        TryAddScriptUrlCandidate(scriptUrls, baseUrl, scriptFileName);

        string licenseHost = (_licenseDomainHost ?? "").Trim().ToLowerInvariant();
        if (!string.IsNullOrWhiteSpace(licenseHost))
        {
            foreach (string webPath in webPathCandidates)
            {
                TryAddScriptUrlCandidate(scriptUrls, "https://" + licenseHost + webPath, scriptFileName);
                TryAddScriptUrlCandidate(scriptUrls, "http://" + licenseHost + webPath, scriptFileName);
            }
        }

        foreach (string host in BuildHostVariants(ftpHost))
        {
            foreach (string webPath in webPathCandidates)
            {
                TryAddScriptUrlCandidate(scriptUrls, "https://" + host + webPath, scriptFileName);
                TryAddScriptUrlCandidate(scriptUrls, "http://" + host + webPath, scriptFileName);
            }
        }

        string rawFtpHost = (ftpHost ?? "").Trim().ToLowerInvariant();
        // The literal "ftp." host is added only as a fallback when no earlier candidate already
        // mentions it.
        if (rawFtpHost.StartsWith("ftp.", StringComparison.OrdinalIgnoreCase) &&
            !scriptUrls.Any(c => c.Contains(rawFtpHost, StringComparison.OrdinalIgnoreCase)))
        {
            foreach (string webPath in webPathCandidates)
            {
                TryAddScriptUrlCandidate(scriptUrls, "https://" + rawFtpHost + webPath, scriptFileName);
                TryAddScriptUrlCandidate(scriptUrls, "http://" + rawFtpHost + webPath, scriptFileName);
            }
        }

        return scriptUrls.Distinct(StringComparer.OrdinalIgnoreCase)
            .Select(u => new Uri(u, UriKind.Absolute))
            .ToList();
    }

    private void TryAddScriptUrlCandidate(List<string> list, string rawBase, string scriptFileName)
    {
        if (string.IsNullOrWhiteSpace(rawBase) || string.IsNullOrWhiteSpace(scriptFileName)) return;
        if (!Uri.TryCreate(rawBase.Trim(), UriKind.Absolute, out Uri? uri)) return;
        string normalized = uri.ToString().TrimEnd('/');
        list.Add(normalized + "/" + scriptFileName);
    }

    private void TryAddDeployUrlCandidate(List<string> list, string rawBase)
        => TryAddScriptUrlCandidate(list, rawBase, "deploy_patch.php");

    /// <summary>
    /// "ftp.example.com" gives ["example.com"]; a blank host gives an empty list, so no FTP-based
    /// candidates are made.
    /// </summary>
    private List<string> BuildHostVariants(string ftpHost)
    {
        string host = (ftpHost ?? "").Trim().ToLowerInvariant();
        if (string.IsNullOrWhiteSpace(host)) return [];
        if (host.StartsWith("ftp.", StringComparison.OrdinalIgnoreCase))
            return [host[4..]];
        return [host];
    }

    private List<string> BuildWebPathCandidates(string remotePath)
    {
        string remote = (remotePath ?? "").Trim().Replace("\\", "/");
        if (string.IsNullOrWhiteSpace(remote))
            return ["/"];
        if (!remote.StartsWith("/", StringComparison.Ordinal))
            remote = "/" + remote;

        // The full path comes first with its trailing slash removed. "/public_html/mu/" yields
        // "/public_html/mu", then the prefix loop adds "/mu/".
        List<string> candidates = [remote.TrimEnd('/') == string.Empty ? "/" : remote.TrimEnd('/')];
        foreach (string prefix in new[] { "/public_html", "/httpdocs", "/wwwroot", "/htdocs" })
        {
            // A path equal to a document-root prefix maps to the site root "/".
            if (remote.Equals(prefix, StringComparison.OrdinalIgnoreCase)) candidates.Add("/");
            else if (remote.StartsWith(prefix + "/", StringComparison.OrdinalIgnoreCase))
            {
                string suffix = remote[prefix.Length..];
                candidates.Add(suffix);
            }
        }
        // Blank entries become "/", and duplicates are removed case-insensitively, keeping the
        // first.
        return candidates
            .Select(p => string.IsNullOrWhiteSpace(p) ? "/" : p)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
    }
}
