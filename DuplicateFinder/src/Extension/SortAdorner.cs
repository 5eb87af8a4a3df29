/*
 * Draws a small black triangle near the right edge of an adorned element, such as a column header.
 * The triangle points up for Ascending and down for Descending. Direction is fixed at
 * construction, so showing a new sort direction needs a new adorner.
 */
using System.Windows.Documents;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;

namespace DuplicateFinder.Extension
{
    public class SortAdorner : Adorner
    {
        /// <summary>
        /// Path markup for a triangle 7 wide and 4 tall with its apex at the top; descGeometry is
        /// the same shape flipped.
        /// </summary>
        private static Geometry ascGeometry =
                Geometry.Parse("M 0 4 L 3.5 0 L 7 4 Z");

        private static Geometry descGeometry =
                Geometry.Parse("M 0 0 L 3.5 4 L 7 0 Z");

        public ListSortDirection Direction { get; private set; }

        public SortAdorner(UIElement element, ListSortDirection dir)
            : base(element)
        {
            this.Direction = dir;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Elements narrower than 20 units get no arrow at all.
            if (AdornedElement.RenderSize.Width < 20)
                return;

            // Example: a 100 by 25 header gives an offset of (85, 10), placing the 7-wide arrow
            // from x 85 to 92 and centring its 5-unit box vertically.
            TranslateTransform transform = new TranslateTransform
                    (
                            AdornedElement.RenderSize.Width - 15,
                            (AdornedElement.RenderSize.Height - 5) / 2
                    );
            drawingContext.PushTransform(transform);

            Geometry geometry = ascGeometry;
            if (this.Direction == ListSortDirection.Descending)
                geometry = descGeometry;
            drawingContext.DrawGeometry(Brushes.Black, null, geometry);

            // Pop undoes the PushTransform above, so later drawing on this context is not shifted.
            drawingContext.Pop();
        }
    }
}
