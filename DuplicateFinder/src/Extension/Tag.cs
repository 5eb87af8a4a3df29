/*
 * Copies a Core Tags object into display strings for binding. A value of -1 for track or bit rate
 * becomes an empty string.
 */
using DuplicateFinder.Core;

namespace DuplicateFinder.Extension
{
    public class Tag
    {
        public Tag(Tags tag)
        {
            Title = tag.Title;
            Artist = tag.Artist;
            Album = tag.Album;
            // Example: 1 hour, 2 minutes and 5 seconds become "01:02:05"; only the Hours, Minutes
            // and Seconds parts are read.
            Duration = string.Format("{0:D2}:{1:D2}:{2:D2}", tag.Duration.Hours, tag.Duration.Minutes, tag.Duration.Seconds);

            if (tag.Track != -1)
                Track = string.Format("{0}", tag.Track);
            else
                Track = "";
            if (tag.BitRate != -1)
            {
                BitRate = string.Format("{0} kbps", tag.BitRate);
                // Keeps the number next to its text form, for example 320 beside "320 kbps", or -1
                // when the bit rate is absent.
                BitRateVal = tag.BitRate;
            }
            else
            {
                BitRate = "";
                BitRateVal = -1;
            }
        }
        public string Title { get; set; }
        public string Artist { get; set; }
        public string Album { get; set; }
        public string Duration { get; set; }
        public string Track { get; set; }
        public string BitRate { get; set; }
        public int BitRateVal { get; set; }
        

    }
}
