/*
 * Gives a GridView column a bindable Visibility, which GridViewColumn lacks. It hides the column
 * by setting Width to 0 and remembering the width it had before. Setting it back to Visible
 * restores that width.
 */
using System.Windows;
using System.Windows.Controls;

namespace DuplicateFinder.Extension
{
    public class GridViewColumnExt : GridViewColumn
    {
        /// <summary>
        /// Default is Visible and bindings are two-way by default; the change callback runs only
        /// when the value actually changes.
        /// </summary>
        public static readonly DependencyProperty VisibilityProperty = 
            DependencyProperty.Register("Visibility", typeof (Visibility), typeof (GridViewColumnExt),
                new FrameworkPropertyMetadata(Visibility.Visible,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnVisibilityPropertyChanged));

        /// <summary>
        /// Width the column had before it was hidden. An auto-sized column has Width NaN, so NaN is
        /// stored here and restoring it returns the column to auto sizing.
        /// </summary>
        private double _visibleWidth;

        public Visibility Visibility
        {
            set { SetValue(VisibilityProperty, value); }
            get { return (Visibility) GetValue(VisibilityProperty); }
        }

        private static void OnVisibilityPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gridViewColumn = d as GridViewColumnExt;
            if (gridViewColumn != null)
            {
                gridViewColumn.OnVisibilityChanged((Visibility)e.NewValue);
            }
        }

        private void OnVisibilityChanged(Visibility visibility)
        {
            if (visibility == Visibility.Visible)
            {
                // If the column was already 0 wide when hidden, this restores whatever width was
                // remembered last, or 0 if it was never set.
                Width = _visibleWidth;
            }
            else
            {
                // Going from Hidden straight to Collapsed runs this branch again; the width the
                // column had while shown is kept, not the 0 it has while hidden.
                if (Width != 0)
                {
                    _visibleWidth = Width;
                }
                Width = 0;
            }
        }
    }
}
