// Stand-in for the maker's Utilities library: appends exceptions to Log.txt in the working folder.
using System;
using System.IO;

namespace Utilities {
    public static class LogHelper {
        private static readonly object FileLock = new object();

        public static void Exception(string name, Exception exception) {
            lock (FileLock)
                File.AppendAllText("Log.txt", $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {name}: {exception}{Environment.NewLine}");
        }
    }
}
