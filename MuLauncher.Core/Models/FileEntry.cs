namespace MuLauncher.Core.Models
{
    /// <summary>
    /// One file or directory of the update manifest. Crc32 is Crc32Helper.Compute's text, "0" for
    /// directories.
    /// </summary>
    public class FileEntry
    {
        public string RelativePath { get; set; } = "";
        public string Crc32 { get; set; } = "";
        public long Size { get; set; }
        public bool IsDirectory { get; set; }
    }
}
