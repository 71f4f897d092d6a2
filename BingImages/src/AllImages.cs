/*
 * Downloads an HTML listing of one month's images, scrapes its thumbnail links into metadata
 * objects and shows the thumbnails in a grid on the main page. Month navigation or the initial
 * load calls CreateAllImagesUri, which rebuilds the grid and builds the query. FetchImages then
 * starts an asynchronous request. HandleWebResponse cuts each anchor out of the first table, and
 * LoadImageFromXml parses it, records its metadata and dispatches the thumbnail to the UI thread.
 * The shared _month and _year fields drive the query, the grid size, the Next/Previous button
 * states and the caption, so they must hold a valid month (1–12) and year whenever any of these
 * run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Diagnostics;
using System.Collections.ObjectModel;
using System.Collections;
using System.Threading;
using System.Globalization; 

namespace BingImages
{
    public class AllImages
    {
        /// <summary>
        /// Carries the request object into the static-free callback, so HandleWebResponse can end
        /// the same request and keep its response alongside it.
        /// </summary>
        public class RequestState
        {
            public MainPage mainPage;
            public HttpWebRequest AsyncRequest { get; set; }
            public HttpWebResponse AsyncResponse { get; set; }
        }

        MainPage _mainPage;
        ObservableCollection<BingImageMetaData> _imageDataList;

        uint _month;
        uint _year;

        RecentImages _recentImages;

        public RecentImages RecentImagesStorage
        {
            get { return _recentImages; }
        }

        public uint Month
        {
            get { return _month; }
            set { _month = value; }
        }

        public uint Year
        {
            get { return _year; }
            set { _year = value; }
        }

        /// <summary>
        /// Exposes the same observable collection that HandleWebResponse clears and
        /// LoadImageFromXml fills, typed as IList.
        /// </summary>
        public IList<BingImageMetaData> BingMetaDataList
        {
            get
            {
                return _imageDataList;
            }
        }

        /// <summary>
        /// mainPage must be assigned before UpdateNextPrevButtonStatus, which writes to its
        /// buttons. month must be 1–12, or building the DateTime there throws.
        /// </summary>
        public AllImages(MainPage mainPage, uint month, uint year)
        {
            _mainPage = mainPage;
            _month = month;
            _year = year;

            _recentImages = new RecentImages();

            UpdateNextPrevButtonStatus();

            _mainPage.CurrentMonth.Text = GetMonthYearName();
            _imageDataList = new ObservableCollection<BingImageMetaData>();
        }

        /// <summary>
        /// Performs the first load for the month given to the constructor; navigation methods
        /// repeat the same two steps after changing the month.
        /// </summary>
        public void LoadAllImages()
        {
            string uri = CreateAllImagesUri();
            FetchImages(uri);
        }

        //
        // Update the UI description with the current month's images.
        // Download the thumbnail images and fill the thumbnail images on the UI.
        //
        public void FetchAndDisplayThumbNail(string uri, BingImageMetaData metaData)
        {
            // Only building the UriBuilder and queuing the delegate are covered here; an exception
            // inside the delegate happens later on the UI thread and is not caught by this block.
            try
            {
                // Get the thumbnail image from the server.
                UriBuilder fullUri = new UriBuilder(uri);

                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    // The bitmap is created inside the dispatched delegate so it is made and used
                    // on the UI thread, as required for Silverlight UI objects.
                    BitmapImage image = new BitmapImage(fullUri.Uri);

                    _mainPage.UpdateThumbnail(image, metaData);
                });
            }
            catch (Exception)
            {
                _mainPage.ShowProgressBar(false);
            }
        }

        /// <summary>
        /// Besides returning the query, this clears and resizes the page grid, so it must run on
        /// the UI thread before thumbnails for the new month arrive.
        /// </summary>
        private string CreateAllImagesUri()
        {
            // Remove existing thumnails
            _mainPage.AllImagesOfMonthGrid.Children.Clear();
            _mainPage.AllImagesOfMonthGrid.ColumnDefinitions.Clear();
            _mainPage.AllImagesOfMonthGrid.RowDefinitions.Clear();

            // Create new thumbnails
            string uri = "http://www.istartedsomething.com/bingimages/?m=";

            // If current month, only show up to today's date
            if (_month >= DateTime.Today.Month && _year >= DateTime.Today.Year)
            {
                // This branch is taken only when both month and year are at or beyond today's. For
                // example, December of last year viewed in January fails the year test and goes to
                // the full-month branch.
                uri += _month.ToString() + "&y=" + _year.ToString() + "&d=" + DateTime.Today.Day.ToString();

                // Create grid layout for the thumbnails up to today
                const int columnNum = 3;
                // One row per three days, rounded up. For example, day 7 gives (6)/3+1 = 3 rows,
                // day 9 gives 8/3+1 = 3 rows holding 9 cells, and day 1 gives 1 row.
                int rowNum = (DateTime.Today.Day - 1) / columnNum + 1;

                for (int i = 0; i < columnNum; i++)
                {
                    ColumnDefinition c = new ColumnDefinition();
                    c.Width = new GridLength(120);
                    _mainPage.AllImagesOfMonthGrid.ColumnDefinitions.Add(c);
                }

                for (int i = 0; i < rowNum; i++)
                {
                    RowDefinition r = new RowDefinition();
                    r.Height = new GridLength(120);
                    _mainPage.AllImagesOfMonthGrid.RowDefinitions.Add(r);
                }
            }
            else
            {
                uri += _month.ToString() + "&y=" + _year.ToString();

                // Create grid layout for a whole month of thumbnails
                const int columnNum = 3;
                // Eleven rows of three columns give 33 cells, enough for a 31-day month.
                const int rowNum = 11;

                for (int i = 0; i < columnNum; i++)
                {
                    ColumnDefinition c = new ColumnDefinition();
                    c.Width = new GridLength(120);
                    _mainPage.AllImagesOfMonthGrid.ColumnDefinitions.Add(c);
                }

                for (int i = 0; i < rowNum; i++)
                {
                    RowDefinition r = new RowDefinition();
                    r.Height = new GridLength(120);
                    _mainPage.AllImagesOfMonthGrid.RowDefinitions.Add(r);
                }
            }
            return uri;
        }

        private string CreateThumbnailUri(BingImageMetaData imageMetaData)
        {
            // Create the thumbnail Uri.
            return "http://www.istartedsomething.com/bingimages/" + imageMetaData.RelativePath;
        }

        public void GoToPreviousMonth()
        {
            // Going back from January leaves 0, which the next check turns into December of the
            // previous year.
            _month--;

            if (_month < 1)
            {
                _month = 12;
                _year -= 1;
            }
            UpdateNextPrevButtonStatus();

            string uri = CreateAllImagesUri();
            FetchImages(uri);

            // Update UI Description with the new month
            _mainPage.CurrentMonth.Text = GetMonthYearName();
        }

        void UpdateNextPrevButtonStatus()
        {
            // Months are compared by their first day, so only month and year matter in the checks
            // below.
            DateTime currentSelectedMonth = new DateTime((int)_year, (int)_month, 1);

            // Next is enabled only once the first of the following month has been reached. For
            // example, with March selected on April 10, April 1 is not after now, so Next is
            // enabled; with April selected, May 1 is still ahead, so it is disabled.
            if (DateTime.Compare(currentSelectedMonth.AddMonths(1), DateTime.Now) <= 0)
            {
                _mainPage.Next.IsEnabled = true;
            }
            else
            {
                _mainPage.Next.IsEnabled = false;
            }

            // Previous is enabled only while the selected month is strictly later than the
            // hard-coded earliest month.
            if (DateTime.Compare(new DateTime(2009, 6, 1), currentSelectedMonth) < 0)
            {
                _mainPage.Previous.IsEnabled = true;
            }
            else
            {
                _mainPage.Previous.IsEnabled = false;
            }
        }

        public void GoToNextMonth()
        {
            _month++;

            if (_month > 12)
            {
                _month = 1;
                // December rolls forward to January of the next year, which keeps the month inside
                // the 1–12 range that UpdateNextPrevButtonStatus and GetMonthYearName need.
                _year += 1;
            }
            UpdateNextPrevButtonStatus();

            string uri = CreateAllImagesUri();
            FetchImages(uri);

            // Update UI Description with the new month
            _mainPage.CurrentMonth.Text = GetMonthYearName();
        }

        string GetMonthYearName()
        {
            try
            {
                CultureInfo ci = Thread.CurrentThread.CurrentCulture;

                // Uses the thread's culture for the month name; an out-of-range month makes
                // GetMonthName throw, and the catch then yields an empty caption.
                return ci.DateTimeFormat.GetMonthName((int)_month) + " " + _year.ToString();
            }
            catch
            {
                return string.Empty;
            }
        }

        public void FetchImages(string Url)
        {
            _mainPage.ShowProgressBar(true);

            
            UriBuilder fullUri = new UriBuilder(Url);
            
            HttpWebRequest AsyncRequest = (HttpWebRequest)WebRequest.Create(fullUri.Uri);
            // Buffering makes the whole body available before the callback reads it, so the
            // stream's Length can be used to size the buffer there.
            AsyncRequest.AllowReadStreamBuffering = true;

            RequestState requestState = new RequestState();
            requestState.AsyncRequest = AsyncRequest;
            requestState.mainPage = _mainPage;

            // The callback runs off the UI thread, which is why thumbnail creation is later
            // marshalled through the dispatcher.
            AsyncRequest.BeginGetResponse(new AsyncCallback(HandleWebResponse), requestState);
        }

        bool VerifyMetaData(BingImageMetaData metaData)
        {
            return true;
        }

        void HandleWebResponse(IAsyncResult asyncResult)
        {
            try
            {
            string result = string.Empty;

            RequestState requestState = (RequestState)asyncResult.AsyncState;
            HttpWebRequest request = requestState.AsyncRequest;

            // End the Asynchronous response
            requestState.AsyncResponse = (HttpWebResponse)request.EndGetResponse(asyncResult);

            using Stream responseStream = requestState.AsyncResponse.GetResponseStream();
            // The buffer is sized from the buffered stream's Length, so the body must fit in an
            // int-sized array.
            byte[] buffer = new byte[(int)responseStream.Length];
            responseStream.Read(buffer, 0, (int)responseStream.Length);
            result = Encoding.UTF8.GetString(buffer, 0, buffer.Length);

            // Search for the main table that contains thumbnails
            int mainTableStart = result.IndexOf("<table");
            // The search begins past the opening tag, so this finds the end of the first table,
            // and anchors are taken only up to that point.
            int mainTableEnd = result.IndexOf("/table>", mainTableStart + 1);

            // Cleared before parsing, so the list holds only entries from this response.
            _imageDataList.Clear();
            
            // Search for all "<a>" tags below 
            while (true)
            {
                int linkStart = result.IndexOf("<a", mainTableStart);
                // Stops when no anchor remains or the next one lies beyond the first table.
                if (linkStart > mainTableEnd || linkStart < 0) break;

                // The count argument keeps the search for the closing tag inside the table.
                int linkEnd = result.IndexOf("/a>", linkStart, mainTableEnd - linkStart-1);

                if (linkEnd < 0)
                    break;

                // The +3 keeps the "/a>" characters, so the fragment is a complete element.
                string text = result.Substring(linkStart, linkEnd - linkStart + 3);

                // Check href attribute which indicates the language culture
                int linkHrefStart = text.IndexOf("href", 0);
                int linkStartTag = text.IndexOf("\"", linkHrefStart);
                int linkEndTag = text.IndexOf("\"", linkStartTag + 1);
                // The result starts with the opening quote and excludes the closing one. For
                // example, href="x-us" yields "x-us with its leading quote.
                string culture = text.Substring(linkStartTag, linkEndTag - linkStartTag);

                // check US culture image only
                if (culture.Contains("us"))
                {
                    // Escaping the ampersands lets XDocument.Parse accept query strings in
                    // attributes, and the wrapper gives the fragment a single root element.
                    string message = "<table>" + text.Replace("&", "&amp;") + "</table>";

                        LoadImageFromXml(message);
                }

                // The next search resumes at this anchor's closing tag.
                mainTableStart = linkEnd;
            }
            }
            catch (Exception)
            {
                Debugger.Break();
                _mainPage.ShowProgressBar(false);
            }
        }

        // Load images from xml file via linq.
        void LoadImageFromXml(string xmlTarget)
        {
            try
            {
                // Malformed markup throws here and falls to the catch, which hides the progress
                // bar.
                XDocument xmlDoc = XDocument.Parse(xmlTarget);

                XElement table;

                var elements = from element in xmlDoc.Descendants()
                               select element;

                // XDocument.Descendants includes the root, so the first match is the wrapper table
                // added in HandleWebResponse.
                table = null;
                foreach (XElement t in elements)
                {
                    if (t.Name == "table")
                    {
                        table = t;
                        break;
                    }
                }

                // table is the wrapper element added in HandleWebResponse; only its links are read.
                var links = from link in table.Descendants("a")
                            select link;

                // Internal Xml from href
                // Read each row from href Xml.
                foreach (XElement rowElement in links)
                {
                    // A new object is made per anchor; attributes that are absent leave the
                    // matching fields at their defaults.
                    BingImageMetaData imageData = new BingImageMetaData();

                    if (rowElement.Name == "a")
                    {
                        var linkAttributes = from atts in rowElement.Attributes()
                                             select atts;

                        foreach (XAttribute atts in linkAttributes)
                        {
                            // href goes to Code and title goes to Info1; other attributes are
                            // ignored.
                            if (atts.Name == "href")
                            {
                                // Set Code as the url info
                                imageData.Code = atts.Value;
                            }
                            else if (atts.Name == "title")
                            {
                                // Set country name
                                imageData.Info1 = atts.Value;
                            }
                        }

                        var linkContent = from image in rowElement.Descendants()
                                          select image;

                        foreach (XElement image in linkContent)
                        {
                            if (image.Name == "img")
                            {
                                var imageAttributes = from atts in image.Attributes()
                                                      select atts;

                                foreach (XAttribute atts in imageAttributes)
                                {
                                    if (atts.Name == "src")
                                    {
                                        // src is a relative path that CreateThumbnailUri appends
                                        // to the fixed base address.
                                        imageData.RelativePath = atts.Value;
                                    }
                                    else if (atts.Name == "alt")
                                    {
                                        imageData.Info2 = atts.Value;
                                    }
                                }
                                // Only the first img inside an anchor is read.
                                break;
                            }
                        }
                    }
                    // Check for metadata validity.
                    VerifyMetaData(imageData);

                    // Collect all metadata to shell storage
                    _imageDataList.Add(imageData);

                    // Try to download image
                    string uri = CreateThumbnailUri(imageData);

                    // Download image
                    FetchAndDisplayThumbNail(uri, imageData);
                }
            }
            catch (Exception)
            {
                _mainPage.ShowProgressBar(false);
                Debugger.Break();
            }
        }
    }
}
