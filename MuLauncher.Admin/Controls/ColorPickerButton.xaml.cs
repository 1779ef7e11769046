/*
 * Lets the user pick a colour, either by clicking a preset swatch button or by typing a colour
 * string and pressing Enter. Both paths set the SelectedColor dependency property, uncheck
 * ToggleColor, and then raise ColorChanged. The property-changed callback keeps the ColorPreview
 * swatch and the TxtColorHex label in step with SelectedColor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MuLauncher.Admin.Controls
{
    public partial class ColorPickerButton : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The callback runs only when the value changes, so the Brushes.Black default does not by
        /// itself update the preview or the label.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register(nameof(SelectedColor), typeof(SolidColorBrush), 
                typeof(ColorPickerButton), 
                new PropertyMetadata(Brushes.Black, OnSelectedColorChanged));

        public SolidColorBrush SelectedColor
        {
            get => (SolidColorBrush)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        public event RoutedEventHandler? ColorChanged;

        public ColorPickerButton()
        {
            InitializeComponent();
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ColorPickerButton control && e.NewValue is SolidColorBrush brush)
            {
                control.ColorPreview.Background = brush;
                // Color.ToString() gives "#AARRGGBB", so black shows as "#FF000000".
                control.TxtColorHex.Text = brush.Color.ToString();
            }
        }

        private void Color_Click(object sender, RoutedEventArgs e)
        {
            // The swatch button's own Background is the chosen brush, and buttons with a non-solid
            // background are ignored.
            if (sender is Button btn && btn.Background is SolidColorBrush brush)
            {
                SelectedColor = brush;
                ToggleColor.IsChecked = false;
                // Raised after SelectedColor is set, so handlers read the new value.
                ColorChanged?.Invoke(this, new RoutedEventArgs());
            }
        }

        private void TxtCustomHex_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                try
                {
                    // BrushConverter accepts hex strings such as "#FF0000" as well as named
                    // colours, and rejects text it cannot parse by throwing.
                    var converter = new BrushConverter();
                    if (converter.ConvertFromString(TxtCustomHex.Text) is SolidColorBrush brush)
                    {
                        SelectedColor = brush;
                        ToggleColor.IsChecked = false;
                        ColorChanged?.Invoke(this, new RoutedEventArgs());
                    }
                }
                catch { }
            }
        }
    }
}
