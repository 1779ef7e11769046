/*
 * Provides the snapping and alignment helpers for the simulator canvas. While an element is
 * dragged or resized, CheckAlignment scans the other positioned children whose names start with
 * "Sim" and records in shared fields the nearest snap position on each axis and the child whose
 * center is closest. It draws dashed cyan guides on AlignmentCanvas when a snap is within
 * _guideThreshold and lists Alt shortcuts in a helper box. Window_KeyDown later applies those
 * stored fields to the dragged or selected element, so its results reflect the last CheckAlignment
 * call. ApplyResizeAutoSnap separately pulls a resized edge onto a nearby neighbour edge when auto
 * snap is on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace MuLauncher.Admin
{
    public partial class MainWindow
    {
        /// <summary>
        /// Moves only the edge being resized, chosen by the sign of dirX and dirY, onto the nearest
        /// neighbour edge at most 2 units away, and keeps the opposite edge fixed. A zero direction
        /// leaves that axis untouched.
        /// </summary>
        private void ApplyResizeAutoSnap(FrameworkElement element, double dirX, double dirY)
        {
            if (!IsAutoSnapEnabled()) return;

            double left = System.Windows.Controls.Canvas.GetLeft(element);
            double top = System.Windows.Controls.Canvas.GetTop(element);
            // An unset Canvas position reads as NaN, and the Canvas renders such an element at 0,
            // so 0 is used.
            if (double.IsNaN(left)) left = 0;
            if (double.IsNaN(top)) top = 0;

            // An explicit Width wins when set. When Width is NaN or 0, the comparison fails and
            // the layout-computed ActualWidth is used instead.
            double w = element.Width > 0 ? element.Width : element.ActualWidth;
            double h = element.Height > 0 ? element.Height : element.ActualHeight;
            double right = left + w;
            double bottom = top + h;

            var xCoords = new List<double>();
            var yCoords = new List<double>();

            foreach (FrameworkElement child in SimulatorCanvas.Children)
            {
                // The element itself and the background image are skipped so the element never
                // snaps to its own edges.
                if (child == element || child == SimBackgroundImage) continue;
                if (child.Name?.StartsWith("Sim") != true) continue;

                double cLeft = System.Windows.Controls.Canvas.GetLeft(child);
                double cTop = System.Windows.Controls.Canvas.GetTop(child);
                if (double.IsNaN(cLeft) || double.IsNaN(cTop)) continue;

                double cRight = cLeft + child.ActualWidth;
                double cBottom = cTop + child.ActualHeight;

                // Both edges of each neighbour are candidates, so an edge can line up flush with a
                // matching edge or butt against the opposite one.
                xCoords.Add(cLeft);
                xCoords.Add(cRight);
                yCoords.Add(cTop);
                yCoords.Add(cBottom);
            }

            if (dirX > 0) // Resizing from right
            {
                // Example: left 100 and width 48 give right 148. A neighbour edge at 150 lies
                // within 2, so Width becomes 50. NaN means no candidate, and Math.Max keeps the
                // width at least 1.
                double snap = xCoords.Where(v => Math.Abs(v - right) <= 2.0).OrderBy(v => Math.Abs(v - right)).FirstOrDefault(double.NaN);
                if (!double.IsNaN(snap)) element.Width = Math.Max(1, snap - left);
            }
            else if (dirX < 0) // Resizing from left
            {
                double snap = xCoords.Where(v => Math.Abs(v - left) <= 2.0).OrderBy(v => Math.Abs(v - left)).FirstOrDefault(double.NaN);
                if (!double.IsNaN(snap))
                {
                    // Changing Left and Width together keeps the right edge in place. With left
                    // 100, right 148 and a candidate at 99, Left becomes 99 and Width becomes 49.
                    System.Windows.Controls.Canvas.SetLeft(element, snap);
                    element.Width = Math.Max(1, right - snap);
                }
            }

            if (dirY > 0) // Resizing from bottom
            {
                double snap = yCoords.Where(v => Math.Abs(v - bottom) <= 2.0).OrderBy(v => Math.Abs(v - bottom)).FirstOrDefault(double.NaN);
                if (!double.IsNaN(snap)) element.Height = Math.Max(1, snap - top);
            }
            else if (dirY < 0) // Resizing from top
            {
                double snap = yCoords.Where(v => Math.Abs(v - top) <= 2.0).OrderBy(v => Math.Abs(v - top)).FirstOrDefault(double.NaN);
                if (!double.IsNaN(snap))
                {
                    // As on the left side, Top moves and Height absorbs the difference so the
                    // bottom edge stays where it was.
                    System.Windows.Controls.Canvas.SetTop(element, snap);
                    element.Height = Math.Max(1, bottom - snap);
                }
            }
        }

        /// <summary>
        /// Finds, for a proposed top-left position, the best snap on each axis across all
        /// qualifying children and stores it in _snapX, _snapY, _bestDeltaX and _bestDeltaY. While
        /// resizing, a guide is drawn only on an axis with a non-zero resize direction, but both
        /// snap values are still computed.
        /// </summary>
        private void CheckAlignment(FrameworkElement dragged, double left, double top, bool isResizing = false, double resizeDirX = 0, double resizeDirY = 0)
        {
            if (AlignmentCanvas == null) return;
            // Guides from the previous call are removed so that only those for the current
            // position remain.
            AlignmentCanvas.Children.Clear();

            // These defaults mean "stay put": with no qualifying child, Alt+H and Alt+V leave the
            // element where it is.
            _snapX = left;
            _snapY = top;
            _bestDeltaX = double.MaxValue;
            _bestDeltaY = double.MaxValue;
            _alignTarget = null;

            double dw = dragged.ActualWidth;
            double dh = dragged.ActualHeight;
            double dRight = left + dw;
            double dBottom = top + dh;
            double dCenterX = left + dw / 2.0;
            double dCenterY = top + dh / 2.0;

            var hints = new List<string>();
            FrameworkElement? closestForCentering = null;
            double minFullDist = double.MaxValue;

            bool canHorizontal = !isResizing || Math.Abs(resizeDirX) > 0;
            bool canVertical = !isResizing || Math.Abs(resizeDirY) > 0;

            double actLineX = double.NaN;
            double actLineY = double.NaN;
            double minLineYX = 0;
            double maxLineYX = 0;
            double minLineXY = 0;
            double maxLineXY = 0;

            foreach (FrameworkElement child in SimulatorCanvas.Children)
            {
                if (child == dragged || child == SimBackgroundImage) continue;
                if (child.Name?.StartsWith("Sim") != true) continue;

                double cLeft = System.Windows.Controls.Canvas.GetLeft(child);
                double cTop = System.Windows.Controls.Canvas.GetTop(child);
                if (double.IsNaN(cLeft) || double.IsNaN(cTop)) continue;

                double cw = child.ActualWidth;
                double ch = child.ActualHeight;
                double cRight = cLeft + cw;
                double cBottom = cTop + ch;
                double cCenterX = cLeft + cw / 2.0;
                double cCenterY = cTop + ch / 2.0;

                // Distance check for precise centering (Free Move or Resize)
                double distCenter = Math.Sqrt(Math.Pow(dCenterX - cCenterX, 2) + Math.Pow(dCenterY - cCenterY, 2));
                // The child with the nearest center by Euclidean distance becomes the target for
                // centering and size cloning. This is chosen independently of which child gives
                // the best edge snap.
                if (distCenter < minFullDist)
                {
                    minFullDist = distCenter;
                    closestForCentering = child;
                }

                // X points to check to snap (Nearest magnetic possibility)
                var pointsX = new[]
                {
                    new { Val = cLeft, Snap = cLeft },
                    new { Val = cRight, Snap = cRight - dw },
                    new { Val = cRight, Snap = cRight },
                    new { Val = cLeft, Snap = cLeft - dw },
                    new { Val = cCenterX, Snap = cCenterX - dw / 2.0 }
                };

                // The five candidates put the dragged left edge on the child's left, its right
                // edge on the child's right, its left edge on the child's right, its right edge on
                // the child's left, or align the two centers. Val is where the guide is drawn and
                // Snap is the resulting Left. Example: for a child spanning 200 to 260 and dw 40,
                // right-to-right gives Snap 220 with the guide at 260.
                foreach (var pX in pointsX)
                {
                    // The gap is how far the snap moves the element. Strict < keeps the first
                    // candidate on ties.
                    double dist = Math.Abs(left - pX.Snap);

                    if (dist < _bestDeltaX)
                    {
                        _bestDeltaX = dist;
                        _snapX = pX.Snap;
                        actLineX = pX.Val;
                        // The guide spans both elements vertically, with 20 units of overhang at
                        // each end.
                        minLineYX = Math.Min(top, cTop) - 20;
                        maxLineYX = Math.Max(dBottom, cBottom) + 20;
                    }
                }

                // Y points to check to snap
                var pointsY = new[]
                {
                    new { Val = cTop, Snap = cTop },
                    new { Val = cBottom, Snap = cBottom - dh },
                    new { Val = cBottom, Snap = cBottom },
                    new { Val = cTop, Snap = cTop - dh },
                    new { Val = cCenterY, Snap = cCenterY - dh / 2.0 }
                };

                foreach (var pY in pointsY)
                {
                    double dist = Math.Abs(top - pY.Snap);

                    // The same five matches on the vertical axis, compared against the running
                    // minimum across all children seen so far.
                    if (dist < _bestDeltaY)
                    {
                        _bestDeltaY = dist;
                        _snapY = pY.Snap;
                        actLineY = pY.Val;
                        minLineXY = Math.Min(left, cLeft) - 20;
                        maxLineXY = Math.Max(dRight, cRight) + 20;
                    }
                }
            }

            // Draw actual lines if within threshold
            if (canHorizontal && !double.IsNaN(actLineX) && _bestDeltaX <= _guideThreshold)
            {
                // The threshold only decides whether the guide is drawn. _snapX keeps the best
                // candidate even when it is farther away, so Alt+V can still jump to it.
                var lineX = new Line { X1 = actLineX, Y1 = minLineYX, X2 = actLineX, Y2 = maxLineYX };
                lineX.Stroke = Brushes.Cyan;
                lineX.StrokeThickness = 1;
                lineX.StrokeDashArray = new DoubleCollection { 4, 2 };
                AlignmentCanvas.Children.Add(lineX);
            }

            if (canVertical && !double.IsNaN(actLineY) && _bestDeltaY <= _guideThreshold)
            {
                // The horizontal guide spans both elements horizontally, with 20 units of overhang
                // at each end.
                var lineY = new Line { X1 = minLineXY, Y1 = actLineY, X2 = maxLineXY, Y2 = actLineY };
                lineY.Stroke = Brushes.Cyan;
                lineY.StrokeThickness = 1;
                lineY.StrokeDashArray = new DoubleCollection { 4, 2 };
                AlignmentCanvas.Children.Add(lineY);
            }

            // Set alignment properties
            if (closestForCentering != null)
            {
                // The target's size and position are copied now, so the Alt shortcuts use these
                // values rather than the target's live ones.
                _alignTarget = closestForCentering;
                _alignTargetWidth = closestForCentering.ActualWidth;
                _alignTargetHeight = closestForCentering.ActualHeight;
                _alignTargetLeft = System.Windows.Controls.Canvas.GetLeft(closestForCentering);
                _alignTargetTop = System.Windows.Controls.Canvas.GetTop(closestForCentering);

                hints.Add("Alt+H: Snapshot Horizontal ↔");
                hints.Add("Alt+V: Snapshot Vertical ↕");
                // Replace removes every occurrence of "Sim" from the name to give a shorter label.
                hints.Add("Alt+C: Centrar con " + closestForCentering.Name.Replace("Sim", ""));
                hints.Add($"Alt+S: Clonar Tamaño ({_alignTargetWidth:0}x{_alignTargetHeight:0})");

                // The helper box appears whenever any qualifying child exists, however far away it
                // is.
                ShowAlignmentTooltip(hints);
            }
            else
            {
                HideAlignmentTooltip();
            }
        }

        private void ShowAlignmentTooltip(List<string> hints)
        {
            // Missing controls or an empty hint list hide the box instead of showing it empty.
            if (AlignHelperBox == null || TxtAlignHints == null || hints.Count == 0)
            {
                HideAlignmentTooltip();
                return;
            }

            TxtAlignHints.Text = string.Join("\n", hints);
            AlignHelperBox.Visibility = Visibility.Visible;
        }

        private void HideAlignmentTooltip()
        {
            if (AlignHelperBox != null)
            {
                AlignHelperBox.Visibility = Visibility.Collapsed;
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // A drag in progress takes priority over the selection.
            var element = _draggingElement ?? _selectedElement;
            if (element == null) return;

            // Only handle keys if Alt is pressed
            bool altDown = Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt) || e.SystemKey != Key.None;
            // WPF reports Alt combinations as Key.System with the real key in SystemKey, so the
            // SystemKey check catches Alt even when IsKeyDown does not.
            if (!altDown) return;

            bool handled = false;
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;

            switch (key)
            {
                case Key.H: // Horizontal Snap
                    // Alt+H changes only Top, to the last computed _snapY. Alt+V below changes
                    // only Left.
                    System.Windows.Controls.Canvas.SetTop(element, _snapY);
                    handled = true;
                    break;

                case Key.V: // Vertical Snap
                    System.Windows.Controls.Canvas.SetLeft(element, _snapX);
                    handled = true;
                    break;

                case Key.C: // Center with target
                    if (_alignTarget != null)
                    {
                        // The element's current actual size is centered on the stored target
                        // bounds. For a target at left 100 with width 80 and an element of width
                        // 40, Left becomes 120.
                        System.Windows.Controls.Canvas.SetLeft(element, _alignTargetLeft + (_alignTargetWidth / 2.0) - (element.ActualWidth / 2.0));
                        System.Windows.Controls.Canvas.SetTop(element, _alignTargetTop + (_alignTargetHeight / 2.0) - (element.ActualHeight / 2.0));
                        handled = true;
                    }
                    break;

                case Key.W: // Size cloning Width
                    if (_alignTarget != null)
                    {
                        // Alt+W, Alt+E and Alt+S copy the stored target size, and only when
                        // CheckAlignment found a target.
                        element.Width = _alignTargetWidth;
                        handled = true;
                    }
                    break;

                case Key.E: // Size cloning Height
                    if (_alignTarget != null)
                    {
                        element.Height = _alignTargetHeight;
                        handled = true;
                    }
                    break;

                case Key.S: // Full size cloning
                    if (_alignTarget != null)
                    {
                        element.Width = _alignTargetWidth;
                        element.Height = _alignTargetHeight;
                        handled = true;
                    }
                    break;
            }

            if (handled)
            {
                // Marking the key handled stops it from routing further, and the property panel is
                // refreshed to show the new values.
                e.Handled = true;
                UpdatePropertyPanel();
            }
        }
    }
}
