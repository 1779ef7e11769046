using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MuLauncher
{
    /// <summary>
    /// Visual options of a launcher button, read by the button style templates
    /// (Resources/ButtonStyles*.xaml): corner radius, background opacity, hidden border, hover glow
    /// and text zoom. The templates name their parts "glow", "backgroundLayer", "border" and
    /// "contentPresenter".
    /// </summary>
    public static class ButtonVisualOptions
    {
        private const double TextZoomScale = 1.1;

        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.RegisterAttached(
                "CornerRadius", typeof(CornerRadius), typeof(ButtonVisualOptions),
                new FrameworkPropertyMetadata(new CornerRadius(0)));

        public static readonly DependencyProperty BackgroundOpacityProperty =
            DependencyProperty.RegisterAttached(
                "BackgroundOpacity", typeof(double), typeof(ButtonVisualOptions),
                new FrameworkPropertyMetadata(1.0));

        public static readonly DependencyProperty HideBorderProperty =
            DependencyProperty.RegisterAttached(
                "HideBorder", typeof(bool), typeof(ButtonVisualOptions),
                new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty HoverGlowBrushProperty =
            DependencyProperty.RegisterAttached(
                "HoverGlowBrush", typeof(Brush), typeof(ButtonVisualOptions),
                new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty EnableHoverGlowProperty =
            DependencyProperty.RegisterAttached(
                "EnableHoverGlow", typeof(bool), typeof(ButtonVisualOptions),
                new FrameworkPropertyMetadata(true));

        public static readonly DependencyProperty EnableTextZoomProperty =
            DependencyProperty.RegisterAttached(
                "EnableTextZoom", typeof(bool), typeof(ButtonVisualOptions),
                new FrameworkPropertyMetadata(false));

        // Marks a button whose MouseEnter/MouseLeave are already hooked by EnsureHoverBehavior.
        private static readonly DependencyProperty HoverBehaviorAttachedProperty =
            DependencyProperty.RegisterAttached(
                "HoverBehaviorAttached", typeof(bool), typeof(ButtonVisualOptions),
                new FrameworkPropertyMetadata(false));

        public static CornerRadius GetCornerRadius(DependencyObject element) => (CornerRadius)element.GetValue(CornerRadiusProperty);
        public static void SetCornerRadius(DependencyObject element, CornerRadius value) => element.SetValue(CornerRadiusProperty, value);

        public static double GetBackgroundOpacity(DependencyObject element) => (double)element.GetValue(BackgroundOpacityProperty);
        public static void SetBackgroundOpacity(DependencyObject element, double value) => element.SetValue(BackgroundOpacityProperty, value);

        public static bool GetHideBorder(DependencyObject element) => (bool)element.GetValue(HideBorderProperty);
        public static void SetHideBorder(DependencyObject element, bool value) => element.SetValue(HideBorderProperty, value);

        public static Brush? GetHoverGlowBrush(DependencyObject element) => (Brush?)element.GetValue(HoverGlowBrushProperty);
        public static void SetHoverGlowBrush(DependencyObject element, Brush? value) => element.SetValue(HoverGlowBrushProperty, value);

        public static bool GetEnableHoverGlow(DependencyObject element) => (bool)element.GetValue(EnableHoverGlowProperty);
        public static void SetEnableHoverGlow(DependencyObject element, bool value) => element.SetValue(EnableHoverGlowProperty, value);

        public static bool GetEnableTextZoom(DependencyObject element) => (bool)element.GetValue(EnableTextZoomProperty);
        public static void SetEnableTextZoom(DependencyObject element, bool value) => element.SetValue(EnableTextZoomProperty, value);

        /// <summary>
        /// Builds the template if needed, makes sure the hover handlers are hooked and shows the
        /// hover state that matches the current mouse position with the current options.
        /// </summary>
        public static void RefreshButtonVisualState(Button button)
        {
            button.ApplyTemplate();
            EnsureHoverBehavior(button);
            ApplyHoverEffects(button, button.IsMouseOver);
        }

        /// <summary>
        /// Shows the "glow" part while the mouse is over the button and the glow is enabled, and
        /// enlarges the content while the mouse is over it and the text zoom is enabled.
        /// </summary>
        public static void ApplyHoverEffects(Button button, bool isMouseOver)
        {
            var template = button.Template;
            if (template == null)
            {
                return;
            }

            if (template.FindName("glow", button) is Border glow)
            {
                glow.Visibility = isMouseOver && GetEnableHoverGlow(button) && GetHoverGlowBrush(button) != null
                    ? Visibility.Visible
                    : Visibility.Hidden;
            }

            if (template.FindName("contentPresenter", button) is UIElement content)
            {
                double scale = isMouseOver && GetEnableTextZoom(button) ? TextZoomScale : 1.0;
                content.RenderTransformOrigin = new Point(0.5, 0.5);
                content.RenderTransform = new ScaleTransform(scale, scale);
            }
        }

        /// <summary>
        /// Hooks MouseEnter/MouseLeave of the button once, so the hover effects follow the mouse.
        /// </summary>
        public static void EnsureHoverBehavior(Button button)
        {
            if ((bool)button.GetValue(HoverBehaviorAttachedProperty))
            {
                return;
            }

            button.SetValue(HoverBehaviorAttachedProperty, true);
            button.MouseEnter += OnButtonMouseEnter;
            button.MouseLeave += OnButtonMouseLeave;
        }

        private static void OnButtonMouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is Button button)
            {
                ApplyHoverEffects(button, true);
            }
        }

        private static void OnButtonMouseLeave(object sender, MouseEventArgs e)
        {
            if (sender is Button button)
            {
                ApplyHoverEffects(button, false);
            }
        }
    }
}
