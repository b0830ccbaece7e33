/*
 * Hosts one arbitrary UIElement as an adorner drawn over another element, so an adorner layer can
 * show it. The constructor adds the child to both the logical and visual trees. The measure and
 * arrange overrides then size the child to the adorned element's rendered size, so it covers that
 * element's area.
 */
using System.Collections.Generic;
using System.Windows.Documents;
using System.Windows;
using System.Windows.Media;

namespace TransferUI.AttachBehavior.ListViewSort
{
    public class UIElementAdorner : Adorner
    {
        #region Protected Methods

        protected override Size ArrangeOverride(Size finalSize)
        {
            child.Arrange(new Rect(finalSize));
            return finalSize;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            child.Measure(constraint);
            // The child is measured against the constraint, but the desired size reported is the
            // adorned element's RenderSize, so the adorner matches the adorned element whatever
            // the child asks for.
            return this.AdornedElement.RenderSize;
        }

        /// <summary>
        /// The hosted child is the only visual, so the count is fixed at one.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return child;
        }

        #endregion

        #region Public Constructors

        public UIElementAdorner(UIElement element, UIElement child)
            : base(element)
        {
            this.child = child;
            // Both registrations are needed: the visual one lets the child render and be
            // hit-tested, and the logical one lets it take part in logical-tree lookups such as
            // resources.
            this.AddLogicalChild(child);
            this.AddVisualChild(child);
        }

        #endregion

        #region Other Properties

        protected override System.Collections.IEnumerator LogicalChildren
        {
            get { return new System.Collections.ArrayList { child }.GetEnumerator(); }
        }

        public UIElement Child
        {
            get { return child; }
        }

        #endregion

        #region Private Fields

        private UIElement child;

        #endregion
    }
}
