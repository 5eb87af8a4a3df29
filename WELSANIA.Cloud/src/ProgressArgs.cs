/*
 * Event arguments that report progress as a folder name and a count.
 */
using System;

namespace WELSANIA.Cloud
{
    public class ProgressArgs: EventArgs
    {
        public string FolderName { get; set; }

        public int Count { get; set; }
    }
}
