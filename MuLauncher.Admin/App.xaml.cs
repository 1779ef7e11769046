/*
 * Defines the Administrator's settings bag, its custom entry point and an info logger that
 * forwards to the diagnostic log. Main attaches an assembly-resolve handler before the WPF
 * application is created. When the runtime cannot find an assembly, the handler probes under the
 * base directory. Satellite resource DLLs are looked up in Languages\<culture>, and any other DLL
 * is looked up in Libs.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;

namespace MuLauncher.Admin
{
    public class AdminSettings
    {
        public long DetectedHostingFreeBytes { get; set; } = 0;
        public bool CpanelApiUnavailable { get; set; } = false;
        public string SourceDir { get; set; } = "";
        public string PatchName { get; set; } = "";
        public bool UsesOneDriveMode { get; set; } = false;
        public string FtpHost { get; set; } = "";
        public string FtpUser { get; set; } = "";
        /// <summary>
        /// 21 is the standard FTP control port.
        /// </summary>
        public int FtpPort { get; set; } = 21;
        public string FtpPassword { get; set; } = "";
        public string FtpRemotePath { get; set; } = "/public_html/updates";

        // Base URL for download_url
        public string BaseUrl { get; set; } = "";
        public string Version { get; set; } = "";

        public string LicenseUser { get; set; } = "";
        public string LicensePassword { get; set; } = "";
        public string LicenseUrl { get; set; } = "";
        public string LicenseDomain { get; set; } = "";
        public string LicenseUpdatesFolder { get; set; } = "updates";
    }

    public static class Program
    {
        /// <summary>
        /// WPF requires the UI thread to run in a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // Registered before App is constructed so that assemblies needed while building and
            // running the UI can already be resolved from Libs or Languages.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }

        /// <summary>
        /// Returning null lets the runtime report the load failure as it normally would.
        /// </summary>
        private static Assembly? CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            try
            {
                // Parses a display name such as "Foo.resources, Culture=es" into its parts, giving
                // the short name "Foo.resources" and the culture "es".
                AssemblyName assemblyName = new AssemblyName(args.Name);
                string shortName = assemblyName.Name ?? "";

                if (string.IsNullOrEmpty(shortName)) return null;

                string baseDir = AppDomain.CurrentDomain.BaseDirectory;

                // Los ensamblados satélite se buscan en Languages\<cultura>.
                if (shortName.EndsWith(".resources"))
                {
                    // A neutral request has no culture name, so it returns null without probing
                    // Libs.
                    var culture = assemblyName.CultureInfo?.Name;
                    if (!string.IsNullOrEmpty(culture))
                    {
                        string cultPath = Path.Combine(baseDir, "Languages", culture,
                            shortName + ".dll");
                        // For example, a culture of "en" and a short name of "Foo.resources" give
                        // baseDir\Languages\en\Foo.resources.dll.
                        if (File.Exists(cultPath)) return Assembly.LoadFrom(cultPath);
                    }
                    return null;
                }
                else
                {
                    // Cualquier DLL auxiliar va en Libs.
                    string libsPath = Path.Combine(baseDir, "Libs", shortName + ".dll");
                    if (File.Exists(libsPath)) return Assembly.LoadFrom(libsPath);
                }
            }
            catch { }

            // Reached when no file matched, or when parsing or loading threw an exception that the
            // empty catch swallowed.
            return null;
        }
    }

    public partial class App : Application
    {
        // Registro de información del Administrador; va al mismo log de diagnóstico.
        public static void LogInfo(string message)
        {
            Services.AdminDiagnosticLog.Write(message);
        }
    }
}
