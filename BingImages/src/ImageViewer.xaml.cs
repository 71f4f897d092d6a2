/*
 * Shows one day's picture full-screen, lets the user step between days and zoom, and saves the
 * picture to the phone's picture library. OnNavigatedTo takes the image collection, a day code and
 * a recent-view flag from PhoneApplicationService state. OnRefresh then loads the picture in one
 * of two ways: from isolated storage in recent view, or by downloading a thumbnail and then a
 * wider version. When that download completes, the picture is cached locally and added to the
 * recent list. Flicks switch to the next or previous day's metadata. Pinch and double tap change a
 * cumulative zoom that only takes effect in landscape. Orientation, zoom and download failure all
 * feed currentPageOrientation and the sizing and visibility helpers.
 */
namespace BingImages
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.IsolatedStorage;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Microsoft.Phone.Controls;
    using System.Windows.Media.Imaging;
    using Microsoft.Xna.Framework.Media;
    using Microsoft.Phone.Shell;

    public partial class ImageViewer : PhoneApplicationPage
    {
        /// <summary>
        /// The day being shown; navigation and flicks replace or overwrite it, and its Code names
        /// both the cached file and the saved library picture.
        /// </summary>
        BingImageMetaData           _metadata;
        BitmapImage                 _thumbnail;
        BitmapImage                 _fullImage;

        AllImages                   _allImages;
        /// <summary>
        /// Gate for saving: true only once a full picture is on screen, either loaded from the
        /// store or fully downloaded.
        /// </summary>
        bool                        _fFullImageVisible = false;
        ApplicationBarIconButton    save;
        MediaLibrary                _library;
        /// <summary>
        /// Picks the data source for every step: the recent-images storage and its files when true,
        /// the month list and downloads when false.
        /// </summary>
        bool                        _IsRecentView;        

        /// <summary>
        /// Pinch state from the last gesture event, so each delta event can work out the change
        /// since the previous one rather than since the pinch began.
        /// </summary>
        Point                       _oldFinger1;
        Point                       _oldFinger2;
        double                      _oldScaleFactor;
        /// <summary>
        /// Cumulative zoom, kept between 1 and 2 by UpdateImage; 1 means unzoomed, and flicking
        /// between days is only allowed at 1.
        /// </summary>
        double                      _TotalImageScale =1 ;
        /// <summary>
        /// Last scale the image was resized for, so UpdateImageSize runs only when the zoom
        /// actually changed.
        /// </summary>
        double                      _PrevTotalImageScale = 1;
        /// <summary>
        /// Reference point for translation deltas; nothing here moves it from the origin.
        /// </summary>
        Point                       _ImagePosition = new Point(0, 0);
     
        PageOrientation currentPageOrientation;
         
        public ImageViewer()
        {
            InitializeComponent();            
            _IsRecentView = false;            
            _metadata = new BingImageMetaData();
            _fFullImageVisible = false;
            // The save button starts disabled and is enabled only after a full picture is showing
            // and is not yet in the library.
            ApplicationBar = new ApplicationBar();

            save = new ApplicationBarIconButton(new Uri("save.png", UriKind.Relative));
            save.Text = "save";
            save.Click += new EventHandler(Save_Click);
            ApplicationBar.Buttons.Add(save);
            save.IsEnabled = false;
            // Sizing reads currentPageOrientation, so it is set from the page's current
            // orientation before UpdateImageSize runs.
            currentPageOrientation = this.Orientation;
            UpdateImageSize();
            _library = new MediaLibrary();
        }
                
        /// <summary>
        /// The application bar is hidden in any landscape orientation and in None, and shown
        /// otherwise.
        /// </summary>
        protected override void OnOrientationChanged(OrientationChangedEventArgs e)
        {            
            // Stored first because UpdateInfoVisibility and UpdateImageSize both branch on this
            // field rather than on the event argument.
            currentPageOrientation = e.Orientation;
            if (e.Orientation == PageOrientation.Landscape || 
                e.Orientation == PageOrientation.LandscapeLeft ||
                e.Orientation == PageOrientation.LandscapeRight ||
                e.Orientation == PageOrientation.None)
                ApplicationBar.IsVisible = false;
            else
                ApplicationBar.IsVisible = true;
            UpdateInfoVisibility();
            UpdateImageSize();
            base.OnOrientationChanged(e);
        }
                
        /// <summary>
        /// Linear search of the loaded list for an exact code match. When nothing matches it shows
        /// the end-of-month message and returns the current _metadata. Callers detect "no move" by
        /// comparing the result with _metadata through IsEqual.
        /// </summary>
        private BingImageMetaData GetMetaDataFromCode(string code)
        {
            foreach (BingImageMetaData metadata in _allImages.BingMetaDataList)
            {
                if (metadata.Code == code)
                    return metadata;
            }
            MessageBox.Show("We have reached the end of the month. Kindly select a different month.");
            return 
                _metadata;
        }

        private BingImageMetaData GetNextDayMetaData()
        {

            // Recent view navigates by the order kept in the recent-images storage instead of by
            // calendar date.
            if ( _IsRecentView )
            {
                return _allImages.RecentImagesStorage.GetNextMetaData(_metadata);
            }

            //# 2010 10 30 - us
            // Day codes are laid out as "#YYYYMMDD-us", so characters 1..8 are the date digits.
            // This throws if a code is shorter than that, and int.Parse throws on non-digit text.
            string dateDigits = _metadata.Code.Substring(1, 8);

            DateTime currentDay = new DateTime(int.Parse(dateDigits.Substring(0, 4)),
                                               int.Parse(dateDigits.Substring(4, 2)),
                                               int.Parse(dateDigits.Substring(6, 2)));

            // AddDays handles month and year rollover. A day past the loaded month still yields a
            // valid date whose code is simply not found in the list.
            DateTime nextDay = currentDay.AddDays(1);

            //# 2010 10 30 - us
            string year = nextDay.Year.ToString();

            string day;
            day = nextDay.Day.ToString();
            // Pads to two digits, so day 5 becomes "05"; the month is padded the same way, giving
            // the same fixed-width layout the code was parsed from.
            while (day.Length < 2)
            {
                day = "0" + day;
            }
            string month;
            month = nextDay.Month.ToString();
            while (month.Length < 2)
            {
                month = "0" + month;
            }

            string code = "#" + year + month + day + "-us";
            return GetMetaDataFromCode(code);
        }
        
        /// <summary>
        /// Mirror of GetNextDayMetaData, stepping one day back; moving before the first listed day
        /// ends in the same not-found message.
        /// </summary>
        private BingImageMetaData GetPreviousDayMetaData()
        {

            if (_IsRecentView)
            {
                return _allImages.RecentImagesStorage.GetPreviousMetaData(_metadata);
            }

            //# 2010 10 30 - us
            string dateDigits = _metadata.Code.Substring(1, 8);

            DateTime currentDay = new DateTime(   int.Parse(dateDigits.Substring(0, 4)),
                                                 int.Parse(dateDigits.Substring(4, 2)),
                                                 int.Parse(dateDigits.Substring(6, 2)));            

            DateTime previousDay = currentDay.AddDays(-1);

            //# 2010 10 30 - us
            string year = previousDay.Year.ToString();

            string day;
            day = previousDay.Day.ToString();
            while (day.Length < 2)
            {
                day = "0" + day;
            }
            string month;
            month = previousDay.Month.ToString();
            while (month.Length < 2)
            {
                month = "0" + month;
            }

            string code = "#" + year + month + day + "-us";
            return GetMetaDataFromCode(code);
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            try
            {
                base.OnNavigatedTo(e);
                // All three values are read and then cleared. On a later visit a key that is
                // absent or already nulled makes the lookup or the bool unboxing throw, and the
                // catch below sends the user back.
                _allImages = (AllImages)PhoneApplicationService.Current.State["allimages"];
                string code = (string)PhoneApplicationService.Current.State["code"];
                _IsRecentView = (bool)PhoneApplicationService.Current.State["IsRecentView"];
                PhoneApplicationService.Current.State["allimages"] = null;
                PhoneApplicationService.Current.State["code"]       = null;
                PhoneApplicationService.Current.State["IsRecentView"] = null;
                // CopyFrom fills the existing _metadata object instead of replacing it. If the
                // code is not found, GetMetaDataFromCode returns _metadata and it is copied onto
                // itself.
                if (_IsRecentView)
                    _metadata.CopyFrom(_allImages.RecentImagesStorage.GetMetaData(code));
                else
                    _metadata.CopyFrom(GetMetaDataFromCode(code));

                OnRefresh();
            }
            catch
            {
                // Any failure while reading state, finding the day or loading the picture leaves
                // this page instead of showing it half-filled.
                NavigationService.GoBack();
            }
        }
        
        /// <summary>
        /// Called after every change of _metadata; it resets progress, failure and save state for
        /// the new day before loading its picture.
        /// </summary>
        private void OnRefresh()
        {
            UpdateInfoVisibility();
            if (_IsRecentView)
            {
                progressbar.Visibility = Visibility.Collapsed;

                _fFullImageVisible = true;
                // Stored pictures count as fully shown at once; save stays off if a library
                // picture with the same name already exists.
                save.IsEnabled = FImageAlreadyPresentInLibrary() ? false : true;

                
                string imageName = _metadata.Code + ".jpg";

                Image.Source = null;
                // The cached file is named from the day code, as written by SaveImageToStore.
                // FileMode.Open throws if that file does not exist.
                using (var stream = new IsolatedStorageFileStream(imageName,
                                                System.IO.FileMode.Open, IsolatedStorageFile.GetUserStoreForApplication()))
                {
                    BitmapImage bi = new BitmapImage();
                    bi.SetSource(stream);
                    Image.Source = bi;
                }
            }
            else
            {
                progressbar.Visibility = Visibility.Visible;
                DownloadFailed.Visibility = Visibility.Collapsed;
                // Until this day's full picture is in, it can't be saved, and the previous day's
                // picture no longer reports to this page.
                _fFullImageVisible = false;
                save.IsEnabled = false;
                // The field is null on the first refresh; after that it still holds the previous
                // day's download.
                if (_fullImage != null)
                {
                    _fullImage.DownloadProgress -= fullImage_DownloadProgress;
                    _fullImage.ImageFailed -= _fullImage_ImageFailed;
                }
                // The year and month come from the loaded collection and the day number from the
                // metadata, so the displayed date assumes the day belongs to that month.
                DateTime Date = new DateTime((int)_allImages.Year, (int)_allImages.Month, (int)_metadata.Date);

                date.Text = Date.ToShortDateString();
                Uri uri;
                try
                {                    
                    UriBuilder builder = new UriBuilder("http://www.istartedsomething.com/bingimages/" + _metadata.RelativePath);
                    uri = builder.Uri;
                    // The thumbnail is shown right away as a placeholder while the larger picture
                    // downloads.
                    _thumbnail = new BitmapImage(uri);
                    Image.Source = _thumbnail;                    
                    // Drops everything from the last '&' and appends a width of 800. For example,
                    // "p?id=7&w=200" becomes "p?id=7&w=800". If the path has no '&', LastIndexOf
                    // returns -1, Remove throws, and the catch just hides the progress bar.
                    int lastAmpersand = _metadata.RelativePath.LastIndexOf("&");
                    string pathWithoutWidth = _metadata.RelativePath.Remove(lastAmpersand);
                    UriBuilder builder2 = new UriBuilder("http://www.istartedsomething.com/bingimages/" + pathWithoutWidth + "&w=800");
                    uri = builder2.Uri;
                    _fullImage = new BitmapImage(uri);
                    
                    // The download's completion is reported only through the two handlers attached
                    // next; nothing else here shows the full picture.
                    _fullImage.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                    _fullImage.DownloadProgress += new EventHandler<DownloadProgressEventArgs>(fullImage_DownloadProgress);
                    _fullImage.ImageFailed += new EventHandler<ExceptionRoutedEventArgs>(_fullImage_ImageFailed);

                }
                catch (Exception)
                {
                    progressbar.Visibility = Visibility.Collapsed;
                }

                
            }            
            Info1.Text = _metadata.Info1.Replace("&copy;", "©");

        }

        private void _fullImage_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            progressbar.Visibility = Visibility.Collapsed;
            // DownloadFailed is made visible before UpdateInfoVisibility runs, because that method
            // hides the caption when the failure message is showing.
            DownloadFailed.Visibility = Visibility.Visible;
            UpdateInfoVisibility();
        }

        void fullImage_DownloadProgress(object sender, DownloadProgressEventArgs e)
        {            
            // Only the final progress report (100) acts; earlier reports are ignored and the
            // thumbnail stays on screen.
            if( e.Progress >= 100 )
            {
                progressbar.Visibility = Visibility.Collapsed;
                Image.Source = _fullImage;
                _fFullImageVisible = true;
                save.IsEnabled = FImageAlreadyPresentInLibrary() ? false : true;
                // The day joins the recent list only when SaveImageToStore wrote both files fresh.
                // A day already cached once is not added again.
                if (SaveImageToStore())
                {
                    EnumerateIsolatedStore();
                    _allImages.RecentImagesStorage.AddToRecent(_metadata);
                }
            }
        }
                
        void EnumerateIsolatedStore()
        {
            try
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {                    
                        StringBuilder output = new StringBuilder();
                        string[] files = store.GetFileNames();
                        output.AppendLine("Files in the root:");
                        foreach (string f in files)
                            output.AppendLine(" - " + f);
                        output.AppendLine();
                                   
                }
            }
            catch( Exception )
            {
                
            }
        }

        /// <summary>
        /// Caches the shown full picture in isolated storage. It writes a 173 by 173 thumbnail at
        /// quality 100 and a full-size JPEG at quality 85, each only if its file is missing. It
        /// returns true only when both files were newly written. It returns false before writing
        /// anything if the picture is not yet shown or reports zero width or height.
        /// </summary>
        bool SaveImageToStore()
        {
            bool fRet = true;

            if (!_fFullImageVisible || _fullImage.PixelHeight == 0 || _fullImage.PixelWidth == 0)
                return false;
            try
            {
                string imageName = _metadata.Code + ".jpg";
                string thumbnailName = BingImageMetaData.GetThumbnailName(_metadata);
                IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication();
                if (!userStore.FileExists(thumbnailName))
                {
                    using (var stream = userStore.CreateFile(thumbnailName))
                    {
                        new WriteableBitmap(_fullImage).SaveJpeg(stream, 173, 173, 0, 100);
                    }
                }
                else
                {
                    fRet = false; // file already saved!
                }

                if (!userStore.FileExists(imageName))
                {
                    using (var stream = userStore.CreateFile(imageName))
                    {                        
                        new WriteableBitmap(_fullImage).SaveJpeg(stream, _fullImage.PixelWidth, _fullImage.PixelHeight, 0, 85);
                    }
                }
                else
                {
                    fRet = false; // file already saved!
                }
               
            }
            catch
            {
                System.Diagnostics.Debugger.Break();
                fRet = false;
            }
            return fRet;
        }

        /// <summary>
        /// Shows the hint about where saved pictures appear only once. The empty marker file
        /// "firstsave.txt" records that it was shown.
        /// </summary>
        void ShowSaveInfoMessageBox()
        {
            IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication();
            if (!userStore.FileExists("firstsave.txt"))
            {
                var stream = userStore.CreateFile("firstsave.txt");
                stream.Close();
                MessageBox.Show("You can view the saved image in \"Saved Pictures\" album in picture hub.");
            }

        }

        /// <summary>
        /// Adds the current picture to the phone's media library under the name code + ".jpg", the
        /// same name FImageAlreadyPresentInLibrary looks for, so a second save of that day is
        /// refused.
        /// </summary>
        void Save_Click(object sender, EventArgs e)
        {
            if (!_fFullImageVisible)
                return;
            try
            {

                if (FImageAlreadyPresentInLibrary())
                    return;
                if (_IsRecentView)
                {
                    // Recent view already has the encoded JPEG on disk, so the stored bytes are
                    // passed straight to the library without re-encoding.
                    string imageName = _metadata.Code + ".jpg";
                    using IsolatedStorageFileStream storeStream = new IsolatedStorageFileStream(imageName,
                                                    System.IO.FileMode.Open, IsolatedStorageFile.GetUserStoreForApplication());
                    storeStream.Seek(0, SeekOrigin.Begin);
                    _library.SavePicture(_metadata.Code + ".jpg", storeStream);
                    storeStream.Close();
                    progressbar.Visibility = Visibility.Collapsed;
                }
                else
                {
                    ShowSaveInfoMessageBox();
                    progressbar.Visibility = Visibility.Visible;
                    // The pixel count is only an initial capacity; the stream grows if the encoded
                    // JPEG needs more.
                    MemoryStream stream = new MemoryStream(_fullImage.PixelWidth * _fullImage.PixelHeight);
                    new WriteableBitmap(_fullImage).SaveJpeg(stream, _fullImage.PixelWidth, _fullImage.PixelHeight, 0, 85);
                    // SaveJpeg leaves the position at the end; rewinding lets SavePicture read the
                    // encoded picture from its start.
                    stream.Seek(0, SeekOrigin.Begin);                    
                    _library.SavePicture(_metadata.Code + ".jpg", stream);
                    progressbar.Visibility = Visibility.Collapsed;                                        
                }
                // Reached only after a successful save, so the button stays off for this day until
                // a refresh re-checks the library.
                save.IsEnabled = false;
            }
            catch
            {
                System.Diagnostics.Debugger.Break();
                progressbar.Visibility = Visibility.Collapsed;
                MessageBox.Show("Image save failed.");
            }
        }
        
        /// <summary>
        /// Scans every picture in the library and compares names exactly, so its cost grows with
        /// the size of the library.
        /// </summary>
        bool FImageAlreadyPresentInLibrary()
        {
            string imageName = _metadata.Code + ".jpg";
            foreach (Picture p in _library.Pictures)
            {
                if (p.Name == imageName)
                    return true;
            }
            return false;
        }
             
        void OnPinchStarted(object s, PinchStartedGestureEventArgs e)
        {
            _oldFinger1 = e.GetPosition(Image, 0);
            _oldFinger2 = e.GetPosition(Image, 1);
            // DistanceRatio is measured from the start of the pinch, so the running ratio is reset
            // to 1 here.
            _oldScaleFactor = 1;
        }

        void OnPinchDelta(object s, PinchGestureEventArgs e)
        {
            // Turns the cumulative ratio into the change since the last event. For example, ratios
            // of 1.2 and then 1.5 give factors of 1.2 and then 1.25, whose product is 1.5.
            double scaleFactor = e.DistanceRatio / _oldScaleFactor;

            // Get two fingers position
            Point finger1 = e.GetPosition(Image, 0);
            Point finger2 = e.GetPosition(Image, 1);

            // Get delta to translate
            Point delta = GetTranslationDelta(
                                    finger1,
                                    finger2,
                                    _oldFinger1,
                                    _oldFinger2,
                                    _ImagePosition,
                                    scaleFactor);

            _oldFinger1 = finger1;
            _oldFinger2 = finger2;
            _oldScaleFactor = e.DistanceRatio;
                        
            UpdateImage(scaleFactor, delta);
        }

        /// <summary>
        /// Zoom and pan apply only in landscape; in portrait the call changes nothing. The total
        /// scale is clamped to between 1 and 2. For example, 1.8 times 1.25 would be 2.25, so it
        /// becomes 2.0.
        /// </summary>
        void UpdateImage( double scaleFactor, Point delta )
        {
            if (currentPageOrientation == PageOrientation.Landscape ||
                currentPageOrientation == PageOrientation.LandscapeLeft ||
                currentPageOrientation == PageOrientation.LandscapeRight )
            {
                if (_TotalImageScale * scaleFactor > 2.0)
                    _TotalImageScale = 2.0;
                else if (_TotalImageScale * scaleFactor < 1.0)
                    _TotalImageScale = 1.0;
                else
                    _TotalImageScale = _TotalImageScale * scaleFactor;

                ImgTransform.ScaleX = _TotalImageScale;
                ImgTransform.ScaleY = _TotalImageScale;

                ImgTransform.CenterX += delta.X;
                ImgTransform.CenterY += delta.Y;
                
                // Resizing also refreshes the scroll viewer, which turns its scrollbars on only
                // above scale 1.
                if (_PrevTotalImageScale != _TotalImageScale)
                {
                    UpdateImageSize();
                    _PrevTotalImageScale = _TotalImageScale;
                }
            }
        }

        /// <summary>
        /// Moves each finger's offset from the reference point by the scale factor and takes the
        /// midpoint of the two results. For example, with the reference point at the origin,
        /// fingers moving from (100,100) and (200,100) to (110,100) and (210,100), and a factor of
        /// 1, both new points are (10,0), so the delta is (10,0).
        /// </summary>
        Point GetTranslationDelta(  Point currentFinger1,
                                    Point currentFinger2,
                                    Point oldFinger1,
                                    Point oldFinger2,
                                    Point currentPosition,
                                    double scaleFactor)
        {
            Point NewPosFinger1, NewPosFinger2;

            NewPosFinger1 = new Point(currentFinger1.X +
                    (currentPosition.X - oldFinger1.X) * scaleFactor,
                        currentFinger1.Y +
                    (currentPosition.Y - oldFinger1.Y) * scaleFactor
                );
            NewPosFinger2 = new Point(currentFinger2.X +
                    (currentPosition.X - oldFinger2.X) * scaleFactor,
                        currentFinger2.Y +
                    (currentPosition.Y - oldFinger2.Y) * scaleFactor
                );

            Point Center = new Point((NewPosFinger1.X + NewPosFinger2.X) / 2,
                                            (NewPosFinger1.Y + NewPosFinger2.Y) / 2);

            return new Point((Center.X - currentPosition.X), (Center.Y - currentPosition.Y));

        }

        private void GestureListener_Flick(object sender, FlickGestureEventArgs e)
        {
            // Flicks change the day only when unzoomed, so a flick while zoomed in landscape does
            // nothing.
            if (_TotalImageScale == 1)
            {
                // A positive horizontal velocity (a swipe to the right) goes to the previous day;
                // a negative one goes to the next day.
                if (e.HorizontalVelocity > 0)
                {
                    BingImageMetaData metaData = GetPreviousDayMetaData();
                    // An equal result means no neighbouring day was found, so the page is left as
                    // it is.
                    if (!_metadata.IsEqual(metaData))
                    {
                        _metadata = metaData;
                        OnRefresh();
                        UpdateImage(1.0, new Point(0, 0));
                    }
                }
                else if (e.HorizontalVelocity < 0)
                {
                    BingImageMetaData metaData = GetNextDayMetaData();
                    if (!_metadata.IsEqual(metaData))
                    {
                        _metadata = metaData;
                        OnRefresh();
                        UpdateImage(1.0, new Point(0, 0));
                    }
                }                       
            }                   
        }
        
        private void GestureListener_DoubleTap(object sender, Microsoft.Phone.Controls.GestureEventArgs e)
        {            
            // Toggles the zoom. From 1.5 or more, the factor 1 / scale brings the total back to 1.
            // Below 1.5 the total is multiplied by 1.5, so 1.0 becomes 1.5 and 1.2 becomes 1.8,
            // both within the clamp in UpdateImage.
            if (_TotalImageScale >= 1.5)
            {
                UpdateImage(1 / _TotalImageScale, new Point(0, 0));
            }
            else
            {
                UpdateImage(1.5, new Point(0, 0));
            }
        }     

        void UpdateInfoVisibility()
        {
            // The caption is hidden in landscape and whenever the download-failed message is
            // showing.
            if (currentPageOrientation == PageOrientation.Landscape ||
                currentPageOrientation == PageOrientation.LandscapeLeft ||
                currentPageOrientation == PageOrientation.LandscapeRight ||
                DownloadFailed.Visibility == Visibility.Visible)
            {
                Info1.Visibility    = Visibility.Collapsed;
            }
            else
            {
                Info1.Visibility    = Visibility.Visible;
            }
        }

        void UpdateImageSize()
        {
            // 480 X 800

            if (currentPageOrientation == PageOrientation.Landscape ||
                currentPageOrientation == PageOrientation.LandscapeLeft ||
                currentPageOrientation == PageOrientation.LandscapeRight )                
            {
                // Landscape fills the 800 by 480 screen and scales up with the zoom. For example,
                // a scale of 1.5 gives 1200 by 720, which the 800 by 480 scroll viewer then pans.
                Image.Height = 480*_TotalImageScale;
                Image.Width = 800*_TotalImageScale;
            }
            else
            {
                // image aspect ratio: 360/216 = 100/60
                Image.Height = 288;
                Image.Width = 480;
                // Portrait always resets the zoom, its transform included, so turning the phone
                // back to landscape starts again at scale 1.
                _TotalImageScale = 1;
                _PrevTotalImageScale = 1;
                ImgTransform.ScaleX = ImgTransform.ScaleY = 1;
                ImgTransform.CenterX = ImgTransform.CenterY = 0;
            }

            UpdateScrollbar();
        }

        /// <summary>
        /// The viewport stays at screen size while the image inside it grows. Scrollbars are only
        /// enabled in landscape when the zoom is above 1.
        /// </summary>
        void UpdateScrollbar()
        {
            if (currentPageOrientation == PageOrientation.Landscape ||
                currentPageOrientation == PageOrientation.LandscapeLeft ||
                currentPageOrientation == PageOrientation.LandscapeRight)                
            {
                ImageScroller.Width = 800;
                ImageScroller.Height = 480;
                if (_TotalImageScale > 1.0)
                {
                    ImageScroller.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto | ScrollBarVisibility.Visible;
                    ImageScroller.VerticalScrollBarVisibility = ScrollBarVisibility.Auto | ScrollBarVisibility.Visible;
                }
                else
                {
                    ImageScroller.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                    ImageScroller.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                }
            }
            else
            {
                ImageScroller.Width = 480;
                ImageScroller.Height = 288;
                ImageScroller.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                ImageScroller.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
            }
        }
    }


        
}
