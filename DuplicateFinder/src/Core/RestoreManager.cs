using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace DuplicateFinder.Core
{
    /// <summary>
    /// The restore record of a move to folder: Restore.xml in the transaction's folder, one entry
    /// per moved file with its original and its new path.
    /// </summary>
    public class RestoreManager
    {
        private readonly string recordPath;

        /// <summary>
        /// Takes a transaction id, or the path of a restore record.
        /// </summary>
        public RestoreManager(string idOrPath)
        {
            recordPath = idOrPath.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) ? idOrPath : Path.Combine(Functions.CreateAppDataHistoryFolder(idOrPath), "Restore.xml");
        }

        /// <summary>
        /// Adds the moved files to the record; entry i of both lists is one file.
        /// </summary>
        public void createXml(DateTime date, List<string> originals, List<string> moved)
        {
            XElement root = File.Exists(recordPath) ? XElement.Load(recordPath) : new XElement("Restore");
            root.SetAttributeValue("Date", date.ToString("o"));
            for (int i = 0; i < originals.Count; i++)
            {
                root.Add(new XElement("File", new XAttribute("Original", originals[i]), new XAttribute("Moved", moved[i])));
            }
            root.Save(recordPath);
        }

        /// <summary>
        /// [0] is where each file is now, [1] the folder it goes back to.
        /// </summary>
        public List<List<string>> readXML(string path)
        {
            List<XElement> files = XElement.Load(path).Elements("File").ToList();
            return new List<List<string>>
            {
                files.Select(f => (string)f.Attribute("Moved")).ToList(),
                files.Select(f => Functions.SafeGetDirectoryName((string)f.Attribute("Original"))).ToList()
            };
        }
    }
}
