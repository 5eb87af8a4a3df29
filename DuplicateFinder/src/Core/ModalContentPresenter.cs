using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DuplicateFinder.Core
{
    /// <summary>
    /// A grid whose last child is a modal layer over the others: showing it disables the content
    /// beneath, hiding it enables that content again.
    /// </summary>
    public class ModalContentPresenter : Grid
    {
        public void ShowModalContent()
        {
            SetModal(true);
        }

        public void HideModalContent()
        {
            SetModal(false);
        }

        private void SetModal(bool isShown)
        {
            UIElement modal = Children[Children.Count - 1];
            foreach (UIElement child in Children.Cast<UIElement>().Where(c => c != modal))
            {
                child.IsEnabled = !isShown;
            }
            modal.Visibility = isShown ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
