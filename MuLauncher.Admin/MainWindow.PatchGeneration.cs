/*
 * Builds an update patch from a source folder when its button is clicked. Inputs are read and
 * validated on the UI thread. A background task then prepares the working directory, builds and
 * signs the manifest, writes manifest.json, zips the working directory and records the last-patch
 * info. SetStatus lets that background work update the status label through the Dispatcher.
 * Control returns to the UI thread for the summary message, and the finally block restores the
 * button and progress bar on every exit path.
 */
using Microsoft.Win32;
using MuLauncher.Core.Models;
using MuLauncher.Admin.Services;
using Newtonsoft.Json;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Windows.Media;
using System.Xml.Serialization;
using FluentFTP;

namespace MuLauncher.Admin;

public partial class MainWindow : Window
{
    /// <summary>
    /// Computed once per process from this assembly's version, with a "v" prefix.
    /// </summary>
    private static readonly string AdminVersion = "v" + FormatVersion(typeof(MainWindow).Assembly.GetName().Version);

    private void SetStatus(string msg)
    {
        // Invoke is synchronous, so the worker waits until the label is updated; LblStatus may
        // only be touched on the UI thread.
        Dispatcher.Invoke(() => LblStatus.Text = msg);
    }

    // Diagnóstico del hosting (cPanel UAPI).
    private sealed class HostingSpaceInfo
    {
        /// <summary>
        /// -1 stands for free space that has not been determined yet.
        /// </summary>
        public long FreeBytes { get; set; } = -1;
        public bool Reliable { get; set; }
        public string Source { get; set; } = "desconocido";
        public string Detail { get; set; } = "";
    }

    // Texto y URL de un botón personalizado.
    private class CustomButtonInfo
    {
        public string Text { get; set; } = "";
        public string Url { get; set; } = "";
    }

    // URL de un video personalizado y si arranca silenciado.
    private class CustomVideoInfo
    {
        public string Url { get; set; } = "";
        public bool StartMuted { get; set; } = true;
    }

    // Fila del Preview de la tabla de rankings.
    private class RankingRow
    {
        public string Col1 { get; set; } = "";
        public string Col2 { get; set; } = "";
        public string Col3 { get; set; } = "";
        public Brush? Foreground { get; set; }
    }

    // Genera el manifiesto firmado y el zip del parche en la carpeta de salida.
    private async void BtnGeneratePatch_Click(object sender, RoutedEventArgs e)
    {
        // Disabling the button prevents overlapping runs; the finally block re-enables it,
        // including after the early returns below.
        BtnGeneratePatch.IsEnabled = false;
        PbGeneratePatch.IsIndeterminate = true;
        PbGeneratePatch.Visibility = Visibility.Visible;

        try
        {
            string sourceDir = TxtSourceDir.Text;
            bool oneDriveMode = TglOneDriveMode?.IsChecked ?? false;
            string outputDir = PatchOutputService.GetOutputDirectory(oneDriveMode);
            string patchName = TxtPatchName.Text;
            string baseUrl = BuildUpdatesBaseUrl();

            if (!Directory.Exists(sourceDir))
            {
                MessageBox.Show("La carpeta del Update no existe. Por favor selecciona una carpeta válida.");
                return;
            }

            if (string.IsNullOrWhiteSpace(baseUrl))
            {
                MessageBox.Show("No se pudo construir la URL base de descarga. Verifica dominio y carpeta de updates en tu panel de licencias.");
                return;
            }

            Directory.CreateDirectory(outputDir);
            LblStatus.Text = oneDriveMode
                ? "Preparando copia temporal (modo OneDrive)..."
                : "Generando Manifiesto firmado (calculando CRC32)...";

            // Gives the dispatcher a chance to render the status text and the progress bar before
            // the long work starts.
            await Task.Yield();

            // Runs off the UI thread, so control values are captured beforehand and status goes
            // only through SetStatus.
            var result = await Task.Run(() =>
            {
                // The returned directory, not sourceDir, is both hashed and zipped, so the
                // manifest and the zip describe the same files.
                string workDir = PatchOutputService.PrepareWorkingSourceDirectory(sourceDir, oneDriveMode, SetStatus);

                SetStatus("Generando Manifiesto firmado (calculando CRC32)...");

                SignedUpdateManifest manifest = _builderService.BuildAndSignManifest(workDir, baseUrl);
                string manifestPath = Path.Combine(outputDir, "manifest.json");
                _builderService.SaveSignedManifest(manifest, manifestPath);

                string zipFileName = PatchOutputService.NormalizeZipFileName(patchName);
                string zipPath = Path.Combine(outputDir, zipFileName);
                // ZipFile.CreateFromDirectory throws if the destination already exists, so an
                // earlier zip with the same name is removed first.
                if (File.Exists(zipPath))
                    File.Delete(zipPath);

                // With includeBaseDirectory false, entry paths are relative to workDir's root.
                ZipFile.CreateFromDirectory(workDir, zipPath, CompressionLevel.Optimal, false);

                // Recorded only after the manifest and the zip have both been written; if an
                // earlier step throws, nothing is saved.
                PatchOutputService.SaveLastPatch(new LastPatchInfo
                {
                    ManifestPath = manifestPath,
                    ZipPath = zipPath,
                    ZipFileName = zipFileName,
                    GeneratedAtUtc = DateTime.UtcNow,
                    UsedOneDriveMode = oneDriveMode
                });

                return (Count: manifest.Manifest.Files.Count, ZipFileName: zipFileName, OutputDir: outputDir);
            });

            // Back on the UI thread after the await, so controls can be accessed directly.
            LblStatus.Text = $"Manifiesto generado: {result.Count} archivos.";
            // {0} receives the output folder and {1} the zip name; the Spanish text is used if the
            // resource key is missing.
            MessageBox.Show(string.Format(
                GetResourceText("MsgPatchGenerated", "¡Listo!\n\nArchivos generados en:\n{0}\n\n1. manifest.json\n2. {1}\n\nPara subirlos al servidor usa \"Subir Archivos al Servidor\"."),
                result.OutputDir, result.ZipFileName));
        }
        catch (Exception ex)
        {
            // Exceptions thrown inside Task.Run are rethrown by the await and reported here.
            MessageBox.Show("Error: " + ex.Message);
        }
        finally
        {
            PbGeneratePatch.IsIndeterminate = false;
            PbGeneratePatch.Visibility = Visibility.Collapsed;
            BtnGeneratePatch.IsEnabled = true;
        }
    }
}
