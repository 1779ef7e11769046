/*
 * Downloads a self-update zip into the temp folder and returns the finished file's path, or null
 * if nothing succeeds. It tries each candidate URL built from the given one, with up to four
 * attempts per URL. Each attempt creates its own HttpClient, streams the body into a ".download"
 * file while reporting progress through the optional callback, and renames that file to ".zip"
 * only after the stream ends with a non-empty file. Exceptions are logged and followed by a
 * growing pause, while non-success status codes and empty bodies go straight to the next attempt.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using MuLauncher.Client.Services;

namespace MuLauncher.Client;

public partial class MainWindow : Window
{
    private async Task<string?> DownloadSelfUpdatePackageAsync(string url, Func<string, double?, Task>? onProgress = null)
    {
        // When no candidates are built, the method logs and returns null without sending any
        // request.
        List<string> candidates = BuildSelfUpdateDownloadCandidates(url);
        // Only thrown exceptions set this; HTTP status failures and empty files do not, so the
        // final log line reflects exceptions alone.
        Exception? lastFailure = null;
        if (candidates.Count == 0)
        {
            LauncherDiagnosticLog.Write("[SelfUpdate] URL de actualización vacía o inválida: '" + (url ?? "") + "'.");
            return null;
        }
        foreach (string uri in candidates)
        {
            // A successful download returns from inside this loop, so a later candidate is tried
            // only after all four attempts on the earlier one have failed.
            for (int attempt = 1; attempt <= 4; attempt++)
            {
                try
                {
                    if (onProgress != null)
                    {
                        await onProgress($"Descargando actualización... (intento {attempt}/4)", 0);
                    }
                    LauncherDiagnosticLog.Write($"[SelfUpdate] Descargando '{uri}' (intento {attempt}/4).");
                    using HttpClientHandler handler = new HttpClientHandler
                    {
                        AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
                    };
                    using HttpClient client = new HttpClient(handler);
                    client.Timeout = TimeSpan.FromMinutes(5.0);
                    client.DefaultRequestHeaders.UserAgent.ParseAdd("MuLauncher-Client/3.5");
                    using HttpResponseMessage response = await client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead);
                    if (!response.IsSuccessStatusCode)
                    {
                        LauncherDiagnosticLog.Write($"[SelfUpdate] Respuesta HTTP {(int)response.StatusCode} en '{uri}'.");
                        // This continue moves to the next attempt on the same URL, with no delay.
                        continue;
                    }

                    string tempDir = Path.GetTempPath();
                    string tempFile = Path.Combine(tempDir, "mu_selfupdate_" + Guid.NewGuid().ToString("N") + ".zip");
                    // Writing under a separate partial name means the ".zip" path only ever
                    // appears through the rename below.
                    string partialPath = tempFile + ".download";
                    long? totalBytes = response.Content.Headers.ContentLength;
                    await using (Stream input = await response.Content.ReadAsStreamAsync())
                    {
                        await using (FileStream output = new FileStream(partialPath, FileMode.Create, FileAccess.Write, FileShare.Read))
                        {
                            byte[] buffer = new byte[81920];
                            long totalRead = 0L;
                            int bytesRead;
                            while ((bytesRead = await input.ReadAsync(buffer, 0, buffer.Length)) > 0)
                            {
                                await output.WriteAsync(buffer, 0, bytesRead);
                                totalRead += bytesRead;
                                if (onProgress != null)
                                {
                                    if (totalBytes.HasValue && totalBytes.Value > 0)
                                    {
                                        // Example: 40,960 of 163,840 bytes read gives 25.0;
                                        // without a positive Content-Length the callback receives
                                        // null instead.
                                        double percent = totalRead * 100.0 / totalBytes.Value;
                                        await onProgress("Descargando actualización...", percent);
                                    }
                                    else
                                    {
                                        await onProgress("Descargando actualización...", null);
                                    }
                                }
                            }
                            await output.FlushAsync();
                        }

                        FileInfo info = new FileInfo(partialPath);
                        if (!info.Exists || info.Length <= 0L)
                        {
                            try { File.Delete(partialPath); } catch { }
                            continue;
                        }
                        // The GUID name makes a clash unlikely, but File.Move without overwrite
                        // throws if the target exists, so any leftover file is removed first.
                        if (File.Exists(tempFile))
                        {
                            try { File.Delete(tempFile); } catch { }
                        }
                        File.Move(partialPath, tempFile);
                        if (onProgress != null)
                        {
                            await onProgress("Descarga completada.", 100);
                        }
                        LauncherDiagnosticLog.Write($"[SelfUpdate] Descarga completada ({info.Length} bytes) desde '{uri}'.");
                        // The caller takes ownership of this temp file.
                        return tempFile;
                    }
                }
                catch (Exception ex)
                {
                    lastFailure = ex;
                    LauncherDiagnosticLog.Write($"[SelfUpdate] Error al descargar '{uri}' (intento {attempt}/4): {ex.Message}");
                    if (attempt < 4)
                    {
                        // The wait grows linearly: 700 ms after attempt 1, 1400 ms after attempt
                        // 2, 2100 ms after attempt 3, and none after the fourth.
                        await Task.Delay(TimeSpan.FromMilliseconds(700 * attempt));
                    }
                }
            }
        }
        if (lastFailure != null)
        {
            LauncherDiagnosticLog.Write("[SelfUpdate] Falló la descarga tras agotar los intentos: " + lastFailure.Message);
        }
        return null;
    }
}
