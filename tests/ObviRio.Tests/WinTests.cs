/*
 * Checks the Windows helpers for INI files, processes and registry keys by their effects. The INI
 * test writes, replaces and deletes through INIClass and reads the file text back. The process
 * tests run Unix shell tools, so ProcessHelper is expected to work with any executable path. The
 * registry tests make uniquely named keys under the current user and the classes root, and delete
 * them in finally blocks even when an assertion fails.
 */
using System;
using System.Dynamic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Win32;
using ObviRio.Win;
using Xunit;

namespace ObviRio.Tests
{
    public class WinTests
    {
        [Fact]
        public void INIClass_WritesReadsReplacesAndDeletes()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");
            var ini = new INIClass(path);
            // Reading from a file that does not exist yet gives an empty string.
            Assert.Equal("", ini.ReadValue("Main", "Name"));
            // A non-ASCII value must survive the round trip.
            ini.WriteValue("Main", "Name", "Zoë ☃");
            ini.WriteValue("Other", "Name", "second");
            Assert.Equal("Zoë ☃", ini.ReadValue("Main", "Name"));
            Assert.Equal("second", ini.ReadValue("Other", "Name"));

            // Section and key names match without regard to case, so this replaces the first
            // value.
            ini.WriteValue("main", "NAME", "replaced");
            ini.WriteValue("Main", "Long", new string('x', 300));
            Assert.Equal("replaced", ini.ReadValue("MAIN", "name"));
            // Reads return at most 254 characters, so the 300-character value comes back cut.
            Assert.Equal(new string('x', 254), ini.ReadValue("Main", "Long"));
            Assert.Equal("", ini.ReadValue("Main", "Missing"));

            // A null value deletes the key, and a null key deletes the whole section, header
            // included, while other sections keep their keys.
            ini.WriteValue("Main", "Name", null);
            ini.WriteValue("Other", null, null);
            Assert.Equal("", ini.ReadValue("Main", "Name"));
            Assert.Equal(254, ini.ReadValue("Main", "Long").Length);
            Assert.Equal("", ini.ReadValue("Other", "Name"));
            Assert.DoesNotContain("Other", File.ReadAllText(path));
            File.Delete(path);
        }

        [Fact]
        public void ProcessHelper_RunsCapturesAndStartsProcesses()
        {
            // The first argument is the executable and the second its argument string, and the
            // exit code is passed back.
            Assert.Equal(3, ProcessHelper.RunProcess("/bin/sh", "-c \"exit 3\"").ExitCode);
            string stdout;
            Assert.Equal(0, ProcessHelper.RunProcess("/bin/echo", out stdout, "captured").ExitCode);
            Assert.Equal("captured\n", stdout);
            // 200000 bytes go to stderr while stdout is captured. The run sits in a task with a
            // ten-second limit, so a blocked process fails the test instead of stalling it.
            Assert.True(Task.Run(() => ProcessHelper.RunProcess("/bin/sh", out stdout, "-c \"head -c 200000 /dev/zero >&2; echo done\"")).Wait(10000));
            Assert.Equal("done\n", stdout);
            // The async variant returns a process that is still running, which the test kills.
            using (var process = ProcessHelper.RunProcessAsync("/bin/sleep", "10"))
            {
                Assert.False(process.HasExited);
                process.Kill();
            }
            using (var process = ProcessHelper.RunProcessShellExecAsync("/bin/echo", "started"))
                Assert.Equal("started", process.StandardOutput.ReadLine());
            // On these Unix paths, the administrator check is expected to match being root.
            Assert.Equal(Environment.UserName == "root", ProcessHelper.IsCurrentProcessAdministrator());
        }

        [Fact]
        public void RegistryHelper_FindsOpensAndDeletesKeys()
        {
            // Helper paths start with the hive name, while the direct Registry calls take the
            // subkey alone.
            string subkey = @"Software\ObviRioTests" + Guid.NewGuid().ToString("N"), path = @"HKEY_CURRENT_USER\" + subkey;
            try
            {
                Assert.False(RegistryHelper.Exists(path));
                Assert.Null(RegistryHelper.OpenKey(path));
                Registry.CurrentUser.CreateSubKey(subkey + @"\Child").Close();
                Assert.True(RegistryHelper.Exists(path + @"\Child"));
                // An unknown hive makes Exists return false, but makes OpenKey throw
                // ArgumentException.
                Assert.False(RegistryHelper.Exists(@"HKEY_ELSEWHERE\" + subkey));
                Assert.Throws<ArgumentException>(() => RegistryHelper.OpenKey(@"HKEY_ELSEWHERE\" + subkey));
                // The key from OpenKey is writable.
                using (RegistryKey key = RegistryHelper.OpenKey(path))
                    key.SetValue("Name", "value");
                Assert.Equal("value", Registry.CurrentUser.OpenSubKey(subkey).GetValue("Name"));

                // DeleteKey removes the key along with its child, and a second call on the removed
                // key must not throw.
                RegistryHelper.DeleteKey(path);
                Assert.Null(Registry.CurrentUser.OpenSubKey(subkey));
                RegistryHelper.DeleteKey(path);
            }
            finally
            {
                // Passing false keeps the cleanup from throwing when the key is already gone.
                Registry.CurrentUser.DeleteSubKeyTree(subkey, false);
            }
        }

        [Fact]
        public void ContextMenuEntries_AreWrittenThroughBothOverloads_AndRemoved()
        {
            string target = "ObviRioTests" + Guid.NewGuid().ToString("N"), shell = target + @"\Shell\";
            Registry.ClassesRoot.CreateSubKey(target + @"\Shell").Close();
            try
            {
                // Each entry lands under target\Shell\appname. Its default value is the title,
                // "icon" holds the icon, and a command subkey holds the command line in its
                // default value.
                RegistryHelper.CreateContextMenuEntry(target, "App", "Open with App", "app.exe \"%1\"", "app.exe,0");
                // The dynamic overload reads fields named target, appname, title, command and
                // icon.
                dynamic attribs = new ExpandoObject();
                attribs.target = target;
                attribs.appname = "Other";
                attribs.title = "Open with Other";
                attribs.command = "other.exe \"%1\"";
                attribs.icon = "other.ico";
                RegistryHelper.CreateContextMenuEntry(attribs);

                Assert.Equal("Open with App", Registry.ClassesRoot.OpenSubKey(shell + "App").GetValue(""));
                Assert.Equal("app.exe,0", Registry.ClassesRoot.OpenSubKey(shell + "App").GetValue("icon"));
                Assert.Equal("app.exe \"%1\"", Registry.ClassesRoot.OpenSubKey(shell + @"App\command").GetValue(""));
                Assert.Equal("Open with Other", Registry.ClassesRoot.OpenSubKey(shell + "Other").GetValue(""));
                Assert.Equal("other.ico", Registry.ClassesRoot.OpenSubKey(shell + "Other").GetValue("icon"));
                Assert.Equal("other.exe \"%1\"", Registry.ClassesRoot.OpenSubKey(shell + @"Other\command").GetValue(""));

                // Removing one entry leaves the other in place.
                RegistryHelper.RemoveContextMenuEntry(target, "App");
                Assert.Null(Registry.ClassesRoot.OpenSubKey(shell + "App"));
                Assert.NotNull(Registry.ClassesRoot.OpenSubKey(shell + "Other"));
            }
            finally
            {
                Registry.ClassesRoot.DeleteSubKeyTree(target, false);
            }
        }
    }
}
