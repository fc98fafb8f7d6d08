/*
 * Starts external programs with an optional hidden window, elevation verb and output capture.
 * Every public launcher goes through InitProcess, which has already started the process when it
 * returns. The launchers differ only in whether they wait for exit and whether output is captured,
 * and the returned Process objects are the caller's to dispose.
 */
using System.Diagnostics;
using System.Security.Principal;

namespace ObviRio.Win
{
    public static class ProcessHelper
    {
        private static Process InitProcess(string filepath, string args = "", bool hidden = false, string verb = "", bool redirectOutput = false)
        {
            Process process = new Process();
            if (hidden)
            {
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            }
            if(redirectOutput)
            {
                // Redirecting the streams requires shell execution to be off, so this branch sets
                // it explicitly.
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
            }
            process.StartInfo.FileName = filepath;
            process.StartInfo.Arguments = args;
            process.StartInfo.Verb = verb; //"runas" — elevate, "" — unelevate
            process.Start();
            return process;
        }

        /// <summary>
        /// Blocks the calling thread until the program exits, after which the exit code can be read
        /// from the returned object.
        /// </summary>
        public static Process RunProcess(string filepath, string args = "", bool hidden = false, string verb = "")
        {
            Process process = InitProcess(filepath, args, hidden, verb);
            process.WaitForExit();
            return process;
        }

        public static Process RunProcess(string filepath, out string stdout, string args = "", string verb = "")
        {
            Process process = InitProcess(filepath, args, true, verb, true);
            // Output is read to the end before WaitForExit, because waiting first could block once
            // the output pipe fills. Standard error is drained alongside for the same reason.
            process.BeginErrorReadLine();
            stdout = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return process;
        }

        /// <summary>
        /// Returns as soon as the program has started, without waiting for it.
        /// </summary>
        public static Process RunProcessAsync(string filepath, string args = "", bool hidden = false, string verb = "")
        {
            return InitProcess(filepath, args, hidden, verb);
        }

        public static Process RunProcessShellExecAsync(string filepath, string args = "", string verb = "")
        {
            return InitProcess(filepath, args, true, verb, true);
        }

        /// <summary>
        /// Checks whether the current Windows identity holds the built-in Administrators role.
        /// </summary>
        public static bool IsCurrentProcessAdministrator()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
