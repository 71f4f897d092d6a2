/*
 * Tests the app's periodic background agent and its live tile through the Phone test device. Most
 * tests build a Phone, prepare isolated-store files and tiles, start the agent with
 * ScheduledActionService.LaunchForTest and poll until the tiles listing or the store shows the
 * run. They then check the listing printed by the "tiles" command and the bytes of the background
 * file. Each file Write makes holds one distinct byte, so comparing it with Read tells which
 * source the agent copied.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using Xunit;

namespace BingImages.Tests
{
    public class AgentTests
    {
        const string Background = "Shared/ShellContent/TileBackground.png";

        static void Write(string name, byte content)
        {
            using (Stream stream = Phone.Store.CreateFile(name))
                stream.WriteByte(content);
        }

        static byte[] Read(string name)
        {
            using (var copy = new MemoryStream())
            {
                using (Stream stream = Phone.Store.OpenFile(name, FileMode.Open))
                    stream.CopyTo(copy);
                return copy.ToArray();
            }
        }

        // Runs the agent that the manifest names, as the scheduler does, until ran() shows its run.
        static string RunAgent(Phone phone, Func<bool> ran)
        {
            ScheduledActionService.LaunchForTest("PeriodicAgent", TimeSpan.Zero);
            Assert.True(phone.Until(ran));
            return phone.Do("tiles");
        }

        static Func<bool> TileShows(Phone phone, string background)
        {
            // Polled until the tiles listing shows a background that starts with the given prefix,
            // such as "isostore:" for a stored copy or "Large" for the app's default icon.
            return () => phone.Do("tiles").Contains("background " + background);
        }

        [Fact]
        public void AgentPutsAStoredThumbnailOnTheTile()
        {
            var phone = new Phone();
            Assert.NotNull(ScheduledActionService.Find("PeriodicAgent"));
            phone.Loaded();
            phone.Do("tap 1");
            phone.Loaded();
            phone.Do("back");
            Assert.True(phone.Until(TileShows(phone, "isostore:"), 15));
            Assert.Contains("\"Bing Images\" background isostore:/Shared/ShellContent/TileBackground.png", phone.Do("tiles"));
            // AddDays(1 - Day) is the first of this month (on the 17th it adds -16), so the
            // background must hold the bytes of that day's stored thumbnail.
            Assert.Equal(Read(BingImageMetaData.GetThumbnailName(new BingImageMetaData { Code = Phone.Code(DateTime.Today.AddDays(1 - DateTime.Today.Day)) })), Read(Background));
        }

        [Fact]
        public void OnlyThumbnailsArePickedAndTheOldBackgroundIsReplaced()
        {
            var phone = new Phone();
            var old = new StandardTileData { BackgroundImage = new Uri("old.png", UriKind.Relative) };
            ShellTile.ActiveTiles.Single().Update(old);
            // This name lacks the thumbnail prefix, so the agent leaves the tile on its default
            // large icon.
            Write("#20261201-us.jpg", 1);
            Assert.Contains("background LargePhoneApplicationIcon.png", RunAgent(phone, TileShows(phone, "Large")));

            Write("thumbnail#20261202-us.jpg", 2);
            Phone.Store.CreateDirectory("Shared/ShellContent");
            // Each of the three runs resets the tile and writes byte 3 to the background, so every
            // run must overwrite it with byte 2 from the thumbnail.
            for (int run = 0; run < 3; run++)
            {
                ShellTile.ActiveTiles.Single().Update(old);
                Write(Background, 3);
                Assert.Contains("background isostore:/Shared/ShellContent/TileBackground.png", RunAgent(phone, TileShows(phone, "isostore:")));
                Assert.Equal(new byte[] { 2 }, Read(Background));
            }
        }

        [Fact]
        public void TilesWithoutTheMarkerAreLeftAsTheyAre()
        {
            new Phone();
            var phone = new Phone(false);
            ShellTile.Create(new Uri("/MainPage.xaml", UriKind.Relative), new StandardTileData { BackgroundImage = new Uri("other.png", UriKind.Relative) });
            // The tile made here has an empty title and keeps other.png; the ShellContent folder
            // appearing is the sign that the agent ran.
            Assert.Equal("tile /MainPage.xaml \"\" background other.png", RunAgent(phone, () => Phone.Store.DirectoryExists("Shared/ShellContent")).Trim());
        }

        [Fact]
        public void DisabledAgentsAreReportedAndNothingIsScheduled()
        {
            var phone = new Phone(true, "--agents-disabled");
            Assert.Contains("[message] Background agents for this application have been disabled by the user.", phone.Launched);
            Assert.False(phone.Main.agentsAreEnabled);
            Assert.Null(ScheduledActionService.Find("PeriodicAgent"));
        }
    }
}
