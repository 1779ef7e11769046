namespace MuLauncher.Core.Models
{
    /// <summary>
    /// One link of the social bar; Platform is "Discord", "Facebook", "Twitter", "Whatsapp",
    /// "TikTok" or "YouTube".
    /// </summary>
    public class SocialMediaItem
    {
        public string Platform { get; set; } = "";
        public string Url { get; set; } = "";
        public bool IsEnabled { get; set; }
    }
}
