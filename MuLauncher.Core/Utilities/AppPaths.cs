using System;

namespace MuLauncher.Core.Utilities
{
    /// <summary>
    /// Folder of the running program, independent of the working directory.
    /// </summary>
    public static class AppPaths
    {
        public static string AppDirectory => AppContext.BaseDirectory;
    }
}
