using System;
using System.IO;
using MuLauncher.Core.Utilities;

namespace MuLauncher.Admin.Services
{
    /// <summary>
    /// Log de diagnostico del Administrador (despliegue, FTP, cPanel).
    /// Escribe en el archivo admin_diagnostic de la carpeta de la app.
    /// </summary>
    public static class AdminDiagnosticLog
    {
        public const string LogFileName = "admin_diagnostic";

        /// <summary>
        /// Appends one line per call, stamped with local time. Every failure, including a missing
        /// folder or a locked file, is swallowed.
        /// </summary>
        public static void Write(string message)
        {
            try
            {
                string logPath = Path.Combine(AppPaths.AppDirectory, LogFileName);
                string line = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {message}{Environment.NewLine}";
                File.AppendAllText(logPath, line);
            }
            catch
            {
                // El log nunca debe romper el despliegue.
            }
        }
    }
}
