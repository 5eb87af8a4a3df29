/*
 * Stores a string-to-string dictionary for each drive service in a DriveAuth.xml file, using
 * ExtendedXmlSerializer. The file sits in a subfolder named after the service, under a base path
 * the caller supplies. Save writes the dictionary, Load reads it back, and Delete removes the
 * file. Load calls Delete when reading fails.
 */
using System;
using System.Collections.Generic;

namespace WELSANIA.Cloud
{
    using ExtendedXmlSerialization;
    using System.IO;

    public class DriveAuthStore
    {
        public static Dictionary<string, string> Load(string driveServiceName, string path)
        {
            // Stays null if the folder or file is missing or reading fails, so callers must handle
            // a null result.
            Dictionary<string, string> data = null;
            // Keeps the original base path, because path is rewritten below and Delete needs the
            // base path to rebuild the folder name.
            string basePath = path;

            try
            {
                path = $"{path}\\{driveServiceName}";
                if (Directory.Exists(path))
                {
                    string credentialsFileName = Path.Combine(path, $"DriveAuth.xml");

                    System.Console.WriteLine($"Credential file saved to: {credentialsFileName}");

                    if (File.Exists(credentialsFileName))
                    {
                        using (StreamReader sr = new StreamReader(credentialsFileName))
                        {
                            ExtendedXmlSerializer ser = new ExtendedXmlSerializer();

                            data = ser.Deserialize<Dictionary<string, string>>(sr.ReadToEnd());
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception while reading or deserializing removes the stored file, so the
                // next Load finds nothing and returns null.
                Delete(driveServiceName, basePath);
                // Exception ignored
            }

            return data;
        }


        public static void Save(string driveServiceName, Dictionary<string, string> data, string path)
        {
            // The folder is created on demand, so Save works on a first run.
            path = $"{path}\\{driveServiceName}";
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            string credentialsFileName = Path.Combine(path, $"DriveAuth.xml");

            Console.WriteLine($"Credential file saved to: {credentialsFileName}");
            
            if (File.Exists(credentialsFileName))
            {
                File.Delete(credentialsFileName);
            }

            using (StreamWriter sw = new StreamWriter(credentialsFileName))
            {
                ExtendedXmlSerializer ser = new ExtendedXmlSerializer();

                string result = ser.Serialize(data);

                sw.Write(result);
            }
        }

        /// <summary>
        /// Removes only the XML file and leaves the service folder in place. A missing folder or
        /// file is silently skipped.
        /// </summary>
        public static void Delete(string driveServiceName, string path)
        {
            path = $"{path}\\{driveServiceName}";
            if (Directory.Exists(path))
            {
                var credentialsFileName = Path.Combine(path, $"DriveAuth.xml");

                System.Console.WriteLine("Credential file saved to: " + credentialsFileName);

                if (File.Exists(credentialsFileName))
                {
                    File.Delete(credentialsFileName);
                }
            }
        }
    }
}
