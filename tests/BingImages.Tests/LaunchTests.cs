/*
 * Tests launching the app and its pin and back commands. They check the Phone device's printed
 * messages, its screen and tiles listings, and the isolated store's first-launch marker.
 */
using System;
using System.Globalization;
using System.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Xunit;

namespace BingImages.Tests
{
    public class LaunchTests
    {
        const string TileMessage = "[message] We will create a live tile on the start menu.";
        /// <summary>
        /// The listing line of the app's pinned tile: its page with the FromTile query, its title
        /// and the default large icon.
        /// </summary>
        const string Tile = "tile /MainPage.xaml?DefaultTitle=FromTile \"Bing Images\" background LargePhoneApplicationIcon.png";

        [Fact]
        public void FirstLaunchPinsTheTileAndShowsThisMonth()
        {
            var phone = new Phone();
            Assert.Contains(TileMessage, phone.Launched);
            string screen = phone.Do("screen");
            Assert.Contains("Panorama MainPanorama \"bing images\"", screen);
            Assert.Contains("PanoramaItem Monthly \"monthly\"", screen);
            // The month header uses the current culture's month name, so the test holds in any
            // culture.
            Assert.Contains("\"" + CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(DateTime.Now.Month) + " " + DateTime.Now.Year + "\"", screen);
            Assert.Contains("button previous (previous.png) enabled", screen);
            Assert.Contains("button next (next.png) disabled", screen);
            Assert.Contains("menu pin to start disabled", screen);
            Assert.Equal(Tile, phone.Do("tiles").Trim());

            // The store keeps the first-launch marker, the tiles are new: no message, no tile.
            var light = new Phone(false, "--light");
            Assert.DoesNotContain(TileMessage, light.Launched);
            Assert.Empty(ShellTile.ActiveTiles);
            screen = light.Do("screen");
            // With --light the app bar shows the files ending in _dark.
            Assert.Contains("button previous (prev_dark.png) enabled", screen);
            Assert.Contains("button next (next_dark.png) disabled", screen);
        }

        [Fact]
        public void PinToStartPinsOneTileAndBackEndsTheApp()
        {
            new Phone();
            var phone = new Phone(false);
            Assert.Contains("menu pin to start enabled", phone.Do("screen"));
            // Pinning a second time still lists one tile with the same line.
            Assert.Equal(Tile, phone.Do("menu pin to start", "tiles").Trim());
            Assert.Equal(Tile, phone.Do("menu pin to start", "tiles").Trim());
            phone.Do("back");
            Assert.True(phone.Device.Ended);
        }

        [Fact]
        public void TileAlreadyPinnedSuppressesTheFirstLaunchPrompt()
        {
            var phone = new Phone();
            // Deleting the marker and navigating again makes the page run its first-launch check
            // with a tile already pinned. It writes the marker again with no prompt and no second
            // tile.
            Phone.Store.DeleteFile("firstlaunch.txt");
            PhoneApplicationFrame frame = (PhoneApplicationFrame)System.Windows.Application.Current.RootVisual;
            frame.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
            Assert.DoesNotContain(TileMessage, phone.Do("wait 0.1"));
            Assert.True(Phone.Store.FileExists("firstlaunch.txt"));
            Assert.Single(ShellTile.ActiveTiles);
        }
    }
}
