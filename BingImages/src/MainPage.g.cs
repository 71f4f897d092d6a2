// The part of MainPage that a phone build generates from MainPage.xaml.
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace BingImages
{
    public partial class MainPage : PhoneApplicationPage
    {
        internal Grid LayoutRoot;
        internal Panorama MainPanorama;
        internal PanoramaItem Monthly;
        internal ProgressBar progressbar;
        internal TextBlock CurrentMonth;
        internal ScrollViewer AllImagesOfMonthScroller;
        internal Grid AllImagesOfMonthGrid;
        internal PanoramaItem RecentPanoramaItem;
        internal Grid RecentImagesGrid;

        public void InitializeComponent()
        {
            Application.LoadComponent(this, new Uri("/BingImages;component/MainPage.xaml", UriKind.Relative));
            LayoutRoot = (Grid)FindName("LayoutRoot");
            MainPanorama = (Panorama)FindName("MainPanorama");
            Monthly = (PanoramaItem)FindName("Monthly");
            progressbar = (ProgressBar)FindName("progressbar");
            CurrentMonth = (TextBlock)FindName("CurrentMonth");
            AllImagesOfMonthScroller = (ScrollViewer)FindName("AllImagesOfMonthScroller");
            AllImagesOfMonthGrid = (Grid)FindName("AllImagesOfMonthGrid");
            RecentPanoramaItem = (PanoramaItem)FindName("RecentPanoramaItem");
            RecentImagesGrid = (Grid)FindName("RecentImagesGrid");
        }
    }
}
