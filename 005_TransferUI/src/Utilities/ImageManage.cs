/*
 * Loads a fixed set of bitmap images from pack URIs and hands them out through one shared
 * instance, so views reuse the same ImageSource objects instead of decoding the files again. The
 * constructor runs the private loaders. Each loader builds a BitmapImage from an application
 * resource URI and stores it through the matching public property. getInstence creates the shared
 * instance on its first call. The properties stay writable, so a caller can replace an image for
 * every later reader.
 */
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System;

namespace TransferUI.Utilities
{
    public class ImageManage
    {
        /// <summary>
        /// Creates the instance on the first call and returns that same object on every later call,
        /// so the constructor and all image loading run only once through this path.
        /// </summary>
        public static ImageManage getInstence()
        {
            if (_instence == null)
            {
                _instence = new ImageManage();
                return _instence;
            }
            return _instence;
        }

        private static ImageManage _instence;

        private ImageSource _videoImage;

        private ImageSource _damageImage;

        private ImageSource _systemplaylistIcon;

        private ImageSource _systemplaylistIcon2;

        private ImageSource _smartplaylistIcon;

        private ImageSource _smartplaylistIcon2;

        private ImageSource _placeholdeIcon;
        /// <summary>
        /// No loader assigns this field, so PlaceholdeIcon2 stays null until a caller sets it.
        /// </summary>
        private ImageSource _placeholdeIcon2;

        /// <summary>
        /// The constructor is public, so new ImageManage() builds a second, separate instance with
        /// its own loaded images rather than returning the shared one.
        /// </summary>
        public ImageManage()
        {
            LoadVideoOrDamageImage();
        }

        /// <summary>
        /// load video or damage
        /// </summary>
        private void LoadVideoOrDamageImage()
        {
            // If a loader throws, the loaders after it do not run and the exception leaves the
            // constructor, so no instance is stored.
            GetVideoImage();
            GetDamageImage();
            GetSystemPlayListImage();
            GetUserPlayListImage();
            GetPlaceholdeImage();
        }

        public ImageSource VideoImage
        {
            get
            {
                return _videoImage;
            }
            set
            {
                _videoImage = value;
            }
        }

        public ImageSource DamageImage
        {
            get
            {
                return _damageImage;
            }
            set
            {
                _damageImage = value;
            }
        }

        public ImageSource SystemplaylistIcon 
        {
            get
            {
                return _systemplaylistIcon;
            }
            set
            {
                _systemplaylistIcon = value;
            }
        }

        public ImageSource SystemplaylistIcon2
        {
            get
            {
                return _systemplaylistIcon2;
            }
            set
            {
                _systemplaylistIcon2 = value;
            }
        }

        public ImageSource SmartplaylistIcon 
        {
            get
            {
                return _smartplaylistIcon;
            }
            set
            {
                _smartplaylistIcon = value;
            }
        }

        public ImageSource SmartplaylistIcon2
        {
            get
            {
                return _smartplaylistIcon2;
            }
            set
            {
                _smartplaylistIcon2 = value;
            }
        }

        public ImageSource PlaceholdeIcon 
        {
            get
            {
                return _placeholdeIcon;
            }
            set
            {
                _placeholdeIcon = value;
            }
        }

        public ImageSource PlaceholdeIcon2
        {
            get
            {
                return _placeholdeIcon2;
            }
            set
            {
                _placeholdeIcon2 = value;
            }
        }

        private void GetSystemPlayListImage()
        {
            Uri synplaylistIconUri = new Uri("pack://application:,,,/Resources/Image/Common/playlist.png");
            SystemplaylistIcon = new BitmapImage(synplaylistIconUri);

            Uri synplaylistIconUri2 = new Uri("pack://application:,,,/Resources/Image/Common/playlist2.png");
            SystemplaylistIcon2 = new BitmapImage(synplaylistIconUri2);
        }

        private void GetUserPlayListImage()
        {
            Uri userplaylistIconUri = new Uri("pack://application:,,,/Resources/Image/Common/news_playlist.png");
            SmartplaylistIcon = new BitmapImage(userplaylistIconUri);

            Uri userplaylistIconUri2 = new Uri("pack://application:,,,/Resources/Image/Common/news_playlist2.png");
            SmartplaylistIcon2 = new BitmapImage(userplaylistIconUri2);
        }

        private void GetPlaceholdeImage()
        {
            Uri placeholdeIconUri = new Uri("pack://application:,,,/Resources/Image/Common/placeholder.png");
            PlaceholdeIcon = new BitmapImage(placeholdeIconUri);
        }
        private void GetVideoImage()
        {
            Uri videoUri = new Uri("pack://application:,,,/Resources/Image/DataGrid/list_video.png");
            VideoImage = new BitmapImage(videoUri);
        }

        private void GetDamageImage()
        {
            Uri damageUri = new Uri("pack://application:,,,/Resources/Image/Common/damage.png");
            DamageImage = new BitmapImage(damageUri);

        }
    }


}
