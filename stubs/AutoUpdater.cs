// Stand-in for the update checker (Autoupdater.NET.Official is not served). It reads the update
// feed at the address it is given (<item><version/><url/></item>; a relative path is looked up
// beside the program), and offers the download when the feed names a newer version.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;

namespace AppUpdater.Core
{
    public static class AutoUpdater
    {
        /// <summary>
        /// Set for a check the user asked for: it also says when no update is available.
        /// </summary>
        public static bool IgnoreReminder { get; set; }

        public static void Start(string feedUrl)
        {
            try
            {
                Uri feed = new Uri(new Uri(AppDomain.CurrentDomain.BaseDirectory), feedUrl);
                string text;
                using (WebClient client = new WebClient())
                {
                    text = client.DownloadString(feed);
                }
                XElement item = XElement.Parse(text);
                Version latest = new Version((string)item.Element("version"));
                Version current = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version;
                if (latest > current)
                {
                    if (MessageBox.Show("Version " + latest + " is available; you are using " + current + ". Download it now?", "Update available", MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                        Process.Start((string)item.Element("url"));
                }
                else if (IgnoreReminder)
                {
                    MessageBox.Show("You are using the latest version.", "No update available", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex) when (ex is WebException || ex is IOException || ex is FormatException || ex is ArgumentException || ex is System.Xml.XmlException)
            {
                if (IgnoreReminder)
                    MessageBox.Show("The update information could not be read: " + ex.Message, "Update check", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
