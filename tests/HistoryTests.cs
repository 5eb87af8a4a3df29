/*
 * xUnit tests for the transaction history, run in the TestFolder fixture, whose Root serves as the
 * backup base. They save a TransactionWriter record twice and reload it from its transaction
 * folder. They check that an empty or unparsable record folder loads as null. They read back a
 * restore record built by two RestoreManager calls, and they check where history folders are
 * created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DuplicateFinder.Core;
using Xunit;

namespace DuplicateFinder.Tests
{
    public class HistoryTests : TestFolder
    {
        [Fact]
        public void ARecordIsSavedInItsTransactionFolderAndLoadedBack()
        {
            TransactionWriter record = new TransactionWriter
            {
                TransactionId = "Trans-1", TransactionDate = new DateTime(2026, 12, 1, 10, 30, 0), ActionPerformed = ActionSet.PERMNANTDELETE.ToString(),
                FileScanMode = "File Search", TotalDupicateFiles = "4", MusicFiles = "1", HasBackUp = true, deletedFilesCount = "3"
            };
            // The second Save follows the change to the restore fields; the loaded IsRestored and
            // RestoreDate show that the last save is what Load reads.
            record.Save();
            record.IsRestored = true;
            record.RestoreDate = new DateTime(2026, 12, 2);
            record.Save();

            TransactionWriter loaded = TransactionWriter.Load(Path.Combine(Functions.APPDATAPATH, "Trans-1"));
            Assert.Equal(record.TransactionDate, loaded.TransactionDate);
            Assert.Equal("PERMNANTDELETE", loaded.ActionPerformed);
            Assert.Equal("4", loaded.TotalDupicateFiles);
            // ImageFiles was never set yet loads as "0", so an unset count comes back as zero.
            Assert.Equal("0", loaded.ImageFiles);
            Assert.True(loaded.HasBackUp);
            Assert.True(loaded.IsRestored);
            Assert.Equal(new DateTime(2026, 12, 2), loaded.RestoreDate);
        }

        [Fact]
        public void AFolderWithoutAReadableRecordLoadsAsNull()
        {
            // A freshly created folder has no record file, so Load gives null rather than
            // throwing.
            Assert.Null(TransactionWriter.Load(Functions.CreateAppDataHistoryFolder("Trans-empty")));
            string broken = Functions.CreateAppDataHistoryFolder("Trans-broken");
            // Truncated XML with an unparsable date also loads as null instead of raising an
            // exception.
            File.WriteAllText(Path.Combine(broken, TransactionWriter.FileName), "<TransactionWriter><TransactionDate>not a date");
            Assert.Null(TransactionWriter.Load(broken));
        }

        [Fact]
        public void TheRestoreRecordGivesEachMovedFileAndTheFolderItCameFrom()
        {
            string moved = Path.Combine(Root, "moved");
            // Both calls use the transaction id Trans-2 and end up in one Restore.xml. The second
            // file was renamed x1.txt in the moved folder, but its origin folder b is still
            // recorded.
            new RestoreManager("Trans-2").createXml(DateTime.Now, new List<string> { Path.Combine(Root, "a", "x.txt") }, new List<string> { Path.Combine(moved, "x.txt") });
            new RestoreManager("Trans-2").createXml(DateTime.Now, new List<string> { Path.Combine(Root, "b", "x.txt") }, new List<string> { Path.Combine(moved, "x1.txt") });

            string record = Path.Combine(Functions.APPDATAPATH, "Trans-2", "Restore.xml");
            List<List<string>> lists = new RestoreManager(record).readXML(record);
            // readXML returns two parallel lists: index 0 holds the moved paths and index 1 holds
            // the folder each file came from, without the file name.
            Assert.Equal(new[] { Path.Combine(moved, "x.txt"), Path.Combine(moved, "x1.txt") }, lists[0]);
            Assert.Equal(new[] { Path.Combine(Root, "a"), Path.Combine(Root, "b") }, lists[1]);
            // A missing record file throws FileNotFoundException rather than giving empty lists.
            Assert.Throws<FileNotFoundException>(() => new RestoreManager(record).readXML(Path.Combine(Root, "none.xml")));
        }

        [Fact]
        public void HistoryFoldersAreMadeUnderTheBackupPathOnADriveWithSpace()
        {
            Functions.CreateAppDataFolder();
            Assert.True(Directory.Exists(Path.Combine(Root, "History")));
            string folder = Functions.CreateAppDataHistoryFolder("Trans-3");
            Assert.Equal(Path.Combine(Root, "History", "Trans-3"), folder);
            // The free space is returned as a ulong, hence the 0UL comparison.
            Assert.True(Functions.GetDriveAvaiableSpace(folder) > 0UL);
        }
    }
}
