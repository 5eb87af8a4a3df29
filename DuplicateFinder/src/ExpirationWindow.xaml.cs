using System.Windows;

namespace DuplicateFinder
{
    /// <summary>
    /// The purchase dialogue on its own, for a start with /fromStartup; App wires its buttons.
    /// </summary>
    public partial class ExpirationWindow : Window
    {
        public ExpirationWindow()
        {
            InitializeComponent();
        }
    }
}
