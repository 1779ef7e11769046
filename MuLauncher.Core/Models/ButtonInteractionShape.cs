namespace MuLauncher.Core.Models
{
    /// <summary>
    /// Shape of a launcher button's clickable area.
    /// </summary>
    public enum ButtonInteractionShape
    {
        Rectangle,
        RoundedRectangle,
        Circle,
        Ellipse
    }
}
