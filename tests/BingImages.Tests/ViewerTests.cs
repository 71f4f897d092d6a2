/*
 * Tests the image viewer over a run of the device: opening a day of last month from the month
 * page, downloading and storing its picture, flicking between days, rotating and zooming, and
 * saving to the Saved Pictures folder. Each test starts from a fresh Phone, so the store and the
 * saved pictures are empty. Results are read from the text the device prints for "screen" and from
 * the files the app writes. Pictures come from the test run's archive server, so a test that stops
 * the server restarts it before it ends.
 */
using System;
using System.IO;
using System.Linq;
using SkiaSharp;
using Xunit;

namespace BingImages.Tests
{
    public class ViewerTests
    {
        /// <summary>
        /// Message printed when a flick would leave the month; the viewer then stays on the current
        /// picture.
        /// </summary>
        const string EndOfMonth = "[message] We have reached the end of the month. Kindly select a different month.";
        static readonly DateTime LastMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-1);

        // Opens the viewer on a day of last month, loaded whole; returns the screen once the picture is in.
        static string View(Phone phone, int day)
        {
            phone.Loaded();
            phone.Do("button previous");
            phone.Loaded();
            // Tapping a day number opens the viewer; the final Loaded waits until the progress bar
            // is gone and the picture has decoded.
            phone.Do("tap " + day);
            return phone.Loaded();
        }

        static string Picture(int day, int width)
        {
            // Drops the leading # from the code, so day 3 at width 800 gives "resize.php?i=" plus
            // that day's yyyyMMdd-us plus ".jpg&w=800".
            return "resize.php?i=" + Phone.Code(LastMonth.AddDays(day - 1)).Substring(1) + ".jpg&w=" + width;
        }

        // The pixel size of a picture in the app's store.
        static (int, int) Stored(string name)
        {
            using (Stream file = Phone.Store.OpenFile(name, FileMode.Open))
            {
                // DecodeBounds reads only the image header for its width and height, without
                // decoding the pixels.
                SKImageInfo info = SKBitmap.DecodeBounds(file);
                return (info.Width, info.Height);
            }
        }

        [Fact]
        public void ViewAPictureShowsItAndKeepsItsCopies()
        {
            var phone = new Phone();
            string screen = View(phone, 3);
            Assert.Contains("TextBlock date \"" + LastMonth.AddDays(2).ToShortDateString() + "\"", screen);
            Assert.Contains("TextBlock Info1 \"Picture of 3 " + LastMonth.ToString("MMMM yyyy", System.Globalization.CultureInfo.InvariantCulture) + ", US © Archive replacement\"", screen);
            // The picture is fetched at width 800 and comes back 800x450; in portrait the screen
            // lays it out at 480x288.
            Assert.Contains("Image Image http://www.istartedsomething.com/bingimages/" + Picture(3, 800) + " 800x450 size 480x288", screen);
            Assert.Contains("button save (save.png) enabled", screen);
            string code = Phone.Code(LastMonth.AddDays(2));
            // Both copies are kept: a 173x173 thumbnail named "thumbnail" plus the code, and the
            // full 800x450 picture named by the code.
            Assert.Equal((173, 173), Stored("thumbnail" + code + ".jpg"));
            Assert.Equal((800, 450), Stored(code + ".jpg"));
        }

        [Fact]
        public void FailedDownloadShowsTheMessageAndHidesTheText()
        {
            var phone = new Phone();
            phone.Loaded();
            // Stopping the server makes the next download fail; the finally block restarts it
            // because later tests use the same server and port.
            Phone.Server.StopAsync().Wait();
            try
            {
                phone.Do("tap 1");
                // Until waits at most 5 seconds; the asserts below fail if the message never
                // appears.
                phone.Until(() => phone.Do("screen").Contains("DownloadFailed"));
                string screen = phone.Do("screen");
                Assert.Contains("TextBlock DownloadFailed \"Image download failed.\"", screen);
                Assert.DoesNotContain("Info1", screen);
                // No picture is left in the store after the failure.
                Assert.Empty(Phone.Store.GetFileNames("*.jpg"));
            }
            finally
            {
                Phone.RestartServer();
            }
        }

        [Fact]
        public void FlicksWalkTheDaysAndStopAtTheMonthsEnds()
        {
            var phone = new Phone();
            View(phone, 1);
            // The next day's picture can't be saved until it is in.
            Assert.Contains("save is disabled", phone.Do("flick left", "button save"));
            string screen = phone.Loaded();
            Assert.Contains("button save (save.png) enabled", screen);
            Assert.Contains(Picture(2, 800) + " 800x450", screen);
            Assert.Contains("\"" + LastMonth.AddDays(1).ToShortDateString() + "\"", screen);
            phone.Do("flick right");
            screen = phone.Loaded();
            Assert.Contains(Picture(1, 800) + " 800x450", screen);

            // Flick right from day 1 shows the end-of-month message and keeps day 1's picture.
            screen = phone.Do("flick right", "screen");
            Assert.Contains(EndOfMonth, screen);
            Assert.Contains(Picture(1, 800), screen);

            int last = DateTime.DaysInMonth(LastMonth.Year, LastMonth.Month);
            phone.Do("back");
            phone.Loaded();
            phone.Do("tap " + last);
            phone.Loaded();
            // The same holds at the month's last day when flicking left.
            screen = phone.Do("flick left", "screen");
            Assert.Contains(EndOfMonth, screen);
            Assert.Contains(Picture(last, 800), screen);
        }

