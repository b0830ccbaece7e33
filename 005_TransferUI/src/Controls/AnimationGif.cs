namespace TransferUI.Controls
{
	using System;
	using System.IO;
	using System.Net;

    /// <summary>
    /// A WebRequest state holder, to use in asynchronous Gif WebRequest operations.
    /// </summary>
    public class WebReadState
    {
        /// <summary>
        /// The WebRequest
        /// </summary>
        public WebRequest webRequest;
        public MemoryStream memoryStream;
        public Stream readStream;
        public byte[] buffer;
    }

    public class GifImageExceptionRoutedEventArgs : System.Windows.RoutedEventArgs
    {

        public GifImageExceptionRoutedEventArgs(System.Windows.RoutedEvent routedEvent, object obj)
            : base(routedEvent, obj)
        {
        }
        public Exception ErrorException;
    }
}
