using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using ArchiveServer;
using Microsoft.AspNetCore.Builder;
using PhoneHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BingImages.Tests
{
    // One launch of the device, as a user starts it, with what it prints. The test run has its own home folder
    // (the app's store, saved pictures) and its own archive server, which http_proxy points at.
    sealed class Phone
    {
        internal static readonly string Home = Path.Combine(Path.GetTempPath(), "bingimages-tests");
        internal static readonly string SavedPictures = Path.Combine(Home, "Pictures", "Saved Pictures");
        static readonly string[] ServerArgs = { "--port=5081", "--Logging:LogLevel:Default=Warning" };
        internal static WebApplication Server;

        [ModuleInitializer]
        internal static void Setup()
        {
            Environment.SetEnvironmentVariable("HOME", Home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:5081");
            Server = ArchiveSite.Start(ServerArgs);
        }

        internal static void RestartServer()
        {
            Server = ArchiveSite.Start(ServerArgs);
        }

        readonly StringWriter output = new StringWriter();
        internal readonly Device Device;

        // fresh: an empty store and no saved pictures.
        internal Phone(bool fresh = true, params string[] options)
        {
            if (fresh)
            {
                IsolatedStorageFile.GetUserStoreForApplication().Remove();
                if (Directory.Exists(SavedPictures))
                    Directory.Delete(SavedPictures, true);
            }
            Device = new Device(output, options);
            Launched = output.ToString();
        }

        // What the launch printed.
        internal readonly string Launched;

        internal MainPage Main => (MainPage)Device.Page;
        internal ImageViewer Viewer => (ImageViewer)Device.Page;
        internal static IsolatedStorageFile Store => IsolatedStorageFile.GetUserStoreForApplication();

        // Carries out the commands; returns what they printed.
        internal string Do(params string[] commands)
        {
            int start = output.GetStringBuilder().Length;
            foreach (string command in commands)
                Device.Do(command);
            return output.ToString().Substring(start);
        }

        // Lets the app work until the screen shows no progress bar and each picture decoded (5 s at most);
        // returns that screen.
        internal string Loaded()
        {
            string screen = null;
            Until(() => !((screen = Do("screen")).Contains("ProgressBar") || Regex.IsMatch(screen, @"Image (http\S+|stored) (row|size)")));
            return screen;
        }

        // Lets the app work until done() holds (seconds at most); returns whether it does.
        internal bool Until(Func<bool> done, double seconds = 5)
        {
            for (DateTime end = DateTime.Now.AddSeconds(seconds); !done() && DateTime.Now < end;)
                Do("wait 0.05");
            return done();
        }

        // The code of each day of the month: "#yyyyMMdd-us".
        internal static string Code(DateTime day)
        {
            return "#" + day.ToString("yyyyMMdd") + "-us";
        }
    }
}
