/*
 * Turns a failed call to the server's deploy script into one readable Spanish message.
 * FormatFailure builds it in a fixed order: a reason from DescribeStatusCode, then a server detail
 * from ExtractPlainDetail, then the last URL, any other tried URLs, and finally a hint for 403 or
 * 404. DescribeStatusCode tries known script replies in the body first and falls back to the
 * status code. No state is kept, so calls are independent.
 */
using System.Text.RegularExpressions;

namespace MuLauncher.Admin.Services;

public static class DeployErrorFormatter
{
    public static string FormatFailure(int statusCode, string body, string lastUrl, IReadOnlyList<string>? triedUrls = null)
    {
        var reason = DescribeStatusCode(statusCode, body);
        var detail = ExtractPlainDetail(body);
        // The detail is added only when it says something new. For example, the body "ERROR: foo"
        // yields the reason "ERROR: foo" and the detail "ERROR: foo", so the detail is skipped.
        if (!string.IsNullOrWhiteSpace(detail) &&
            !string.Equals(detail, reason, StringComparison.OrdinalIgnoreCase))
        {
            reason += $"\n\nDetalle del servidor: {detail}";
        }

        reason += $"\n\nÚltima URL probada:\n{lastUrl}";

        // Other URLs are listed only when more than one was tried. Take(6) runs before lastUrl is
        // filtered out, so if lastUrl is among the first six, at most five are shown.
        if (triedUrls is { Count: > 1 })
        {
            reason += "\n\nOtras URLs probadas:";
            foreach (var url in triedUrls.Take(6))
            {
                if (!string.Equals(url, lastUrl, StringComparison.OrdinalIgnoreCase))
                    reason += $"\n- {url}";
            }
        }

        // The hints depend only on the status code, whatever the body said.
        if (statusCode == 403)
        {
            reason += "\n\nSugerencia: el .htaccess de la carpeta updates puede estar bloqueando deploy_patch.php. La Central intenta corregirlo automáticamente; si persiste, revisa permisos PHP en tu hosting.";
            reason += "\nTambién confirma que la ruta FTP (ej. /public_html/updates) coincide con la carpeta web de updates.";
        }
        else if (statusCode == 404)
        {
            reason += "\n\nSugerencia: confirma que la ruta FTP (ej. /public_html/updates) coincide con la carpeta web de updates y que usas el dominio web correcto (no ftp.tudominio.com).";
        }

        return reason;
    }

