using System;
using System.ComponentModel;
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
    /// One row of the results list: a file, or the header row of its group. Actions change
    /// Checked and ActionDone on rows already shown, so both notify the list.
    /// </summary>
    public class DuplicateFilesList : INotifyPropertyChanged
    {
        private bool actionDone;
        private bool isChecked;

        public event PropertyChangedEventHandler PropertyChanged;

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
        public bool ActionDone
        {
            get { return actionDone; }
            set
            {
                actionDone = value;
                OnPropertyChanged("ActionDone");
                OnPropertyChanged("IsActionEnable");
            }
        }
        public bool IsGroup { get; set; }
        public int GrpNumber { get; set; }
        public string BackColor { get; set; }
        public bool Checked
        {
            get { return isChecked; }
            set
            {
                isChecked = value;
                OnPropertyChanged("Checked");
            }
        }
        public Tag Tags { get; set; }

        /// <summary>
        /// A file that has been moved or deleted can no longer be previewed or acted on.
        /// </summary>
        public bool IsActionEnable
        {
            get { return !ActionDone; }
        }

        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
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
