/*
 * Runs a Windows Phone panorama page with two views: a grid of one month's image thumbnails, and a
 * grid of recent images, each with its own application bar. The constructor builds application
 * bars that match the theme, creates an AllImages for the current month and year, and shows the
 * progress bar. On each navigation to the page, OnNavigatedTo loads the images, rebuilds the
 * recent grid and registers the periodic agent again. The _fAlreadyInProcess flag is set by
 * ShowProgressBar and blocks month changes while a load is running. Tapping a thumbnail passes its
 * code and the AllImages instance through PhoneApplicationService state, then navigates to
 * ImageViewer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;

namespace BingImages
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Name used to find, remove and re-add the scheduled task, so all three calls must use
        /// this same string.
        /// </summary>
        private string periodicTaskName = "PeriodicAgent";
        /// <summary>
        /// Reset to true on every StartPeriodicAgent call; set to false only when Add fails with
        /// the disabled-action message.
        /// </summary>
        public bool agentsAreEnabled = true;

        /// <summary>
        /// Shown while panorama index 0 is selected; holds the previous/next buttons and a pin menu
        /// item.
        /// </summary>
        private ApplicationBar mainAppBar = new ApplicationBar();
        /// <summary>
        /// Shown for any other panorama index; it is minimized and has only the pin menu item.
        /// </summary>
        private ApplicationBar recentAppBar = new ApplicationBar();
        public ApplicationBarIconButton Next = new ApplicationBarIconButton();
        public ApplicationBarIconButton Previous = new ApplicationBarIconButton();
        private ApplicationBarMenuItem main_PinToStart = new ApplicationBarMenuItem();
        private ApplicationBarMenuItem recent_PinToStart = new ApplicationBarMenuItem();

        private PeriodicTask periodicTask;
        private AllImages _allImages;
        /// <summary>
        /// True from when ShowProgressBar(true) runs on the dispatcher until ShowProgressBar(false)
        /// runs; Previous/Next ignore clicks while it is true.
        /// </summary>
        private bool _fAlreadyInProcess;

        public MainPage()
        {
            InitializeComponent();

            ClearAllImagesOfMonthGrid();

            // create application bar
            Previous.Text = "previous";
            Previous.Click += Previous_Click;
            Next.Text = "next";
            Next.Click += new EventHandler(Next_Click);
            // A red channel of 0 in the background color is taken as the dark (black) theme;
            // otherwise light icons and a white bar are used.
            if (((Color)Resources["PhoneBackgroundColor"]).R == 0)
            {
                // dark theme
                Previous.IconUri = new Uri("previous.png", UriKind.Relative);
                Next.IconUri = new Uri("next.png", UriKind.Relative);

                mainAppBar.BackgroundColor = Color.FromArgb(255, 0, 0, 0);
                recentAppBar.BackgroundColor = Color.FromArgb(255, 0, 0, 0);
            }
            else
            {
                // light theme
                Previous.IconUri = new Uri("prev_dark.png", UriKind.Relative);
                Next.IconUri = new Uri("next_dark.png", UriKind.Relative);

                mainAppBar.BackgroundColor = Color.FromArgb(255, 255, 255, 255);
                recentAppBar.BackgroundColor = Color.FromArgb(255, 255, 255, 255);
            }

            main_PinToStart.Text = "pin to start";
            main_PinToStart.Click += PinToStart_Click;
            recent_PinToStart.Text = "pin to start";
            recent_PinToStart.Click += PinToStart_Click;

            mainAppBar.Buttons.Add(Previous);
            mainAppBar.Buttons.Add(Next);
            mainAppBar.MenuItems.Add(main_PinToStart);
            mainAppBar.Mode = ApplicationBarMode.Default;
            mainAppBar.Opacity = 0.75;

            recentAppBar.MenuItems.Add(recent_PinToStart);
            recentAppBar.Mode = ApplicationBarMode.Minimized;
            recentAppBar.Opacity = 0.75;

            ApplicationBar = mainAppBar;

            // prepare objects and variables.
            _allImages = new AllImages(this, (uint)DateTime.Now.Month, (uint)DateTime.Now.Year);
            _fAlreadyInProcess = false;

            // The progress bar is shown through BeginInvoke, so the flag becomes true when the
            // queued action runs, not when this call returns.
            ShowProgressBar(true);

            CheckAndCreateTile();

            MainPanorama.SelectionChanged += new EventHandler<SelectionChangedEventArgs>(MainPanorama_SelectionChanged);
        }

        void MainPanorama_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 is the month view; every other index gets the recent bar.
            if (MainPanorama.SelectedIndex == 0)
            {
                ApplicationBar = mainAppBar;
            }
            else
            {
                ApplicationBar = recentAppBar;
            }
        }

        private void PinToStart_Click(object sender, EventArgs e)
        {
            CreateTile();
        }

        private void CheckAndCreateTile()
        {
            bool fFirstLaunch = false;

            // An empty marker file records that the app has run; once it exists, later launches
            // never offer the automatic tile.
            IsolatedStorageFile isoStoreFile = IsolatedStorageFile.GetUserStoreForApplication();
            if (!isoStoreFile.FileExists("firstlaunch.txt"))
            {
                IsolatedStorageFileStream stream = isoStoreFile.CreateFile("firstlaunch.txt");
                stream.Close();
                fFirstLaunch = true;
            }

            // determine whether a tile is created to this app
            var oldTile = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("DefaultTitle=FromTile"));

            // Both conditions must hold: after the first launch the tile is never created
            // automatically again, even if the user unpins it.
            if (fFirstLaunch && oldTile == null)
            {
                MessageBox.Show("We will create a live tile on the start menu.");
                CreateTile();
            }
        }

        private void SetMenuItemsStatus()
        {
            var oldTile = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("DefaultTitle=FromTile"));

            // Pinning is allowed only while no tile exists; this runs on each OnNavigatedTo, not
            // right after CreateTile.
            main_PinToStart.IsEnabled = (oldTile == null);
            recent_PinToStart.IsEnabled = (oldTile == null);
        }

        private void CreateTile()
        {
            var oldTile = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("DefaultTitle=FromTile"));
            // The check avoids creating a second tile with the same navigation URI.
            if (oldTile == null)
            {
                StandardTileData tileData = new StandardTileData
                {
                    BackgroundImage = new Uri("LargePhoneApplicationIcon.png", UriKind.Relative),
                    Title = "Bing Images"
                };
                ShellTile.Create(new Uri("/MainPage.xaml?DefaultTitle=FromTile", UriKind.Relative), tileData);
            }
        }

        public void UpdateThumbnail(BitmapImage image, BingImageMetaData metadata)
        {
            // Add a thumbnail on UI.
            if (metadata.Date > 0)
            {
                TextBlock datetext = new TextBlock();
                datetext.Text = metadata.Date.ToString();
                datetext.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                datetext.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                datetext.FontSize = 20.0;
                // The negative top margin lifts the date text toward the top edge of the cell.
                datetext.Margin = new Thickness(0, -8, 5, 0);

                Image image1 = new Image();
                image1.Margin = new Thickness(5);

                image1.Source = image;
                image1.DataContext = metadata;
                image1.Height = 80;
                image1.Stretch = Stretch.Fill;
                image1.Tap += GestureListener_Tap;

                // Days fill a three-column grid row by row; for example day 5 gives (4/3, 4%3) =
                // row 1, column 1, and day 31 gives row 10, column 0.
                uint rowIndex = (metadata.Date - 1) / 3;
                uint columnIndex = (metadata.Date - 1) % 3;

                // add date.
                this.AllImagesOfMonthGrid.Children.Add(datetext);
                Grid.SetRow(datetext, (int)rowIndex);
                Grid.SetColumn(datetext, (int)columnIndex);
                // add image
                this.AllImagesOfMonthGrid.Children.Add(image1);
                Grid.SetRow(image1, (int)rowIndex);
                Grid.SetColumn(image1, (int)columnIndex);

                datetext.Visibility = Visibility.Visible;
                image1.Visibility = Visibility.Visible;
            }

            // Runs on every call, including calls whose date was skipped.
            ShowProgressBar(false);
        }

        public void UpdateRecentThumbnail()
        {
            // The recent item is made visible when it has images and turned vertical above two
            // images; neither setting is ever reversed here.
            if (_allImages.RecentImagesStorage.Count() > 0)
            {
                RecentPanoramaItem.Visibility = Visibility.Visible;
                if (_allImages.RecentImagesStorage.Count() > 2)
                {
                    RecentPanoramaItem.Orientation = System.Windows.Controls.Orientation.Vertical;
                }
            }

            // The grid is rebuilt from scratch on every call, so repeated navigations don't stack
            // duplicate images.
            RecentImagesGrid.Children.Clear();
            RecentImagesGrid.RowDefinitions.Clear();
            RecentImagesGrid.ColumnDefinitions.Clear();

            int nNeedCols = 2;
            // Rows are rounded up: 5 images give 4/2+1 = 3 rows; 0 images give -1/2+1 = 1 row,
            // because integer division truncates toward zero.
            int nNeedRows = (_allImages.RecentImagesStorage.Count() - 1) / nNeedCols + 1;
            for (int i = 0; i < nNeedCols; i++)
            {
                ColumnDefinition col = new ColumnDefinition();

                col.Width = new GridLength(173.0);

                RecentImagesGrid.ColumnDefinitions.Add(col);
            }
            for (int i = 0; i < nNeedRows; i++)
            {
                RowDefinition row = new RowDefinition();
                row.Height = new GridLength(173.0);

                RecentImagesGrid.RowDefinitions.Add(row);
            }
            // Stops at whichever is smaller, Count or MaxCount.
            for (int i = 0; i < _allImages.RecentImagesStorage.Count() && i < _allImages.RecentImagesStorage.MaxCount(); i++)
            {
                // The newest one was in the location of first one.
                int n = _allImages.RecentImagesStorage.Count() - 1 - i;

                BingImageMetaData metaData = _allImages.RecentImagesStorage.GetMetaData(i);

                Image image1 = new Image();
                image1.Margin = new Thickness(5);
                image1.Tap += GestureListener_Tap;

                int rowIndex = n / nNeedCols;
                int columnIndex = n % nNeedCols;
                Grid.SetRow(image1, rowIndex);
                Grid.SetColumn(image1, columnIndex);

                image1.DataContext = metaData;
                image1.Visibility = Visibility.Visible;
                image1.Height = 130;
                image1.Stretch = Stretch.Fill;

                RecentImagesGrid.Children.Add(image1);

                string fileName = string.Empty;
                try
                {
                    fileName = BingImageMetaData.GetThumbnailName(metaData);

                    // The thumbnail is read from isolated storage using the name derived from the
                    // metadata.
                    using (IsolatedStorageFileStream stream =
                           new IsolatedStorageFileStream(fileName, FileMode.Open, IsolatedStorageFile.GetUserStoreForApplication()))
                    {
                        // An empty file leaves the image without a source; it is already in the
                        // grid, so an empty cell with a margin remains.
                        if (stream.Length > 0)
                        {
                            BitmapImage bitmap = new BitmapImage();
                            bitmap.SetSource(stream);
                            image1.Source = bitmap;
                        }
                            
                    }
                }
                catch (Exception)
                {
                    // On a read failure the image stays blank and the loop moves on to the next
                    // entry.
                    System.Diagnostics.Debugger.Break();
                }
                RecentImagesGrid.UpdateLayout();
            }
        }

        private void GestureListener_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // The month grid and the recent grid share this handler; each Image's DataContext
            // carries its metadata.
            PhoneApplicationService.Current.State["code"] = ((BingImageMetaData)((Image)sender).DataContext).Code;
            PhoneApplicationService.Current.State["allimages"] = _allImages;
            // Panorama index 1 is treated as the recent view.
            PhoneApplicationService.Current.State["IsRecentView"] = (MainPanorama.SelectedIndex == 1);

            NavigationService.Navigate(new Uri("/ImageViewer.xaml", UriKind.Relative));
        }

        private void RemoveAgent(string name)
        {
            try
            {
                // Any exception is swallowed, so removing a task that doesn't exist does nothing.
                ScheduledActionService.Remove(name);
            }
            catch (Exception)
            {
            }
        }

        private void StartPeriodicAgent()
        {
            agentsAreEnabled = true;

            // Obtain a reference to an existing agent, if one exists.
            periodicTask = ScheduledActionService.Find(periodicTaskName) as PeriodicTask;

            // An existing task is always removed and recreated, so each navigation to the page
            // registers the agent again and schedules a test launch.
            if (periodicTask != null)
            {
                RemoveAgent(periodicTaskName);
            }

            // Create a new agent.
            periodicTask = new PeriodicTask(periodicTaskName);

            // The description is required for periodic agents. This is the string that the user
            // will see in the background services Settings page on the device.
            periodicTask.Description = "This demonstrates a periodic task.";
            try
            {
                // Place the call to Add in a try block in case the user has disabled agents.
                ScheduledActionService.Add(periodicTask);
                // Asks the scheduler to run the agent about 10 seconds from now.
                ScheduledActionService.LaunchForTest(periodicTaskName, TimeSpan.FromSeconds(10));
            }
            catch (InvalidOperationException exception)
            {
                // Only the message for disabled agents is handled; any other
                // InvalidOperationException is silently dropped.
                if (exception.Message.Contains("BNS Error: The action is disabled"))
                {
                    MessageBox.Show("Background agents for this application have been disabled by the user.");
                    agentsAreEnabled = false;
                }
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            try
            {
                // The catch-all around these steps means a failure in any one of them skips the
                // rest without notice.
                base.OnNavigatedTo(e);

                SetMenuItemsStatus();

                // Must come before UpdateRecentThumbnail, which reads RecentImagesStorage.
                _allImages.LoadAllImages();
                UpdateRecentThumbnail();

                StartPeriodicAgent();
            }
            catch
            {
                // NOP
            }
        }

        private void ClearAllImagesOfMonthGrid()
        {
            // Old children are only collapsed here; the month's load then removes them from the
            // grid (AllImages.CreateAllImagesUri).
            foreach (UIElement uiElement in AllImagesOfMonthGrid.Children)
            {
                uiElement.Visibility = Visibility.Collapsed;
            }
        }

        public void ShowProgressBar(bool fShow)
        {
            try
            {
                // Marshalled to the UI thread, so this can be called from any thread; the flag
                // changes only when the queued action runs.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    if (fShow)
                    {
                        this.progressbar.Visibility = Visibility.Visible;
                        _fAlreadyInProcess = true;
                    }
                    else
                    {
                        this.progressbar.Visibility = Visibility.Collapsed;
                        _fAlreadyInProcess = false;
                    }
                });
            }
            catch (Exception)
            {
                // NOP.
            }
        }

        void Previous_Click(object sender, EventArgs e)
        {
            // The view scrolls to the top and the old thumbnails are collapsed before the month
            // changes.
            if (!_fAlreadyInProcess)
            {
                AllImagesOfMonthScroller.ScrollToVerticalOffset(0.0);
                ClearAllImagesOfMonthGrid();
                _allImages.GoToPreviousMonth();
            }
        }

        void Next_Click(object sender, EventArgs e)
        {
            // Mirrors Previous_Click; clicks are ignored while a load shows the progress bar.
            if (!_fAlreadyInProcess)
            {
                AllImagesOfMonthScroller.ScrollToVerticalOffset(0.0);
                ClearAllImagesOfMonthGrid();
                _allImages.GoToNextMonth();
            }
        }
    }
}
