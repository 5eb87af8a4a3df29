/*
 * Reads a music file's tags once, in the constructor, through TagLib#, and keeps them as plain
 * fields. Any failure to open or parse the file is swallowed. A Tags object therefore always
 * exists, and missing data shows as empty strings, a zero duration, and -1 for track and bit rate.
 */
using System;

namespace DuplicateFinder.Core
{
    /// <summary>
    /// A music file's tags, read with TagLib#. Track and BitRate are -1 when missing.
    /// </summary>
    public class Tags
    {
        public string Title = string.Empty;
        public string Artist = string.Empty;
        public string Album = string.Empty;
        public TimeSpan Duration;
        public int Track = -1;
        public int BitRate = -1;

        public Tags(string path)
        {
            // If reading fails part way, the fields already set keep their values and the rest
            // keep their defaults.
            try
            {
                // The file is opened only to read its tags and is closed by the using block before
                // the constructor returns.
                using (TagLib.File file = TagLib.File.Create(path))
                {
                    Title = file.Tag.Title ?? string.Empty;
                    // JoinedPerformers gives all performers as one string.
                    Artist = file.Tag.JoinedPerformers ?? string.Empty;
                    Album = file.Tag.Album ?? string.Empty;
                    // TagLib reports a missing track as 0, which becomes -1 here so that "unset"
                    // stays distinct.
                    Track = file.Tag.Track == 0 ? -1 : (int)file.Tag.Track;
                    // Without audio properties, Duration stays zero and BitRate stays -1.
                    if (file.Properties != null)
                    {
                        Duration = file.Properties.Duration;
                        BitRate = file.Properties.AudioBitrate == 0 ? -1 : file.Properties.AudioBitrate;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
