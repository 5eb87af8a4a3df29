// Stand-in for the iTunes host (its COM library iTunesLib cannot be had here). It serves the
// tracks of an iTunes library XML file; Delete removes a track from that file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace iTunesLib
{
    public enum ITTrackKind
    {
        ITTrackKindUnknown,
        ITTrackKindFile,
        ITTrackKindCD,
        ITTrackKindURL
    }

    public interface IITTrack
    {
        string Name { get; }
        ITTrackKind Kind { get; }
        void Delete();
    }

    public interface IITFileOrCDTrack : IITTrack
    {
        string Location { get; }
    }

    public interface IITTrackCollection
    {
        int Count { get; }
        IITTrack this[int index] { get; }
    }

    public class IITLibraryPlaylist
    {
        public IITTrackCollection Tracks { get; internal set; }
    }

    public class iTunesApp : IITTrackCollection
    {
        private readonly string libraryFile;
        private readonly XDocument library;
        private readonly List<Track> tracks;

        public iTunesApp(string libraryFile)
        {
            this.libraryFile = libraryFile;
            library = XDocument.Load(libraryFile);
            XElement trackDict = library.Root.Element("dict").Elements("key").First(k => k.Value == "Tracks").ElementsAfterSelf("dict").First();
            tracks = trackDict.Elements("dict").Select(d => new Track(this, d)).ToList();
            LibraryPlaylist = new IITLibraryPlaylist { Tracks = this };
        }

        public IITLibraryPlaylist LibraryPlaylist { get; private set; }

        public int Count
        {
            get { return tracks.Count; }
        }

        /// <summary>
        /// 1-based, as in iTunes.
        /// </summary>
        public IITTrack this[int index]
        {
            get { return tracks[index - 1]; }
        }

        private void Remove(Track track)
        {
            lock (library)
            {
                track.Entry.ElementsBeforeSelf().Last().Remove();
                track.Entry.Remove();
                tracks.Remove(track);
                library.Save(libraryFile);
            }
        }

        public class Track : IITFileOrCDTrack
        {
            private readonly iTunesApp owner;

            public Track(iTunesApp owner, XElement entry)
            {
                this.owner = owner;
                Entry = entry;
                Name = Value("Name") ?? string.Empty;
                string location = Value("Location");
                // Location is cut out of the library's file URL and unescaped, so forward slashes
                // remain. iTunes itself reports a Windows path.
                Location = location == null ? string.Empty : Uri.UnescapeDataString(location.Replace("file://localhost/", ""));
                string type = Value("Track Type");
                // Only File and URL are mapped. Anything else, CD tracks included, gives Unknown
                // here, where iTunes reports ITTrackKindCD.
                Kind = type == "File" ? ITTrackKind.ITTrackKindFile : type == "URL" ? ITTrackKind.ITTrackKindURL : ITTrackKind.ITTrackKindUnknown;
            }

            internal XElement Entry { get; private set; }
            public string Name { get; private set; }
            public string Location { get; private set; }
            public ITTrackKind Kind { get; private set; }

            private string Value(string key)
            {
                XElement keyElement = Entry.Elements("key").FirstOrDefault(k => k.Value == key);
                return keyElement == null ? null : ((XElement)keyElement.NextNode).Value;
            }

            public void Delete()
            {
                owner.Remove(this);
            }
        }
    }
}
