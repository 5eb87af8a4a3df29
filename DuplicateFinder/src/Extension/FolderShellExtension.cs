/*
 * Adds or removes a folder context-menu entry through RegistryHelper. The entry launches this
 * assembly's own executable with the selected item as its argument and uses an icon file stored
 * beside it.
 */
using DuplicateFinder.Core;
using System.IO;
using System.Reflection;

namespace DuplicateFinder.Extension
{
    public class FolderShellExtension
    {
        public static void AddOption_ContextMenu()
        {
            string _strAppLocation;

            // Builds the command as the quoted executable path followed by a quoted %L
            // placeholder, which is filled with the chosen item's path.
            _strAppLocation = string.Format("\"{0}\" \"%L\"", Assembly.GetExecutingAssembly().Location);

            string iconPath = string.Format("{0}\\CloneFileChecker.ico", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));

            RegistryHelper.RegisterContextMenu("Scan with CloneFilesChecker", _strAppLocation, iconPath);
        }

        public static void RemoveOption_ContextMenu()
        {
            // Uses the same label literal as AddOption_ContextMenu; the two calls are tied only by
            // that string.
            RegistryHelper.UnRegisterContextMenu("Scan with CloneFilesChecker");
        }


    }
}
