/*
 * A templatable WPF control whose only state is a SortDirection dependency property, so a style or
 * template can bind to it.
 */
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;

namespace TransferUI.AttachBehavior.ListViewSort
{
    public class ListSortDecorator : Control
    {
        //排序方式
        public static readonly DependencyProperty SortDirectionProperty =
         DependencyProperty.Register("SortDirection", typeof(ListSortDirection), typeof(ListSortDecorator));
        /// <summary>
        /// Pointing the default style key at this type makes WPF take the control's template from
        /// the theme style keyed by ListSortDecorator.
        /// </summary>
        static ListSortDecorator()
        {
            //设置默认样式
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ListSortDecorator), new FrameworkPropertyMetadata(typeof(ListSortDecorator)));
        }
    
        public ListSortDirection SortDirection
        {
            get { return (ListSortDirection)GetValue(SortDirectionProperty); }
            set { SetValue(SortDirectionProperty, value); }
        }

    
    }
}
