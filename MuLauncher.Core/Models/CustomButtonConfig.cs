namespace MuLauncher.Core.Models
{
    /// <summary>
    /// A user-defined launcher button. Defaults match ConfigLoader's for a missing field.
    /// </summary>
    public class CustomButtonConfig
    {
        /// <summary>
        /// Strings start empty rather than null.
        /// </summary>
        public string Text { get; set; } = "";
        public string Url { get; set; } = "";
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int CornerRadius { get; set; }
        public string BgColor { get; set; } = "";
        public string FgColor { get; set; } = "";
        public string StyleKey { get; set; } = "";
        public bool IsBold { get; set; }
        /// <summary>
        /// Unlike the other numbers, which start at 0, BgOpacity and FontSize start at 100 and 16
        /// when unset.
        /// </summary>
        public int BgOpacity { get; set; } = 100;
        public bool HideBorder { get; set; }
        public bool DisableHoverGlow { get; set; }
        public bool EnableTextZoom { get; set; }
        public string HoverGlowColor { get; set; } = "";
        public int FontSize { get; set; } = 16;
    }
}
