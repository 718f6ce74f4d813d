using System;
using System.IO;

namespace Modian.Tax.Log
{
    /// <summary>
    /// Appends errors to Log.txt and sent payloads to Json.txt beside the program.
    /// </summary>
    public static class LogToFile
    {
        private static readonly object Lock = new object();

        public static void Log(string text)
        {
            Append("Log.txt", text);
        }

        public static void LogJson(string json)
        {
            Append("Json.txt", json);
        }

        private static void Append(string fileName, string text)
        {
            lock (Lock)
            {
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {text}{Environment.NewLine}");
            }
        }
    }
}
