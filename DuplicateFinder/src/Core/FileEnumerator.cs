/*
 * Collects the files that a duplicate scan will look at. GetFiles walks the included folders
 * depth-first with an explicit stack, drops folders that lie under an excluded path or that
 * IsFolderSkipped rejects, and keeps each file that IsFileIncluded accepts, reporting it through
 * onFile as it goes. The public filter fields must be set before GetFiles is called, since every
 * check reads them live. Each kept file becomes a cSimpleFile that records its path, size and both
 * dates, while its hash, key and tags start empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace YADFR.Enums
{
    /// <summary>
    /// The content hash a scan uses: VERY_QUICK is MD5, QUICK is SHA1 and LONG is CRC32
    /// (SearchMethod 0, 1 and 2).
    /// </summary>
    public enum EHashAlgorithm
    {
        AUDIO_HASH_VERY_QUICK,
        AUDIO_HASH_QUICK,
        AUDIO_HASH_LONG
    }
}

namespace DuplicateFinder.Core
{
    /// <summary>
    /// Walks the included folders and keeps the files that pass the size, attribute and
    /// extension filters.
    /// </summary>
    public class FileEnumerator
    {
        public enum DATE_TYPE
        {
            DATE_CREATE,
            DATE_MODIFIED
        }

        /// <summary>
        /// Size bounds are in bytes and apply only when their flag is set. The tests are strict, so
        /// a file of exactly EMinSize or EMaxSize bytes is kept.
        /// </summary>
        public bool ExcludeByMinSize;
        public bool ExcludeByMaxSize;
        public long EMinSize;
        public long EMaxSize;
        public bool IgnoreHiddenFiles;
        public bool IgnoreRecycleBin;
        public bool IgnoreSystemFile;
        public bool IgnoreSystemFolder;
        public bool IgnoreTempFiles;
        public bool IgnoreZeroBytes;
        /// <summary>
        /// When false, any extension passes this step; when true, only files whose normalised
        /// extension appears in IncludedExtensions are kept.
        /// </summary>
        public bool IncludeByFileExtension;
        public List<string> IncludedExtensions = new List<string>();
        /// <summary>
        /// Consulted only when IgnoreTempFiles is set.
        /// </summary>
        public List<string> ExcludedExtensions = new List<string>();

        /// <summary>
        /// "*.tmp", ".tmp" and "tmp" all name the extension TMP.
        /// </summary>
        private static string NormalizeExtension(string extension)
        {
            return extension.Trim().TrimStart('*').TrimStart('.').ToUpperInvariant();
        }

        private static bool IsUnder(string folder, IEnumerable<string> upperCasedFolders)
        {
            // Only the folder is upper-cased here, so the excluded list must already be
            // upper-case. Trailing separators are trimmed on both sides, and a match needs a whole
            // path segment: with C:\DATA\OLD excluded, C:\Data\Old and C:\Data\Old\X match but
            // C:\Data\Older does not. Blank entries never match.
            string path = folder.ToUpperInvariant().TrimEnd(Path.DirectorySeparatorChar);
            return upperCasedFolders.Select(f => f.TrimEnd(Path.DirectorySeparatorChar)).Any(f => f.Length > 0 && (path == f || path.StartsWith(f + Path.DirectorySeparatorChar)));
        }

        /// <summary>
        /// Applies to the folders found under an included folder, not to the included folder
        /// itself.
        /// </summary>
        public bool IsFolderSkipped(DirectoryInfo folder)
        {
            string name = folder.Name.ToUpperInvariant();
            // The hidden and system checks use the folder's attributes. The named system and
            // recycle-bin folders are matched by their upper-cased name at any depth.
            return (IgnoreHiddenFiles && folder.Attributes.HasFlag(FileAttributes.Hidden))
                || (IgnoreSystemFolder && (folder.Attributes.HasFlag(FileAttributes.System) || name == "SYSTEM VOLUME INFORMATION"))
                || (IgnoreRecycleBin && (name == "$RECYCLE.BIN" || name == "RECYCLER" || name == "RECYCLED"));
        }

        public bool IsFileIncluded(FileInfo file)
        {
            // A file without an extension normalises to an empty string, so with
            // IncludeByFileExtension on it is kept only if an included entry also normalises to
            // empty. Both lists are normalised afresh on every call.
            string extension = NormalizeExtension(file.Extension);
            return !(ExcludeByMinSize && file.Length < EMinSize)
                && !(ExcludeByMaxSize && file.Length > EMaxSize)
                && !(IgnoreZeroBytes && file.Length == 0)
                && !(IgnoreHiddenFiles && file.Attributes.HasFlag(FileAttributes.Hidden))
                && !(IgnoreSystemFile && file.Attributes.HasFlag(FileAttributes.System))
                && !(IgnoreTempFiles && ExcludedExtensions.Select(NormalizeExtension).Contains(extension))
                && (!IncludeByFileExtension || IncludedExtensions.Select(NormalizeExtension).Contains(extension));
        }

        /// <summary>
        /// Files under the included folders, less those under an excluded (upper-cased) folder;
        /// folders that cannot be read are passed over. Stops early when isStopped says so.
        /// </summary>
        public List<cSimpleFile> GetFiles(IEnumerable<string> includedFolders, IEnumerable<string> excludedFolders, Func<bool> isStopped, Action<int, string> onFile)
        {
            List<cSimpleFile> files = new List<cSimpleFile>();
            // Paths already added are remembered without regard to case, so overlapping included
            // folders such as C:\A and C:\A\B yield each file once.
            HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Stack order makes the walk depth-first and visits the included folders in reverse of
            // the order given.
            Stack<DirectoryInfo> folders = new Stack<DirectoryInfo>(includedFolders.Select(f => new DirectoryInfo(f)));
            // isStopped is checked once per folder, so a stop takes effect after the current
            // folder's files have been read, and the files found so far are returned.
            while (folders.Count > 0 && !isStopped())
            {
                DirectoryInfo folder = folders.Pop();
                // Excluded paths are checked for the included roots too, and a folder that no
                // longer exists is passed over.
                if (!folder.Exists || IsUnder(folder.FullName, excludedFolders))
                    continue;
                // Access and IO errors on one folder are swallowed so the walk carries on with the
                // rest. Children are queued before the files are listed, so they are still walked
                // when listing this folder's files fails.
                try
                {
                    // IsFolderSkipped only sees child folders, so an included root is never
                    // rejected for its attributes or name.
                    foreach (DirectoryInfo child in folder.GetDirectories().Where(d => !IsFolderSkipped(d)))
                        folders.Push(child);
                    foreach (FileInfo file in folder.GetFiles())
                    {
                        // onFile receives the running count of kept files, 1 for the first,
                        // together with the full path.
                        if (IsFileIncluded(file) && seen.Add(file.FullName))
                        {
                            files.Add(new cSimpleFile(file));
                            onFile(files.Count, file.FullName);
                        }
                    }
                }
                catch (UnauthorizedAccessException)
                {
                }
                catch (IOException)
                {
                }
            }
            return files;
        }
    }

    /// <summary>
    /// A snapshot of one file taken at enumeration time; later changes on disk are not reflected in
    /// it.
    /// </summary>
    public class cSimpleFile
    {
        public string Path;
        public long Size;
        /// <summary>
        /// Hash and key start empty and Tag starts null; nothing in this class sets them after
        /// construction.
        /// </summary>
        public string Hash = string.Empty;
        public string key = string.Empty;
        public Tags Tag;
        /// <summary>
        /// Dates are kept as local-time ticks, so two files compare by a single long.
        /// </summary>
        private readonly long created;
        private readonly long modified;

        public cSimpleFile(FileInfo file)
        {
            Path = file.FullName;
            Size = file.Length;
            created = file.CreationTime.Ticks;
            modified = file.LastWriteTime.Ticks;
        }

        /// <summary>
        /// Any value other than DATE_CREATE returns the last-write ticks.
        /// </summary>
        public long get_Date(FileEnumerator.DATE_TYPE type)
        {
            return type == FileEnumerator.DATE_TYPE.DATE_CREATE ? created : modified;
        }
    }
}
