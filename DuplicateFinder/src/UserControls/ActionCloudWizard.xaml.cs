/*
 * A user control whose code-behind only loads its XAML layout.
 */
using System.Windows.Controls;

namespace DuplicateFinder.UserControls
{
    public partial class ActionCloudWizard : UserControl
    {
        public ActionCloudWizard()
        {
            InitializeComponent();
        }
    }
}