        [Fact]
        public void RotateAndZoom()
        {
            var phone = new Phone();
            View(phone, 1);
            // Landscape shows the picture at 800x480 and hides the info text and the save button.
            string screen = phone.Do("rotate landscape", "screen");
            Assert.Contains("size 800x480", screen);
            Assert.DoesNotContain("Info1", screen);
            Assert.DoesNotContain("button save", screen);
            screen = phone.Do("pinch 1.5", "screen");
            // At zoom 1.5 the image is 1200x720 inside an 800x480 scroller that now scrolls; a
            // double tap returns to zoom 1 and stops the scrolling.
            Assert.Contains("ScrollViewer ImageScroller row 0 col 0 size 800x480 scrolling on", screen);
            Assert.Contains("size 1200x720 zoom 1.5", screen);
            screen = phone.Do("doubletap", "screen");
            Assert.Contains("size 800x480 zoom 1", screen);
            Assert.Contains("scrolling off", screen);
            screen = phone.Do("rotate portrait", "screen");
            Assert.Contains("size 480x288", screen);
            Assert.Contains("button save", screen);
        }

        [Fact]
        public void ZoomStaysBetweenOneAndTwoAndPortraitResetsIt()
        {
            var phone = new Phone();
            View(phone, 1);
            // Pinches multiply the zoom, which is clamped to 1..2: 1.5 then 3 would give 4.5 but
            // stops at 2 (1600x960), and 0.5 from 1 stays at 1.
            Assert.Contains("size 1600x960 zoom 2", phone.Do("rotate landscape", "pinch 1.5", "pinch 3", "screen"));
            Assert.Contains("size 800x480 zoom 1", phone.Do("doubletap", "pinch 0.5", "screen"));
            // Rotating to portrait resets the zoom to 1, and a pinch in portrait leaves it there;
            // the newline keeps "zoom 1" from matching "zoom 1.5".
            Assert.Contains("800x450 size 480x288 zoom 1" + Environment.NewLine, phone.Do("pinch 1.5", "rotate portrait", "pinch 1.5", "screen"));
            // Back in landscape the zoom is still 1, and the next pinch takes effect again.
            Assert.Contains("size 800x480 zoom 1" + Environment.NewLine, phone.Do("rotate landscape", "screen"));
            Assert.Contains("size 1200x720 zoom 1.5", phone.Do("pinch 1.5", "screen"));
        }

        [Fact]
        public void CopyingADayWithoutCodeClearsItsDate()
        {
            var day = new BingImageMetaData { Code = Phone.Code(LastMonth) };
            // Copying from an empty entry leaves Code empty and sets Date to 0.
            day.CopyFrom(new BingImageMetaData());
            Assert.Equal(("", 0u), (day.Code, day.Date));
        }

        [Fact]
        public void SaveWritesToSavedPicturesOnce()
        {
            var phone = new Phone();
            View(phone, 1);
            string hint = "[message] You can view the saved image in \"Saved Pictures\" album in picture hub.";
            string code = Phone.Code(LastMonth);
            string screen = phone.Do("button save", "screen");
            Assert.Contains(hint, screen);
            // After a save the button is disabled, and the saved file is the full picture, 800
            // pixels wide.
            Assert.Contains("button save (save.png) disabled", screen);
            Assert.Equal(800, SKBitmap.DecodeBounds(Path.Combine(Phone.SavedPictures, code + ".jpg")).Width);
            phone.Do("back");
            Assert.Contains("menu pin to start disabled", phone.Loaded());

            // The same picture again: already in the library, and its store copies are kept as they are.
            Phone.Store.CopyFile(code + ".jpg", "thumbnail" + code + ".jpg", true);
            phone.Do("tap 1");
            screen = phone.Loaded();
            // The picture is already in Saved Pictures, so save starts out disabled.
            Assert.Contains("button save (save.png) disabled", screen);
            Assert.Equal((800, 450), Stored("thumbnail" + code + ".jpg"));

            phone.Do("flick left");
            phone.Loaded();
            // Saving day 2 works, but the hint appears only on the first save; the folder then
            // holds two files.
            Assert.DoesNotContain(hint, phone.Do("button save"));
            Assert.Equal(2, Directory.GetFiles(Phone.SavedPictures).Length);
        }
    }
}
