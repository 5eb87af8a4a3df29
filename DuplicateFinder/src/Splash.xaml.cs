using System;
using System.Windows;
using System.Windows.Threading;
using DuplicateFinder.Core;

namespace DuplicateFinder
{
    /// <summary>
    /// Shown for a moment at start; then opens the main window with the licence status.
    /// </summary>
    public partial class Splash : Window
    {
        private readonly AppStatus status;

        public Splash(AppStatus status)
        {
            this.status = status;
            InitializeComponent();
        }

        private void Splash_Loaded(object sender, RoutedEventArgs e)
        {
            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1.5) };
            timer.Tick += delegate
            {
                timer.Stop();
                new MainWindow(status).Show();
                Close();
            };
            timer.Start();
        }
    }
}
