/*
 * Tests the monthly picture grid: paging between months, the cell each day's thumbnail takes and
 * the us-market links a month lists. Results are read from the Phone device's screen listing or
 * from AllImages objects built directly on the main page. Expected codes come from Phone.Code and
 * month headers from the current culture, so the tests follow the day they run on.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using Xunit;

namespace BingImages.Tests
{
    public class MonthTests
    {
        /// <summary>
        /// The first day of last month: on 15 January 2024 it is 1 December 2023, with AddMonths
        /// carrying the year back.
        /// </summary>
        static readonly DateTime LastMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-1);

        static string MonthName(DateTime month)
        {
            return "\"" + CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(month.Month) + " " + month.Year + "\"";
        }

        // Each thumbnail line of the screen: the day's us picture, decoded, in the day's cell beside its number;
        // nothing of another market nor from outside the page's first table.
        static void AssertDays(string screen, DateTime month, int days)
        {
            // There must be one thumbnail Image line per day, counted by its "#n Image " prefix.
            Assert.Equal(days, Regex.Matches(screen, @"#\d+ Image ").Count);
            for (int day = 1; day <= days; day++)
            {
                // Three cells to a row: day 7 gives (7-1)/3 = 2 and (7-1)%3 = 0, so " row 2 col
                // 0".
                string cell = " row " + (day - 1) / 3 + " col " + (day - 1) % 3;
                Assert.Contains("TextBlock \"" + day + "\"" + cell, screen);
                // The link uses the day's code without its first character, asks for a width of
                // 120, and is shown at 120x67.
                Assert.Contains(" Image http://www.istartedsomething.com/bingimages/resize.php?i=" + Phone.Code(month.AddDays(day - 1)).Substring(1) + ".jpg&w=120 120x67" + cell, screen);
            }
        }

        [Fact]
        public void BrowseAMonthShowsEachDaysPictureInItsCell()
        {
            var phone = new Phone();
            Assert.Contains("ProgressBar progressbar", phone.Do("screen"));
            string screen = phone.Loaded();
            AssertDays(screen, new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1), DateTime.Today.Day);
            Assert.DoesNotContain("ProgressBar", screen);
        }

        [Fact]
        public void PagingShowsLastMonthWholeAndComesBack()
        {
            var phone = new Phone();
            phone.Loaded();
            phone.Do("button previous");
            string screen = phone.Loaded();
            Assert.Contains(MonthName(LastMonth), screen);
            AssertDays(screen, LastMonth, DateTime.DaysInMonth(LastMonth.Year, LastMonth.Month));
            Assert.Contains("button previous (previous.png) enabled", screen);
            Assert.Contains("button next (next.png) enabled", screen);
            Assert.Equal(11, phone.Main.AllImagesOfMonthGrid.RowDefinitions.Count);

            phone.Do("button next");
            screen = phone.Loaded();
            Assert.Contains(MonthName(DateTime.Today), screen);
            Assert.Contains("button next (next.png) disabled", screen);
            // One row per three days so far: on the 17th, (17-1)/3+1 = 6.
            Assert.Equal((DateTime.Today.Day - 1) / 3 + 1, phone.Main.AllImagesOfMonthGrid.RowDefinitions.Count);
        }

        [Fact]
        public void AMonthListsOnlyItsUsLinks()
        {
            var phone = new Phone();
            phone.Loaded();
            int days = DateTime.DaysInMonth(LastMonth.Year, LastMonth.Month);
            // Built directly on the main page, not through the UI, so the month's metadata list
            // can be read.
            var month = new AllImages(phone.Main, (uint)LastMonth.Month, (uint)LastMonth.Year);
            month.LoadAllImages();
            Assert.True(phone.Until(() => month.BingMetaDataList.Count >= days));
            phone.Loaded();
            // Assert.Equal on the sequences requires exactly one code per day, in order, so no
            // other market's link or repeat can slip in.
            Assert.Equal(Enumerable.Range(0, days).Select(day => Phone.Code(LastMonth.AddDays(day))), month.BingMetaDataList.Select(m => m.Code));
        }

        [Fact]
        public void PreviousStopsAtJune2009()
        {
            var phone = new Phone();
            // June 2009 is the first month: Previous is off there and comes on after one step
            // forward.
            var june = new AllImages(phone.Main, 6, 2009);
            Assert.False(phone.Main.Previous.IsEnabled);
            Assert.True(phone.Main.Next.IsEnabled);
            june.GoToNextMonth();
            Assert.True(phone.Main.Previous.IsEnabled);
        }

        [Fact]
        public void YearCarriesOverAtJanuaryAndDecember()
        {
            var phone = new Phone();
            // Starting in January checks that stepping back wraps the month to 12 and lowers the
            // year, and that stepping forward wraps it back to 1.
            var months = new AllImages(phone.Main, 1, 2020);
            months.GoToPreviousMonth();
            Assert.Equal((12u, 2019u), (months.Month, months.Year));
            Assert.Equal(MonthName(new DateTime(2019, 12, 1)), "\"" + phone.Main.CurrentMonth.Text + "\"");
            months.GoToNextMonth();
            Assert.Equal((1u, 2020u), (months.Month, months.Year));
        }
    }
}
