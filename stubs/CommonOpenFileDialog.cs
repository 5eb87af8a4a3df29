// Stand-in for Microsoft.WindowsAPICodePack.Dialogs (WindowsAPICodePack-Shell is not served):
// the folder and file pickers the program calls, on top of the Windows Forms dialogs.
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None,
        Ok,
        Cancel
    }

    public class CommonOpenFileDialog
    {
        public bool IsFolderPicker { get; set; }
        public bool Multiselect { get; set; }
        public string FileName { get; private set; }
        public IEnumerable<string> FileNames { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            if (IsFolderPicker)
            {
                // The folder picker here is the Windows Forms FolderBrowserDialog, not the shell's
                // Vista-style dialog that the real CommonOpenFileDialog shows.
                using (FolderBrowserDialog dialog = new FolderBrowserDialog())
                {
                    if (dialog.ShowDialog() != DialogResult.OK)
                        return CommonFileDialogResult.Cancel;
                    FileName = dialog.SelectedPath;
                    FileNames = new[] { FileName };
                }
            }
            else
            {
                using (OpenFileDialog dialog = new OpenFileDialog { Multiselect = Multiselect })
                {
                    if (dialog.ShowDialog() != DialogResult.OK)
                        return CommonFileDialogResult.Cancel;
                    FileName = dialog.FileName;
                    FileNames = dialog.FileNames;
                }
            }
            return CommonFileDialogResult.Ok;
        }
    }
}
