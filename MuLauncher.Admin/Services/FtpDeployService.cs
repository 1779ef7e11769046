using FluentFTP;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace MuLauncher.Admin.Services
{
    public class FtpDeployService
    {
        public const string DeployScriptFileName = "deploy_patch.php";
        public const string DiskCheckScriptFileName = "check_disk.php";
        public static readonly string DeployScriptToken = Guid.NewGuid().ToString("N");

        private readonly string _host;
        private readonly string _user;
        private readonly string _pass;
        private readonly int _port;

        private const string HtaccessMarkerBegin = "# BEGIN MuLauncher Updates";
        private const string HtaccessMarkerEnd = "# END MuLauncher Updates";

        public FtpDeployService(string host, string user, string pass, int port = 21)
        {
            _host = NormalizeHost(host);
            _user = (user ?? string.Empty).Trim();
            _pass = TrimCredentialEdges(pass ?? string.Empty);
            _port = port > 0 ? port : 21;
        }

        private static string TrimCredentialEdges(string value)
        {
            return value.Trim().Trim('\u00A0', '\u200B', '\uFEFF');
        }

        /// <summary>
        /// Solo el nombre del servidor FTP (sin esquema ni ruta de carpeta).
        /// </summary>
        private static string NormalizeHost(string host)
        {
            var h = TrimCredentialEdges(host ?? string.Empty);
            if (string.IsNullOrWhiteSpace(h)) return h;

            if (h.StartsWith("ftps://", StringComparison.OrdinalIgnoreCase))
                h = h.Substring("ftps://".Length);
            else if (h.StartsWith("ftp://", StringComparison.OrdinalIgnoreCase))
                h = h.Substring("ftp://".Length);
            else if (h.StartsWith("sftp://", StringComparison.OrdinalIgnoreCase))
                h = h.Substring("sftp://".Length);

            var slash = h.IndexOf('/');
            if (slash >= 0)
                h = h.Substring(0, slash);

            if (h.Contains(':') && Uri.TryCreate("ftp://" + h, UriKind.Absolute, out var parsed) &&
                !string.IsNullOrWhiteSpace(parsed.Host))
            {
                h = parsed.Host;
            }

            return h.Trim().TrimEnd('/');
        }

        private AsyncFtpClient CreateClient()
        {
            var client = new AsyncFtpClient(_host, _user, _pass, _port);
            client.Config.TransferChunkSize = 262144;
            client.Config.LocalFileBufferSize = 65536;
            client.Config.UploadRateLimit = 0;
            client.Config.DownloadRateLimit = 0;
            client.Config.RetryAttempts = 1;
            client.Config.EncryptionMode = FtpEncryptionMode.Auto;
            client.Config.ValidateAnyCertificate = false;
            client.Config.DataConnectionType = FtpDataConnectionType.PASV;
            return client;
        }

        public async Task TestLoginAsync()
        {
            using var client = CreateClient();
            await client.AutoConnect();
            await client.Disconnect();
        }

        public string DescribeConnection()
        {
            return $"host='{_host}', user='{_user}', port={_port}, passLen={_pass?.Length ?? 0}";
        }

        /// <summary>
        /// .htaccess sugerido para la subcarpeta de parches: descarga de archivos de datos/config/scripts
        /// como cualquier extensión (evita 403 en hostings con restricciones de extensión).
        /// </summary>
        public static string GetHtaccessDeployRules()
        {
            return @"# BEGIN MuLauncher Updates
# Permite descargar cualquier archivo de parche (cualquier extension) desde esta carpeta.

<IfModule mod_mime.c>
  AddType application/octet-stream .dll .exe .bin .dat .bmd .ozj .ozt .ozb .ozd .ozp .ozw .ozx .enc .asi .cfg .ini .txt .json .xml .zip .rar .7z .mp3 .wav .jpg .jpeg .png .tga .bmp .gif .lua .log .bak .old .mu .item .skill .cab .mix .obj .mesh .ttf .otf .woff .woff2 .db .tmp .patch .mod .vbs .scr .com .sys .drv .ocx .cpl .mui .ico .cur .ani .flac .ogg .mp4 .avi .wmv .mkv .pdf .pdb .sym .idb .lib .exp .map .res .rc .pak .vpk .wdb .idx .smd .mdl .sfb
</IfModule>

<IfModule mod_authz_core.c>
  Require all granted
</IfModule>
<IfModule !mod_authz_core.c>
  Order allow,deny
  Allow from all
</IfModule>

<IfModule mod_headers.c>
  Header set Access-Control-Allow-Origin ""*""
</IfModule>
# END MuLauncher Updates";
        }

        /// <summary>
        /// Fusiona el .htaccess existente con las reglas necesarias para el deploy.
        /// </summary>
        public static string MergeHtaccessForDeploy(string existingContent)
        {
            static string rtrim(string s) =>
                s.TrimEnd('\r', '\n', ' ', '\t');
            static string ltrim(string s) =>
                s.TrimStart('\r', '\n', ' ', '\t');

            var rules = GetHtaccessDeployRules();
            var existing = existingContent ?? "";
            var beginPos = existing.IndexOf(HtaccessMarkerBegin, StringComparison.Ordinal);
            var endPos = existing.IndexOf(HtaccessMarkerEnd, StringComparison.Ordinal);

            if (beginPos >= 0 && endPos > beginPos)
            {
                var before = existing.Substring(0, beginPos);
                var after = existing.Substring(endPos + HtaccessMarkerEnd.Length);
                return rtrim(before) + "\n\n" + rules + "\n" + ltrim(after);
            }

            return rtrim(existing) + "\n\n" + rules;
        }

        /// <summary>
        /// Actualiza .htaccess en el servidor ANTES de subir el ZIP del parche.
        /// No depende de que deploy_patch.php exista ni de extraer el ZIP (alojamiento masivo).
        /// </summary>
        public async Task EnsureDeployCanRunAsync(string remoteBasePath)
        {
            using var client = CreateClient();
            await client.AutoConnect();

            if (!await client.DirectoryExists(remoteBasePath))
                await client.CreateDirectory(remoteBasePath);

            var htaccessRemote = remoteBasePath.TrimEnd('/') + "/.htaccess";
            string existing = "";

            if (await client.FileExists(htaccessRemote))
            {
                var tempDownload = Path.GetTempFileName();
                try
                {
                    await client.DownloadFile(tempDownload, htaccessRemote, FtpLocalExists.Overwrite);
                    existing = await File.ReadAllTextAsync(tempDownload);
                }
                finally
                {
                    try { File.Delete(tempDownload); } catch { }
                }
            }

            var merged = MergeHtaccessForDeploy(existing);
            if (string.Equals(existing, merged, StringComparison.Ordinal))
            {
                await client.Disconnect();
                return;
            }

            var tempUpload = Path.GetTempFileName();
            try
            {
                await File.WriteAllTextAsync(tempUpload, merged);
                await client.UploadFile(
                    tempUpload,
                    htaccessRemote,
                    FtpRemoteExists.Overwrite,
                    false,
                    FtpVerify.None);
            }
            finally
            {
                try { File.Delete(tempUpload); } catch { }
            }

            await client.Disconnect();
        }

        /// <summary>
        /// PHP: mide espacio libre real de la cuenta. En hostings compartidos `disk_free_space` devuelve
        /// normalmente la partición entera, por lo que comparar el tamaño del ZIP contra ese valor
        /// siempre falla. Se prioriza la cuota de la cuenta (`quota -w`).
        /// </summary>
        public static string GetPhpAccountFreeSpaceHelpers()
        {
            return @"function mu_shell_allowed($fn) {
    $disabled = array_map('trim', explode(',', (string)@ini_get('disable_functions')));
    return function_exists($fn) && !in_array($fn, $disabled, true);
}
function mu_run_cmd($cmd) {
    if (mu_shell_allowed('shell_exec')) {
        $out = @shell_exec($cmd);
        if (is_string($out) && trim($out) !== '') return $out;
    }
    if (mu_shell_allowed('exec')) {
        $lines = array();
        @exec($cmd, $lines);
        if (!empty($lines)) return implode(""\n"", $lines);
    }
    if (mu_shell_allowed('popen')) {
        $h = @popen($cmd, 'r');
        if (is_resource($h)) {
            $out = @stream_get_contents($h);
            @pclose($h);
            if (is_string($out) && trim($out) !== '') return $out;
        }
    }
    if (mu_shell_allowed('system')) {
        @ob_start();
        @system($cmd);
        $out = @ob_get_clean();
        if (is_string($out) && trim($out) !== '') return $out;
    }
    return null;
}
function mu_parse_quota_free_bytes() {
    $out = mu_run_cmd('LC_ALL=C quota -w 2>/dev/null');
    if (!is_string($out) || trim($out) === '') {
        $out = mu_run_cmd('LC_ALL=C quota 2>/dev/null');
    }
    if (!is_string($out) || trim($out) === '') return null;
    $best = null;
    foreach (preg_split('/\R/', $out) as $line) {
        $line = trim($line);
        if ($line === '' || stripos($line, 'Filesystem') !== false) continue;
        if (stripos($line, 'Block limits') !== false || stripos($line, 'File limits') !== false) continue;
        if (stripos($line, 'Disk quotas') === 0) continue;
        if (!preg_match('/(\d+)\s+(\d+)\s+(\d+)/', $line, $m)) continue;
        $used = (int)$m[1];
        $soft = (int)$m[2];
        $hard = (int)$m[3];
        $limit = $hard > 0 ? $hard : $soft;
        if ($limit <= 0) continue;
        // quota -w: bloques de 1 KiB en la mayoría de hostings Linux/cPanel
        $free = max(0, ($limit - $used) * 1024);
        if ($best === null || $free < $best) $best = $free;
    }
    return $best;
}
function mu_home_dir() {
    if (!empty($_SERVER['HOME'])) return $_SERVER['HOME'];
    $env = getenv('HOME');
    if (is_string($env) && $env !== '') return $env;
    return null;
}
// En CageFS/CloudLinux, df dentro de la jaula suele mostrar la cuota de la cuenta.
function mu_parse_df_free_bytes($dir) {
    $out = mu_run_cmd('LC_ALL=C df -Pk ' . escapeshellarg($dir) . ' 2>/dev/null');
    if (!is_string($out) || trim($out) === '') return null;
    foreach (preg_split('/\R/', $out) as $line) {
        $line = trim($line);
        if ($line === '' || stripos($line, 'Filesystem') === 0) continue;
        if (!preg_match('/\s(\d+)\s+(\d+)\s+(\d+)\s+\d+%/', $line, $m)) continue;
        return max(0, ((int)$m[3]) * 1024);
    }
    return null;
}
function mu_get_account_free_bytes($dir) {
    $diag = array();
    foreach (array('shell_exec', 'exec', 'popen', 'system') as $fn) {
        if (mu_shell_allowed($fn)) $diag[] = $fn;
    }
    if (!$diag) $diag[] = 'noshell';

    $home = mu_home_dir();

    // 1) Cuota del sistema: el dato exacto de la cuenta.
    $quotaFree = mu_parse_quota_free_bytes();
    if ($quotaFree !== null) {
        return array('free' => (int)$quotaFree, 'source' => 'quota', 'reliable' => true, 'diag' => implode('|', $diag));
    }
    $diag[] = 'noquota';

    // 2) df sobre el home: fiable dentro de CageFS.
    $dfFree = mu_parse_df_free_bytes($home !== null ? $home : $dir);
    $partition = @disk_free_space($dir);
    if ($dfFree !== null) {
        // Si df devuelve lo mismo que la partición, no es la cuota de la cuenta.
        $sameAsPartition = ($partition !== false && abs($dfFree - (int)$partition) < 64 * 1024 * 1024);
        if (!$sameAsPartition) {
            return array('free' => (int)$dfFree, 'source' => 'df', 'reliable' => true, 'diag' => implode('|', $diag));
        }
        $diag[] = 'df=partition';
    } else {
        $diag[] = 'nodf';
    }

    // 3) Último recurso: partición del servidor. NO es la cuota de la cuenta.
    if ($partition === false) {
        return array('free' => -1, 'source' => 'none', 'reliable' => false, 'diag' => implode('|', $diag));
    }
    return array('free' => (int)$partition, 'source' => 'disk', 'reliable' => false, 'diag' => implode('|', $diag));
}";
        }

        /// <summary>
        /// Script PHP de diagnóstico de espacio libre (se lee antes de subir el ZIP).
        /// </summary>
        public static string GetDiskCheckScriptContent()
        {
            return @"<?php
$token = '__DEPLOY_TOKEN__';
if (!isset($_GET['token']) || $_GET['token'] !== $token) { http_response_code(403); echo 'Forbidden'; exit; }
header('Content-Type: text/plain; charset=utf-8');
__FREE_HELPERS__
$info = mu_get_account_free_bytes(__DIR__);
echo 'OK free=' . (int)$info['free']
   . ' source=' . $info['source']
   . ' reliable=' . ($info['reliable'] ? 1 : 0)
   . ' diag=' . $info['diag'];
?>"
                .Replace("__DEPLOY_TOKEN__", DeployScriptToken)
                .Replace("__FREE_HELPERS__", GetPhpAccountFreeSpaceHelpers());
        }

        public async Task EnsureDiskCheckScriptAsync(string remoteBasePath)
        {
            var scriptContent = GetDiskCheckScriptContent();

            var tempFile = Path.GetTempFileName();
            await File.WriteAllTextAsync(tempFile, scriptContent);

            try
            {
                using var client = CreateClient();
                await client.AutoConnect();

                if (!await client.DirectoryExists(remoteBasePath))
                    await client.CreateDirectory(remoteBasePath);

                var remoteScriptPath = remoteBasePath.TrimEnd('/') + "/" + DiskCheckScriptFileName;
                await client.UploadFile(
                    tempFile,
                    remoteScriptPath,
                    FtpRemoteExists.Overwrite,
                    false,
                    FtpVerify.None);

                await client.Disconnect();
            }
            finally
            {
                try { File.Delete(tempFile); } catch { }
            }
        }

        /// <summary>
        /// Script PHP que se sube al servidor para extraer el ZIP.
        /// Usa ZipArchive nativo de PHP (no depende de comandos del sistema como unzip).
        /// Incluye diagnóstico si falla.
        /// </summary>
        public static string GetDeployScriptContent()
        {
            return @"<?php
$token = '__DEPLOY_TOKEN__';
if (!isset($_GET['token']) || $_GET['token'] !== $token) { http_response_code(403); echo 'Forbidden'; exit; }
$zipName = isset($_GET['file']) ? basename((string)$_GET['file']) : 'patch.zip';
$baseDir = __DIR__;
$zipPath = $baseDir . '/' . $zipName;
if (!file_exists($zipPath)) { http_response_code(404); echo 'ERROR: ZIP not found: ' . basename($zipPath); exit; }
if (!class_exists('ZipArchive')) { http_response_code(500); echo 'ERROR: ZipArchive not available on server'; exit; }

__FREE_HELPERS__
$zip = new ZipArchive();
$opened = $zip->open($zipPath);
if ($opened !== TRUE) {
    http_response_code(500);
    echo 'ERROR: Failed to open ZIP (code ' . $opened . ')';
    exit;
}

$needed = 0;
for ($i = 0; $i < $zip->numFiles; $i++) {
    $entryName = $zip->getNameIndex($i);
    if (is_string($entryName)) {
        $normalizedEntry = str_replace('\\', '/', $entryName);
        if (substr($normalizedEntry, 0, 1) === '/'
            || preg_match('/^[A-Za-z]:/', $normalizedEntry)
            || in_array('..', explode('/', $normalizedEntry), true)) {
            $zip->close();
            http_response_code(400);
            echo 'ERROR: Invalid entry path in ZIP: ' . $entryName;
            exit;
        }
    }
    $stat = $zip->statIndex($i);
    if ($stat !== false && isset($stat['size'])) {
        $needed += (int)$stat['size'];
    }
}
$zipSize = @filesize($zipPath);
if ($zipSize === false) { $zipSize = 0; }
// Durante la extracción coexisten ZIP + archivos descomprimidos.
$required = $needed + (int)$zipSize;
$spaceInfo = mu_get_account_free_bytes($baseDir);
$free = $spaceInfo['free'];
if ($free >= 0 && $required > 0 && $free < $required) {
    $zip->close();
    @unlink($zipPath);
    http_response_code(507);
    echo 'ERROR: Not enough disk space. free=' . (int)$free . ' required=' . (int)$required . ' source=' . $spaceInfo['source'];
    exit;
}

if (!$zip->extractTo($baseDir)) {
    $zip->close();
    http_response_code(500);
    echo 'ERROR: Failed to extract ZIP contents';
    exit;
}
$zip->close();
@unlink($zipPath);

    $htaccessPath = $baseDir . '/.htaccess';
    $updatesRules = <<<'HTACC'
__HTACCESS_RULES__
HTACC;

    $existingHtaccess = file_exists($htaccessPath) ? @file_get_contents($htaccessPath) : '';
    if ($existingHtaccess === false) { $existingHtaccess = ''; }

    $markerBegin = '# BEGIN MuLauncher Updates';
    $markerEnd = '# END MuLauncher Updates';
    $beginPos = strpos($existingHtaccess, $markerBegin);
    $endPos = strpos($existingHtaccess, $markerEnd);
    if ($beginPos !== false && $endPos !== false && $endPos > $beginPos) {
        $before = substr($existingHtaccess, 0, $beginPos);
        $after = substr($existingHtaccess, $endPos + strlen($markerEnd));
        $newHtaccess = rtrim($before) . ""\n\n"" . $updatesRules . ""\n"" . ltrim($after);
    } else {
        $newHtaccess = rtrim($existingHtaccess) . ""\n\n"" . $updatesRules;
    }

    @file_put_contents($htaccessPath, $newHtaccess, LOCK_EX);

    echo 'OK';
    @unlink(__FILE__);
?>"
                .Replace("__DEPLOY_TOKEN__", DeployScriptToken)
                .Replace("__FREE_HELPERS__", GetPhpAccountFreeSpaceHelpers())
                .Replace("__HTACCESS_RULES__", GetHtaccessDeployRules().TrimEnd());
        }

        public async Task UploadUpdateAsync(string localPath, string remotePath, IProgress<FtpProgress> progress)
        {
            using var client = CreateClient();
            await client.AutoConnect();
            
            await client.UploadDirectory(localPath, remotePath, FtpFolderSyncMode.Mirror, FtpRemoteExists.Overwrite, FtpVerify.None, null, progress);
            await client.Disconnect();
        }

        public async Task UploadFilesAsync(IEnumerable<string> localFiles, string remoteBasePath, IProgress<FtpProgress> progress)
        {
            using var client = CreateClient();
            await client.AutoConnect();
            
            if (!await client.DirectoryExists(remoteBasePath))
                await client.CreateDirectory(remoteBasePath);
                
            foreach (var file in localFiles)
            {
                var fileName = Path.GetFileName(file);
                var remoteFile = remoteBasePath.TrimEnd('/') + "/" + fileName;
                
                await client.UploadFile(file, remoteFile, FtpRemoteExists.Overwrite, false, FtpVerify.None, progress);
            }
            await client.Disconnect();
        }

        public async Task UploadManifestAndUpdateAsync(string manifestPath, string sourceDir, string remotePath, IProgress<FtpProgress> progress)
        {
            using var client = CreateClient();
            await client.AutoConnect();
            
            if (!await client.DirectoryExists(remotePath))
                await client.CreateDirectory(remotePath);

            await client.UploadDirectory(sourceDir, remotePath, FtpFolderSyncMode.Mirror, FtpRemoteExists.Overwrite, FtpVerify.None, null, progress);

            var fileName = Path.GetFileName(manifestPath);
            var remoteFile = remotePath.TrimEnd('/') + "/" + fileName;
            await client.UploadFile(manifestPath, remoteFile, FtpRemoteExists.Overwrite, false, FtpVerify.None, progress);
            await client.Disconnect();
        }

        /// <summary>
        /// Sube el script deploy_patch.php a la carpeta remota indicada.
        /// </summary>
        public async Task EnsureDeployScriptAsync(string remoteBasePath)
        {
            var scriptContent = GetDeployScriptContent();
            
            var tempFile = Path.GetTempFileName();
            await File.WriteAllTextAsync(tempFile, scriptContent);

            try
            {
                using var client = CreateClient();
                await client.AutoConnect();

                if (!await client.DirectoryExists(remoteBasePath))
                    await client.CreateDirectory(remoteBasePath);

                var remoteScriptPath = remoteBasePath.TrimEnd('/') + "/" + DeployScriptFileName;
                await client.UploadFile(tempFile, remoteScriptPath, FtpRemoteExists.Overwrite, false, FtpVerify.None);

                await client.Disconnect();
            }
            finally
            {
                try { File.Delete(tempFile); } catch { }
            }
        }

        /// <summary>
        /// Indica si un texto de error indica espacio/cuota agotada en el servidor.
        /// </summary>
        public static bool IsQuotaOrDiskFullText(string? text)
        {
            if (string.IsNullOrWhiteSpace(text)) return false;
            return text.Contains("552", StringComparison.OrdinalIgnoreCase)
                || text.Contains("quota", StringComparison.OrdinalIgnoreCase)
                || text.Contains("disk full", StringComparison.OrdinalIgnoreCase)
                || text.Contains("no space", StringComparison.OrdinalIgnoreCase)
                || text.Contains("not enough space", StringComparison.OrdinalIgnoreCase)
                || text.Contains("insufficient storage", StringComparison.OrdinalIgnoreCase)
                || text.Contains("exceeded storage", StringComparison.OrdinalIgnoreCase)
                || text.Contains("out of space", StringComparison.OrdinalIgnoreCase)
                || text.Contains("espacio", StringComparison.OrdinalIgnoreCase)
                || text.Contains("cuota", StringComparison.OrdinalIgnoreCase);
        }

        public async Task UploadZipAndManifestAsync(string zipPath, string manifestPath, string remoteBasePath, IProgress<FtpProgress> progress)
        {
            using var client = CreateClient();
            await client.AutoConnect();
            
            if (!await client.DirectoryExists(remoteBasePath))
                await client.CreateDirectory(remoteBasePath);

            var manifestFileName = Path.GetFileName(manifestPath);
            var remoteManifestFile = remoteBasePath.TrimEnd('/') + "/" + manifestFileName;
            await client.UploadFile(manifestPath, remoteManifestFile, FtpRemoteExists.Overwrite, false, FtpVerify.None, progress);

            var zipName = Path.GetFileName(zipPath);
            var zipRemotePath = remoteBasePath.TrimEnd('/') + "/" + zipName;
            try
            {
                await client.UploadFile(
                    zipPath,
                    zipRemotePath,
                    FtpRemoteExists.Overwrite,
                    false,
                    FtpVerify.None,
                    progress);
            }
            catch (Exception ex)
            {
                var bytesWritten = await TryGetRemoteFileSizeAsync(zipRemotePath);
                try
                {
                    await DeleteRemoteFileAsync(remoteBasePath, zipName);
                }
                catch { }

                var localSize = new FileInfo(zipPath).Length;
                var likelyQuota = IsQuotaOrDiskFullText(ex.ToString()) ||
                                  IsAbruptTransferAbort(ex.ToString()) ||
                                  (bytesWritten > 0 && bytesWritten < localSize);
                throw new FtpUploadAbortedException(bytesWritten, localSize, likelyQuota, ex);
            }

            await client.Disconnect();
        }

        /// <summary>
        /// Indica un corte brusco de la conexión (el servidor cerró el socket en mitad de la transferencia),
        /// típico del límite de inodos/cuota cuando el servidor aborta el proceso.
        /// </summary>
        public static bool IsAbruptTransferAbort(string? text)
        {
            if (string.IsNullOrWhiteSpace(text)) return false;
            return text.Contains("10054", StringComparison.OrdinalIgnoreCase)
                || text.Contains("forcibly closed", StringComparison.OrdinalIgnoreCase)
                || text.Contains("forzada", StringComparison.OrdinalIgnoreCase)
                || text.Contains("connection reset", StringComparison.OrdinalIgnoreCase)
                || text.Contains("Unable to write data to the transport connection", StringComparison.OrdinalIgnoreCase);
        }

        private async Task<long> TryGetRemoteFileSizeAsync(string remoteFilePath)
        {
            try
            {
                using var probe = CreateClient();
                await probe.AutoConnect();
                var size = await probe.GetFileSize(remoteFilePath);
                await probe.Disconnect();
                return size;
            }
            catch
            {
                return -1;
            }
        }

        public async Task DeleteRemoteFileAsync(string remoteBasePath, string fileName)
        {
            try
            {
                using var client = CreateClient();
                await client.AutoConnect();
                var remoteFile = remoteBasePath.TrimEnd('/') + "/" + fileName;
                if (await client.FileExists(remoteFile))
                {
                    await client.DeleteFile(remoteFile);
                }
                await client.Disconnect();
            }
            catch
            {
                // No lanzar - cleanup best-effort
            }
        }

        public async Task UploadExtractedFilesAsync(string localDir, string remoteBasePath, IProgress<FtpProgress> progress)
        {
            using var client = CreateClient();
            await client.AutoConnect();

            if (!await client.DirectoryExists(remoteBasePath))
                await client.CreateDirectory(remoteBasePath);

            await client.UploadDirectory(localDir, remoteBasePath, FtpFolderSyncMode.Mirror, FtpRemoteExists.Overwrite, FtpVerify.None, null, progress);
            await client.Disconnect();
        }

        /// <summary>
        /// Devuelve (ScriptExists, ZipExists) para verificar si el deploy anterior quedó a medias.
        /// </summary>
        public async Task<(bool scriptExists, bool zipExists)> CheckDeployArtifactsAsync(string remoteBasePath, string zipName)
        {
            using var client = CreateClient();
            await client.AutoConnect();
            var normalizedBase = remoteBasePath.TrimEnd('/');
            var scriptPath = $"{normalizedBase}/{DeployScriptFileName}";
            var zipPath = $"{normalizedBase}/{zipName}";
            var scriptExists = await client.FileExists(scriptPath);
            var zipExists = await client.FileExists(zipPath);
            await client.Disconnect();
            return (scriptExists, zipExists);
        }

        /// <summary>
        /// Devuelve true si el deploy probablemente ya se aplicó completamente
        /// (ni el script ni el ZIP quedaron en el servidor).
        /// </summary>
        public async Task<bool> WasDeployLikelyAppliedAsync(string remoteBasePath, string zipName)
        {
            try
            {
                using var client = CreateClient();
                await client.AutoConnect();
                var normalizedBase = remoteBasePath.TrimEnd('/');
                var scriptPath = $"{normalizedBase}/{DeployScriptFileName}";
                var remoteZipPath = $"{normalizedBase}/{zipName}";
                var scriptExists = await client.FileExists(scriptPath);
                var zipExists = await client.FileExists(remoteZipPath);
                await client.Disconnect();
                return !scriptExists && !zipExists;
            }
            catch
            {
                return false;
            }
        }
    }
}
