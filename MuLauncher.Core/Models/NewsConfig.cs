using System.Collections.Generic;

namespace MuLauncher.Core.Models
{
    /// <summary>
    /// The news and complements file (news_config.xml, XmlSerializer): news dropdown, mapped news
    /// panel, marquee text, social bar and rankings. Defaults are those the admin fills in.
    /// </summary>
    public class NewsConfig
    {
        /// <summary>
        /// Every Show and Enable flag starts false, so each feature stays off unless the file turns
        /// it on.
        /// </summary>
        public bool ShowNewsButton { get; set; }
        public string ButtonText { get; set; } = "";
        public bool ShowMappedNewsPanel { get; set; }
        public bool EnableAzorCmsAutoNews { get; set; }
        /// <summary>
        /// Both CMS providers default to WebEngine, and their base URLs start empty.
        /// </summary>
        public string NewsCmsProvider { get; set; } = "WebEngine";
        public string NewsCmsBaseUrl { get; set; } = "";
        /// <summary>
        /// The news list defaults to 5 items, and each ranking count defaults to 10.
        /// </summary>
        public int NewsMaxItems { get; set; } = 5;
        public string MainMarqueeNews { get; set; } = "";
        public bool DisableMarquee { get; set; }

        /// <summary>
        /// Colours are hex strings such as #1F1F1F. Each panel defaults to white title and item
        /// text, a light grey pre-title and a dark background.
        /// </summary>
        public string NewsPanelTitleColor { get; set; } = "#FFFFFF";
        public string NewsPanelPreTitleColor { get; set; } = "#CFCFCF";
        public string NewsPanelItemColor { get; set; } = "#FFFFFF";
        public string NewsPanelBgColor { get; set; } = "#1F1F1F";
        /// <summary>
        /// Each background opacity defaults to 65. Panel positions and sizes start at 0.
        /// </summary>
        public int NewsPanelBgOpacity { get; set; } = 65;
        public int NewsPanelX { get; set; }
        public int NewsPanelY { get; set; }
        public int NewsPanelWidth { get; set; }
        public int NewsPanelHeight { get; set; }
        public bool NewsPanelCollapsed { get; set; }

        public string SocialBarOrientation { get; set; } = "Horizontal";
        public string RankingCmsProvider { get; set; } = "WebEngine";
        public string RankingCmsBaseUrl { get; set; } = "";

        /// <summary>
        /// Reset, guild and master rankings each repeat the same fields: show flag, URL, count,
        /// four colours, opacity, bounds and collapsed state.
        /// </summary>
        public bool ShowResetRanking { get; set; }
        public string ResetRankingUrl { get; set; } = "";
        public int ResetRankingCount { get; set; } = 10;
        public string ResetRankingTitleColor { get; set; } = "#FFFFFF";
        public string ResetRankingPreTitleColor { get; set; } = "#CFCFCF";
        public string ResetRankingTextColor { get; set; } = "#FFFFFF";
        public string ResetRankingBgColor { get; set; } = "#1F1F1F";
        public int ResetRankingBgOpacity { get; set; } = 65;
        public int ResetRankingX { get; set; }
        public int ResetRankingY { get; set; }
        public int ResetRankingWidth { get; set; }
        public int ResetRankingHeight { get; set; }
        public bool ResetRankingCollapsed { get; set; }

        public bool ShowGuildRanking { get; set; }
        public string GuildRankingUrl { get; set; } = "";
        public int GuildRankingCount { get; set; } = 10;
        public string GuildRankingTitleColor { get; set; } = "#FFFFFF";
        public string GuildRankingPreTitleColor { get; set; } = "#CFCFCF";
        public string GuildRankingTextColor { get; set; } = "#FFFFFF";
        public string GuildRankingBgColor { get; set; } = "#1F1F1F";
        public int GuildRankingBgOpacity { get; set; } = 65;
        public int GuildRankingX { get; set; }
        public int GuildRankingY { get; set; }
        public int GuildRankingWidth { get; set; }
        public int GuildRankingHeight { get; set; }
        public bool GuildRankingCollapsed { get; set; }

        public bool ShowMasterRanking { get; set; }
        public string MasterRankingUrl { get; set; } = "";
        public int MasterRankingCount { get; set; } = 10;
        public string MasterRankingTitleColor { get; set; } = "#FFFFFF";
        public string MasterRankingPreTitleColor { get; set; } = "#CFCFCF";
        public string MasterRankingTextColor { get; set; } = "#FFFFFF";
        public string MasterRankingBgColor { get; set; } = "#1F1F1F";
        public int MasterRankingBgOpacity { get; set; } = 65;
        public int MasterRankingX { get; set; }
        public int MasterRankingY { get; set; }
        public int MasterRankingWidth { get; set; }
        public int MasterRankingHeight { get; set; }
        public bool MasterRankingCollapsed { get; set; }

        /// <summary>
        /// Both lists start non-null and empty, so a file without these elements yields empty
        /// lists.
        /// </summary>
        public List<NewsItem> Items { get; set; } = new List<NewsItem>();
        public List<SocialMediaItem> SocialMediaItems { get; set; } = new List<SocialMediaItem>();
    }
}
