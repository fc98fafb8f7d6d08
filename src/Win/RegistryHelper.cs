/*
 * Works with registry keys named by full text paths that begin with a hive name such as
 * HKEY_CURRENT_USER. Each method splits off the hive prefix, maps it to the matching Registry root
 * and works on the rest of the path; Exists, DeleteKey and OpenKey each repeat that mapping. The
 * context-menu methods build keys under HKEY_CLASSES_ROOT using Exists and OpenKey.
 */
using System;
using Microsoft.Win32;

namespace ObviRio.Win
{
    public class RegistryHelper
    {
        public static bool Exists(string path)
        {
            try
            {
                // The prefix keeps its trailing backslash. For HKEY_CURRENT_USER\Software\App the
                // first backslash is at index 17, so rootkey is the first 18 characters and path
                // becomes Software\App. A path with no backslash gives pos 0 and an empty root.
                int pos = path.IndexOf("\\") + 1;
                string rootkey = path.Substring(0, pos);
                path = path.Substring(pos);
                RegistryKey ret = null;
                if (rootkey == "HKEY_USERS\\")
                    ret = Registry.Users.OpenSubKey(path, false);
                else if (rootkey == "HKEY_CLASSES_ROOT\\")
                    ret = Registry.ClassesRoot.OpenSubKey(path, false);
                else if (rootkey == "HKEY_CURRENT_USER\\")
                    ret = Registry.CurrentUser.OpenSubKey(path, false);
                else if (rootkey == "HKEY_LOCAL_MACHINE\\")
                    ret = Registry.LocalMachine.OpenSubKey(path, false);
                else if (rootkey == "HKEY_CURRENT_CONFIG\\")
                    ret = Registry.CurrentConfig.OpenSubKey(path, false);
                else
                    throw new ArgumentException("Invalid Registry Path!");
                // The key is opened only to test for it, so it is disposed at once; any exception,
                // including one for an unknown hive, ends in false.
                if (ret != null)
                {
                    ret.Dispose();
                    return true;
                }
            }
            catch { }
            return false;
        }

        public static void DeleteKey(string path)
        {
            // Returning early when the key is absent, together with the false flag passed below,
            // means deleting a missing key does nothing.
            if (!Exists(path)) return;
            int pos = path.IndexOf("\\") + 1;
            string rootkey = path.Substring(0, pos);
            path = path.Substring(pos);
            if (rootkey == "HKEY_USERS\\")
                Registry.Users.DeleteSubKeyTree(path, false);
            else if (rootkey == "HKEY_CLASSES_ROOT\\")
                Registry.ClassesRoot.DeleteSubKeyTree(path, false);
            else if (rootkey == "HKEY_CURRENT_USER\\")
                Registry.CurrentUser.DeleteSubKeyTree(path, false);
            else if (rootkey == "HKEY_LOCAL_MACHINE\\")
                Registry.LocalMachine.DeleteSubKeyTree(path, false);
            else if (rootkey == "HKEY_CURRENT_CONFIG\\")
                Registry.CurrentConfig.DeleteSubKeyTree(path, false);
            else
                throw new ArgumentException("Invalid Registry Path!");
        }

        /// <summary>
        /// Opens writable by default, returns null when the key does not exist, and throws for an
        /// unknown hive.
        /// </summary>
        public static RegistryKey OpenKey(string path, bool writable = true)
        {
            int pos = path.IndexOf("\\") + 1;
            string rootkey = path.Substring(0, pos);
            path = path.Substring(pos);
            if (rootkey == "HKEY_USERS\\")
                return Registry.Users.OpenSubKey(path, writable);
            else if (rootkey == "HKEY_CLASSES_ROOT\\")
                return Registry.ClassesRoot.OpenSubKey(path, writable);
            else if (rootkey == "HKEY_CURRENT_USER\\")
                return Registry.CurrentUser.OpenSubKey(path, writable);
            else if (rootkey == "HKEY_LOCAL_MACHINE\\")
                return Registry.LocalMachine.OpenSubKey(path, writable);
            else if (rootkey == "HKEY_CURRENT_CONFIG\\")
                return Registry.CurrentConfig.OpenSubKey(path, writable);
            else
                throw new ArgumentException("Invalid Registry Path!");
        }

        public static void CreateContextMenuEntry(
            string target,
            string appname,
            string title,
            string command,
            string icon
            )
        {
            // The verb key and its command subkey are created only when missing, so repeated calls
            // update the existing entry instead.
            if (!Exists(string.Format("HKEY_CLASSES_ROOT\\{0}\\Shell\\{1}", target, appname)))
                using (RegistryKey key = OpenKey(string.Format("HKEY_CLASSES_ROOT\\{0}\\Shell", target)))
                    key.CreateSubKey(appname).Dispose();
            if (!Exists(string.Format("HKEY_CLASSES_ROOT\\{0}\\Shell\\{1}\\command", target, appname)))
                using (RegistryKey key = OpenKey(string.Format("HKEY_CLASSES_ROOT\\{0}\\Shell\\{1}", target, appname)))
                    key.CreateSubKey("command").Dispose();
            using (RegistryKey key = OpenKey(String.Format("HKEY_CLASSES_ROOT\\{0}\\Shell\\{1}", target, appname)))
            {
                // The verb key's default value is the menu text and its icon value names the menu
                // icon; the command key's default value below is the command line that runs.
                key.SetValue("", title);
                key.SetValue("icon", icon);
            }
            using (RegistryKey key = OpenKey(String.Format("HKEY_CLASSES_ROOT\\{0}\\Shell\\{1}\\command", target, appname)))
                key.SetValue("", command);
        }

        /// <summary>
        /// Reads the five values by member name at run time; a missing member fails in the runtime
        /// binder, and each value must convert to string.
        /// </summary>
        public static void CreateContextMenuEntry(dynamic attribs)
        {
            string target = attribs.target;
            string appname = attribs.appname;
            string title = attribs.title;
            string command = attribs.command;
            string icon = attribs.icon;
            CreateContextMenuEntry(target, appname, title, command, icon);
        }

        public static void RemoveContextMenuEntry(
            string target,
            string appname
            )
        {
            // Deletes the whole verb key, including its command subkey.
            DeleteKey(string.Format("HKEY_CLASSES_ROOT\\{0}\\Shell\\{1}", target, appname));
        }
    }
}
