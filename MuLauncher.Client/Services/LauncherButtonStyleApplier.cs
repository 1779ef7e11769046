/*
 * Applies a saved button look to a WPF Button: the style resource found under the normalized key,
 * brushes parsed from color strings, font settings, and attached options for corners, opacity,
 * border, hover glow, text zoom and hit-test shape. The style is assigned before ApplyTemplate, so
 * the named "border" and "borderStroke" parts are looked up in the new template. Hover handling is
 * refreshed last, once everything else is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MuLauncher.Core.Models;

namespace MuLauncher.Client.Services;

public static class LauncherButtonStyleApplier
{
    public static void ApplyFullConfiguration(
        Button button,
        string styleKey,
        string backgroundColor,
        string foregroundColor,
        bool isBold,
        int cornerRadius,
        int bgOpacity,
        bool hideBorder,
        string hoverGlowColor,
        bool disableHoverGlow = false,
        int fontSize = 16,
        bool enableTextZoom = false)
    {
        string normalizedStyleKey = ButtonStyleCatalog.NormalizeStyleKey(styleKey);
        // When no resource matches the key, the button keeps its current style.
        if (Application.Current?.TryFindResource(normalizedStyleKey) is Style style)
        {
            button.Style = style;
        }

        // An unparseable background or foreground leaves the button's existing brush unchanged,
        // unlike the hover glow, which falls back to transparent.
        if (TryGetBrush(backgroundColor, out var background))
        {
            button.Background = background;
        }

        if (TryGetBrush(foregroundColor, out var foreground))
        {
            button.Foreground = foreground;
        }

        button.FontWeight = isBold ? FontWeights.Bold : FontWeights.Normal;
        // A size of zero or less keeps the current font size.
        if (fontSize > 0) button.FontSize = fontSize;
        ButtonVisualOptions.SetCornerRadius(button, new CornerRadius(Math.Max(0, cornerRadius)));
        // Converts a percent to a fraction: 45 gives 0.45, 150 is clamped to 1.0, and -5 to 0.
        ButtonVisualOptions.SetBackgroundOpacity(button, Math.Clamp(bgOpacity, 0, 100) / 100.0);
        ButtonVisualOptions.SetHideBorder(button, hideBorder);
        ButtonVisualOptions.SetEnableHoverGlow(button, !disableHoverGlow);
        ButtonVisualOptions.SetEnableTextZoom(button, enableTextZoom);
        ButtonVisualOptions.SetHoverGlowBrush(
            button,
            TryGetBrush(hoverGlowColor, out var glowBrush) ? glowBrush : Brushes.Transparent);
        // Circular styles get an elliptical interaction shape and square bounds, and all other
        // styles get a rectangle.
        bool isCircularStyle = ButtonStyleCatalog.IsCircularStyle(normalizedStyleKey);
        ButtonInteractionOptions.SetInteractionShape(
            button,
            isCircularStyle ? ButtonInteractionShape.Ellipse : ButtonInteractionShape.Rectangle);
        ButtonInteractionOptions.SetMaintainSquareBounds(button, isCircularStyle);
        if (isCircularStyle)
        {
            ButtonInteractionOptions.NormalizeButtonBounds(button);
        }

        button.ApplyTemplate();

        if (button.Template.FindName("border", button) is Border border && hideBorder)
        {
            border.BorderBrush = Brushes.Transparent;
            border.BorderThickness = new Thickness(0);
        }

        if (button.Template.FindName("borderStroke", button) is System.Windows.Shapes.Ellipse circularBorder && hideBorder)
        {
            circularBorder.Stroke = Brushes.Transparent;
            circularBorder.StrokeThickness = 0;
        }

        ButtonVisualOptions.EnsureHoverBehavior(button);
        ButtonVisualOptions.ApplyHoverEffects(button, button.IsMouseOver);
    }

    private static bool TryGetBrush(string? value, out SolidColorBrush brush)
    {
        try
        {
            // BrushConverter throws on unrecognized text, and the catch turns that into false with
            // a transparent brush.
            if (!string.IsNullOrWhiteSpace(value) &&
                new System.Windows.Media.BrushConverter().ConvertFromString(value) is SolidColorBrush parsedBrush)
            {
                brush = parsedBrush;
                return true;
            }
        }
        catch
        {
        }

        brush = Brushes.Transparent;
        return false;
    }
}
