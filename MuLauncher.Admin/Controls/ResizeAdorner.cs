/*
 * Draws eight 10×10 drag handles on the element it adorns, one at each corner and one at the
 * midpoint of each edge, and resizes that element as they are dragged. Each handle's DragDelta
 * calls Resize with a direction pair whose signs give the edges that handle moves. Resize writes
 * explicit Width and Height values and, for top or left handles, shifts the Canvas Top or Left
 * position so the opposite edge stays put. ResizeChanging fires after every drag step, and
 * ResizeCompleted fires when any handle is released.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace MuLauncher.Admin.Controls
{
    public class ResizeAdorner : Adorner
    {
        /// <summary>
        /// Holds the handles as visual children of the adorner, so that WPF renders them and
        /// hit-tests them.
        /// </summary>
        private VisualCollection _visuals;
        private Thumb _topLeft, _topRight, _bottomLeft, _bottomRight;
        private Thumb _top, _bottom, _left, _right;

        /// <summary>
        /// Gets the adorned element and the direction pair of the handle being dragged.
        /// </summary>
        public event Action<FrameworkElement, double, double>? ResizeChanging;
        public event Action? ResizeCompleted;

        public ResizeAdorner(UIElement adornedElement) : base(adornedElement)
        {
            _visuals = new VisualCollection(this);

            _topLeft = BuildThumb(Cursors.SizeNWSE);
            _topRight = BuildThumb(Cursors.SizeNESW);
            _bottomLeft = BuildThumb(Cursors.SizeNESW);
            _bottomRight = BuildThumb(Cursors.SizeNWSE);
            _top = BuildThumb(Cursors.SizeNS);
            _bottom = BuildThumb(Cursors.SizeNS);
            _left = BuildThumb(Cursors.SizeWE);
            _right = BuildThumb(Cursors.SizeWE);

            _visuals.Add(_topLeft);
            _visuals.Add(_topRight);
            _visuals.Add(_bottomLeft);
            _visuals.Add(_bottomRight);
            _visuals.Add(_top);
            _visuals.Add(_bottom);
            _visuals.Add(_left);
            _visuals.Add(_right);

            // A value of -1 means the handle moves the left or top edge, 1 the right or bottom
            // edge, and 0 leaves that axis alone.
            _topLeft.DragDelta += (s, e) => Resize(-1, -1, e);
            _topRight.DragDelta += (s, e) => Resize(1, -1, e);
            _bottomLeft.DragDelta += (s, e) => Resize(-1, 1, e);
            _bottomRight.DragDelta += (s, e) => Resize(1, 1, e);
            _top.DragDelta += (s, e) => Resize(0, -1, e);
            _bottom.DragDelta += (s, e) => Resize(0, 1, e);
            _left.DragDelta += (s, e) => Resize(-1, 0, e);
            _right.DragDelta += (s, e) => Resize(1, 0, e);

            _topLeft.DragCompleted += (s, e) => ResizeCompleted?.Invoke();
            _topRight.DragCompleted += (s, e) => ResizeCompleted?.Invoke();
            _bottomLeft.DragCompleted += (s, e) => ResizeCompleted?.Invoke();
            _bottomRight.DragCompleted += (s, e) => ResizeCompleted?.Invoke();
            _top.DragCompleted += (s, e) => ResizeCompleted?.Invoke();
            _bottom.DragCompleted += (s, e) => ResizeCompleted?.Invoke();
            _left.DragCompleted += (s, e) => ResizeCompleted?.Invoke();
            _right.DragCompleted += (s, e) => ResizeCompleted?.Invoke();
        }

        private Thumb BuildThumb(Cursor cursor)
        {
            var thumb = new Thumb
            {
                Cursor = cursor,
                Width = 10,
                Height = 10,
                Opacity = 0.6,
                Background = new SolidColorBrush(Colors.Blue),
                BorderBrush = new SolidColorBrush(Colors.White),
                BorderThickness = new Thickness(1)
            };
            return thumb;
        }

        /// <summary>
        /// These two overrides expose _visuals to the visual tree. Without them the handles would
        /// neither draw nor receive mouse input.
        /// </summary>
        protected override int VisualChildrenCount => _visuals.Count;

        protected override Visual GetVisualChild(int index) => _visuals[index];

        /// <summary>
        /// finalSize is the adorned element's size. Each handle is offset by -5 so that it is
        /// centred on its edge point. With w=100, the right handle spans x 95 to 105 and the top
        /// handle starts at x 45.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            double w = finalSize.Width;
            double h = finalSize.Height;

            _topLeft.Arrange(new Rect(-5, -5, 10, 10));
            _topRight.Arrange(new Rect(w - 5, -5, 10, 10));
            _bottomLeft.Arrange(new Rect(-5, h - 5, 10, 10));
            _bottomRight.Arrange(new Rect(w - 5, h - 5, 10, 10));
            _top.Arrange(new Rect(w / 2 - 5, -5, 10, 10));
            _bottom.Arrange(new Rect(w / 2 - 5, h - 5, 10, 10));
            _left.Arrange(new Rect(-5, h / 2 - 5, 10, 10));
            _right.Arrange(new Rect(w - 5, h / 2 - 5, 10, 10));

            return finalSize;
        }

        private void Resize(double dirX, double dirY, DragDeltaEventArgs e)
        {
            // Only FrameworkElement exposes the Width and Height properties this method changes.
            if (AdornedElement is not FrameworkElement element) return;

            // Auto-sized elements have NaN Width or Height, which += cannot grow, so the rendered
            // size is copied in first.
            if (double.IsNaN(element.Width)) element.Width = element.ActualWidth;
            if (double.IsNaN(element.Height)) element.Height = element.ActualHeight;

            double deltaVertical = e.VerticalChange;
            double deltaHorizontal = e.HorizontalChange;

            if (dirY != 0)
            {
                // The axis is skipped when the new size would be zero or less. The other axis is
                // still processed on its own.
                if (element.Height + deltaVertical * dirY > 0)
                {
                    element.Height += deltaVertical * dirY;
                    if (dirY < 0)
                    {
                        // Example: dragging the top handle up 20 gives VerticalChange -20. Height
                        // grows by 20 and Top goes from Top to Top - 20, so the bottom edge stays
                        // fixed.
                        Canvas.SetTop(element, Canvas.GetTop(element) - deltaVertical * dirY);
                    }
                }
            }

            if (dirX != 0)
            {
                if (element.Width + deltaHorizontal * dirX > 0)
                {
                    element.Width += deltaHorizontal * dirX;
                    if (dirX < 0)
                    {
                        Canvas.SetLeft(element, Canvas.GetLeft(element) - deltaHorizontal * dirX);
                    }
                }
            }

            // Fires after each drag step, even when neither axis was changed.
            ResizeChanging?.Invoke(element, dirX, dirY);
        }
    }
}
