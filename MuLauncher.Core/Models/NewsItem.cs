namespace MuLauncher.Core.Models
{
    /// <summary>
    /// One entry of the news dropdown.
    /// </summary>
    public class NewsItem
    {
        public string Title { get; set; } = "";
        public string Url { get; set; } = "";
    }
}
