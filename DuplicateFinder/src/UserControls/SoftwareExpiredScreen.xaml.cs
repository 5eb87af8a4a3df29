/*
 * Shown inside the ModalContentPresenter handed to the constructor. Close hides that presenter's
 * modal content directly and raises no event. Register only raises a bubbling routed event and
 * leaves registration and closing to an ancestor handler.
 */
using System.Windows;
using System.Windows.Controls;
using DuplicateFinder.Core;

namespace DuplicateFinder.UserControls
{
    /// <summary>
    /// Tells the user the licence has expired; Register bubbles RegisterAction to the window.
    /// </summary>
    public partial class SoftwareExpiredScreen : UserControl
    {
        public static readonly RoutedEvent RegisterActionEvent = EventManager.RegisterRoutedEvent("RegisterAction", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SoftwareExpiredScreen));
        /// <summary>
        /// The presenter that hosts this screen. Close dereferences it, so a null presenter throws
        /// there.
        /// </summary>
        private readonly ModalContentPresenter presenter;

        public event RoutedEventHandler RegisterActionEventHandler
        {
            add { AddHandler(RegisterActionEvent, value); }
            remove { RemoveHandler(RegisterActionEvent, value); }
        }

        public SoftwareExpiredScreen(ModalContentPresenter presenter)
        {
            this.presenter = presenter;
            InitializeComponent();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            presenter.HideModalContent();
        }

        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(RegisterActionEvent));
        }
    }
}
