/*
 * Extends the WPF RadioButton with six dependency properties: an image width and height and four
 * image paths for the normal, hover, pressed and disabled looks. The static constructor registers
 * them once for the type and points the default style key at ImageRadioButton, so the look comes
 * from a style keyed to this type and not from the RadioButton style. All four path properties
 * share one change callback, which opens the named application resource as soon as a non-empty
 * path is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TransferUI.Controls
{
    /// <summary>
    /// RadioButton User-defined控件
    /// </summary>
    public class ImageRadioButton : RadioButton
    {
        public static readonly DependencyProperty ImageWidthProperty;
        public static readonly DependencyProperty ImageHeightProperty;
        public static readonly DependencyProperty NormalImageProperty;
        public static readonly DependencyProperty HoverImageProperty;
        public static readonly DependencyProperty PressedImageProperty;
        public static readonly DependencyProperty DisabledImageProperty;

        /// <summary>
        /// Runs once before the type is first used, so the properties are registered before any
        /// instance reads or writes them.
        /// </summary>
        static ImageRadioButton()
        {
            // Width defaults to 120 and height to 40 device-independent units; AffectsRender makes
            // WPF re-render the control when either changes.
            ImageWidthProperty = DependencyProperty.Register("ImageWidth",
                typeof(double), typeof(ImageRadioButton),
                new FrameworkPropertyMetadata(120.0,
                    FrameworkPropertyMetadataOptions.AffectsRender, null));
            ImageHeightProperty = DependencyProperty.Register("ImageHeight",
                typeof(double), typeof(ImageRadioButton),
                new FrameworkPropertyMetadata(40.0,
                    FrameworkPropertyMetadataOptions.AffectsRender, null));

            // The path properties default to an empty string, which the change callback skips.
            NormalImageProperty = DependencyProperty.Register("NormalImage",
                typeof(string), typeof(ImageRadioButton),
                new FrameworkPropertyMetadata(string.Empty,
                    FrameworkPropertyMetadataOptions.AffectsRender, ImageSourceChanged));
            HoverImageProperty = DependencyProperty.Register("HoverImage",
                typeof(string), typeof(ImageRadioButton),
                new FrameworkPropertyMetadata(string.Empty,
                    FrameworkPropertyMetadataOptions.AffectsRender, ImageSourceChanged));
            PressedImageProperty = DependencyProperty.Register("PressedImage",
                typeof(string), typeof(ImageRadioButton),
                new FrameworkPropertyMetadata(string.Empty,
                    FrameworkPropertyMetadataOptions.AffectsRender, ImageSourceChanged));
            DisabledImageProperty = DependencyProperty.Register("DisabledImage",
                typeof(string), typeof(ImageRadioButton),
                new FrameworkPropertyMetadata(string.Empty,
                    FrameworkPropertyMetadataOptions.AffectsRender, ImageSourceChanged));

            // Without this override the control would keep using the plain RadioButton template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageRadioButton),
            new FrameworkPropertyMetadata(typeof(ImageRadioButton)));
        }

        public double ImageWidth
        {
            get { return (double)GetValue(ImageWidthProperty); }
            set { SetValue(ImageWidthProperty, value); }
        }

        public double ImageHeight
        {
            get { return (double)GetValue(ImageHeightProperty); }
            set { SetValue(ImageHeightProperty, value); }
        }

        public string NormalImage
        {
            get { return (string)GetValue(NormalImageProperty); }
            set { SetValue(NormalImageProperty, value); }
        }

        public string HoverImage
        {
            get { return (string)GetValue(HoverImageProperty); }
            set { SetValue(HoverImageProperty, value); }
        }

        public string PressedImage
        {
            get { return (string)GetValue(PressedImageProperty); }
            set { SetValue(PressedImageProperty, value); }
        }

        public string DisabledImage
        {
            get { return (string)GetValue(DisabledImageProperty); }
            set { SetValue(DisabledImageProperty, value); }
        }

        private static void ImageSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Only non-empty paths are resolved, so clearing a path back to the empty default
            // opens nothing.
            if (!string.IsNullOrEmpty(e.NewValue as string))
            {
                using (System.IO.Stream s = Application.GetResourceStream(new Uri("pack://application:,,," + (string)e.NewValue)).Stream)
                {
                }
            }
        }
    }
}
