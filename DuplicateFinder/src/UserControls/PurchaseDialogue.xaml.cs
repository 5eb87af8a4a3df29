/*
 * Shows a purchase prompt with an optional expiry message and an optional group-count message
 * built from a "{files}" template. Each constructor loads the XAML, collapses the trial link if
 * HideTrialOption is true at that moment, and then fills in the text it was given.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DuplicateFinder.UserControls
{
    /// <summary>
    /// Interaction logic for PurchaseDialogue.xaml
    /// </summary>
    public partial class PurchaseDialogue : UserControl
    {

        public bool HideTrialOption
        {
            get { return (bool)GetValue(HideTrial); }
            set { SetValue(HideTrial, value); }
        }
        /// <summary>
        /// The property is registered as "HideTrialVal" and defaults to false, so the trial link
        /// stays visible unless the property has been set to true.
        /// </summary>
        public static readonly DependencyProperty HideTrial = System.Windows.DependencyProperty.Register("HideTrialVal", typeof(bool), typeof(PurchaseDialogue),
        new PropertyMetadata(false));
        public PurchaseDialogue()
        {
            InitializeComponent();
            if(HideTrialOption)
            {
                Triallink.Visibility = Visibility.Collapsed;
            }
        }
        public PurchaseDialogue(String expireMessage)
        {
            InitializeComponent();
            if (HideTrialOption)
            {
                Triallink.Visibility = Visibility.Collapsed;
            }
            txtExpireMes.Text = expireMessage;
            // This overload takes no group count, so the group message is hidden.
            txtGroupMessage.Visibility = Visibility.Collapsed;
        }
        public PurchaseDialogue(String expireMessage, int GroupCount)
        {
            InitializeComponent();
            if (HideTrialOption)
            {
                Triallink.Visibility = Visibility.Collapsed;
            }
            this.txtExpireMes.Text = expireMessage;
            // A count of zero or less hides the group message; otherwise a count of 5 replaces
            // each "{files}" in the XAML-defined text with "5".
            if(GroupCount > 0)
            {
                txtGroupMessage.Visibility = Visibility.Visible;
                txtGroupMessage.Text = txtGroupMessage.Text.Replace("{files}", GroupCount.ToString());
            }
            else
            {
                txtGroupMessage.Visibility = Visibility.Collapsed;
            }
        }
    }
}
