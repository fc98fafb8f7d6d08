/*
 * Asks a remote service for a newer application version at most once a week and offers to open a
 * download link. The constructor prepares a per-application settings file under the roaming
 * application data folder. PerformUpdateCheck reads the last check time from that file on a
 * background thread, calls CheckForUpdates, and records the new time. CheckForUpdates fills
 * serverVersion, which the prompt then shows.
 */
using ObviRio.Win;
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;

namespace ObviRio
{
    public class UpdateHelper
    {
        private string appId;
        private string url;
        private string localVersion;
        private string serverVersion;
        // UPDATE_API_URL, when set, stands in place of the service's base address.
        private string apiUrl = (Environment.GetEnvironmentVariable("UPDATE_API_URL") ?? "https://api.update-service.example") + "/update-checker/check/ref/";

        private string IniFilePath;
        private INIClass INIFile;

        public UpdateHelper(string appId, string url, string localVersion)
        {
            this.appId = appId;
            this.url = url;
            this.localVersion = localVersion;
            // The file is created empty when absent, so INIClass has an existing file to read from
            // and write to.
            this.IniFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GardeZa\\" + appId + "\\updater.ini");
            Directory.CreateDirectory(Path.GetDirectoryName(IniFilePath));
            if (!File.Exists(IniFilePath))
            {
                File.CreateText(IniFilePath).Close();
            }
            this.INIFile = new INIClass(this.IniFilePath);
        }

        public void PerformUpdateCheck(bool forcecheck = false)
        {
            new Thread(() =>
            {
                DateTime lastcheck = DateTime.Now;
                try
                {
                    // An empty or malformed value, as on the first run, makes ParseExact throw,
                    // and that forces a check.
                    lastcheck = DateTime.ParseExact(INIFile.ReadValue("", "lastcheck"), "dd-MM-yyyy-HH-mm-ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
                }
                catch
                {
                    forcecheck = true;
                }
                // Once seven days have passed since the last recorded check, the check runs again
                // even when not forced.
                if (forcecheck || lastcheck < DateTime.Now.AddDays(-7))
                {
                    if (CheckForUpdates())
                    {
                        if(MessageBox.Show($"A New Version of the application is available! Would you like to download the latest update?\n\nYour Version: {localVersion}\nLatest Version:{serverVersion}", "", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            ProcessHelper.RunProcessAsync(url).Dispose();
                        }
                    }
                    // The time is written after every check that runs, whether or not an update
                    // was found or accepted.
                    INIFile.WriteValue("", "lastcheck", DateTime.Now.ToString("dd-MM-yyyy-HH-mm-ss", CultureInfo.InvariantCulture));
                }
            }).Start();
        }

        private bool CheckForUpdates()
        {
            try
            {
                string reply;
                using (WebClient client = new WebClient())
                    reply = client.DownloadString(apiUrl + appId);
                XDocument loadedData = XDocument.Parse(reply);
                serverVersion = loadedData.Element("appinfo").Element("version").Value;
                string[] localversion = localVersion.Split('.');
                string[] serverversion = serverVersion.Split('.');
                if (serverversion.Length == 4)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        int local = int.Parse(localversion[i]);
                        int server = int.Parse(serverversion[i]);
                        if (local != server)
                            return local < server;
                    }
                    return false;
                }
            }
            catch { }
            // Any download, parse or format failure, or a server version without exactly four
            // parts, reports no update.
            return false;
        }
    }
}
