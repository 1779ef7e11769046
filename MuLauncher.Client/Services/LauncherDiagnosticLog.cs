using System;
using System.IO;
using MuLauncher.Core.Utilities;

namespace MuLauncher.Client.Services
{
    /// <summary>
    /// Primitiva compartida de log de diagnostico del Launcher.
    /// Escribe en el archivo launcher_diagnostic de la carpeta de la app.
    /// </summary>
    public static class LauncherDiagnosticLog
    {
        public const string LogFileName = "launcher_diagnostic";

        public static void Write(string message) => Write(LogFileName, message);

        /// <summary>
        /// Appends one line per call to logFileName, stamped with local time. Every failure,
        /// including a missing folder or a locked file, is swallowed.
        /// </summary>
        public static void Write(string logFileName, string message)
        {
            try
            {
                string logPath = Path.Combine(AppPaths.AppDirectory, logFileName);
                string line = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {message}{Environment.NewLine}";
                File.AppendAllText(logPath, line);
            }
            catch
            {
                // El log nunca debe romper la funcionalidad principal.
            }
        }
    }
}
