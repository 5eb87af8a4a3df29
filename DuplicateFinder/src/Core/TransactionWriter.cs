using System;
using System.IO;
using System.Xml.Serialization;

namespace DuplicateFinder.Core
{
    /// <summary>
    /// The history record of one scan and the action taken on its results, saved as
    /// Transaction.xml in the transaction's folder under Functions.APPDATAPATH. The members the
    /// History list binds are properties.
    /// </summary>
    public class TransactionWriter
    {
        public const string FileName = "Transaction.xml";

        public string TransactionId { get; set; }
        public DateTime TransactionDate;
        public string TransactionTime { get; set; }
        public string ActionPerformed;
        public string FileScanMode { get; set; }
        public string TimeTaken;
        public string TotalDupicateFiles = "0";
        public string TotalGroups = "0";
        public string WastedMemory;
        public string ZipFiles = "0";
        public string videoFiles = "0";
        public string MusicFiles = "0";
        public string DocumentFiles = "0";
        public string ImageFiles = "0";
        public string deletedFilesCount;
        public string deletedFilesSize;
        public bool HasBackUp;
        public string BackupPath;
        public string BackUPSize;
        public string FileMovePath;
        public bool IsRestored;
        public DateTime RestoreDate;

        public void Save()
        {
            string folder = Functions.CreateAppDataHistoryFolder(TransactionId);
            lock (this)
            {
                using (StreamWriter writer = new StreamWriter(Path.Combine(folder, FileName)))
                {
                    new XmlSerializer(typeof(TransactionWriter)).Serialize(writer, this);
                }
            }
        }

        /// <summary>
        /// The record saved in the folder, or null when it has none or it cannot be read.
        /// </summary>
        public static TransactionWriter Load(string folder)
        {
            try
            {
                using (StreamReader reader = new StreamReader(Path.Combine(folder, FileName)))
                {
                    return (TransactionWriter)new XmlSerializer(typeof(TransactionWriter)).Deserialize(reader);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
