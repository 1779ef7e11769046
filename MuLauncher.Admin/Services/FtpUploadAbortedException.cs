/*
 * An exception for an aborted FTP upload that carries how many bytes were sent, the total size,
 * and whether a disk quota is the likely cause. Its message is built from these values before the
 * base constructor runs.
 */
namespace MuLauncher.Admin.Services;

/// <summary>
/// Thrown when the FTP server closes the connection mid-upload (hosting disk quota, full public_html, etc.).
/// </summary>
public class FtpUploadAbortedException : Exception
{
    public long BytesWritten { get; }
    public long TotalBytes { get; }
    public bool LikelyQuota { get; }

    public FtpUploadAbortedException(long bytesWritten, long totalBytes, bool likelyQuota, Exception inner)
        : base(BuildMessage(bytesWritten, totalBytes, likelyQuota), inner)
    {
        BytesWritten = bytesWritten;
        TotalBytes = totalBytes;
        LikelyQuota = likelyQuota;
    }

    private static string BuildMessage(long bytesWritten, long totalBytes, bool likelyQuota)
    {
        // A negative bytesWritten means the count is unknown. N0 formats the numbers with group
        // separators of the current culture.
        var progress = bytesWritten >= 0
            ? $"Se transfirieron {bytesWritten:N0} de {totalBytes:N0} bytes."
            : "No se pudo determinar cuántos bytes se transfirieron.";

        if (!likelyQuota)
            return $"La subida del ZIP se interrumpió. {progress}";

        return $"El hosting cortó la subida del ZIP, casi seguro por falta de espacio/cuota de disco. {progress}";
    }
}
