/*
 * A dialog that shows a message chosen by a DowniTunesType value and offers a link. On load, the
 * value's name selects a localized message, which is formatted with the product name to fill the
 * tip text. The download button then opens either the software download URL or the iTunes download
 * URL. Activating or deactivating the window swaps the panel's drop shadow, dragging the header
 * moves the window, and the close button closes it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TransferUI.Utilities;
using ToolsHelper.RegisterInfo;

namespace TransferUI.View.Dialog
{
    /// <summary>
    /// Interaction logic for DownloadiTunesView.xaml
    /// </summary>
    public partial class DownloadiTunesView : Window
    {
        /// <summary>
        /// Stays at the enum's default value when the parameterless constructor is used; both
        /// Window_Loaded and the click handler read it.
        /// </summary>
        private DowniTunesType ResourceKey;
        public DownloadiTunesView()
        {
            InitializeComponent();
            CommonTool.SetWindowTitle();
        }

        public DownloadiTunesView(DowniTunesType KeyName)
        {
            this.ResourceKey = KeyName;
            InitializeComponent();
            CommonTool.SetWindowTitle();
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SoftwareInfo info = SoftwareInfo.getInstence();
            String productname = info.ProductName;
            String lblString = "";
            // Cases match the enum member's name as a string. A member with no case, or one that
            // is renamed, falls to default and leaves the tip text as the XAML set it.
            switch (ResourceKey.ToString())
            {
                case "NeedUpdate":
                    lblString = LanguageResManager.GetResourceValue("MSG_DowniTunes_NeedUpdate");
                    txtTips.Text = String.Format(lblString,productname);
                    break;
                case "UpgradeSoftWare":
                    lblString = LanguageResManager.GetResourceValue("MSG_DowniTunes_UpgradeSoftWare");
                    // This message gets the product name for two placeholders, and the button text
                    // becomes Ok, though a click still opens the software download URL.
                    txtTips.Text = String.Format(lblString, productname,productname);
                    btnDownLoad.Content = "Ok";
                    btnDownLoad.MinWidth = 75;
                    break;
                case "NoInstall":
                // Both keys share the not-installed message.
                case "NoneiTunes":
                    lblString = LanguageResManager.GetResourceValue("MSG_DowniTunes_NoInstall");
                    txtTips.Text = String.Format(lblString,productname);
                    break;
                case "Phishing":
                    lblString = LanguageResManager.GetResourceValue("MSG_DowniTunes_Phishing");
                    txtTips.Text = String.Format(lblString,productname);
                    break;
                default:
                    break;
            }
        }

        private void DownloadiTunes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string url = "";
                // Only UpgradeSoftWare points at the software download page; every other key,
                // including an unset one, opens the iTunes download page.
                if (ResourceKey.ToString() == "UpgradeSoftWare")
                {
                    url = LanguageResManager.GetResourceValue("Download_Url");
                }
                else
                {
                   url = LanguageResManager.GetResourceValue("DownLoadiTunes_Url");
                }
                // If the resource value is missing or empty, the click opens nothing.
                if (!String.IsNullOrEmpty(url))
                {
                    TransferUI.Utilities.CommonTool.OpenURL_shellMethod(url);
                }
            }
            catch (System.Exception)
            {
                
            }
        }


        private void Window_Deactivated(object sender, EventArgs e)
        {
            System.Windows.Media.Effects.DropShadowEffect dse = new System.Windows.Media.Effects.DropShadowEffect();
            dse.Color = Colors.Black;

            //define the blur radius the shadow will cover
            dse.BlurRadius = 5;
            //define the shadow depth (2D = 0) so the shadow will be all around the element
            dse.ShadowDepth = 0;
            //make the shadow a litle bit visible
            dse.Opacity = 0.4;

            // An inactive window gets a blur radius of 5 against 8 when active, so the shadow
            // shrinks while another window has focus; each event replaces the effect with a new
            // object.
            this.MainPanel.Effect = dse;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            System.Windows.Media.Effects.DropShadowEffect dse = new System.Windows.Media.Effects.DropShadowEffect();
            dse.Color = Colors.Black;

            //define the blur radius the shadow will cover
            dse.BlurRadius = 8;
            //define the shadow depth (2D = 0) so the shadow will be all around the element
            dse.ShadowDepth = 0;
            //make the shadow a litle bit visible
            dse.Opacity = 0.4;

            this.MainPanel.Effect = dse;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void HeadStackPanel_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}
