using Microsoft.Win32;

namespace DuplicateFinder.Core
{
    /// <summary>
    /// The program's values under HKEY_CURRENT_USER, the folder context-menu entry and the
    /// mapped-drive policy value.
    /// </summary>
    public static class RegistryHelper
    {
        public const string AppKey = "Software\\Clone Files Checker";
        private const string FolderMenuKey = "Software\\Classes\\Folder\\shell\\";
        private const string PolicyKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Policies\\System";

        public static bool IsFirstRun()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(AppKey))
            {
                return key == null;
            }
        }

        /// <summary>
        /// Writes every value that the rest of the program reads, as an unregistered trial copy
        /// that has acted on no group yet.
        /// </summary>
        public static void SetAppInfoOnFirstRun()
        {
            SetRegistryKeyValue("GroupHistory", 0);
            SetRegistryKeyValue("FreeSpace", 0);
            SetRegistryKeyValue("InvalidKeys", string.Empty);
            SetRegistryKeyValue("RegisteredEmail", string.Empty);
            SetRegistryKeyValue("RegisteredKey", string.Empty);
            SetRegistryKeyValue("IsOnlineRegistered", false);
            SetRegistryKeyValue("IsOfflineRegistered", false);
            SetRegistryKeyValue("IsUpdated", false);
        }

        public static object GetRegistryKeyValue(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(AppKey))
            {
                return key == null ? null : key.GetValue(name);
            }
        }

        public static void SetRegistryKeyValue(string name, object value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(AppKey))
            {
                key.SetValue(name, value);
            }
        }

        /// <summary>
        /// Writes a DWORD under the system policies key (EnableLinkedConnections lets elevated
        /// programs see mapped network drives); needs administrator rights.
        /// </summary>
        public static void SetRegistryKeyNetwork(string name, int value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(PolicyKey))
            {
                key.SetValue(name, value, RegistryValueKind.DWord);
            }
        }

        public static void RegisterContextMenu(string label, string command, string iconPath)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(FolderMenuKey + label))
            {
                key.SetValue("Icon", iconPath);
                using (RegistryKey commandKey = key.CreateSubKey("command"))
                {
                    commandKey.SetValue(string.Empty, command);
                }
            }
        }

        public static void UnRegisterContextMenu(string label)
        {
            Registry.CurrentUser.DeleteSubKeyTree(FolderMenuKey + label, false);
        }
    }
}
