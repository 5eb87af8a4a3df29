/*
 * Holds the program's per-user options as typed properties over ApplicationSettingsBase, each
 * reading and writing its own entry through the string indexer. One shared instance, Default,
 * serves the whole program: window code reads it to choose link targets and options, and the
 * registration path changes the expiry fields and then calls Save to write them back. Values
 * changed without Save last only for the running process. Each DefaultSettingValue is the text the
 * provider converts when the user has no stored value yet.
 */
using System.Collections.Specialized;
using System.Configuration;

namespace DuplicateFinder.AppSettings
{
    /// <summary>
    /// The program's user settings, kept by the .NET settings provider in the user's profile.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that reads and writes from worker threads and the UI
        /// thread share one lock. Callers should use this instance rather than construct another,
        /// which would hold its own copy of unsaved changes.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// The indexer key must match the property name exactly, because the settings base looks
        /// properties up by that name and a mismatch throws at the first read or write; the same
        /// holds for every property below.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool UpdateSettings { get { return (bool)this["UpdateSettings"]; } set { this["UpdateSettings"] = value; } }

        /// <summary>
        /// Empty means RegLink_RequestNavigate opens the hyperlink's own address instead; the FAQ,
        /// support and video paths below work the same way with their own links.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string PurchasePath { get { return (string)this["PurchasePath"]; } set { this["PurchasePath"] = value; } }

        /// <summary>
        /// This default is non-empty, so UpdateLink_RequestNavigate passes this value to the
        /// updater and falls back to its built-in address only after the setting has been cleared
        /// to an empty string.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("CloneFilesCheckerInfo.xml")]
        public string UpdatePath { get { return (string)this["UpdatePath"]; } set { this["UpdatePath"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string FAQPath { get { return (string)this["FAQPath"]; } set { this["FAQPath"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string SupportPath { get { return (string)this["SupportPath"]; } set { this["SupportPath"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string videoTutorialPath { get { return (string)this["videoTutorialPath"]; } set { this["videoTutorialPath"] = value; } }

        /// <summary>
        /// The default text parses to DateTime.MinValue, the same value registration writes back,
        /// so a registered copy and a fresh profile hold the same expiry date.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0001-01-01")]
        public System.DateTime ExpireDate { get { return (System.DateTime)this["ExpireDate"]; } set { this["ExpireDate"] = value; } }

        /// <summary>
        /// wzManger_OnProcess checks this first and shows the expiry screen instead of processing;
        /// registration resets it to false and saves.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool SoftwareExpired { get { return (bool)this["SoftwareExpired"]; } set { this["SoftwareExpired"] = value; } }

        /// <summary>
        /// WizardManager.Action_Chosen reads this at the moment an action is chosen and passes it
        /// on as the backup flag for a permanent delete.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool IsBackUpEnable { get { return (bool)this["IsBackUpEnable"]; } set { this["IsBackUpEnable"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string BackUpPath { get { return (string)this["BackUpPath"]; } set { this["BackUpPath"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int SearchMethod { get { return (int)this["SearchMethod"]; } set { this["SearchMethod"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool SkipTempFiles { get { return (bool)this["SkipTempFiles"]; } set { this["SkipTempFiles"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool SkipSystemFolders { get { return (bool)this["SkipSystemFolders"]; } set { this["SkipSystemFolders"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool SkipSystemFiles { get { return (bool)this["SkipSystemFiles"]; } set { this["SkipSystemFiles"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool SkipHiddenObject { get { return (bool)this["SkipHiddenObject"]; } set { this["SkipHiddenObject"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool DoNotScanRecycleBin { get { return (bool)this["DoNotScanRecycleBin"]; } set { this["DoNotScanRecycleBin"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool IgnoreZeroBytes { get { return (bool)this["IgnoreZeroBytes"]; } set { this["IgnoreZeroBytes"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool AddInContextMenu { get { return (bool)this["AddInContextMenu"]; } set { this["AddInContextMenu"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IsMappedDrive { get { return (bool)this["IsMappedDrive"]; } set { this["IsMappedDrive"] = value; } }

        [UserScopedSetting, DefaultSettingValue("English")]
        public string Language { get { return (string)this["Language"]; } set { this["Language"] = value; } }

        /// <summary>
        /// No default value is given, so unlike the other settings this collection can be null
        /// until something assigns and saves one, and readers have to allow for that.
        /// </summary>
        [UserScopedSetting]
        public StringCollection ExcludedPath { get { return (StringCollection)this["ExcludedPath"]; } set { this["ExcludedPath"] = value; } }

        /// <summary>
        /// Each extension list is one semicolon-separated string of upper-case extensions without
        /// dots. FileEnumerator compares extensions after trimming '*' and '.' and upper-casing
        /// them, so entries in this form match directly.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("ZIP;RAR;7Z;TAR;GZ;CAB")]
        public string extArchives { get { return (string)this["extArchives"]; } set { this["extArchives"] = value; } }

        [UserScopedSetting, DefaultSettingValue("DOC;DOCX;PDF;TXT;RTF;ODT;XLS;XLSX;PPT;PPTX")]
        public string extDocument { get { return (string)this["extDocument"]; } set { this["extDocument"] = value; } }

        [UserScopedSetting, DefaultSettingValue("JPG;JPEG;PNG;GIF;BMP;TIF;TIFF")]
        public string extImages { get { return (string)this["extImages"]; } set { this["extImages"] = value; } }

        [UserScopedSetting, DefaultSettingValue("MP3;WMA;WAV;AAC;M4A;FLAC;OGG")]
        public string extMusic { get { return (string)this["extMusic"]; } set { this["extMusic"] = value; } }

        [UserScopedSetting, DefaultSettingValue("MP4;AVI;MKV;MOV;WMV;FLV;MPG;MPEG")]
        public string extVideos { get { return (string)this["extVideos"]; } set { this["extVideos"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool DoNotShowAlert { get { return (bool)this["DoNotShowAlert"]; } set { this["DoNotShowAlert"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool IncludeTitleTag { get { return (bool)this["IncludeTitleTag"]; } set { this["IncludeTitleTag"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool IncludeArtistTag { get { return (bool)this["IncludeArtistTag"]; } set { this["IncludeArtistTag"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IncludeAlbumTag { get { return (bool)this["IncludeAlbumTag"]; } set { this["IncludeAlbumTag"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IncludeTrackTag { get { return (bool)this["IncludeTrackTag"]; } set { this["IncludeTrackTag"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IncludeDurationTag { get { return (bool)this["IncludeDurationTag"]; } set { this["IncludeDurationTag"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IncludeBitRateTag { get { return (bool)this["IncludeBitRateTag"]; } set { this["IncludeBitRateTag"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IncludeContentTag { get { return (bool)this["IncludeContentTag"]; } set { this["IncludeContentTag"] = value; } }
    }
}
