using MuLauncher.Client.Services;

namespace MuLauncher.Admin.Services
{
    /// <summary>
    /// Log de diagnostico del Administrador (despliegue, FTP, cPanel).
    /// Escribe en el archivo admin_diagnostic de la carpeta de la app.
    /// </summary>
    public static class AdminDiagnosticLog
    {
        public const string LogFileName = "admin_diagnostic";

        public static void Write(string message) => LauncherDiagnosticLog.Write(LogFileName, message);
    }
}
