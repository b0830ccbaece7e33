/*
 * Code-behind for a dialog window with its own title label and header area. The constructor sets
 * the title from CommonTool and styles the tips text according to the product type. The Activated
 * and Deactivated handlers swap the drop shadow around the main panel. Other handlers close the
 * window, minimize the owner, drag by the header, re-centre the window vertically when the limit
 * panel resizes, and toggle a placeholder in the registration-code box. The view model is read
 * from DataContext only on Loaded, so colour updates before then are skipped.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using TransferUI.Model.Entity;
using TransferUI.ViewModel.ShareViewModel;
using ToolsHelper.RegisterInfo;

namespace TransferUI.View.Windows
{
    /// <summary>
    /// FreeHarassWindow.xaml 
    /// </summary>
    public partial class FreeHarassWindow : Window
    {
        FreeHarassViewModel _freeHarassVm = null;
        public FreeHarassWindow()
            {

                InitializeComponent();
                string Title = TransferUI.Utilities.CommonTool.SetWindowTitle();
                this.lblTitle.Content = Title;
                this.Title = Title;

                SoftwareInfo _softInfo = SoftwareInfo.getInstence();
                // TransAnyCopy gets smaller, wrapped text with a fixed line height; every other
                // product type gets 16-point text.
                if (SoftwareInfo.getInstence().ProgramBaseInfo.AppType == ProgramType.TransAnyCopy)
                {
                    this.txtTitleTips.FontSize = 13;
                    this.txtTitleTips.Margin = new Thickness(15, 21, 0, 0);
                    this.txtTitleTips.LineHeight = 22;
                    this.txtTitleTips.TextWrapping = TextWrapping.Wrap;
                }
                else
                {
                    this.txtTitleTips.FontSize = 16;
                    this.txtTitleTips.Margin = new Thickness(20, 21, 0, 0);
                }

                // This runs after the branch above, so for IsProSplitFree its margin replaces
                // whichever margin that branch set.
                if (_softInfo.IsProSplitFree)
                {
                    this.txtTitleTips.Margin = new Thickness(10, 5, 0, 0);
                }

            }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            // The focused window gets a blur of 8 and the inactive one a blur of 5, so the shadow
            // weakens when focus leaves.
            System.Windows.Media.Effects.DropShadowEffect shadow = new System.Windows.Media.Effects.DropShadowEffect();
            shadow.Color = System.Windows.Media.Colors.Black;
            shadow.BlurRadius = 5;
            shadow.ShadowDepth = 0;
            this.MainPanel.Effect = shadow;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            System.Windows.Media.Effects.DropShadowEffect shadow = new System.Windows.Media.Effects.DropShadowEffect();
            shadow.Color = System.Windows.Media.Colors.Black;
            shadow.BlurRadius = 8;
            shadow.ShadowDepth = 0;
            MainPanel.Effect = shadow;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {

            this.Close();
        }
        private void MinBtn_Click(object sender, RoutedEventArgs e)
        {

            // Minimizes the owner window rather than this one; Owner must be set, or this throws
            // NullReferenceException.
            this.Owner.WindowState = WindowState.Minimized;
        }

        private void HeadStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
                // DragMove is valid only while the left button is down, which this
                // MouseLeftButtonDown handler guarantees.
                this.DragMove();
            
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _freeHarassVm = this.DataContext as FreeHarassViewModel;
        }

        private void LimitPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The window height follows the panel heights plus 18; for example, 40 + 30 + 200 + 50
            // + 18 gives 338.
            this.Height = this.HeadPanel.ActualHeight + this.borderFlash.ActualHeight + e.NewSize.Height + this.BottomBorder.ActualHeight + 18;

            double workHeight = System.Windows.Forms.SystemInformation.WorkingArea.Height;
            // Centres the window on the work area height: with 1040 available and a height of 338,
            // Top is 520 - 169 = 351.
            this.Top = (workHeight / 2) - this.Height / 2;
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox txt = sender as TextBox;
            // The text is trimmed before comparison; if it matches the placeholder, the box is
            // cleared and the text colour switches to black.
            if ("e.g:xxxx-xxxx-xxxx-xxxx-xxxx" == txt.Text.Trim())
            {
                //RegisterCodeForeground
                if (_freeHarassVm != null)
                {
                    _freeHarassVm.RegisterColor = "#000000";
                }
                txt.Text = "";
            }
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox txt = sender as TextBox;
            // Empty or whitespace-only text brings back the placeholder and its grey colour.
            if ("" == txt.Text.Trim())
            {
                //RegisterCodeForeground
                if (_freeHarassVm != null)
                {
                    _freeHarassVm.RegisterColor = "#FFCECECE";
                }
                txt.Text = "e.g:xxxx-xxxx-xxxx-xxxx-xxxx";
            }
        }
    }
}
