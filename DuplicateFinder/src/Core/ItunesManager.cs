using iTunesLib;

namespace DuplicateFinder.Core
{
    public static class ItunesManager
    {
        /// <summary>
        /// The iTunes library that Functions.GetItunesLibPath names.
        /// </summary>
        public static iTunesApp IsItunesInstalledNew()
        {
            return new iTunesApp(Functions.GetItunesLibPath());
        }
    }
}
