using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Hashing;
using System.Linq;
using System.Security.Cryptography;
using ProgressBar;
using YADFR.Enums;

namespace DuplicateFinder.Core
{
    /// <summary>
    /// The scan engine: finds files whose content (or chosen music tags) match and keeps in Files
    /// only those that have at least one duplicate. Scans run on the caller's thread; the progress
    /// control lets the window repaint and take a Stop click meanwhile.
    /// </summary>
    public class cDuplicateFinder
    {
        public event Action HasStopped;

        public List<string> IncludedDirectories = new List<string>();
        public List<string> ExcludedDirectories = new List<string>();
        public FileEnumerator FileEnumerator = new FileEnumerator();
        public EHashAlgorithm HashAlgo;
        public List<cSimpleFile> Files = new List<cSimpleFile>();
        public bool IsTitleCompare;
        public bool IsArtistCompare;
        public bool IsAlbumCompare;
        public bool IsTrackCompare;
        public bool IsDurationCompare;
        public bool IsBitRateCompare;
        public bool IsContentCompare;

        // Held as object so that this class loads where WPF is absent; only Report touches it.
        private object progressBar;
        private bool stopped;

        public Progrss ProgressBarText
        {
            get { return (Progrss)progressBar; }
            set { progressBar = value; }
        }

        public void Stop()
        {
            stopped = true;
            if (HasStopped != null)
                HasStopped();
        }

        /// <summary>
        /// Groups the files under the included folders by content: files of one size are hashed,
        /// and files with one hash form a group.
        /// </summary>
        public bool Go(ref long timeTaken, ref int totalFileScan)
        {
            Stopwatch watch = Stopwatch.StartNew();
            List<cSimpleFile> files = Enumerate();
            totalFileScan = files.Count;
            Progress(2, "Filtering files by size", files.Count);
            List<cSimpleFile> sameSize = files.GroupBy(f => f.Size).Where(g => g.Count() > 1).SelectMany(g => g).ToList();
            Progress(3, "Reading file contents", sameSize.Count);
            HashFiles(sameSize);
            Progress(4, "Finalizing duplicate groups", sameSize.Count);
            Files = sameSize.Where(f => f.Hash != string.Empty).GroupBy(f => f.Size + ":" + f.Hash).Where(g => g.Count() > 1).SelectMany(g => g).ToList();
            timeTaken = watch.Elapsed.Ticks;
            return !stopped;
        }

        public bool GoFindMusic(ref long timeTaken, ref int totalFileScan)
        {
            Stopwatch watch = Stopwatch.StartNew();
            List<cSimpleFile> files = Enumerate();
            totalFileScan = files.Count;
            FindMusic(files);
            timeTaken = watch.Elapsed.Ticks;
            return !stopped;
        }

        /// <summary>
        /// Music-tag grouping over the track locations of an iTunes library (URL-escaped paths);
        /// locations that are not files (streams) are skipped, like missing files.
        /// </summary>
        public bool GoFindITunesMusic(ref long timeTaken, ref int totalFileScan, List<string> locations)
        {
            Stopwatch watch = Stopwatch.StartNew();
            stopped = false;
            Progress(1, "Reading the iTunes library", 0);
            List<cSimpleFile> files = locations.Where(l => !l.Contains("://")).Select(l => new FileInfo(Uri.UnescapeDataString(l))).Where(f => f.Exists)
                .GroupBy(f => f.FullName, StringComparer.OrdinalIgnoreCase).Select(g => new cSimpleFile(g.First())).ToList();
            totalFileScan = files.Count;
            FindMusic(files);
            timeTaken = watch.Elapsed.Ticks;
            return !stopped;
        }

        private List<cSimpleFile> Enumerate()
        {
            stopped = false;
            Progress(1, "Searching files", 0);
            return FileEnumerator.GetFiles(IncludedDirectories, ExcludedDirectories, () => stopped, (count, path) =>
            {
                if (count % 50 == 0)
                    Progress(0, null, count, path);
            });
        }

        /// <summary>
        /// Each file's key joins the chosen tags (and its content hash when content is compared);
        /// files with one key form a group. A file with none of the chosen text tags (title, artist,
        /// album, track; duration and bit rate when no text tag is chosen) gets no key.
        /// </summary>
        private void FindMusic(List<cSimpleFile> files)
        {
            Progress(3, "Reading music tags", files.Count);
            if (IsContentCompare)
                HashFiles(files);
            int read = 0;
            foreach (cSimpleFile file in files)
            {
                if (stopped)
                    break;
                file.Tag = new Tags(file.Path);
                List<string> parts = new List<string>();
                if (IsTitleCompare) parts.Add(file.Tag.Title);
                if (IsArtistCompare) parts.Add(file.Tag.Artist);
                if (IsAlbumCompare) parts.Add(file.Tag.Album);
                if (IsTrackCompare) parts.Add(file.Tag.Track == -1 ? "" : file.Tag.Track.ToString());
                int textTags = parts.Count;
                if (IsDurationCompare) parts.Add(file.Tag.Duration == TimeSpan.Zero ? "" : ((long)file.Tag.Duration.TotalSeconds).ToString());
                if (IsBitRateCompare) parts.Add(file.Tag.BitRate == -1 ? "" : file.Tag.BitRate.ToString());
                bool hasTag = parts.Take(textTags > 0 ? textTags : parts.Count).Any(p => !string.IsNullOrWhiteSpace(p));
                if (IsContentCompare) parts.Add(file.Hash);
                file.key = hasTag || (IsContentCompare && file.Hash != string.Empty) ? string.Join("|", parts.Select(p => (p ?? "").Trim().ToLowerInvariant())) : string.Empty;
                if (++read % 25 == 0)
                    Progress(0, null, read, file.Path);
            }
            Progress(4, "Finalizing duplicate groups", files.Count);
            Files = files.Where(f => f.key != string.Empty).GroupBy(f => f.key).Where(g => g.Count() > 1).SelectMany(g => g).ToList();
        }

        private void HashFiles(List<cSimpleFile> files)
        {
            int read = 0;
            foreach (cSimpleFile file in files)
            {
                if (stopped)
                    break;
                try
                {
                    file.Hash = ComputeHash(file.Path, HashAlgo);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
                if (++read % 25 == 0)
                    Progress(0, null, read, file.Path);
            }
        }

        public static string ComputeHash(string path, EHashAlgorithm algorithm)
        {
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                if (algorithm == EHashAlgorithm.AUDIO_HASH_LONG)
                {
                    Crc32 crc = new Crc32();
                    crc.Append(stream);
                    return crc.GetCurrentHashAsUInt32().ToString("X8");
                }
                using (HashAlgorithm hasher = algorithm == EHashAlgorithm.AUDIO_HASH_QUICK ? (HashAlgorithm)SHA1.Create() : MD5.Create())
                {
                    return BitConverter.ToString(hasher.ComputeHash(stream)).Replace("-", "");
                }
            }
        }

        /// <summary>
        /// Stage 0 only updates the count and current file; stages 1 to 4 also move the steps.
        /// </summary>
        private void Progress(int stage, string text, int count, string currentFile = "")
        {
            if (progressBar != null)
                Report(stage, text, count, currentFile);
        }

        private void Report(int stage, string text, int count, string currentFile)
        {
            if (stage == 0)
                ProgressBarText.SetProgressProcessCount(count.ToString(), currentFile);
            else
                ProgressBarText.SetProgressText(stage, 5, text, count.ToString(), currentFile);
        }
    }
}
