using System;
using System.IO.IsolatedStorage;
using System.Diagnostics;
using System.Windows;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using System.Linq;

namespace ScheduledTaskAgent1
{
    public class ScheduledAgent : ScheduledTaskAgent
    {
        private static volatile bool _classInitialized;

        /// <remarks>
        /// ScheduledAgent constructor, initializes the UnhandledException handler
        /// </remarks>
        public ScheduledAgent()
        {
            // The flag keeps the handler from being attached more than once when the agent is
            // constructed again in the same process.
            if (!_classInitialized)
            {
                _classInitialized = true;
                // Subscribe to the managed exception handler
                Deployment.Current.Dispatcher.BeginInvoke(delegate
                {
                    Application.Current.UnhandledException += ScheduledAgent_UnhandledException;
                });
            }
        }

        /// Code to execute on Unhandled Exceptions
        private void ScheduledAgent_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
        }

        /// <summary>
        /// Get random file name from isolated store 
        /// </summary>
        /// <returns></returns>
        private string GetRandomFileNameFromStore()
        {
            string fileName = string.Empty;
            try
            {
                using (var userStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    var fileNames = userStore.GetFileNames();
                    if (fileNames.Length > 0)
                    {
                        var thumbnailNames = fileNames.Where(name => name.Contains("thumbnail")).ToArray();
                        if (thumbnailNames.Length > 0)
                        {
                            // Seeding from the clock ticks gives a different pick on each run; the
                            // cast keeps only the low 32 bits of the tick count.
                            Random r = new Random((int) DateTime.Now.Ticks);
                            fileName = thumbnailNames[r.Next(0, thumbnailNames.Length)];
                        }
                    }
                }
            }
            catch
            {
                // no files in the isostore
            }

            return fileName;
        }

        /// <summary>
        /// Agent that runs a scheduled task
        /// </summary>
        /// <param name="task">
        /// The invoked task
        /// </param>
        /// <remarks>
        /// This method is called when a periodic or resource intensive task is invoked
        /// </remarks>
        protected override void OnInvoke(ScheduledTask task)
        {
            using IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication();

            // First delete the old background image if it exists
            if (userStore.FileExists("Shared/ShellContent/TileBackground.png"))
            {
                // Deleting first lets CopyFile succeed, since it is called without overwrite and
                // would fail if the target already existed.
                userStore.DeleteFile("Shared/ShellContent/TileBackground.png");
            }

            // Get a random wallpaper image file that is available in Isolated Storage
            // Note: This code expects that wallpaper image files are in the root
            // of Isolated Storage and have "thumbnail" in their names
            string randomWallpaperFilename = this.GetRandomFileNameFromStore();

            try
            {
                // Both levels are created in order so the copy target exists.
                userStore.CreateDirectory("Shared");
                userStore.CreateDirectory("Shared/ShellContent");
            }
            // Ignore exception if the directory already exists
            catch (IsolatedStorageException) { }

            // An empty name from GetRandomFileNameFromStore means no thumbnail was found; the
            // check then fails and the tile falls back to the packaged icon.
            if (userStore.FileExists(randomWallpaperFilename))
            {
                // The next two lines copies the file to make it accessible for the Tile
                userStore.CopyFile(randomWallpaperFilename, "Shared/ShellContent/TileBackground.png");
                // Only files under Shared/ShellContent can be referenced by the tile through an
                // isostore URI, which is why the thumbnail is copied there first.
                AppTileUpdate("isostore:/Shared/ShellContent/TileBackground.png");
            }
            else
            {
                AppTileUpdate("LargePhoneApplicationIcon.png");
            }

            // Signals the scheduler that this run finished; every path through OnInvoke must reach
            // it.
            NotifyComplete();
        }

        /// <summary>
        /// Update the application the app tile
        /// </summary>
        /// <param name="strUri">Uri of the background image for the tile</param>
        private void AppTileUpdate(string strUri)
        {
            // Only the tile whose navigation URI carries DefaultTitle=FromTile is updated; if no
            // such tile is pinned, nothing changes.
            ShellTile TileToFind = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("DefaultTitle=FromTile"));

            if (TileToFind != null)
            {
                // RelativeOrAbsolute accepts both the isostore URI and the relative icon path.
                var tileData = new StandardTileData {BackgroundImage = new Uri(strUri, UriKind.RelativeOrAbsolute) };
                TileToFind.Update(tileData);
            }
        }
    }
}
