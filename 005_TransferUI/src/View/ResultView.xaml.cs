/*
 * Code-behind for the result window. The panel's drop shadow widens when the window is active and
 * narrows when it loses focus, and the header and border let the user drag the window. The close
 * button trims the process working set, forces a garbage collection and closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Interop;

namespace TransferUI.View
{
    /// <summary>
    /// ResultView.xaml 的交互逻辑
    /// </summary>
    public partial class ResultView : Window
    {
        TransferUI.Model.Entity.UrlEntity urlEntity = new Model.Entity.UrlEntity();
        public ResultView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 窗体失去活动焦点时候触发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            // Inactive look: blur 5 against 8 when active, with the same color, zero depth and
            // half opacity, so only the spread of the shadow changes.
            System.Windows.Media.Effects.DropShadowEffect effect = new System.Windows.Media.Effects.DropShadowEffect();
            effect.Color = Colors.Black;
            effect.BlurRadius = 5;
            effect.ShadowDepth = 0;
            effect.Opacity = 0.5;
            ResultPanel.Effect = effect;
        }
        /// <summary>
        /// 窗体激活时候触发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Activated(object sender, EventArgs e)
        {
            System.Windows.Media.Effects.DropShadowEffect effect = new System.Windows.Media.Effects.DropShadowEffect();
            effect.Color = Colors.Black;
            effect.BlurRadius = 8;
            effect.ShadowDepth = 0;
            effect.Opacity = 0.5;
            ResultPanel.Effect = effect;
        }

        private void HeadPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process myProcess = null;
            try
            {
                // Writing both working-set limits one byte below their current values asks Windows
                // to apply them to the process. Any failure is logged, and the finally block still
                // runs the collection and closes the window.
                myProcess = System.Diagnostics.Process.GetCurrentProcess();
                myProcess.MaxWorkingSet = (IntPtr)((int)myProcess.MaxWorkingSet - 1);
                myProcess.MinWorkingSet = (IntPtr)((int)myProcess.MinWorkingSet - 1);
            }
            catch (Exception ex)
            { ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message)); }
            finally
            {
                GC.Collect();
                this.Close();
            }
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer pressed, so that exception is
                // ignored here, unlike in the header handler.
                DragMove();
            }
            catch (Exception)
            {
            }
        }
    }
}
