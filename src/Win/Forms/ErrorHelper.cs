/*
 * Shows an exception's message and HResult in an error box. When logFile is given and its folder
 * exists, it also appends a timestamped entry with the stack trace.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace ObviRio.Win.Forms
{
    public class ErrorHelper
    {
        public static void ShowErrorMessage(Exception ex, string text = "", string logFile = "")
        {
            MessageBox.Show(String.Format("ERROR: {0} 0x{1}", ex.Message, ex.HResult.ToString("X2")), text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            if(!String.IsNullOrEmpty(logFile) && Directory.Exists(Path.GetDirectoryName(logFile)))
                File.AppendAllText(logFile, String.Format("{4} ERROR: {1} 0x{2}{0}{3}{0}{0}", Environment.NewLine, ex.Message, ex.HResult.ToString("X2"), ex.StackTrace, DateTime.Now));
        }
    }
}
