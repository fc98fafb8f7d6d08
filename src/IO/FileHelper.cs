/*
 * Static helpers for file-system checks and timestamped log appends; the two-argument WriteToLog
 * splits a full path and defers to the three-argument overload, which creates the folder first.
 */
using System;
using System.Linq;
using System.IO;

namespace ObviRio.IO
{
	public static class FileHelper
	{
		public static bool DirectoryEmpty(string directory)
		{
			// A missing directory counts as empty.
			return !Directory.Exists(directory) || (Directory.GetFiles(directory).Count() == 0 && Directory.GetDirectories(directory).Count() == 0);
		}

		public static long GetFileSize(string file)
		{
            FileInfo info = new FileInfo(file);

            return info.Length;
		}

        public static void WriteToLog(string logPath, string logFileName, string contents)
        {
            // An empty logPath skips creation, so the log lands in the working directory.
            if (!string.IsNullOrEmpty(logPath) && !Directory.Exists(logPath)) Directory.CreateDirectory(logPath);

            string f = Path.Combine(logPath, logFileName);

            File.AppendAllText(f, string.Format("{0}:\r\n {1}\r\n\r\n", DateTime.Now, contents));
        }

        public static void WriteToLog(string logFilePath, string contents)
        {
            WriteToLog(Path.GetDirectoryName(logFilePath), Path.GetFileName(logFilePath), contents);
        }

        /// <summary>
        /// Calls within the same millisecond return the same name.
        /// </summary>
        public static string GenerateLogName() => "log-" + (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond).ToString() + ".log";
	}
}
