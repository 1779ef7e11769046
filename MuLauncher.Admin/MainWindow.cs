/*
 * Deploys the last generated patch to a hosting account, and also provides a small code-built
 * dialog for editing a button's text and URL. The upload handler loads the last patch and works
 * out the remote folder. It then checks that the hosting has room for the ZIP, its extracted
 * contents and a safety margin, and uploads the ZIP and manifest over FTP. Next it tries
 * extraction through the cPanel extractor, falling back to an HTTP-invoked deploy script that gets
 * one diagnosed retry. Free space is resolved in stages (cPanel quota, a temporary disk-check
 * script, then a second quota query), and a stored free-bytes figure read through
 * _detectedHostingFreeBytes lets a later attempt block early. All steps share the progress bar and
 * status label, and the upload button stays disabled until the handler's finally block runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MuLauncher.Admin.Services;

namespace MuLauncher.Admin
{
    public partial class MainWindow : Window
    {
        // Diálogo simple con campo de texto y URL (usa solo recursos WPF estándar).
        private bool ShowCustomButtonDialog(string initialText, string initialUrl, out string text, out string url)
        {
            // Out parameters must be assigned on every path, so setting them first means a
            // cancelled dialog hands back the inputs as they were.
            text = initialText;
            url = initialUrl;
            // The OK handler is a lambda, and C# lambdas cannot capture out parameters, so the
            // edited values are held in these locals and copied out after ShowDialog returns.
            string resultText = initialText;
            string resultUrl = initialUrl;

            // Owner = this with CenterOwner centres the dialog over the main window and keeps it
            // in front of it while ShowDialog blocks.
            var dialog = new Window
            {
                Title = GetResourceText("DialogCustomButtonTitle", "Configurar Boton"),
                Width = 380,
                Height = 220,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ResizeMode = ResizeMode.NoResize,
                Owner = this
            };

            // Four auto-height rows hold, in order, the text label, the text box, the URL label
            // and the URL box; each child is placed with Grid.SetRow.
            var panel = new Grid { Margin = new Thickness(15) };
            panel.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            panel.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            panel.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            panel.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var lblText = new TextBlock { Text = GetResourceText("DialogCustomButtonTextLabel", "Texto del boton:"), Margin = new Thickness(0, 0, 0, 5) };
            Grid.SetRow(lblText, 0);
            panel.Children.Add(lblText);

            var txtText = new TextBox { Text = initialText, Margin = new Thickness(0, 0, 0, 10) };
            Grid.SetRow(txtText, 1);
            panel.Children.Add(txtText);

            var lblUrl = new TextBlock { Text = GetResourceText("DialogCustomButtonUrlLabel", "URL de redirección:"), Margin = new Thickness(0, 0, 0, 5) };
            Grid.SetRow(lblUrl, 2);
            panel.Children.Add(lblUrl);

            var txtUrl = new TextBox { Text = initialUrl, Margin = new Thickness(0, 0, 0, 10) };
            Grid.SetRow(txtUrl, 3);
            panel.Children.Add(txtUrl);

            var buttonsPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            // IsDefault makes Enter press OK, and IsCancel on the other button makes Escape close
            // the dialog with a false result.
            var btnOk = new Button { Content = GetResourceText("DialogOk", "Aceptar"), Width = 90, Height = 28, Margin = new Thickness(0, 0, 10, 0), IsDefault = true };
            var btnCancel = new Button { Content = GetResourceText("DialogCancel", "Cancelar"), Width = 90, Height = 28, IsCancel = true };

            btnOk.Click += (_, _) =>
            {
                // The ?? "" keeps the captured values non-null, so a confirmed dialog never
                // returns null through the out parameters.
                resultText = txtText.Text ?? "";
                resultUrl = txtUrl.Text ?? "";
                // Setting DialogResult on a window opened with ShowDialog closes it, and that
                // value becomes ShowDialog's return.
                dialog.DialogResult = true;
            };
            btnCancel.Click += (_, _) =>
            {
                dialog.DialogResult = false;
            };

            buttonsPanel.Children.Add(btnOk);
            buttonsPanel.Children.Add(btnCancel);

            // The field grid docks at the top and the button row at the bottom of the outer panel.
            var outer = new DockPanel();
            DockPanel.SetDock(panel, Dock.Top);
            DockPanel.SetDock(buttonsPanel, Dock.Bottom);
            outer.Children.Add(panel);
            outer.Children.Add(buttonsPanel);
            dialog.Content = outer;

            // ShowDialog returns a nullable bool, so comparing with true treats both false and
            // null as a cancellation.
            bool? result = dialog.ShowDialog();
            if (result == true)
            {
                text = resultText;
                url = resultUrl;
                return true;
            }
            return false;
        }

        /// <summary>
        /// async void because it is a WPF event handler. Every exception is caught inside, because
        /// an exception escaping an async void method cannot be observed by the caller.
        /// </summary>
        private async void BtnUpload_Click(object sender, RoutedEventArgs e)
        {
            // Disabled first so that a second click cannot start an overlapping upload while the
            // awaits below yield to the UI thread; finally re-enables it.
            BtnUploadFiles.IsEnabled = false;
            // Declared outside the try so the catch blocks can tell whether the flow got far
            // enough to check the server state; empty values skip that check.
            string remotePath = "";
            string zipName = "";
            FtpDeployService? ftpService = null;

            try
            {
                // A null result means no patch has been generated yet, so the handler stops before
                // creating any FTP service.
                var lastPatch = PatchOutputService.LoadLastPatch();

                if (lastPatch is null)
                {
                    MessageBox.Show(
                        GetResourceText("MsgNoPatchGenerated", "No hay un parche generado. Primero usa el botón \"Generar Parche y Manifiesto\"."));
                    return;
                }

                var manifestPath = lastPatch.ManifestPath;
                var zipPath = lastPatch.ZipPath;
                zipName = lastPatch.ZipFileName;

                // A port field that does not parse falls back to 21; for example "abc" gives 21
                // and "2121" gives 2121.
                int port = int.TryParse(TxtFtpPort.Text, out int p) ? p : 21;
                ftpService = new FtpDeployService(TxtFtpHost.Text, TxtFtpUser.Text, TxtFtpPass.Password, port);
                AdminDiagnosticLog.Write("[FTP] Conectando: " + ftpService.DescribeConnection());

                // Progress<T> posts callbacks to the synchronization context it was created on,
                // here the UI thread, so the lambda can update LblStatus directly.
                var progress = new Progress<FluentFTP.FtpProgress>(p =>
                {
                    double percent = p.Progress;
                    if (percent < 0) return; // FluentFTP a veces reporta -1 al inicio

                    // Algunas versiones de FluentFTP devuelven Progress en 0–1 en lugar de 0–100.
                    if (percent <= 1.0001)
                        percent *= 100.0;

                    // After scaling, the value is clamped to 0–100; for example a reported 0.37
                    // becomes 37, and an out-of-range 250 becomes 100.
                    percent = Math.Max(0, Math.Min(100, percent));

                    SetUploadProgress(percent, false);
                    LblStatus.Text = $"Subiendo ZIP y manifiesto... {percent:0}%";
                });

                // An empty base URL aborts before any file is transferred; the base URL is also
                // reused below for the space check, the cPanel hosts and the deploy script URLs.
                string baseUrl = BuildUpdatesBaseUrl();
                if (string.IsNullOrWhiteSpace(baseUrl))
                {
                    MessageBox.Show("No se pudo construir la URL base de descarga. Verifica dominio y carpeta de updates en tu panel de licencias.");
                    return;
                }

                remotePath = TxtFtpRemotePath.Text;

                if (string.IsNullOrWhiteSpace(remotePath))
                {
                    remotePath = "/public_html/updates";

                    try
                    {
                        if (Uri.TryCreate(baseUrl, UriKind.Absolute, out var baseUri))
                        {
                            var absolutePath = baseUri.AbsolutePath;

                            if (!string.IsNullOrWhiteSpace(absolutePath) && absolutePath != "/")
                            {
                                if (!absolutePath.StartsWith("/"))
                                    absolutePath = "/" + absolutePath;

                                remotePath = absolutePath;
                            }
                        }
                    }
                    catch
                    {
                        // Si la URI base no es válida, nos quedamos con /public_html/updates.
                    }
                }

                // Asegurar que remotePath NO termina en "/" (del contrario la URI final queda con doble "//").
                if (remotePath.EndsWith("/") && remotePath.Length > 1)
                {
                    // TrimEnd removes every trailing slash, so "/updates//" becomes "/updates".
                    // The Length > 1 check leaves a bare "/" as it is.
                    remotePath = remotePath.TrimEnd('/');
                }

                LblStatus.Text = $"Conectando al FTP (Puerto {port})...";
                SetUploadProgress(0, true);

                // Runs before the space analysis, so any exception it raises reaches the generic
                // catch before anything has been uploaded.
                await ftpService.EnsureDeployCanRunAsync(remotePath);

                LblStatus.Text = "Analizando espacio disponible en el hosting...";
                SetUploadProgress(0, true);

                FileInfo zipFileInfo = new FileInfo(zipPath);
                long zipBytes = zipFileInfo.Length;
                // Required space is the ZIP plus its uncompressed contents plus 64 MiB; for
                // example 200 MiB + 500 MiB + 64 MiB = 764 MiB.
                long uncompressedBytes = GetZipUncompressedSize(zipPath);
                // ZIP + datos descomprimidos al extraer + margen de seguridad.
                const long safetySlackBytes = 64L * 1024 * 1024;
                long requiredBytes = zipBytes + uncompressedBytes + safetySlackBytes;

                // Returns a reliable reading, an unreliable one, or one that read nothing; see
                // ResolveHostingFreeSpaceAsync for the order of methods tried.
                HostingSpaceInfo hostingSpace = await ResolveHostingFreeSpaceAsync(
                    ftpService, baseUrl, remotePath);

                AdminDiagnosticLog.Write(
                    $"[Deploy] Espacio: free={hostingSpace.FreeBytes}, reliable={hostingSpace.Reliable}, source={hostingSpace.Source}, " +
                    $"required={requiredBytes}, zip={zipBytes}, uncompressed={uncompressedBytes}, detail={hostingSpace.Detail}");

                // A false result has two meanings, told apart by quotaUnreadable. When the quota
                // could not be read, the user may choose to continue. Otherwise the reading shows
                // the patch does not fit, and the upload is stopped.
                if (!CanStartUpload(hostingSpace, requiredBytes, out string reason, out long freeBytes, out string source,
                        out bool quotaUnreadable))
                {
                    string details = "Espacio necesario: " + FormatByteSize(requiredBytes) +
                                     "\n  - ZIP: " + FormatByteSize(zipBytes) +
                                     "\n  - Descomprimido: " + FormatByteSize(uncompressedBytes) +
                                     "\n  - Margen: " + FormatByteSize(safetySlackBytes);
                    // A freeBytes of -1 means there is no figure worth showing, so the free-space
                    // line is left out of the details.
                    if (freeBytes >= 0)
                        details = $"Espacio libre: {FormatByteSize(freeBytes)}   ({source})\n" + details;

                    if (quotaUnreadable)
                    {
                        // The default result is No, so pressing Enter or closing the box declines
                        // the upload.
                        var ask = MessageBox.Show(
                            $"{reason}\n\n{details}\n\n" +
                            "Si tu cuota es menor al parche, la subida podría quedar a medias.\n\n" +
                            "¿Deseas subir el parche de todos modos?",
                            "No se pudo leer la cuota",
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Warning,
                            MessageBoxResult.No);

                        if (ask != MessageBoxResult.Yes)
                        {
                            SetUploadProgress(0, false);
                            LblStatus.Text = "Subida cancelada: espacio no verificado.";
                            AdminDiagnosticLog.Write("[Deploy] Usuario canceló la subida sin cuota fiable.");
                            return;
                        }

                        AdminDiagnosticLog.Write("[Deploy] Usuario eligió subir sin cuota fiable.");
                    }
                    else
                    {
                        SetUploadProgress(0, false);
                        LblStatus.Text = "Subida cancelada: espacio insuficiente.";
                        // Storing the measured figure lets CanStartUpload block a later attempt
                        // even when that attempt cannot read the quota.
                        if (freeBytes >= 0)
                            PersistDetectedHostingFreeBytes(freeBytes);

                        MessageBox.Show(
                            $"{reason}\n\n{details}\n\n" +
                            "NO se inició la subida del parche. Tus updates actuales en el servidor no fueron modificados.\n\n" +
                            "Libera espacio en tu hosting o genera un parche más pequeño.",
                            "Espacio insuficiente",
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                        return;
                    }
                }

                // A reliable reading makes any stored figure from earlier attempts stale.
                // Persisting 0 clears it, because CanStartUpload only uses stored values greater
                // than 0.
                if (hostingSpace.Reliable && _detectedHostingFreeBytes > 0)
                {
                    PersistDetectedHostingFreeBytes(0);
                }

                LblStatus.Text = "Subiendo ZIP y manifiesto...";
                SetUploadProgress(0, false);

                // Upload progress arrives through the Progress callback above, which updates both
                // the bar and the status text.
                await ftpService.UploadZipAndManifestAsync(zipPath, manifestPath, remotePath, progress);

                // Extraer el ZIP en el servidor con el File Manager de cPanel.
                LblStatus.Text = "Extrayendo parche con cPanel...";
                SetUploadProgress(0, true);

                // The extractor gets three candidate hosts: the FTP host field, the base URL and
                // the license domain (an empty string when that domain is null).
                var cpanelHosts = new List<string> { TxtFtpHost.Text, baseUrl, _licenseDomainHost ?? "" };
                var extractProgress = new Progress<int>(p =>
                {
                    SetUploadProgress(p, false);
                    LblStatus.Text = $"Extrayendo parche con cPanel... {p}%";
                });

                AdminDiagnosticLog.Write("[Deploy] Extractor cPanel: remote=" + remotePath + " zip=" + zipName);
                // CancellationToken.None means the extraction cannot be cancelled from this
                // window; the only outcome checked is the Success flag and its Detail.
                CpanelExtractResult extractResult = await new CpanelExtractService(
                    TxtFtpUser.Text,
                    TxtFtpPass.Password).TryExtractAsync(
                        cpanelHosts,
                        remotePath,
                        zipName,
                        extractProgress,
                        CancellationToken.None);
                AdminDiagnosticLog.Write($"[Deploy] Extractor cPanel: ok={extractResult.Success}, detail={extractResult.Detail}");

                if (extractResult.Success)
                {
                    // Once extraction has succeeded, a failure to delete the ZIP is ignored, since
                    // the updates are already in place.
                    try { await ftpService.DeleteRemoteFileAsync(remotePath, zipName); } catch { /* ya borrado */ }

                    LblStatus.Text = "Subida completada.";
                    SetUploadProgress(100, false);
                    MessageBox.Show($"Sincronización completada en:\n{remotePath}\n\nSe subió '{zipName}' y 'manifest.json' y se extrajo con el File Manager de cPanel.");
                    return;
                }

                // Fallback: el File Manager no extrajo -> script deploy_patch.php.
                AdminDiagnosticLog.Write("[Deploy] Fallback a deploy_patch.php");
                LblStatus.Text = "cPanel no extrajo; desplegando con PHP...";
                // Places the deploy script in the remote folder before it is called over HTTP.
                await ftpService.EnsureDeployScriptAsync(remotePath);

                // With the 5-minute timeout, a slow response makes GetAsync throw
                // TaskCanceledException. The candidate loop rethrows it, and it ends up in this
                // handler's TaskCanceledException catch.
                using var httpClient = new HttpClient();
                httpClient.Timeout = TimeSpan.FromMinutes(5);
                httpClient.DefaultRequestHeaders.UserAgent.ParseAdd("MuLauncher-Admin/3.7.3");

                // The zip name and token are URL-encoded so that spaces or reserved characters in
                // either cannot break the query string.
                string token = FtpDeployService.DeployScriptToken;
                string query = $"?file={WebUtility.UrlEncode(zipName)}&token={WebUtility.UrlEncode(token)}";

                LblStatus.Text = "Desplegando parche en el servidor...";
                (bool isSuccess, int statusCode, string body, string lastUrl, List<string> triedUrls) deployResult = await ExecuteDeployScriptWithFallbackAsync(httpClient, baseUrl, TxtFtpHost.Text, remotePath, query);

                // On failure the steps run in order: check whether a timeout hid a successful
                // deploy, inspect the server files, retry once if only the script is missing, then
                // report.
                if (!deployResult.isSuccess)
                {
                    // Común: la red cortó la respuesta pero el servidor ya aplicó el despliegue.
                    if (IsLikelyServerTimeoutResponse(deployResult.statusCode, deployResult.body) &&
                        ftpService is not null && !string.IsNullOrWhiteSpace(remotePath) && !string.IsNullOrWhiteSpace(zipName))
                    {
                        // When a 500 response looks like a gateway or server timeout, the FTP
                        // state is checked before any error is reported.
                        LblStatus.Text = "Verificando estado final del despliegue...";
                        if (await ftpService.WasDeployLikelyAppliedAsync(remotePath, zipName))
                        {
                            LblStatus.Text = "Subida completada.";
                            MessageBox.Show("El servidor devolvió timeout HTTP al final del proceso, pero el parche sí se aplicó correctamente en FTP.");
                            return;
                        }
                    }

                    // Diagnóstico: ¿el script desapareció del servidor y/o el ZIP fue eliminado?
                    LblStatus.Text = "Diagnosticando el fallo del despliegue...";
                    // Both default to true, so if the check throws, neither diagnostic prefix is
                    // added and the plain formatted error is shown.
                    bool scriptExists = true;
                    bool zipStillExists = true;
                    try
                    {
                        (scriptExists, zipStillExists) = await ftpService.CheckDeployArtifactsAsync(remotePath, zipName);
                    }
                    catch { /* si no se puede diagnosticar, seguimos con el error original */ }

                    // El script de despliegue se borró pero el ZIP no: se repone el script y se reintenta UNA vez.
                    if (!scriptExists && zipStillExists && ftpService is not null)
                    {
                        // Only one retry happens: the script is put back and every candidate URL
                        // is tried again.
                        LblStatus.Text = "Reponiendo script de despliegue y reintentando...";
                        await ftpService.EnsureDeployScriptAsync(remotePath);
                        deployResult = await ExecuteDeployScriptWithFallbackAsync(httpClient, baseUrl, TxtFtpHost.Text, remotePath, query);

                        if (deployResult.isSuccess)
                        {
                            LblStatus.Text = "Subida completada.";
                            MessageBox.Show($"Sincronización completada en:\n{remotePath}\n\n(El servidor había eliminado el script de despliegue; se repuso y el parche se aplicó correctamente.)");
                            return;
                        }
                    }

                    // Built from the latest result, which is the retry's result when a retry
                    // happened.
                    string message = DeployErrorFormatter.FormatFailure(deployResult.statusCode, deployResult.body, deployResult.lastUrl, deployResult.triedUrls);
                    // A missing ZIP takes priority over a missing script, because without the ZIP
                    // a retry cannot succeed.
                    if (!zipStillExists)
                    {
                        message = "DIAGNÓSTICO: El ZIP del parche fue ELIMINADO del servidor después de subirse.\n"
                            + "Esto lo hace el antivirus del hosting (Imunify360/ClamAV) al detectar binarios como Main.exe o Main.pdb dentro del ZIP.\n\n"
                            + "Solución: pide a tu proveedor de hosting que excluya la carpeta de updates del escaneo antivirus, o que ponga en lista blanca tus archivos.\n\n"
                            + message;
                    }
                    else if (!scriptExists)
                    {
                        message = "DIAGNÓSTICO: deploy_patch.php fue ELIMINADO del servidor (probable antivirus del hosting) y el reintento también falló.\n\n" + message;
                    }

                    // The logged body is cut to 300 characters; a null body logs as empty.
                    AdminDiagnosticLog.Write($"[Deploy] Fallo despliegue. scriptExists={scriptExists}, zipExists={zipStillExists}, status={deployResult.statusCode}, url={deployResult.lastUrl}, body={deployResult.body?.Substring(0, Math.Min(deployResult.body?.Length ?? 0, 300))}");

                    MessageBox.Show(message, "Error al desplegar parche", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                else
                {
                    LblStatus.Text = "Subida completada.";
                    SetUploadProgress(100, false);
                    MessageBox.Show($"Sincronización completada en:\n{remotePath}\n\nSe subió '{zipName}' y 'manifest.json' y se desplegó en el servidor.");
                }
            }
            catch (TaskCanceledException)
            {
                // If the upload had reached the point where remotePath and zipName were set, the
                // FTP state is checked first, so a deploy that finished despite the timeout is
                // still reported as success.
                if (ftpService is not null && !string.IsNullOrWhiteSpace(remotePath) && !string.IsNullOrWhiteSpace(zipName))
                {
                    LblStatus.Text = "Verificando estado final del despliegue...";
                    if (await ftpService.WasDeployLikelyAppliedAsync(remotePath, zipName))
                    {
                        LblStatus.Text = "Subida completada.";
                        MessageBox.Show("El servidor tardó más de 5 minutos en responder, pero el parche sí se aplicó correctamente.");
                        return;
                    }
                }

                MessageBox.Show("La extracción del parche en el servidor superó el tiempo de espera de 5 minutos. Verifica en tu hosting si el proceso aún está ejecutándose y vuelve a intentar.");
            }
            catch (FtpUploadAbortedException abortedEx)
            {
                // Raised when the hosting cut off the ZIP upload; the counts logged here are shown
                // to the user below.
                AdminDiagnosticLog.Write($"[FTP] Subida cortada. written={abortedEx.BytesWritten}, total={abortedEx.TotalBytes}, likelyQuota={abortedEx.LikelyQuota}");

                string spaceHint = "";
                if (abortedEx.LikelyQuota && abortedEx.BytesWritten > 0)
                {
                    // The bytes that fit are stored as the free-space estimate. For example, 300
                    // MiB written out of 800 MiB stores 300 MiB, and a later attempt without a
                    // reliable quota is blocked by CanStartUpload when it needs more than that.
                    PersistDetectedHostingFreeBytes(abortedEx.BytesWritten);
                    spaceHint = "\n\nLa Central registró " + FormatByteSize(abortedEx.BytesWritten) +
                                " como tu espacio libre real. En el próximo intento cancelará antes de subir si el parche no cabe.";
                }

                LblStatus.Text = "Subida cancelada: espacio insuficiente.";
                MessageBox.Show(
                    "El hosting cortó la subida del ZIP, casi seguro por falta de espacio/cuota de disco.\n\n" +
                    $"Se transfirieron {FormatByteSize(abortedEx.BytesWritten)} de {FormatByteSize(abortedEx.TotalBytes)}.\n\n" +
                    "El ZIP incompleto se eliminó del servidor; tus updates actuales no fueron modificados." +
                    spaceHint +
                    "\n\nLibera espacio en cPanel o genera un parche más pequeño.",
                    "Espacio insuficiente",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                AdminDiagnosticLog.Write($"[FTP] Error: {ex}");
                MessageBox.Show(FormatFtpErrorMessage(ex), "Error FTP", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                // Takes the bar out of indeterminate mode but keeps its current value (0 if the
                // bar is missing), so the last percentage stays visible.
                SetUploadProgress(PbStatus?.Value ?? 0, false);
                BtnUploadFiles.IsEnabled = true;
            }
        }

        /// <summary>
        /// Does nothing without a progress bar. In indeterminate mode Value is left untouched and
        /// the percent label is blanked; otherwise the value is clamped, for example 120 becomes
        /// 100 and -5 becomes 0.
        /// </summary>
        private void SetUploadProgress(double percent, bool indeterminate)
        {
            if (PbStatus is null)
            {
                return;
            }

            PbStatus.IsIndeterminate = indeterminate;

            if (!indeterminate)
            {
                PbStatus.Value = Math.Max(0, Math.Min(100, percent));
            }

            if (LblProgressPercent is not null)
            {
                LblProgressPercent.Text = indeterminate ? "" : $"{PbStatus.Value:0}%";
            }
        }

        /// <summary>
        /// Checks its cases in order, and every path assigns all the out values. A reliable reading
        /// that fits returns true, and a reliable reading that does not fit is a hard block.
        /// Without a reliable reading, a stored figure greater than 0 and below the requirement is
        /// also a hard block. Anything else returns false with quotaUnreadable set, which lets the
        /// caller ask the user. For example, with 764 MiB required: a reliable 500 MiB blocks, an
        /// unreliable reading with a stored 300 MiB blocks, and an unreliable reading with nothing
        /// stored asks.
        /// </summary>
        private bool CanStartUpload(HostingSpaceInfo space, long requiredBytes,
            out string reason, out long freeBytes, out string source, out bool quotaUnreadable)
        {
            quotaUnreadable = false;

            // Lectura fiable: bloquea solo si de verdad no cabe.
            if (space.Reliable && space.FreeBytes >= requiredBytes)
            {
                reason = "";
                freeBytes = space.FreeBytes;
                source = space.Source;
                return true;
            }

            if (space.Reliable)
            {
                reason = "El análisis de espacio del hosting indica que NO hay cuota suficiente para este parche.";
                freeBytes = space.FreeBytes;
                source = space.Source;
                return false;
            }

            // No hubo lectura fiable de la cuota: si un intento previo detectó que NO cabe,
            // se sigue bloqueando con ese dato.
            if (_detectedHostingFreeBytes > 0 && _detectedHostingFreeBytes < requiredBytes)
            {
                reason = "No se pudo leer la cuota de cPanel en este intento, pero un análisis anterior detectó que el hosting no tiene espacio suficiente.";
                freeBytes = _detectedHostingFreeBytes;
                source = "detectado en un intento anterior";
                return false;
            }

            // No se midió la cuota real de la cuenta: se deja subir bajo aviso.
            quotaUnreadable = true;
            reason = "El análisis no pudo leer la cuota real de tu cuenta de hosting.\n" +
                     "El servidor solo informa el disco completo (cientos de GB), no el límite de tu cuenta en cPanel.";
            // Readings of 100 GiB (107,374,182,400 bytes) or more are replaced by -1, so a
            // whole-disk figure is not shown as the account's free space.
            freeBytes = (space.FreeBytes >= 0 && space.FreeBytes < 100L * 1024 * 1024 * 1024)
                ? space.FreeBytes
                : -1;
            source = space.Source;
            return false;
        }

        /// <summary>
        /// Checks the message text in order: quota/disk-full first, then login rejection, then a
        /// generic message. Exception.ToString includes inner exceptions, so patterns nested there
        /// are also matched.
        /// </summary>
        private static string FormatFtpErrorMessage(Exception ex)
        {
            string text = ex.Message ?? "";
            string fullText = ex.ToString();

            if (FtpDeployService.IsQuotaOrDiskFullText(text) || FtpDeployService.IsQuotaOrDiskFullText(fullText))
            {
                return $"El hosting no tiene suficiente espacio/cuota de disco para completar la subida.\n\n" +
                       $"El ZIP incompleto se eliminó para no dañar updates existentes.\n" +
                       $"Libera espacio en cPanel e inténtalo de nuevo.\n\nDetalle: {text}";
            }

            // The "530" check on the full text can match anywhere, including inner exception
            // messages and stack text.
            bool is530 =
                text.Contains("530", StringComparison.OrdinalIgnoreCase) ||
                fullText.Contains("530", StringComparison.OrdinalIgnoreCase) ||
                text.Contains("Login incorrect", StringComparison.OrdinalIgnoreCase) ||
                text.Contains("not logged in", StringComparison.OrdinalIgnoreCase) ||
                text.Contains("Authentication failed", StringComparison.OrdinalIgnoreCase);

            if (is530)
            {
                return "Error FTP 530: el servidor rechazó usuario o contraseña.\n\n" +
                       "Aunque los datos 'parezcan' correctos, revisa esto:\n" +
                       "1) Host: solo el dominio (ej. ftp.tudominio.com), sin ftp:// ni rutas.\n" +
                       "2) Usuario: en cPanel a menudo es usuario@dominio.com (no solo 'usuario').\n" +
                       "3) Contraseña: vuelve a pegarla sin espacios al inicio/final.\n" +
                       "4) Puerto: 21 (FTP/FTPS). Si el hosting exige SFTP (22), la Central usa FTP, no SFTP.\n" +
                       "5) Prueba las mismas credenciales en FileZilla; si FileZilla también falla, el problema es del hosting/cuenta.\n\n" +
                       $"Detalle técnico:\n{text}";
            }

            return $"Error FTP: {text}";
        }

        /// <summary>
        /// True only for status 500 with a non-blank body containing one of these phrases. For
        /// example, 500 with "Request Timeout" gives true, while 502 with the same body gives
        /// false.
        /// </summary>
        private static bool IsLikelyServerTimeoutResponse(int statusCode, string body)
        {
            if (statusCode != 500)
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(body))
            {
                return false;
            }

            return body.Contains("Request Timeout", StringComparison.OrdinalIgnoreCase)
                   || body.Contains("timed out by the server", StringComparison.OrdinalIgnoreCase)
                   || body.Contains("Connection Timeout", StringComparison.OrdinalIgnoreCase)
                   || body.Contains("504 Gateway", StringComparison.OrdinalIgnoreCase)
                   || body.Contains("Operation timed out", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Tries each candidate URL in order and returns at the first 2xx response whose body
        /// contains "OK" in any case. Otherwise it returns the last status and body seen, plus
        /// every URL tried. With no candidates the result is (false, 0, "", "", empty list).
        /// </summary>
        private async Task<(bool isSuccess, int statusCode, string body, string lastUrl, List<string> triedUrls)> ExecuteDeployScriptWithFallbackAsync(
            HttpClient httpClient,
            string baseUrl,
            string ftpHost,
            string remotePath,
            string query)
        {
            int lastStatus = 0;
            string lastBody = "";
            var urlCandidates = BuildDeployScriptUrlCandidates(baseUrl, ftpHost, remotePath);
            string lastUrl = "";
            var triedUrls = new List<string>();

            foreach (var candidate in urlCandidates)
            {
                // The query is appended to the candidate's string form, so a candidate that
                // already carried its own query would produce a malformed URL.
                var finalUrl = candidate.ToString() + query;
                lastUrl = finalUrl;
                triedUrls.Add(finalUrl);

                try
                {
                    var response = await httpClient.GetAsync(finalUrl);
                    var body = await response.Content.ReadAsStringAsync();

                    lastStatus = (int)response.StatusCode;
                    lastBody = body;

                    if (response.IsSuccessStatusCode && body.Contains("OK", StringComparison.OrdinalIgnoreCase))
                    {
                        return (true, lastStatus, body, finalUrl, triedUrls);
                    }
                }
                catch (TaskCanceledException)
                {
                    // Rethrown rather than recorded, so an HttpClient timeout stops the loop and
                    // reaches the caller's timeout handling instead of moving on to the next URL.
                    throw;
                }
                catch (Exception ex)
                {
                    // Other failures are recorded with status 0 and the exception message as the
                    // body, and the loop continues with the next candidate.
                    lastStatus = 0;
                    lastBody = ex.Message;
                }
            }

            return (false, lastStatus, lastBody, lastUrl, triedUrls);
        }

        /// <summary>
        /// Stage one queries the cPanel quota. Stage two uploads a disk-check script and reads it
        /// over HTTP. Stage three queries cPanel again, but only when the script answered without a
        /// reliable reading and cPanel had been unreachable. The finally block removes the
        /// disk-check script on every path. If nothing produced a reading, the result carries only
        /// a Detail message.
        /// </summary>
        private async Task<HostingSpaceInfo> ResolveHostingFreeSpaceAsync(
            FtpDeployService ftpService, string baseUrl, string remotePath)
        {
            var cpanelHosts = new List<string> { TxtFtpHost.Text, baseUrl, _licenseDomainHost ?? "" };

            // 1) cPanel UAPI con reintentos.
            var quotaService = new CpanelQuotaService(TxtFtpUser.Text, TxtFtpPass.Password);
            // Only one attempt is made once the API has been marked unavailable, which happens
            // after an Unauthorized result below; otherwise three attempts are made.
            var quota = await TryGetCpanelQuotaWithRetriesAsync(
                quotaService, cpanelHosts, _cpanelApiUnavailable ? 1 : 3);
            AdminDiagnosticLog.Write($"[Deploy] cPanel UAPI: status={quota.Status}, detail={quota.Detail}");

            switch (quota.Status)
            {
                case CpanelQuotaStatus.Success:
                    PersistCpanelApiUnavailable(false);
                    return new HostingSpaceInfo
                    {
                        Reliable = true,
                        FreeBytes = quota.FreeBytes,
                        Source = "cuota de cPanel",
                        Detail = quota.Detail
                    };

                // An unlimited quota is given as long.MaxValue, so the FreeBytes >= requiredBytes
                // check in CanStartUpload always passes.
                case CpanelQuotaStatus.Unlimited:
                    PersistCpanelApiUnavailable(false);
                    return new HostingSpaceInfo
                    {
                        Reliable = true,
                        FreeBytes = long.MaxValue,
                        Source = "cPanel sin límite de disco",
                        Detail = quota.Detail
                    };

                // Unauthorized marks the API as unavailable for later calls; Unreachable clears
                // that mark, because the failure may be temporary.
                case CpanelQuotaStatus.Unauthorized:
                    PersistCpanelApiUnavailable(true);
                    break;

                case CpanelQuotaStatus.Unreachable:
                    PersistCpanelApiUnavailable(false);
                    break;
            }

            // 2) Fallback PHP: subir check_disk.php y consultarlo por HTTP.
            try
            {
                // An exception here skips the PHP stage. It still runs the finally cleanup, then
                // propagates to the caller.
                await ftpService.EnsureDiskCheckScriptAsync(remotePath);

                using var httpClient = new HttpClient();
                httpClient.Timeout = TimeSpan.FromSeconds(45);
                httpClient.DefaultRequestHeaders.UserAgent.ParseAdd("MuLauncher-Admin/3.7.3");

                string query = "?token=" + WebUtility.UrlEncode(FtpDeployService.DeployScriptToken);

                HostingSpaceInfo? phpSpace = null;
                for (int attempt = 1; attempt <= 3; attempt++)
                {
                    if (attempt > 1)
                    {
                        // Waits before each retry: 800 ms before attempt 2 and 1600 ms before
                        // attempt 3.
                        await Task.Delay(800 * (attempt - 1));
                    }

                    // A null result means the script gave no usable answer and is retried; a
                    // non-null result ends the loop, either by returning or by the break below.
                    phpSpace = await TryReadDiskCheckAsync(httpClient, baseUrl, remotePath, query);
                    if (phpSpace is not null)
                    {
                        AdminDiagnosticLog.Write($"[Deploy] PHP check_disk intento={attempt}: reliable={phpSpace.Reliable}, free={phpSpace.FreeBytes}, detail={phpSpace.Detail}");
                        if (!phpSpace.Reliable)
                        {
                            // El script respondió sin lectura fiable: no se reintenta.
                            break;
                        }

                        return phpSpace;
                    }
                }

                // 3) Si cPanel no respondió antes, se vuelve a consultar su cuota.
                if (phpSpace is not null && !phpSpace.Reliable &&
                    quota.Status == CpanelQuotaStatus.Unreachable)
                {
                    var retryQuota = await TryGetCpanelQuotaWithRetriesAsync(
                        quotaService, cpanelHosts, 2);
                    AdminDiagnosticLog.Write($"[Deploy] cPanel UAPI reintento tras PHP: status={retryQuota.Status}, detail={retryQuota.Detail}");

                    if (retryQuota.Status == CpanelQuotaStatus.Success)
                    {
                        PersistCpanelApiUnavailable(false);
                        return new HostingSpaceInfo
                        {
                            Reliable = true,
                            FreeBytes = retryQuota.FreeBytes,
                            Source = "cuota de cPanel",
                            Detail = retryQuota.Detail
                        };
                    }

                    if (retryQuota.Status == CpanelQuotaStatus.Unlimited)
                    {
                        PersistCpanelApiUnavailable(false);
                        return new HostingSpaceInfo
                        {
                            Reliable = true,
                            FreeBytes = long.MaxValue,
                            Source = "cPanel sin límite de disco",
                            Detail = retryQuota.Detail
                        };
                    }
                }

                // Returns the unreliable PHP reading when the second quota query was skipped or
                // also failed, so the caller can still show its figure.
                if (phpSpace is not null)
                {
                    return phpSpace;
                }
            }
            finally
            {
                // Deletion errors are swallowed so that cleanup cannot replace a result or an
                // exception from the stages above.
                try { await ftpService.DeleteRemoteFileAsync(remotePath, FtpDeployService.DiskCheckScriptFileName); } catch { }
            }

            // Reached only when both the cPanel and PHP stages produced no reading.
            return new HostingSpaceInfo { Detail = "Ningún método pudo leer el espacio libre." };
        }
    }
}
