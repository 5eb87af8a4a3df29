/*
 * Shows a quick-scan summary by filling text blocks with a duplicate count and memory figures that
 * the caller passes in as strings.
 */
using System.Windows;
using System.Windows.Controls;

namespace DuplicateFinder.UserControls
{
    /// <summary>
    /// Interaction logic for QuickScanWizard.xaml
    /// </summary>
    public partial class QuickScanWizard : UserControl
    {
        public QuickScanWizard()
        {
            InitializeComponent();
            
        }
        /// <summary>
        /// The values arrive as strings, so the caller chooses their formatting, and they are
        /// displayed unchanged.
        /// </summary>
        public QuickScanWizard(string duplicateFileCount, string totalScannedFiles, string memoryUsed, string memoryUsedInBytes)
        {
            InitializeComponent();
            this.txtwzdupfileCount.Text = duplicateFileCount;
            this.txtwzMemCount.Text = memoryUsed;
            this.txtwzMemByteCount.Text = memoryUsedInBytes;
        }
    }
}
