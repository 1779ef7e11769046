using System.IO;
using System.IO.Hashing;

namespace MuLauncher.Core.Utilities
{
    /// <summary>
    /// CRC32 of a file as eight uppercase hex digits, the form the update manifest stores.
    /// </summary>
    public static class Crc32Helper
    {
        public static string Compute(string filePath)
        {
            var crc = new Crc32();
            using (var stream = File.OpenRead(filePath))
            {
                crc.Append(stream);
            }
            return crc.GetCurrentHashAsUInt32().ToString("X8");
        }
    }
}
