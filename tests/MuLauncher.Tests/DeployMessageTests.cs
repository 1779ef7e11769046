/*
 * Tests the admin's deploy error texts. DeployErrorFormatter.FormatFailure must open with the
 * cause for an HTTP status, show the URL tried last, and add a suggestion only for some statuses.
 * It must also shorten server bodies. FtpUploadAbortedException must word its message by whether
 * the written byte count is known.
 */
using MuLauncher.Admin.Services;
using Xunit;

namespace MuLauncher.Tests;

public class DeployMessageTests
{
    /// <summary>
    /// 403 and 404 carry a suggestion; 502 and the unmapped 599 do not. The body is empty, so the
    /// cause text starts the result.
    /// </summary>
    [Theory]
    [InlineData(403, "Acceso denegado al script de despliegue (403 Forbidden).", "Sugerencia: el .htaccess")]
    [InlineData(404, "No se encontró deploy_patch.php en la URL web de updates (404 Not Found).", "no ftp.tudominio.com")]
    [InlineData(502, "El servidor web no pudo comunicarse con PHP (502 Bad Gateway).", null)]
    [InlineData(599, "El script de despliegue devolvió un error HTTP 599.", null)]
    public void FormatFailure_GivesTheCauseOfTheStatusAndItsSuggestion(int status, string cause, string? suggestion)
    {
        var text = DeployErrorFormatter.FormatFailure(status, "", "https://example.test/updates/deploy_patch.php");

        Assert.StartsWith(cause, text);
        Assert.Contains("Última URL probada:\nhttps://example.test/updates/deploy_patch.php", text);
        if (suggestion == null)
            Assert.DoesNotContain("Sugerencia", text);
        else
            Assert.Contains(suggestion, text);
    }

    [Fact]
    public void FormatFailure_ShowsAServerErrorLineOnceAndListsTheOtherUrls()
    {
        var tried = new[] { "https://a.test/u/deploy_patch.php", "http://a.test/u/deploy_patch.php" };

        // A server body line starts the text, with no "Detalle del servidor" label added. The last
        // URL, tried[1], is excluded from the list of other URLs.
        var text = DeployErrorFormatter.FormatFailure(500, "ERROR: ZipArchive not available on server", tried[1], tried);

        Assert.StartsWith("ERROR: ZipArchive not available on server", text);
        Assert.DoesNotContain("Detalle del servidor", text);
        Assert.Contains("Otras URLs probadas:\n- https://a.test/u/deploy_patch.php", text);
        Assert.DoesNotContain("- http://a.test/u/deploy_patch.php", text);
    }

    [Fact]
    public void FormatFailure_ReducesAnHtmlPageToItsTitle()
    {
        // An HTML body is reduced to its title text with any tags inside it removed.
        var text = DeployErrorFormatter.FormatFailure(500, "<html><head><title><b>Internal</b> Error</title></head></html>", "u");

        Assert.Contains("Detalle del servidor: Internal Error", text);
    }

    [Theory]
    [InlineData(1024, 4096, false, "La subida del ZIP se interrumpió. Se transfirieron")]
    [InlineData(-1, 4096, true, "El hosting cortó la subida del ZIP, casi seguro por falta de espacio/cuota de disco. No se pudo determinar")]
    public void UploadAborted_TellsTheKnownOrUnknownProgress(long written, long total, bool quota, string start)
    {
        // A written count of -1 means unknown progress. The total, formatted with N0 thousands
        // separators, appears only when written is 0 or more, and the quota flag changes the
        // opening sentence.
        var ex = new FtpUploadAbortedException(written, total, quota, new IOException("closed"));

        Assert.StartsWith(start, ex.Message);
        Assert.Equal(written >= 0, ex.Message.Contains($"{total:N0} bytes"));
    }
}
