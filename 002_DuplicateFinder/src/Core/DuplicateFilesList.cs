using System;
using System.Linq;
using DuplicateFinder.AppSettings;
using DuplicateFinder.Extension;

namespace DuplicateFinder.Core
{
    public enum FileGroup
    {
        DOC,
        ARCHIEVE,
        MUSIC,
        VIDEO,
        IMAGES,
        OTHER
    }

    public enum ActionSet
    {
        NOACTION,
        MOVETOBIN,
        MOVETOFOLDER,
        PERMNANTDELETE
    }

    /// <summary>
    /// One row of the results list: a file, or the header row of its group.
    /// </summary>
    public class DuplicateFilesList
    {
        public string Name { get; set; }
        public string FilePath { get; set; }
        public string Type { get; set; }
        public string Size { get; set; }
        public long SizeLong { get; set; }
        public string HashCode { get; set; }
        public long CreationDate { get; set; }
        public long LastWriteDate { get; set; }
        public string Key { get; set; }
        public FileGroup FileType { get; set; }
        public bool ActionDone { get; set; }
        public bool IsGroup { get; set; }
        public int GrpNumber { get; set; }
        public string BackColor { get; set; }
        public bool Checked { get; set; }
        public Tag Tags { get; set; }

        /// <summary>
        /// A file that has been moved or deleted can no longer be previewed or acted on.
        /// </summary>
        public bool IsActionEnable
        {
            get { return !ActionDone; }
        }

        public string ModifiedDate
        {
            get { return IsGroup ? string.Empty : new DateTime(LastWriteDate).ToString("g"); }
        }

        /// <summary>
        /// The group of an extension (with or without its dot), by the extension lists of the
        /// settings.
        /// </summary>
        public static FileGroup GetFileType(string extension)
        {
            string ext = (extension ?? string.Empty).TrimStart('.').ToUpperInvariant();
            Func<string, bool> listed = list => ext != string.Empty && (list ?? string.Empty).ToUpperInvariant().Split(';').Contains(ext);
            if (listed(Settings.Default.extDocument)) return FileGroup.DOC;
            if (listed(Settings.Default.extArchives)) return FileGroup.ARCHIEVE;
            if (listed(Settings.Default.extMusic)) return FileGroup.MUSIC;
            if (listed(Settings.Default.extVideos)) return FileGroup.VIDEO;
            if (listed(Settings.Default.extImages)) return FileGroup.IMAGES;
            return FileGroup.OTHER;
        }
    }
}
