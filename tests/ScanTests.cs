/*
 * xUnit tests for scanning. Each test builds files under the fixture's Root, configures a
 * cDuplicateFinder or FileEnumerator, runs it and checks which files end up in Files. Content
 * scans group by hash after the extension, folder, temp and zero-byte filters. Music scans group
 * MP3s written by WriteMp3 by the chosen tag fields, and the iTunes scan works from a list of
 * library locations. Further checks cover hash output, size formatting, file types from the
 * settings and the list comparer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using DuplicateFinder.Core;
using DuplicateFinder.Extension;
using Xunit;
using YADFR.Enums;

namespace DuplicateFinder.Tests
{
    public class ScanTests : TestFolder
    {
        /// <summary>
        /// Scans the given folders, or Root when none are given.
        /// </summary>
        private cDuplicateFinder Finder(params string[] included)
        {
            cDuplicateFinder finder = new cDuplicateFinder();
            finder.IncludedDirectories.AddRange(included.Length == 0 ? new[] { Root } : included);
            return finder;
        }

        /// <summary>
        /// Sorted file names of the reported files, so the assertions do not depend on scan order.
        /// </summary>
        private static string[] Names(cDuplicateFinder finder)
        {
            return finder.Files.Select(f => Path.GetFileName(f.Path)).OrderBy(n => n).ToArray();
        }

        /// <summary>
        /// A short MPEG-1 Layer III stream (128 kbps, 44.1 kHz) tagged with TagLib#.
        /// </summary>
        private string WriteMp3(string name, string title, string artist)
        {
            string path = Path.Combine(Root, name);
            byte[] frame = new byte[417];
            frame[0] = 0xFF; frame[1] = 0xFB; frame[2] = 0x90; frame[3] = 0x00;
            // Forty identical frames give every file a playable length, which the duration
            // comparison reads.
            File.WriteAllBytes(path, Enumerable.Repeat(frame, 40).SelectMany(f => f).ToArray());
            // With a null title no tag is written at all, which is how the untagged files are
            // made.
            if (title != null)
            {
                using (TagLib.File file = TagLib.File.Create(path))
                {
                    file.Tag.Title = title;
                    file.Tag.Performers = new[] { artist };
                    file.Save();
                }
            }
            return path;
        }

        [Fact]
        public void ContentScanGroupsOnlyFilesWithEqualContent()
        {
            Write("a.txt", "duplicate");
            Write("sub/b.txt", "duplicate");
            // c.txt differs from a.txt only in the case of one letter, so only equal bytes may
            // group.
            Write("c.txt", "duplicatE");
            Write("d.txt", "unique text");
            Write("e.tmp", "duplicate");
            Write("skip/f.txt", "duplicate");
            // The two empty files match each other, but IgnoreZeroBytes drops them before any
            // hashing.
            Write("z1.txt", "");
            Write("z2.txt", "");
            cDuplicateFinder finder = Finder();
            // The excluded folder is given upper-cased and still excludes skip/f.txt, so folder
            // exclusion ignores case.
            finder.ExcludedDirectories.Add(Path.Combine(Root, "skip").ToUpper());
            finder.FileEnumerator.IgnoreTempFiles = true;
            finder.FileEnumerator.IgnoreZeroBytes = true;
            finder.FileEnumerator.ExcludedExtensions.Add("*.tmp");
            // The LONG algorithm yields the 8-hex-digit hash seen in the hash test.
            finder.HashAlgo = EHashAlgorithm.AUDIO_HASH_LONG;
            long timeTaken = 0;
            int total = 0;

            Assert.True(finder.Go(ref timeTaken, ref total));
            Assert.Equal(new[] { "a.txt", "b.txt" }, Names(finder));
            // total is 4: a, b, c and d remain after e.tmp, skip/f.txt and both empty files are
            // filtered out; only a and b are reported as duplicates.
            Assert.Equal(4, total);
            // Both reported files carry one and the same hash value.
            Assert.Single(finder.Files.Select(f => f.Hash).Distinct());
        }

        [Fact]
        public void EnumeratorAppliesSizeExtensionAndAttributeFilters()
        {
            Write("small.txt", "12");
            Write("mid.txt", "123456");
            Write("mid.doc", "123456");
            Write("large.txt", "1234567890");
            Write(".hidden.txt", "123456");
            FileEnumerator enumerator = new FileEnumerator
            {
                ExcludeByMinSize = true, EMinSize = 3, ExcludeByMaxSize = true, EMaxSize = 8,
                IncludeByFileExtension = true, IgnoreHiddenFiles = true
            };
            // The extension is given without a dot and in upper case, yet it matches .txt files.
            enumerator.IncludedExtensions.Add("TXT");

            // The two delegates, one returning false and one taking a count and a path, do nothing
            // here.
            List<cSimpleFile> files = enumerator.GetFiles(new[] { Root }, new string[0], () => false, (count, path) => { });
            // small.txt (2 bytes) is under EMinSize 3, large.txt (10) is over EMaxSize 8, mid.doc
            // fails the extension list and .hidden.txt is treated as hidden, so only mid.txt is
            // left.
            Assert.Equal(new[] { "mid.txt" }, files.Select(f => Path.GetFileName(f.Path)).ToArray());

            enumerator.IncludeByFileExtension = false;
            enumerator.IgnoreHiddenFiles = false;
            // With the extension and hidden filters off, the three 6-byte files pass the size
            // limits: mid.txt, mid.doc and .hidden.txt.
            Assert.Equal(3, enumerator.GetFiles(new[] { Root }, new string[0], () => false, (count, path) => { }).Count);
            // Excluding Root itself, upper-cased, leaves nothing.
            Assert.Empty(enumerator.GetFiles(new[] { Root }, new[] { Root.ToUpper() }, () => false, (count, path) => { }));
        }

        [Fact]
        public void EachSearchMethodHashesWithItsAlgorithm()
        {
            string path = Write("abc.txt", "abc");
            // For the same three-byte input, the three algorithms give upper-case hex of 32, 40
            // and 8 digits.
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", cDuplicateFinder.ComputeHash(path, EHashAlgorithm.AUDIO_HASH_VERY_QUICK));
            Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", cDuplicateFinder.ComputeHash(path, EHashAlgorithm.AUDIO_HASH_QUICK));
            Assert.Equal("352441C2", cDuplicateFinder.ComputeHash(path, EHashAlgorithm.AUDIO_HASH_LONG));
        }

        [Fact]
        public void MusicScanGroupsFilesByTheChosenTags()
        {
            WriteMp3("one.mp3", "Song", "Band");
            // two.mp3 differs from one.mp3 only by case and a trailing space, so the tag
            // comparison ignores both.
            WriteMp3("two.mp3", "song ", "BAND");
            WriteMp3("three.mp3", "Song", "Other Band");
            WriteMp3("untagged1.mp3", null, null);
            WriteMp3("untagged2.mp3", null, null);
            cDuplicateFinder finder = Finder();
            finder.FileEnumerator.IncludeByFileExtension = true;
            finder.FileEnumerator.IncludedExtensions.Add("MP3");
            finder.IsTitleCompare = true;
            finder.IsArtistCompare = true;
            long timeTaken = 0;
            int total = 0;

            Assert.True(finder.GoFindMusic(ref timeTaken, ref total));
            // With title and artist on, one and two match. three has another artist, and the
            // untagged pair has no text to compare.
            Assert.Equal(new[] { "one.mp3", "two.mp3" }, Names(finder));
            // The bitrate of 128 is read from the stream, and -1 marks a missing track number.
            Assert.Equal(128, finder.Files[0].Tag.BitRate);
            Assert.Equal(-1, finder.Files[0].Tag.Track);

            finder.IsArtistCompare = false;
            finder.GoFindMusic(ref timeTaken, ref total);
            // With title only, three joins one and two, while the untagged files still stay out.
            Assert.Equal(new[] { "one.mp3", "three.mp3", "two.mp3" }, Names(finder));
            // Wrapping the tag in Tag turns the -1 track number into an empty string.
            Assert.Equal("", new Tag(finder.Files[0].Tag).Track);

            // Every file has a duration: with a text tag chosen, untagged files are not grouped.
            finder.IsDurationCompare = true;
            finder.GoFindMusic(ref timeTaken, ref total);
            Assert.Equal(new[] { "one.mp3", "three.mp3", "two.mp3" }, Names(finder));

            finder.IsTitleCompare = false;
            finder.GoFindMusic(ref timeTaken, ref total);
            // With duration alone, all five files are reported, the untagged ones included.
            Assert.Equal(5, finder.Files.Count);
        }

        [Fact]
        public void ITunesScanReadsTheLibraryLocations()
        {
            string first = WriteMp3("my song.mp3", "Song", "Band");
            string second = WriteMp3("copy.mp3", "Song", "Band");
            cDuplicateFinder finder = Finder();
            // Matching is by title only, and both files carry "Song".
            finder.IsTitleCompare = true;
            long timeTaken = 0;
            int total = 0;

            // One location has its spaces escaped as %20, one is plain and one does not exist. The
            // scan still finds the first and skips the missing one.
            List<string> locations = new List<string> { first.Replace(" ", "%20"), second, Path.Combine(Root, "gone.mp3") };
            Assert.True(finder.GoFindITunesMusic(ref timeTaken, ref total, locations));
            // total counts only the two locations that exist.
            Assert.Equal(2, total);
            Assert.Equal(new[] { "copy.mp3", "my song.mp3" }, Names(finder));
        }

        [Fact]
        public void SizesAreFormattedAndParsedInUnitsOf1024()
        {
            // Below 1024 the value stays in Bytes with no decimals.
            Assert.Equal("500 Bytes", Misc.GetFormatedSize(500, 3));
            // 1536 / 1024 = 1.5, shown with the 3 requested decimals; passing true as the third
            // argument trims the trailing zeros.
            Assert.Equal("1.500 KB", Misc.GetFormatedSize(1536, 3));
            Assert.Equal("1.5 KB", Misc.GetFormatedSize(1536, 3, true));
            // 2097152 / 1024 / 1024 = 2, and all trailing zeros are trimmed away.
            Assert.Equal("2 MB", Misc.GetFormatedSize(2 * 1024 * 1024, 3, true));
            // Parsing reverses the formatting: 10 MB is 10 * 1024 * 1024 = 10485760 bytes, and 1.5
            // KB is 1536.
            Assert.Equal(10L * 1024 * 1024, Misc.GetSizeFromFormatedSize("10 MB"));
            Assert.Equal(1536L, Misc.GetSizeFromFormatedSize("1.5 KB"));
            Assert.Equal(7L, Misc.GetSizeFromFormatedSize("7 Bytes"));
            // A unit that is not one of the known names throws FormatException.
            Assert.Throws<FormatException>(() => Misc.GetSizeFromFormatedSize("7 parsecs"));
        }

        [Fact]
        public void FileTypesFollowTheSettingsExtensionLists()
        {
            // Extensions match with or without a leading dot and in any case; an unknown or empty
            // extension gives OTHER.
            Assert.Equal(FileGroup.MUSIC, DuplicateFilesList.GetFileType("mp3"));
            Assert.Equal(FileGroup.IMAGES, DuplicateFilesList.GetFileType(".JPG"));
            Assert.Equal(FileGroup.DOC, DuplicateFilesList.GetFileType("pdf"));
            Assert.Equal(FileGroup.OTHER, DuplicateFilesList.GetFileType("xyz"));
            Assert.Equal(FileGroup.OTHER, DuplicateFilesList.GetFileType(""));
            AppSettings.Settings.Default.extDocument = "XYZ;PDF";
            // The extension lists are read from the settings on each call, so after extDocument
            // becomes "XYZ;PDF", xyz counts as DOC.
            Assert.Equal(FileGroup.DOC, DuplicateFilesList.GetFileType("xyz"));
        }

        [Fact]
        public void ComparerSortsEachColumnAndBreaksTiesByGroup()
        {
            // a and c are equal in every column except GrpNumber, so only the group tie-break
            // separates them.
            DuplicateFilesList a = new DuplicateFilesList { Name = "a", SizeLong = 5, Type = "txt", LastWriteDate = 1, HashCode = "AA", GrpNumber = 2 };
            DuplicateFilesList b = new DuplicateFilesList { Name = "b", SizeLong = 9, Type = "doc", LastWriteDate = 3, HashCode = "BB", GrpNumber = 1 };
            DuplicateFilesList c = new DuplicateFilesList { Name = "a", SizeLong = 5, Type = "txt", LastWriteDate = 1, HashCode = "AA", GrpNumber = 1 };
            Func<string, ListSortDirection, string> order = (column, direction) =>
            {
                List<DuplicateFilesList> rows = new List<DuplicateFilesList> { a, b, c };
                rows.Sort(new DuplicateFilesListComparer(column, direction).Compare);
                return string.Concat(rows.Select(r => r == a ? "a" : r == b ? "b" : "c"));
            };

            // Name ascending: a and c tie and c wins with the lower group, then b follows.
            Assert.Equal("cab", order("Name", ListSortDirection.Ascending));
            // Descending also reverses the tie-break, so a (group 2) comes before c (group 1).
            Assert.Equal("bac", order("Name", ListSortDirection.Descending));
            Assert.Equal("cab", order("Size", ListSortDirection.Ascending));
            // Type ascending puts doc first, so b leads, then c before a by group.
            Assert.Equal("bca", order("Type", ListSortDirection.Ascending));
            // ModifiedDate descending puts b (3) first, then a before c by descending group.
            Assert.Equal("bac", order("ModifiedDate", ListSortDirection.Descending));
            Assert.Equal("cab", order("HashCode", ListSortDirection.Ascending));
            // Group 2, which is row a, comes first; the order of b and c, both in group 1, is not
            // checked.
            Assert.Equal("a", order("GrpNumber", ListSortDirection.Descending).Substring(0, 1));
        }
    }
}