    private static string DescribeStatusCode(int statusCode, string body)
    {
        // A null body counts as empty. Trimming lets padded replies still match exactly. These
        // checks must stay ahead of the generic "ERROR:" passthrough below, or that check would
        // catch the specific ERROR: prefixes first. A bare "ERROR" has no colon and needs its own
        // check.
        var text = (body ?? "").Trim();

        if (text.Equals("Forbidden", StringComparison.OrdinalIgnoreCase))
            return "Acceso denegado al script de despliegue (token inválido o bloqueado por el servidor).";

        if (text.Equals("ZIP not found", StringComparison.OrdinalIgnoreCase) ||
            text.StartsWith("ERROR: ZIP not found", StringComparison.OrdinalIgnoreCase))
            return "El ZIP del parche no se encontró en la carpeta de updates del servidor. La subida FTP pudo ir a una ruta distinta a la URL web.";

        if (text.Equals("ZipArchive not available", StringComparison.OrdinalIgnoreCase))
            return "El hosting no tiene habilitada la extensión PHP ZipArchive, necesaria para descomprimir el parche.";

        if (text.StartsWith("ERROR: Failed to extract ZIP", StringComparison.OrdinalIgnoreCase))
            return "No se pudo descomprimir el ZIP en el servidor. Revisa permisos de la carpeta de updates.";

        if (text.StartsWith("ERROR: Failed to open ZIP", StringComparison.OrdinalIgnoreCase))
            return "No se pudo abrir el ZIP en el servidor. El archivo puede estar corrupto o bloqueado.";

        if (text.StartsWith("ERROR: Not enough disk space", StringComparison.OrdinalIgnoreCase))
            return "El servidor no tiene suficiente espacio en disco para descomprimir el parche. El ZIP se eliminó sin extraer para no dañar updates existentes.";

        if (text.StartsWith("ERROR: disk_free_space unavailable", StringComparison.OrdinalIgnoreCase))
            return "El hosting no permitió consultar el espacio libre en disco.";

        if (text.Equals("ERROR", StringComparison.OrdinalIgnoreCase))
            return "No se pudo abrir o descomprimir el ZIP en el servidor. Verifica que el archivo no esté corrupto.";

        // Any other body starting with "ERROR:" is returned as is.
        if (text.StartsWith("ERROR:", StringComparison.OrdinalIgnoreCase))
            return text;

        // Reached only when the body matched no known reply. A status of 0 gets the
        // could-not-connect message. Unlisted positive codes get a generic message with the
        // number. Zero's case comes first, so only negative codes reach the last arm.
        return statusCode switch
        {
            0 => "No se pudo conectar con el script de despliegue en el servidor.",
            403 => "Acceso denegado al script de despliegue (403 Forbidden).",
            404 => "No se encontró deploy_patch.php en la URL web de updates (404 Not Found).",
            507 => "Espacio insuficiente en disco del servidor (507).",
            500 => "Error interno del servidor al desplegar el parche (500).",
            502 => "El servidor web no pudo comunicarse con PHP (502 Bad Gateway).",
            503 => "El servidor web no está disponible temporalmente (503).",
            504 => "El servidor tardó demasiado en responder (504 Gateway Timeout).",
            _ when statusCode > 0 => $"El script de despliegue devolvió un error HTTP {statusCode}.",
            _ => "El script de despliegue no respondió correctamente."
        };
    }

    /// <summary>
    /// HTML pages are reduced to a fixed 404 or 403 phrase, or else to their title. An HTML page
    /// with no usable title returns empty, so FormatFailure adds no detail for it.
    /// </summary>
    private static string ExtractPlainDetail(string body)
    {
        if (string.IsNullOrWhiteSpace(body))
            return "";

        var text = body.Trim();

        if (IsHtml(text))
        {
            // Extraer título HTML si existe
            if (text.Contains("404 Not Found", StringComparison.OrdinalIgnoreCase))
                return "Página 404 del servidor (el script no existe en esa ruta web).";

            if (text.Contains("403 Forbidden", StringComparison.OrdinalIgnoreCase))
                return "Página 403 del servidor.";

            // The non-greedy match takes the first title only. Singleline lets that title span
            // several lines. Any tags inside the title are then removed.
            var match = Regex.Match(text, @"<title>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (match.Success)
            {
                var title = Regex.Replace(match.Groups[1].Value, "<.*?>", "").Trim();
                if (!string.IsNullOrWhiteSpace(title))
                    return title;
            }

            return "";
        }

        // Long plain bodies are cut. For example, a 500-character body becomes 280 characters plus
        // "...", 283 in total.
        if (text.Length > 280)
            return text[..280] + "...";

        return text;
    }

    private static bool IsHtml(string body)
    {
        if (string.IsNullOrWhiteSpace(body))
            return false;

        var text = body.TrimStart();
        // The first three checks look at the start of the trimmed text. The last check finds
        // "<html" anywhere in the body, so a page with leading text still counts as HTML.
        return text.StartsWith("<!DOCTYPE", StringComparison.OrdinalIgnoreCase) ||
               text.StartsWith("<html", StringComparison.OrdinalIgnoreCase) ||
               text.StartsWith("<head", StringComparison.OrdinalIgnoreCase) ||
               body.Contains("<html", StringComparison.OrdinalIgnoreCase);
    }
}
