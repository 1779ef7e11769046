using System;
using System.Collections.Generic;

namespace MuLauncher.Core.Models
{
    /// <summary>
    /// The list of game files; each is fetched from BaseDownloadUrl + "/" + RelativePath.
    /// </summary>
    public class UpdateManifest
    {
        public DateTime CreatedAt { get; set; }
        public string BaseDownloadUrl { get; set; } = "";
        public List<FileEntry> Files { get; set; } = new List<FileEntry>();
    }
}
