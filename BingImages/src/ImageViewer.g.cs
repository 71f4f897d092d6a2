// The part of ImageViewer that a phone build generates from ImageViewer.xaml.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Phone.Controls;

namespace BingImages
{
    public partial class ImageViewer : PhoneApplicationPage
    {
        internal Grid LayoutRoot;
        internal ScrollViewer ImageScroller;
        internal Image Image;
        internal ScaleTransform ImgTransform;
        internal ProgressBar progressbar;
        internal TextBlock date;
        internal TextBlock Info1;
        internal TextBlock DownloadFailed;

        public void InitializeComponent()
        {
            Application.LoadComponent(this, new Uri("/BingImages;component/ImageViewer.xaml", UriKind.Relative));
            LayoutRoot = (Grid)FindName("LayoutRoot");
            ImageScroller = (ScrollViewer)FindName("ImageScroller");
            Image = (Image)FindName("Image");
            ImgTransform = (ScaleTransform)FindName("ImgTransform");
            progressbar = (ProgressBar)FindName("progressbar");
            date = (TextBlock)FindName("date");
            Info1 = (TextBlock)FindName("Info1");
            DownloadFailed = (TextBlock)FindName("DownloadFailed");
        }
    }
}
