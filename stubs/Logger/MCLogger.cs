// Stand-in for the maker's Logger library, which no package registry serves: a logger that
// appends one line per call (time, type, message) to the file named when it is made.
using System;
using System.IO;

namespace Logger
{
    public enum ELogType { Info, Warn, Error }

    public class MCLogger
    {
        private readonly object _lock = new object();

        public MCLogger(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public void WriteLog(ELogType type, string msg)
        {
            lock (_lock)
            {
                File.AppendAllText(Path, $"{DateTime.Now:yyyy/MM/dd HH:mm:ss.fff} [{type}] {msg}{Environment.NewLine}");
            }
        }
    }
}
