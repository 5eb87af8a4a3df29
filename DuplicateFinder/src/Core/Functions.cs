using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Controls;
using DuplicateFinder.AppSettings;

namespace DuplicateFinder.Core
{
    public static class Functions
    {
        private static string AppFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Clone Files Checker"); }
        }

        /// <summary>
        /// The history folder: one subfolder per transaction. The backup path setting moves it.
        /// </summary>
        public static string APPDATAPATH
        {
            get { return string.IsNullOrEmpty(Settings.Default.BackUpPath) ? Path.Combine(AppFolder, "History") : Settings.Default.BackUpPath; }
        }

        /// <summary>
        /// Sets the backup path, when none is set, and the excluded folders (Windows and this
        /// program's own data) to their defaults and saves them.
        /// </summary>
        public static void SetDefaultPaths()
        {
            if (string.IsNullOrEmpty(Settings.Default.BackUpPath))
                Settings.Default.BackUpPath = Path.Combine(AppFolder, "History");
            StringCollection excluded = new StringCollection();
            foreach (string folder in new[] { Environment.GetFolderPath(Environment.SpecialFolder.Windows), AppFolder })
            {
                if (folder != string.Empty)
                    excluded.Add(folder);
            }
            Settings.Default.ExcludedPath = excluded;
            Settings.Default.Save();
        }

        /// <summary>
        /// Asks the operating system whether a network connection is up; sends no traffic.
        /// </summary>
        public static bool CheckForInternetConnection()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        public static string GetItunesLibPath()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), "iTunes");
            string library = Path.Combine(folder, "iTunes Library.xml");
            return File.Exists(library) ? library : Path.Combine(folder, "iTunes Music Library.xml");
        }

        public static bool ISItemExist(ListBox list, string path)
        {
            return list.Items.Cast<ListBoxItem>().Any(i => string.Equals(i.Content.ToString(), path, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// True when another entry of the list is a folder that holds this path.
        /// </summary>
        public static bool ISPathParentExist(ListBox list, string path)
        {
            return list.Items.Cast<ListBoxItem>().Select(i => i.Content.ToString().TrimEnd('\\') + "\\")
                .Any(parent => path.StartsWith(parent, StringComparison.OrdinalIgnoreCase) && path.Length > parent.Length);
        }

        public static bool PathIsUNC(string path)
        {
            return path.StartsWith("\\\\");
        }

        public static string SafeGetDirectoryName(string path)
        {
            int index = path.LastIndexOf('\\');
            return index < 0 ? Path.GetDirectoryName(path) : path.Substring(0, index);
        }

        /// <summary>
        /// A restored file is written anew, so its creation time is set back to its last write
        /// time.
        /// </summary>
        public static void ChangeFileTime(string path)
        {
            File.SetCreationTime(path, File.GetLastWriteTime(path));
        }

        public static void CreateAppDataFolder()
        {
            Directory.CreateDirectory(APPDATAPATH);
        }

        public static string CreateAppDataHistoryFolder(string transactionId)
        {
            return Directory.CreateDirectory(Path.Combine(APPDATAPATH, transactionId)).FullName;
        }

        public static ulong GetDriveAvaiableSpace(string folder)
        {
            return (ulong)new DriveInfo(Path.GetPathRoot(Path.GetFullPath(folder))).AvailableFreeSpace;
        }

        public static bool IsWindowsXP()
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major == 5;
        }

        public static bool IsWindowsVista()
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 0;
        }
    }
}
