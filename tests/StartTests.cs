/*
 * xUnit tests for start-up state held in the settings and the registry. They cover first-run
 * values and default paths, a settings reset, and licence status derived from registry values.
 * They also cover the folder context-menu entry and the linked-connections policy value. Several
 * tests write real keys under HKEY_CURRENT_USER and HKEY_LOCAL_MACHINE.
 */
using System;
using System.IO;
using System.Linq;
using DuplicateFinder.AppSettings;
using DuplicateFinder.Core;
using DuplicateFinder.Extension;
using Microsoft.Win32;
using Xunit;

namespace DuplicateFinder.Tests
{
    public class StartTests : TestFolder
    {
        [Fact]
        public void FirstRunWritesTheValuesAndDefaultPathsTheProgramReads()
        {
            // IsFirstRun stays true until SetAppInfoOnFirstRun writes the start values.
            Assert.True(RegistryHelper.IsFirstRun());
            // An empty BackUpPath makes SetDefaultPaths fall back to the Clone Files Checker
            // History folder, which then also becomes APPDATAPATH.
            Settings.Default.BackUpPath = string.Empty;
            Functions.SetDefaultPaths();
            RegistryHelper.SetAppInfoOnFirstRun();

            Assert.False(RegistryHelper.IsFirstRun());
            Assert.Equal(0, Convert.ToInt32(RegistryHelper.GetRegistryKeyValue("GroupHistory")));
            // FreeSpace is converted through its string form and starts at 0.
            Assert.Equal(0L, Convert.ToInt64(RegistryHelper.GetRegistryKeyValue("FreeSpace").ToString()));
            Assert.Equal(string.Empty, Convert.ToString(RegistryHelper.GetRegistryKeyValue("InvalidKeys")));
            Assert.Equal(string.Empty, Convert.ToString(RegistryHelper.GetRegistryKeyValue("RegisteredEmail")));
            Assert.EndsWith(Path.Combine("Clone Files Checker", "History"), Settings.Default.BackUpPath);
            Assert.Equal(Settings.Default.BackUpPath, Functions.APPDATAPATH);
            // SetDefaultPaths adds the program's own folder to ExcludedPath and leaves no empty
            // entry in it.
            Assert.Contains(Settings.Default.ExcludedPath.Cast<string>(), p => p.EndsWith("Clone Files Checker"));
            Assert.DoesNotContain(string.Empty, Settings.Default.ExcludedPath.Cast<string>());
        }

        [Fact]
        public void SavingSettingsWithNoExcludedFolderKeepsTheChosenBackupFolder()
        {
            // BackUpPath already points at Root\History here. SetDefaultPaths keeps it and only
            // adds the program folder to the exclusions.
            Functions.SetDefaultPaths();

            Assert.Equal(Path.Combine(Root, "History"), Settings.Default.BackUpPath);
            Assert.Contains(Settings.Default.ExcludedPath.Cast<string>(), p => p.EndsWith("Clone Files Checker"));
        }

        [Fact]
        public void RestoringDefaultsResetsTheSettingsAndThePaths()
        {
            Settings.Default.SearchMethod = 2;
            Settings.Default.ExcludedPath = new System.Collections.Specialized.StringCollection { Root };
            // Reset restores SearchMethod 0 and the default exclusions. SetDefaultPaths then moves
            // APPDATAPATH away from Root.
            Settings.Default.Reset();
            Functions.SetDefaultPaths();

            Assert.Equal(0, Settings.Default.SearchMethod);
            Assert.DoesNotContain(Root, Settings.Default.ExcludedPath.Cast<string>());
            Assert.NotEqual(Path.Combine(Root, "History"), Functions.APPDATAPATH);
        }

        [Fact]
        public void LicenceStateComesFromTheRegistryAndNeedsAnIssuedKey()
        {
            RegistryHelper.SetAppInfoOnFirstRun();
            // Right after the first run, GroupHistory is 0 and the status is Trail.
            Assert.Equal(AppStatus.Trail, AppManager.IsValidApp().Status);
            Assert.True(AppManager.IsTrail());

            // Once GroupHistory equals AppManager.TrialGroups, the trial has ended.
            RegistryHelper.SetRegistryKeyValue("GroupHistory", AppManager.TrialGroups);
            Assert.Equal(AppStatus.EndTrail, AppManager.IsValidApp().Status);

            // A registration flag with a key that was never issued registers nothing.
            RegistryHelper.SetRegistryKeyValue("IsOfflineRegistered", true);
            RegistryHelper.SetRegistryKeyValue("IsOnlineRegistered", true);
            RegistryHelper.SetRegistryKeyValue("RegisteredEmail", "user@example.com");
            RegistryHelper.SetRegistryKeyValue("RegisteredKey", "AAAA-BBBB-CCCC-DDDD");
            // Neither the local check nor the full registration check accepts the key, so the
            // status stays EndTrail.
            Assert.False(AppManager.IsAppLocalRegistered());
            Assert.False(AppManager.IsAppRegistered());
            Assert.Equal(AppStatus.EndTrail, AppManager.IsValidApp().Status);

            // When the stored key appears in the comma-separated InvalidKeys string, the status
            // becomes LicenceseExpired.
            RegistryHelper.SetRegistryKeyValue("InvalidKeys", "XXXX-0000-0000-0000,AAAA-BBBB-CCCC-DDDD");
            Assert.Equal(AppStatus.LicenceseExpired, AppManager.IsValidApp().Status);

            // A key the licence server refuses at start is cleared, and the copy is in trial again.
            AppManagerResponse verified = AppManager.VerifyOnStartUp();
            Assert.Equal(AppStatus.Trail, verified.Status);
            Assert.False(Convert.ToBoolean(RegistryHelper.GetRegistryKeyValue("IsOfflineRegistered")));
        }

        [Fact]
        public void FolderContextMenuEntryIsWrittenAndRemoved()
        {
            // The key lies under HKEY_CURRENT_USER\Software\Classes, so the menu entry is per
            // user.
            const string menuKey = "Software\\Classes\\Folder\\shell\\Scan with CloneFilesChecker";
            FolderShellExtension.AddOption_ContextMenu();
            using (RegistryKey command = Registry.CurrentUser.OpenSubKey(menuKey + "\\command"))
            {
                string value = (string)command.GetValue(string.Empty);
                // The command is a quoted program path followed by the quoted %L placeholder,
                // which the shell replaces with the clicked folder's long path.
                Assert.StartsWith("\"", value);
                Assert.EndsWith("\"%L\"", value);
            }

            FolderShellExtension.RemoveOption_ContextMenu();
            Assert.Null(Registry.CurrentUser.OpenSubKey(menuKey));
            // A second removal, when the key is already gone, must not throw.
            FolderShellExtension.RemoveOption_ContextMenu();
        }

        [Fact]
        public void MappedDrivePolicyValueIsWrittenAsDword()
        {
            // The value is written under the HKEY_LOCAL_MACHINE policies key, so this test needs
            // administrator rights; it reads back as an int, the DWORD type.
            RegistryHelper.SetRegistryKeyNetwork("EnableLinkedConnections", 1);
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Policies\\System"))
            {
                Assert.Equal(1, key.GetValue("EnableLinkedConnections"));
                // The key opened before the overwrite still reads the new value 0.
                RegistryHelper.SetRegistryKeyNetwork("EnableLinkedConnections", 0);
                Assert.Equal(0, key.GetValue("EnableLinkedConnections"));
            }
        }
    }
}
