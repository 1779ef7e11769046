/*
 * Code-behind for a window that shows a status line and a download progress bar with a percentage
 * label.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MuLauncher.Client.Services;

namespace MuLauncher.Client
{
    public partial class SelfUpdateProgressWindow : Window
    {
        public SelfUpdateProgressWindow()
        {
            InitializeComponent();
        }

        public void SetStatus(string text)
        {
            TxtStatus.Text = string.IsNullOrWhiteSpace(text) ? "Descargando actualización..." : text;
        }

        public void SetProgress(double? percent)
        {
            // Null or NaN switches the bar to indeterminate and blanks the label. Any other value
            // is clamped to 0–100, so 123.4 shows as 100 and "100%", and 49.6 shows as "50%"
            // because the "0" format rounds.
            if (!percent.HasValue || double.IsNaN(percent.Value))
            {
                DownloadProgressBar.IsIndeterminate = true;
                TxtPercent.Text = "";
                return;
            }

            double clamped = Math.Max(0, Math.Min(100, percent.Value));
            DownloadProgressBar.IsIndeterminate = false;
            DownloadProgressBar.Value = clamped;
            TxtPercent.Text = clamped.ToString("0") + "%";
        }
    }
}
