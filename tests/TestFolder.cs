/*
 * Gives each test its own temporary folder and empty program registry key and settings, then
 * removes both on Dispose; parallel runs are disabled because every test shares that registry key
 * and Settings.Default.
 */
using System;
using System.IO;
using DuplicateFinder.AppSettings;
using DuplicateFinder.Core;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DuplicateFinder.Tests
{
    /// <summary>
    /// A fresh temporary folder that also holds the history (BackUpPath), on a registry with none
    /// of the program's values.
    /// </summary>
    public abstract class TestFolder : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps test folders apart.
        /// </summary>
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "dftest-" + Guid.NewGuid().ToString("N"));

        protected TestFolder()
        {
            Directory.CreateDirectory(Root);
            // The false argument tolerates an absent key.
            Registry.CurrentUser.DeleteSubKeyTree(RegistryHelper.AppKey, false);
            // Reset must run first, or it would discard BackUpPath.
            Settings.Default.Reset();
            Settings.Default.BackUpPath = Path.Combine(Root, "History");
        }

        protected string Write(string relativePath, string content)
        {
            string path = Path.Combine(Root, relativePath);
            // Creates parent folders for nested paths such as "a\b.txt".
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        public void Dispose()
        {
            // Recursive delete also removes the History folder.
            Directory.Delete(Root, true);
            Registry.CurrentUser.DeleteSubKeyTree(RegistryHelper.AppKey, false);
        }
    }
}
