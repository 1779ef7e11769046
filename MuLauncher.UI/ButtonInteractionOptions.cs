using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MuLauncher.Core.Models;

namespace MuLauncher
{
    /// <summary>
    /// Clickable shape and square bounds of a launcher button. A Circle or Ellipse shape clips the
    /// button to the ellipse that fills its bounds, so clicks outside it do not reach the button;
    /// Rectangle and RoundedRectangle leave the whole bounds clickable.
    /// </summary>
    public static class ButtonInteractionOptions
    {
        public static readonly DependencyProperty InteractionShapeProperty =
            DependencyProperty.RegisterAttached(
                "InteractionShape", typeof(ButtonInteractionShape), typeof(ButtonInteractionOptions),
                new FrameworkPropertyMetadata(ButtonInteractionShape.Rectangle, OnInteractionShapeChanged));

        public static readonly DependencyProperty MaintainSquareBoundsProperty =
            DependencyProperty.RegisterAttached(
                "MaintainSquareBounds", typeof(bool), typeof(ButtonInteractionOptions),
                new FrameworkPropertyMetadata(false));

        public static ButtonInteractionShape GetInteractionShape(DependencyObject element) => (ButtonInteractionShape)element.GetValue(InteractionShapeProperty);
        public static void SetInteractionShape(DependencyObject element, ButtonInteractionShape value) => element.SetValue(InteractionShapeProperty, value);

        public static bool GetMaintainSquareBounds(DependencyObject element) => (bool)element.GetValue(MaintainSquareBoundsProperty);
        public static void SetMaintainSquareBounds(DependencyObject element, bool value) => element.SetValue(MaintainSquareBoundsProperty, value);

        /// <summary>
        /// With MaintainSquareBounds set, makes the button square with the smaller of its width and
        /// height (the explicit size, or the laid-out size where none is set). Without it, or
        /// before the button has any size, nothing changes.
        /// </summary>
        public static void NormalizeButtonBounds(Button button)
        {
            if (!GetMaintainSquareBounds(button))
            {
                return;
            }

            double width = double.IsNaN(button.Width) ? button.ActualWidth : button.Width;
            double height = double.IsNaN(button.Height) ? button.ActualHeight : button.Height;
            double side = Math.Min(width, height);
            if (side <= 0)
            {
                return;
            }

            button.Width = side;
            button.Height = side;
        }

        private static void OnInteractionShapeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not FrameworkElement element)
            {
                return;
            }

            // The handler is removed first so it is never hooked twice.
            element.SizeChanged -= OnElementSizeChanged;
            if (IsElliptic((ButtonInteractionShape)e.NewValue))
            {
                element.SizeChanged += OnElementSizeChanged;
                UpdateClip(element);
            }
            else
            {
                element.ClearValue(UIElement.ClipProperty);
            }
        }

        private static void OnElementSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (sender is FrameworkElement element)
            {
                UpdateClip(element);
            }
        }

        private static bool IsElliptic(ButtonInteractionShape shape)
            => shape == ButtonInteractionShape.Circle || shape == ButtonInteractionShape.Ellipse;

        private static void UpdateClip(FrameworkElement element)
        {
            double radiusX = element.ActualWidth / 2;
            double radiusY = element.ActualHeight / 2;
            var center = new Point(radiusX, radiusY);

            // A circle keeps the round shape on a button that is not square.
            if (GetInteractionShape(element) == ButtonInteractionShape.Circle)
            {
                radiusX = radiusY = Math.Min(radiusX, radiusY);
            }

            element.Clip = new EllipseGeometry(center, radiusX, radiusY);
        }
    }
}
