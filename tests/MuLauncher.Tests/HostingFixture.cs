/*
 * Starts a throwaway hosting on loopback: a temporary Root containing public_html/updates, an FTP
 * server rooted at Root with one write-enabled login, and PHP's built-in web server with
 * public_html as document root. A file uploaded by FTP to /public_html/x is therefore served at
 * HttpBase/x. Both servers run as child processes whose output is drained, and the constructor
 * returns only after each port accepts a TCP connection. Dispose kills both process trees and
 * deletes Root.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using MuLauncher.Admin.Services;

namespace MuLauncher.Tests;

/// <summary>
/// The hosting the admin deploys to, on 127.0.0.1: an FTP server (Debian python3-pyftpdlib) whose
/// user root holds public_html/updates, and PHP's built-in web server (php-cli, php-zip) serving
/// that public_html. Both are started once for the test class and killed at the end.
/// </summary>
public sealed class HostingFixture : IDisposable
{
    public const string FtpUser = "deploy";
    public const string FtpPass = "s3cret";

    private readonly Process _ftp;
    private readonly Process _php;

    public string Root { get; }
    public string PublicHtml => Path.Combine(Root, "public_html");
    public int FtpPort { get; }
    public int HttpPort { get; }
    public string HttpBase => $"http://127.0.0.1:{HttpPort}";

    public HostingFixture()
    {
        Root = Path.Combine(Path.GetTempPath(), "mulauncher-hosting-" + Guid.NewGuid().ToString("N"));
        // Creating updates also creates Root and public_html before either server starts.
        Directory.CreateDirectory(Path.Combine(PublicHtml, "updates"));
        FtpPort = FreePort();
        HttpPort = FreePort();

        // -w grants write permission, -d sets the FTP root to Root, and -u and -P define the
        // single login the tests use.
        _ftp = Start("/usr/bin/python3", "-m", "pyftpdlib", "-i", "127.0.0.1", "-p", FtpPort.ToString(),
            "-w", "-d", Root, "-u", FtpUser, "-P", FtpPass);
        // -t makes public_html the document root, so URL paths map directly to files under it.
        _php = Start("php", "-S", $"127.0.0.1:{HttpPort}", "-t", PublicHtml);
        WaitForPort(FtpPort, _ftp);
        WaitForPort(HttpPort, _php);
    }

    /// <summary>
    /// Each call builds a new service aimed at the loopback FTP port with the fixture's login.
    /// </summary>
    public FtpDeployService CreateFtpService() => new("127.0.0.1", FtpUser, FtpPass, FtpPort);

    private static Process Start(string file, params string[] args)
    {
        var info = new ProcessStartInfo(file)
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        foreach (string a in args) info.ArgumentList.Add(a);
        var process = Process.Start(info)!;
        // Output and error are read asynchronously into empty handlers so the child process never
        // stalls on a full pipe.
        process.OutputDataReceived += (_, _) => { };
        process.ErrorDataReceived += (_, _) => { };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        return process;
    }

    private static int FreePort()
    {
        // Port 0 makes the OS pick a free port. The listener is stopped at once so the server
        // process can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static void WaitForPort(int port, Process process)
    {
        var deadline = DateTime.UtcNow.AddSeconds(20);
        while (DateTime.UtcNow < deadline)
        {
            // A server that dies at startup fails the fixture with its exit code instead of
            // waiting out the 20-second deadline.
            if (process.HasExited)
                throw new InvalidOperationException($"{process.StartInfo.FileName} exited with {process.ExitCode}");
            try
            {
                using var client = new TcpClient();
                client.Connect(IPAddress.Loopback, port);
                return;
            }
            catch (SocketException)
            {
                Thread.Sleep(100);
            }
        }
        throw new TimeoutException($"nothing listens on 127.0.0.1:{port}");
    }

    public void Dispose()
    {
        foreach (var process in new[] { _ftp, _php })
        {
            // entireProcessTree also ends child processes the servers started. Errors are ignored
            // so the other process and Root still get cleaned up.
            try { if (!process.HasExited) process.Kill(entireProcessTree: true); process.WaitForExit(5000); } catch { }
            process.Dispose();
        }
        try { Directory.Delete(Root, true); } catch { }
    }
}
