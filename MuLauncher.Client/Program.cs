/*
 * Starts the WPF application with a custom assembly resolver and handles a
 * "Launcher.Config.dll.pending" file in the application directory. That file is swapped in before
 * the app starts. If one still exists after the app exits, a hidden cmd process is started to move
 * it into place a couple of seconds later.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Windows;
using MuLauncher.Core.Utilities;

namespace MuLauncher.Client
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            // This is registered before App is created, so dependencies needed during startup can
            // already be resolved from the Launcher folder.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
            ApplyPendingConfigReplacement();

            App app = new App();
            app.InitializeComponent();
            app.Run();
            // This runs only after Run returns, that is, after the application has shut down.
            SchedulePendingConfigReplacementAfterExit();
        }

        private static Assembly? CurrentDomain_AssemblyResolve(object? sender, ResolveEventArgs args)
        {
            try
            {
                AssemblyName assemblyName = new AssemblyName(args.Name);
                string name = assemblyName.Name;
                if (string.IsNullOrEmpty(name))
                {
                    return null;
                }

                // Only the simple name is used, so version, culture and key in the request are
                // ignored; returning null lets the runtime report the load failure as usual.
                string launcherModulePath = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Launcher"), name + ".dll");
                if (File.Exists(launcherModulePath))
                {
                    return Assembly.LoadFrom(launcherModulePath);
                }
            }
            catch
            {
            }

            return null;
        }

        private static void ApplyPendingConfigReplacement()
        {
            try
            {
                string appDir = AppPaths.AppDirectory;
                string liveConfigPath = Path.Combine(appDir, "Launcher.Config.dll");
                string pendingPath = liveConfigPath + ".pending";
                if (!File.Exists(pendingPath))
                {
                    return;
                }

                // File.Move does not overwrite, so the live file is deleted first; any error is
                // swallowed and startup continues.
                if (File.Exists(liveConfigPath))
                {
                    File.Delete(liveConfigPath);
                }

                File.Move(pendingPath, liveConfigPath);
            }
            catch
            {
            }
        }

        private static void SchedulePendingConfigReplacementAfterExit()
        {
            try
            {
                string appDir = AppPaths.AppDirectory;
                string liveConfigPath = Path.Combine(appDir, "Launcher.Config.dll");
                string pendingPath = liveConfigPath + ".pending";
                if (!File.Exists(pendingPath))
                {
                    return;
                }

                // A ping with three echoes waits roughly two seconds so this process can exit
                // first; "if exist" rechecks that the file is still there, and move /Y overwrites
                // the live copy.
                string command =
                    $"ping 127.0.0.1 -n 3 > nul & if exist \"{pendingPath}\" move /Y \"{pendingPath}\" \"{liveConfigPath}\" > nul";

                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = "cmd.exe",
                    Arguments = "/c " + command,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                };
                Process.Start(psi);
            }
            catch
            {
            }
        }
    }
}
