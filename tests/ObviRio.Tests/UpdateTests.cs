/*
 * Drives UpdateHelper end to end against the local update server. The static constructor starts it
 * once for the class on a free loopback port, with three app ids whose server versions are newer
 * than, equal to and older than the local 1.1.0.0. Each test starts without a settings file
 * because the instance constructor deletes the per-app folder. It then checks whether the prompt
 * form appears and whether lastcheck is written to updater.ini. The checks finish after
 * PerformUpdateCheck returns, so results are polled with WaitFor.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using ObviRio.Win;
using Xunit;

namespace ObviRio.Tests
{
    public class UpdateTests
    {
        const string Newer = "ObviRioTestNewer", Same = "ObviRioTestSame", Older = "ObviRioTestOlder";

        static UpdateTests()
        {
            // Binding to port 0 lets the system pick a free port, which is released again for the
            // server to take.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string[] args = { port.ToString(), Newer + "=1.2.0.0", Same + "=1.1.0.0", Older + "=1.0.9.9" };
            new Thread(() => UpdateServer.Program.Main(args)) { IsBackground = true }.Start();
            // The tests expect the update checks to reach the local server at this address.
            Environment.SetEnvironmentVariable("UPDATE_API_URL", "http://127.0.0.1:" + port);
            // The server runs on another thread, so the constructor waits until it answers a
            // request.
            WaitFor(() =>
            {
                try { return new WebClient().DownloadString($"http://127.0.0.1:{port}/update-checker/check/ref/{Same}") != ""; }
                catch (WebException) { return false; }
            });
        }

        public UpdateTests()
        {
            // xUnit makes a new instance for each test, so this clears every app's settings before
            // each one.
            foreach (string app in new[] { Newer, Same, Older })
                if (Directory.Exists(Path.GetDirectoryName(IniPath(app))))
                    Directory.Delete(Path.GetDirectoryName(IniPath(app)), true);
        }

        static string IniPath(string app) => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GardeZa", app, "updater.ini");

        static string LastCheck(string app) => new INIClass(IniPath(app)).ReadValue("", "lastcheck");

        static bool WaitFor(Func<bool> done)
        {
            // Polls up to 100 times, 100 ms apart (about ten seconds), then one last call gives
            // the result.
            for (int i = 0; i < 100 && !done(); i++)
                Thread.Sleep(100);
            return done();
        }

        static Form Box() => Application.OpenForms.Cast<Form>().FirstOrDefault();

        [Fact]
        public void ANewerServerVersion_BringsUpThePrompt_AndLastcheckIsWritten()
        {
            new UpdateHelper(Newer, "https://downloads.example/app", "1.1.0.0").PerformUpdateCheck();
            Assert.True(WaitFor(() => Box() != null));
            // Invoke closes the box on the thread that owns it.
            Box().Invoke((Action)Box().Close);
            Assert.True(WaitFor(() => LastCheck(Newer) != ""));
            DateTime lastcheck = DateTime.ParseExact(LastCheck(Newer), "dd-MM-yyyy-HH-mm-ss", CultureInfo.InvariantCulture);
            Assert.True(DateTime.Now - lastcheck < TimeSpan.FromMinutes(1));
        }

        [Fact]
        public void AnEqualOrOlderServerVersion_BringsUpNoPrompt()
        {
            foreach (string app in new[] { Same, Older })
            {
                new UpdateHelper(app, "https://downloads.example/app", "1.1.0.0").PerformUpdateCheck();
                Assert.True(WaitFor(() => LastCheck(app) != ""));
                Assert.Null(Box());
            }
        }

        [Fact]
        public void ACheckSixDaysOld_SkipsTheServer_EightDaysOldOrForced_AsksIt()
        {
            var helper = new UpdateHelper(Same, "https://downloads.example/app", "1.1.0.0");
            var ini = new INIClass(IniPath(Same));
            string sixDaysAgo = DateTime.Now.AddDays(-6).ToString("dd-MM-yyyy-HH-mm-ss", CultureInfo.InvariantCulture);
            string eightDaysAgo = DateTime.Now.AddDays(-8).ToString("dd-MM-yyyy-HH-mm-ss", CultureInfo.InvariantCulture);
            ini.WriteValue("", "lastcheck", sixDaysAgo);
            helper.PerformUpdateCheck();
            // No change is expected here, so a fixed wait gives any background check time to write
            // before the value is compared.
            Thread.Sleep(1000);
            Assert.Equal(sixDaysAgo, LastCheck(Same));

            // Forcing asks the server even when the last check is only six days old. Together with
            // the eight-day case, this puts the interval between six and eight days.
            helper.PerformUpdateCheck(true);
            Assert.True(WaitFor(() => LastCheck(Same) != sixDaysAgo));

            ini.WriteValue("", "lastcheck", eightDaysAgo);
            helper.PerformUpdateCheck();
            Assert.True(WaitFor(() => LastCheck(Same) != eightDaysAgo));
        }
    }
}
