/*
 * Wraps the Windows shell for single-file actions: opening a file with its associated program,
 * showing its property sheet, sending a batch of files to the recycle bin, getting an icon and
 * launching a path. The interop structures mirror the shell's native layouts field for field. Each
 * call fills in the sizes and flags the shell expects before invoking shell32.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DuplicateFinder.Core
{
    /// <summary>
    /// Shell operations on one file, through the Windows shell.
    /// </summary>
    public class cFile
    {
        private readonly string path;

        public cFile(string path, bool isFolder)
        {
            this.path = path;
        }

        /// <summary>
        /// Returns false without starting anything when the path is not an existing file, which
        /// includes folders.
        /// </summary>
        public bool ShellOpenFile(IntPtr owner)
        {
            if (!File.Exists(path))
                return false;
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            return true;
        }

        /// <summary>
        /// The extension without its dot, e.g. "mp3"; empty when the file has none.
        /// </summary>
        public static string GetFileExtension(string path)
        {
            // Only the last extension counts: "a.tar.gz" gives "gz".
            return Path.GetExtension(path).TrimStart('.');
        }

        /// <summary>
        /// Field order and Unicode string marshalling must match the native structure, and cbSize
        /// is filled from Marshal.SizeOf before the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHELLEXECUTEINFO
        {
            public int cbSize;
            public uint fMask;
            public IntPtr hwnd;
            public string lpVerb;
            public string lpFile;
            public string lpParameters;
            public string lpDirectory;
            public int nShow;
            public IntPtr hInstApp;
            public IntPtr lpIDList;
            public string lpClass;
            public IntPtr hkeyClass;
            public uint dwHotKey;
            public IntPtr hIcon;
            public IntPtr hProcess;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEOPSTRUCT
        {
            public IntPtr hwnd;
            public uint wFunc;
            public string pFrom;
            public string pTo;
            public ushort fFlags;
            /// <summary>
            /// By default a bool field marshals as a four-byte Win32 BOOL, which matches the native
            /// field.
            /// </summary>
            public bool fAnyOperationsAborted;
            public IntPtr hNameMappings;
            public string lpszProgressTitle;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern bool ShellExecuteEx(ref SHELLEXECUTEINFO info);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHFileOperation(ref SHFILEOPSTRUCT operation);

        public static bool ShowFileProperty(string path, IntPtr owner)
        {
            if (!File.Exists(path))
                return false;
            // SEE_MASK_INVOKEIDLIST (0xC) lets the "properties" verb open the shell's dialog.
            SHELLEXECUTEINFO info = new SHELLEXECUTEINFO { hwnd = owner, lpVerb = "properties", lpFile = path, nShow = 1, fMask = 0xC };
            // Marshal.SizeOf on the instance gives the structure's native size, which the shell
            // checks.
            info.cbSize = Marshal.SizeOf(info);
            // True when the shell accepted the request.
            return ShellExecuteEx(ref info);
        }

        /// <summary>
        /// Sends the files to the recycle bin in one shell operation; 0 means all went.
        /// </summary>
        public static int MoveFilesToTrash(List<string> paths, IntPtr owner)
        {
            // FO_DELETE (3) with FOF_ALLOWUNDO | FOF_NOCONFIRMATION | FOF_SILENT (0x40 | 0x10 | 0x4).
            SHFILEOPSTRUCT operation = new SHFILEOPSTRUCT { hwnd = owner, wFunc = 3, pFrom = string.Join("\0", paths) + "\0\0", fFlags = 0x54 };
            // pFrom is a double-null-terminated list: the paths "C:\a.txt" and "C:\b.txt" become
            // "C:\a.txt\0C:\b.txt\0\0". An empty list gives just the terminators.
            int result = SHFileOperation(ref operation);
            // A zero result with fAnyOperationsAborted set means the operation was cut short. It
            // is reported as -1, so callers testing for 0 do not treat it as complete.
            return result == 0 && operation.fAnyOperationsAborted ? -1 : result;
        }
    }

    public static class FileIcons
    {
        /// <summary>
        /// The Icon is disposed once the WPF image has been built from its handle.
        /// </summary>
        public static ImageSource GetLargeIcon(string path)
        {
            using (System.Drawing.Icon icon = System.Drawing.Icon.ExtractAssociatedIcon(path))
            {
                return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
        }
    }

    public static class LaunchProcess
    {
        /// <summary>
        /// With isQuotedRequired, the path is wrapped in double quotes before being handed to the
        /// shell.
        /// </summary>
        public static void LaunchFile(string path, bool isQuotedRequired)
        {
            Process.Start(new ProcessStartInfo(isQuotedRequired ? "\"" + path + "\"" : path) { UseShellExecute = true });
        }
    }
}
