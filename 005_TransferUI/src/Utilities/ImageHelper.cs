/*
 * Turns an image byte array into a 42-by-42 WPF BitmapSource by way of System.Drawing. The bytes
 * are decoded and copied, then scaled with bicubic interpolation by KiResizeImage. TransForm then
 * builds the WPF bitmap from a GDI bitmap handle and frees that handle through the gdi32
 * DeleteObject import. Null or empty input, or an exception anywhere in the chain, returns the
 * packaged default_app.png resource instead.
 */
using System;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows;

namespace TransferUI.Utilities
{
    public static class ImageHelper
    {
        /// <summary>
        /// Frees the HBITMAP that GetHbitmap allocates; without this call every conversion would
        /// leave a GDI handle behind.
        /// </summary>
        [DllImport("gdi32")]
        private static extern int DeleteObject(IntPtr o);

        /// <summary>
        /// 转换图片
        /// </summary>
        /// <param name="IconByte">图片字节流</param>
        /// <returns></returns>
        public static System.Windows.Media.Imaging.BitmapSource GetIconBitMapSource(byte[] IconByte)
        {
            System.Windows.Media.Imaging.BitmapSource myBitmapSource = null;
            try
            {
                if (IconByte != null && IconByte.Length > 0)
                {
                    System.IO.MemoryStream mem = new System.IO.MemoryStream(IconByte);
                    System.Drawing.Bitmap srcBit = new System.Drawing.Bitmap(mem);
                    // A GDI+ Bitmap built from a stream needs that stream kept open, so the pixels
                    // are copied into a new Bitmap before the source bitmap and the stream are
                    // released.
                    System.Drawing.Bitmap myBit = new System.Drawing.Bitmap(srcBit);
                    srcBit.Dispose();
                    System.Drawing.Bitmap fullBit = myBit;
                    // The image is stretched to exactly 42x42 without keeping its aspect ratio, so
                    // a 100x50 icon is squeezed horizontally and stretched vertically.
                    myBit = KiResizeImage(fullBit, 42, 42, 0);
                    fullBit.Dispose();
                    mem.Close();
                    // If KiResizeImage returned null, TransForm returns null and the Dispose call
                    // below throws; the catch then supplies the default image.
                    myBitmapSource = TransForm(myBit);
                    myBit.Dispose();
                }
                else
                {
                    myBitmapSource = new BitmapImage(new Uri("pack://application:,,,/Resources/Image/DataGrid/default_app.png"));
                }
            }
            catch (Exception)
            {
                myBitmapSource = new BitmapImage(new Uri("pack://application:,,,/Resources/Image/DataGrid/default_app.png")); ;
            }
            return myBitmapSource;
        }
        private static System.Drawing.Bitmap KiResizeImage(System.Drawing.Bitmap bmp, int newW, int newH, int Mode)
        {
            try
            {
                System.Drawing.Bitmap b = new System.Drawing.Bitmap(newW, newH);
                Graphics g = Graphics.FromImage(b);
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                // The whole source rectangle is drawn into the whole target rectangle, which
                // produces the scaling.
                g.DrawImage(bmp, new System.Drawing.Rectangle(0, 0, newW, newH), new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height), GraphicsUnit.Pixel);
                g.Dispose();
                return b;
            }
            catch
            { return null; }
        }

        private static System.Windows.Media.Imaging.BitmapSource TransForm(System.Drawing.Bitmap BitMapImg)
        {
            System.Windows.Media.Imaging.BitmapSource BitMapSource = null;
            try
            {
                IntPtr ip = BitMapImg.GetHbitmap();
                // Int32Rect.Empty takes the whole bitmap and IntPtr.Zero passes no palette.
                BitMapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                ip, IntPtr.Zero, Int32Rect.Empty,
                System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                BitMapImg.Dispose();
                DeleteObject(ip);
            }
            catch (Exception)
            {
                
            }
            // Stays null when the conversion threw.
            return BitMapSource;
        }
    }
}
