namespace MuLauncher.Core.Models
{
    /// <summary>
    /// A video placed on the launcher. Defaults match ConfigLoader's for a missing field.
    /// </summary>
    public class CustomVideoConfig
    {
        public string Url { get; set; } = "";
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool StartMuted { get; set; } = true;
    }
}
