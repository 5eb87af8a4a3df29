/*
 * Shows the progress of a staged file job as a WPF user control, with a progress bar, a message,
 * counters, the current file name and step borders 2 to 5 that get highlight colors as their
 * stages start. Code running on the UI thread pushes updates through the SetProgress methods, and
 * each one ends by pumping the dispatcher so the screen redraws while that thread stays busy.
 * Reset puts the step borders back to their default colors, and the stop button raises a bubbling
 * routed event for a parent to handle.
 */
using System.Windows.Controls;
using System.Windows;
using System.Threading;
using System.Windows.Threading;

namespace ProgressBar
{
    /// <summary>
    /// Interaction logic for Progrss.xaml
    /// </summary>
    public partial class Progrss : UserControl
    {
        /// <summary>
        /// Uses the Bubble strategy so that handlers on any ancestor element receive the event
        /// after this control raises it.
        /// </summary>
        public static readonly RoutedEvent StopEvent = EventManager.RegisterRoutedEvent("StopEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Progrss));
        /// <summary>
        /// This CLR wrapper lets XAML or code attach handlers by name, and the handlers are kept in
        /// the element's routed-event store.
        /// </summary>
        public event RoutedEventHandler StopEventHandler
        {
            add { AddHandler(StopEvent, value); }
            remove { RemoveHandler(StopEvent, value); }
        }

        public Progrss()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Updates only the count and file texts and leaves the bar, the total and the step colors
        /// as they were.
        /// </summary>
        public void SetProgressProcessCount(string processCount, string currentfile)
        {
            txtProcessCount.Text = processCount;
            lblCurrentfile.Text = currentfile;
            if (Application.Current != null)
            {
                // Invoking an empty delegate at Background priority blocks until higher-priority
                // queued work, such as layout and rendering, has run, so the new text appears even
                // while the caller keeps the UI thread busy. This step is skipped when there is no
                // Application object.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));
            }
        }
        public void SetProgressProcessCount(int val, int max, string processCount, string currentfile)
        {
            txtProcessCount.Text = processCount;
            lblCurrentfile.Text = currentfile;
            // The total is shown with a slash prefix, so max 40 shows "/ 40".
            txtProcessCountAll.Text = "/ " + max.ToString();
            // SetProgress pumps the dispatcher too, so this method pumps twice.
            SetProgress(val, max);
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));
            }
        }

        /// <summary>
        /// Here val is both the step number and the bar value. Step 1 makes the bar indeterminate,
        /// and steps 2 to 5 set the count label and highlight that step's border. For example, val
        /// 3 with max 5 fills three fifths. Other values only update the texts and the bar, and the
        /// total stays hidden.
        /// </summary>
        public void SetProgressText(int val, int max, string text, string processCount, string currentfile)
        {
            lblMessage.Content = text;
            txtProcessCount.Text = processCount;
            lblCurrentfile.Text = currentfile;
            // These are cleared before the branches so that only step 1 leaves the bar
            // indeterminate and the total hidden.
            prog.IsIndeterminate = false;
            txtProcessCountAll.Visibility = Visibility.Hidden;
            if (val == 1)
            {
                prog.IsIndeterminate = true;
            }
            else if (val == 2)
            {
                txtProcessLabel.Text = "Files Filtered:";
                bdrStep2.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#A3C317");
                bdrStep2.BorderBrush = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#7E9438");
                txtProcessCountAll.Visibility = Visibility.Visible;
                txtProcessCountAll.Text = "";
            }
            else if (val == 3)
            {
                // The label for step 3 depends on what step 2 set. After step 2 it reads "Files
                // Read:", and with no step 2 it reads "Files Processed:". A second step 3 call
                // after step 2 switches it to "Files Processed:".
                if (txtProcessLabel.Text == "Files Filtered:")
                {
                    txtProcessLabel.Text = "Files Read:";
                }
                else
                {
                    txtProcessLabel.Text = "Files Processed:";
                }
                txtProcessCountAll.Visibility = Visibility.Visible;
                txtProcessCountAll.Text = "";
                bdrStep3.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#A3C317");
                bdrStep3.BorderBrush = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#7E9438");
            }
            else if (val == 4)
            {
                txtProcessLabel.Text = "Files Finalized:";
                bdrStep4.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#A3C317");
                bdrStep4.BorderBrush = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#7E9438");
                txtProcessCountAll.Visibility = Visibility.Visible;
                txtProcessCountAll.Text = "";
            }
            else if (val == 5)
            {
                txtProcessLabel.Text = "Files Added:";
                bdrStep5.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#A3C317");
                bdrStep5.BorderBrush = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#7E9438");
                txtProcessCountAll.Visibility = Visibility.Visible;
                txtProcessCountAll.Text = "";
            }
            SetProgress(val, max);
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));
            }
        }

        /// <summary>
        /// There is no clamping here, but WPF RangeBase coerces Value into the Minimum to Maximum
        /// range, so a val above max shows a full bar.
        /// </summary>
        public void SetProgress(int val, int max)
        {
            prog.Minimum = 0;
            prog.Maximum = max;
            prog.Value = val;
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate {  }));
            }
        }
        public void SetProgressTextSimple(int val, int max, string text)
        {
            lblMessage.Content = text;
            SetProgress( val,  max);
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));
            }
        }
        /// <summary>
        /// Only recolors borders 2 to 5. It does not clear the texts, the label or the bar, and it
        /// does not pump the dispatcher.
        /// </summary>
        public void Reset()
        {

            bdrStep2.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#2286BA");
            bdrStep2.BorderBrush = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#336E8F");
            bdrStep3.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#2286BA");
            bdrStep3.BorderBrush = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#336E8F");
            bdrStep4.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#2286BA");
            bdrStep4.BorderBrush = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#336E8F");
            bdrStep5.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#2286BA");
            bdrStep5.BorderBrush = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#336E8F");
        }

        /// <summary>
        /// Turns the button click into StopEvent raised from this control, so parents can subscribe
        /// without referring to the inner button.
        /// </summary>
        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(ProgressBar.Progrss.StopEvent);
            RaiseEvent(newEventArgs);
        }
    }
}
