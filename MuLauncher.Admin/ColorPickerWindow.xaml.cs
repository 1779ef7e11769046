using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MuLauncher.Admin
{
    /// <summary>
    /// Diálogo de color: muestras fijas y un valor hexadecimal (#AARRGGBB o #RRGGBB, el mismo formato
    /// que acepta ColorPickerButton). SelectedColor solo vale cuando ShowDialog devuelve true.
    /// </summary>
    public partial class ColorPickerWindow : Window
    {
        public SolidColorBrush SelectedColor { get; private set; }

        public ColorPickerWindow(SolidColorBrush initialColor)
        {
            InitializeComponent();
            SelectedColor = initialColor;
            Preview.Background = initialColor;
            TxtHex.Text = initialColor.Color.ToString();
        }

        private void Swatch_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Background is SolidColorBrush brush)
            {
                // Escribir el texto actualiza la vista previa y el color elegido.
                TxtHex.Text = brush.Color.ToString();
            }
        }

        private void TxtHex_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Un texto que no es un color deja el último color válido.
            try
            {
                if (new BrushConverter().ConvertFromString(TxtHex.Text.Trim()) is SolidColorBrush brush)
                {
                    SelectedColor = brush;
                    Preview.Background = brush;
                }
            }
            catch { }
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
