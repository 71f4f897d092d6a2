/*
 * Tests the recent-pictures queue, both through the device's screens and by driving RecentImages
 * directly. Each test first builds a fresh Phone, which empties the store and the saved pictures,
 * so every queue starts empty. Day(n) names the n-th day of last month, which is the month the
 * main page shows after "button previous". The queue keeps its oldest entry at index 0 and its
 * newest at the end, while the recent panel lists entries newest first. A relaunch with
 * Phone(false) reloads the queue from the store.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using Xunit;

namespace BingImages.Tests
{
    public class RecentTests
    {
        /// <summary>
        /// First day of the previous month; Day(1) is this date and Day(n) lies n-1 days after it.
        /// </summary>
        static readonly DateTime LastMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-1);

        // The codes of the recent panel's thumbnails, cell by cell.
        static string[] Cells(Phone phone)
        {
            // Orders by row*2+col, which reads a two-column grid left to right and then down, so
            // row 0 col 1 is the second cell; each thumbnail's code comes from its DataContext.
            return phone.Main.RecentImagesGrid.Children.Cast<Image>().OrderBy(i => Grid.GetRow(i) * 2 + Grid.GetColumn(i))
                .Select(i => ((BingImageMetaData)i.DataContext).Code).ToArray();
        }

        /// <summary>
        /// Opens the viewer from the month page and returns to it, waiting for loading after each
        /// step so that the next tap hits a settled screen.
        /// </summary>
        static void View(Phone phone, int day)
        {
            phone.Do("tap " + day);
            phone.Loaded();
            phone.Do("back");
            phone.Loaded();
        }

        static BingImageMetaData Day(int day)
        {
            return new BingImageMetaData { Code = Phone.Code(LastMonth.AddDays(day - 1)) };
        }

        [Fact]
        public void RecentPanelShowsTheViewedPicturesNewestFirst()
        {
            var phone = new Phone();
            phone.Loaded();
            phone.Do("button previous");
            phone.Loaded();
            // Views day 1 and then day 2 while the month page shows last month.
            View(phone, 1);
            View(phone, 2);
            // Viewed again from the month, day 1 keeps its place and is not added twice.
            View(phone, 1);
            string[] newestFirst = { Day(2).Code, Day(1).Code };
            Assert.Equal(newestFirst, Cells(phone));
            string screen = phone.Do("screen");
            Assert.Contains("PanoramaItem RecentPanoramaItem \"recent\"", screen);
            Assert.Contains("Image stored 173x173 row 0 col 1", screen);

            // Panning to the recent panel swaps the month page's previous button for the panel's
            // pin menu; panning back restores the button.
            screen = phone.Do("pan 1", "screen");
            Assert.DoesNotContain("button previous", screen);
            Assert.Contains("menu pin to start", screen);
            Assert.Contains("button previous", phone.Do("pan 0", "screen"));

            // Takes the number printed just before the first cell's line as the tap target, which
            // opens the viewer on the newest entry, day 2.
            string cell0 = Regex.Match(screen, @"#(\d+) Image stored 173x173 row 0 col 0").Groups[1].Value;
            screen = phone.Do("tap " + cell0, "screen");
            Assert.Contains("Image Image stored 800x450", screen);
            Assert.Contains("Picture of 2 ", screen);
            Assert.Contains("button save (save.png) enabled", screen);
            // Flicking left walks to older entries and stays on day 1, the oldest; flicking right
            // walks back to day 2.
            Assert.Contains("Picture of 1 ", phone.Do("flick left", "screen"));
            Assert.Contains("Picture of 1 ", phone.Do("flick left", "screen"));
            Assert.Contains("Picture of 2 ", phone.Do("flick right", "flick right", "screen"));
            phone.Do("button save");
            Assert.True(File.Exists(Path.Combine(Phone.SavedPictures, Day(2).Code + ".jpg")));

            // A relaunch that keeps the store must rebuild the same order.
            var again = new Phone(false);
            again.Loaded();
            Assert.Equal(newestFirst, Cells(again));
        }

        [Fact]
        public void QueueMovesAViewedPictureToTheFrontAndKeepsSixteen()
        {
            // The fresh Phone is built only to clear the store before the queue is made.
            new Phone();
            var recent = new RecentImages();
            for (int day = 1; day <= 17; day++)
                recent.AddToRecent(Day(day));
            // Seventeen adds with a limit of sixteen drop the oldest entry, day 1, so index 0
            // holds day 2.
            Assert.Equal(16, recent.Count());
            Assert.Equal(Day(2).Code, recent.GetMetaData(0).Code);
            // Re-adding day 5 takes it out of the middle and appends it as newest at index 15; day
            // 17 shifts down to 14 and the count stays 16.
            recent.AddToRecent(Day(5));
            Assert.Equal(16, recent.Count());
            Assert.Equal(Day(5).Code, recent.GetMetaData(15).Code);
            Assert.Equal(Day(17).Code, recent.GetMetaData(14).Code);
        }

        [Fact]
        public void NextGoesToOlderPicturesAndBothStopAtTheEnds()
        {
            new Phone();
            var recent = new RecentImages();
            recent.AddToRecent(Day(1));
            recent.AddToRecent(Day(2));
            // Next goes from day 2, the newest, to day 1 and returns day 1 again at the oldest
            // end; previous mirrors this at day 2.
            Assert.Equal(Day(1).Code, recent.GetNextMetaData(Day(2)).Code);
            Assert.Equal(Day(1).Code, recent.GetNextMetaData(Day(1)).Code);
            Assert.Equal(Day(2).Code, recent.GetPreviousMetaData(Day(1)).Code);
            Assert.Equal(Day(2).Code, recent.GetPreviousMetaData(Day(2)).Code);
        }

        [Fact]
        public void NewLaunchKeepsEntriesWithBothFilesAndDropsTheRest()
        {
            new Phone();
            var recent = new RecentImages();
            // Adds days 3, 1 and 2 in that order and gives each entry a one-byte full picture and
            // a one-byte thumbnail in the store.
            foreach (int day in new[] { 3, 1, 2 })
            {
                recent.AddToRecent(Day(day));
                foreach (string file in new[] { Day(day).Code + ".jpg", BingImageMetaData.GetThumbnailName(Day(day)) })
                    using (Stream stream = Phone.Store.CreateFile(file))
                        stream.WriteByte(1);
            }
            // Day 1 loses its full picture, and day 4 gets a thumbnail with no queue entry; the
            // relaunch must drop both.
            Phone.Store.DeleteFile(Day(1).Code + ".jpg");
            using (Phone.Store.CreateFile(BingImageMetaData.GetThumbnailName(Day(4)))) { }

            new Phone(false);
            recent = new RecentImages();
            // The remaining entries keep the order in which they were added, oldest first, with
            // day 1 gone.
            Assert.Equal(new[] { Day(3).Code, Day(2).Code }, Enumerable.Range(0, recent.Count()).Select(i => recent.GetMetaData(i).Code));
            Assert.False(Phone.Store.FileExists(BingImageMetaData.GetThumbnailName(Day(1))));
            Assert.False(Phone.Store.FileExists(BingImageMetaData.GetThumbnailName(Day(4))));
            // The reloaded day 2 entry has Date 2, its day of the month, even though Day(2) set
            // only Code.
            Assert.Equal(2u, recent.GetMetaData(1).Date);
        }
    }
}
