/*
 * Plain data holder describing one cloud drive file: identity, location, size, hash, links and
 * timestamps.
 */
using System;

namespace WELSANIA.Cloud
{
    public class DriveFile
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public string Extension { get; set; }
        /// <summary>
        /// Nullable, so null means no size was set.
        /// </summary>
        public long? Size { get; set; }
        public string Hash { get; set; }
        public string MimeType { get; set; }
        public string IconLink { get; set; }
        public string ThumbnailLink { get; set; }
        public string FileLink { get; set; }
        /// <summary>
        /// Untyped slot for arbitrary caller data attached to this file.
        /// </summary>
        public object Tag { get; set; }

        public DateTime? ModifiedDate { get; set; }

        public DateTime? CreatedDate { get; set; }
    }
}
