/*
 * An attached boolean property that, once set to true on a ListView, hooks a shared static handler
 * to that list's SelectionChanged event. From then on, the IsSelected flag of each item view model
 * follows the control's selection. Only a change to true has an effect; setting the property back
 * to false leaves the handler attached.
 */
using System.Windows;
using System.Windows.Controls;
using TransferUI.ViewModel;

namespace TransferUI.AttachBehavior.ListItem
{
    /// <summary>
    /// Þ»¢µ£¸µ¡ãµ¯ëí¿¿ÅÖ¢Í¼±ê
    /// </summary>
    public class ListSelectedBehavior
    {
        public static readonly DependencyProperty SelectByEventProperty =
  DependencyProperty.RegisterAttached("SelectByEvent", typeof(bool), typeof(ListSelectedBehavior), new FrameworkPropertyMetadata(PropertyChanged));




        /// <summary>
        /// ÞòâðÀúýÍÕà¡ãì×¶éëí¡âõÄÇ¶
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                // The cast requires the property to be used on a ListView; any other element
                // throws InvalidCastException here.
                ListView listView = (ListView)d;
                listView.SelectionChanged += listView_SelectionChanged;
            }
        }

        /// <summary>
        /// ¢»ê¦ܨööýÍò·ÍðÜýöåÞÇ¶¡âðÜýöº»¢ì¡âÿ¶õøÎîÔÍðÜýöåÞÇ¶¡â
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void listView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems != null)
            {
                // The foreach casts every added item, so each item in the list must derive from
                // ListItemViewModelBase or the cast throws.
                foreach (ListItemViewModelBase item in e.AddedItems)
                {
                    item.IsSelected = true;
                }
            }
            if (e.RemovedItems != null)
            {
                // Items that leave the selection are cleared the same way, keeping the view model
                // flags equal to the control's selected set.
                foreach (ListItemViewModelBase item in e.RemovedItems)
                {
                    item.IsSelected = false;
                }
            }
        }

        public static void SetSelectByEvent(UIElement element, bool value)
        {
            element.SetValue(SelectByEventProperty, value);
        }
        public static bool GetSelectByEvent(UIElement element)
        {
            return (bool)element.GetValue(SelectByEventProperty);
        }

    }
}
