/*
 * Shows a loading panel with a default processing message, which callers can replace through
 * SetLoadingText.
 */
using System.Windows.Controls;

namespace DuplicateFinder.UserControls
{
    /// <summary>
    /// Interaction logic for Loading.xaml
    /// </summary>
    public partial class Loading : UserControl
    {
        public Loading()
        {
            InitializeComponent();
            txtRegLink.Text = "Processing Data, It may take some time";
        }

        /// <summary>
        /// This can be called at any time after construction to overwrite the default text set by
        /// the constructor.
        /// </summary>
        public void SetLoadingText(string text)
        {
            this.txtRegLink.Text = text;
        }
    }
}
