/*
 * Applies launcher button options in two layers: ButtonVisualOptions attached properties on the
 * button, and direct values on the template parts "backgroundLayer", "border" and "glow".
 * ApplyButtonVisualOptions sets both right away, then queues the template part values once more at
 * Loaded priority on the button's dispatcher. The hex helpers turn colour text into brushes and
 * return a fallback instead of throwing. CreateRankingBackground rebuilds a parsed colour with a
 * chosen alpha.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MuLauncher
{
    /// <summary>
    /// Brush and button helpers that the launcher and its designer in the admin share, reached
    /// through a static using in each program.
    /// </summary>
    public static class LauncherVisuals
    {
        /// <summary>
        /// bgOpacity is a percentage clamped to 0–100, e.g. 150 gives opacity 1.0 and -5 gives 0.
        /// An unparsable hoverGlowColor gives a transparent brush, which is still non-null, so the
        /// glow part is shown on hover but draws nothing.
        /// </summary>
        public static void ApplyButtonVisualOptions(
            System.Windows.Controls.Button? button,
            int bgOpacity,
            bool hideBorder,
            string hoverGlowColor,
            double? fontSize = null,
            bool disableHoverGlow = false,
            bool enableTextZoom = false)
        {
            if (button == null) return;

            int normalizedOpacity = Math.Clamp(bgOpacity, 0, 100);
            ButtonVisualOptions.SetBackgroundOpacity(button, normalizedOpacity / 100.0);
            ButtonVisualOptions.SetHideBorder(button, hideBorder);
            ButtonVisualOptions.SetHoverGlowBrush(button, GetButtonOptionBrushFromHex(hoverGlowColor, Brushes.Transparent));
            ButtonVisualOptions.SetEnableHoverGlow(button, !disableHoverGlow);
            ButtonVisualOptions.SetEnableTextZoom(button, enableTextZoom);

            // When the border is not hidden, ClearValue drops the local values so the style's
            // border brush and thickness apply again.
            if (hideBorder)
            {
                button.BorderBrush = Brushes.Transparent;
                button.BorderThickness = new Thickness(0);
            }
            else
            {
                button.ClearValue(System.Windows.Controls.Button.BorderBrushProperty);
                button.ClearValue(System.Windows.Controls.Button.BorderThicknessProperty);
            }

            // A null or non-positive fontSize keeps the current size.
            if (fontSize.HasValue && fontSize.Value > 0)
            {
                button.FontSize = fontSize.Value;
            }

            // This builds the template and hooks the hover handlers before the named parts are
            // looked up.
            ButtonVisualOptions.RefreshButtonVisualState(button);
            ApplyTemplateVisualOptions(button, normalizedOpacity, hideBorder);

            // The closure captures the button and the already-clamped percent, so the queued call
            // applies the same values.
            button.Dispatcher.BeginInvoke(new Action(() => ApplyTemplateVisualOptions(button, normalizedOpacity, hideBorder)), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Writes straight to named template parts; a part the template lacks is skipped.
        /// </summary>
        private static void ApplyTemplateVisualOptions(
            System.Windows.Controls.Button button,
            int opacityPercent,
            bool hideBorder)
        {
            button.ApplyTemplate();

            if (button.Template.FindName("backgroundLayer", button) is Border backgroundLayer)
            {
                backgroundLayer.Opacity = opacityPercent / 100.0;
            }

            if (button.Template.FindName("border", button) is Border baseBorder)
            {
                if (hideBorder)
                {
                    baseBorder.BorderThickness = new Thickness(0);
                    baseBorder.BorderBrush = Brushes.Transparent;
                }
                else
                {
                    // Clearing restores whatever the template itself gives the part.
                    baseBorder.ClearValue(Border.BorderThicknessProperty);
                    baseBorder.ClearValue(Border.BorderBrushProperty);
                }
            }

            if (button.Template.FindName("glow", button) is Border glow)
            {
                // The glow's thickness goes back to the template value on every call.
                glow.ClearValue(Border.BorderThicknessProperty);
            }

            // Shows the hover state that matches the current mouse position with the new option
            // values.
            ButtonVisualOptions.ApplyHoverEffects(button, button.IsMouseOver);
        }

        /// <summary>
        /// Never actually returns null: a non-solid fallback is replaced by Brushes.Transparent.
        /// </summary>
        public static SolidColorBrush? GetButtonOptionBrushFromHex(string? color, Brush fallback)
        {
            if (!string.IsNullOrWhiteSpace(color))
            {
                try
                {
                    if (new BrushConverter().ConvertFromString(color) is SolidColorBrush brush)
                    {
                        return brush;
                    }
                }
                catch
                {
                    // ignore invalid color input and fall back below
                }
            }

            return fallback as SolidColorBrush ?? Brushes.Transparent;
        }

        /// <summary>
        /// Unlike the method above, this returns the fallback unchanged, whatever brush type it is.
        /// </summary>
        public static Brush GetBrushFromHex(string color, Brush fallback)
        {
            if (!string.IsNullOrWhiteSpace(color))
            {
                try
                {
                    var converted = new BrushConverter().ConvertFromString(color) as SolidColorBrush;
                    if (converted != null) return converted;
                }
                catch
                {
                }
            }

            return fallback;
        }

        /// <summary>
        /// Example: "#FF0000" at 50 gives alpha Math.Round(127.5) = 128, so the result is red at
        /// about half opacity; any alpha in the text is replaced.
        /// </summary>
        public static Brush CreateRankingBackground(string hexColor, int opacityPercent)
        {
            var parsed = GetBrushFromHex(hexColor, Brushes.Transparent) as SolidColorBrush;
            if (parsed == null) return Brushes.Transparent;

            var safeOpacity = Math.Clamp(opacityPercent, 0, 100);
            var alpha = (byte)Math.Round(255 * (safeOpacity / 100.0));

            return new SolidColorBrush(Color.FromArgb(alpha, parsed.Color.R, parsed.Color.G, parsed.Color.B));
        }

        /// <summary>
        /// Before layout, ActualHeight is 0, so 34 is used instead.
        /// </summary>
        public static double GetCollapsedHeight(FrameworkElement header)
        {
            if (header.ActualHeight > 0)
            {
                return header.ActualHeight;
            }

            return 34;
        }
    }
}
