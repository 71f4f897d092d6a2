// The device: a stand-in of the phone. It starts the app from WMAppManifest.xml's DefaultTask on the WindowsPhone
// stand-in, runs its UI queue, takes the user's commands one a line and prints what the phone shows.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace PhoneHost
{
    public class Device
    {
        readonly TextWriter output;
        readonly List<UIElement> tappable = new List<UIElement>();
        DateTime waitUntil;

        // options: --light (light theme), --agents-disabled (background agents turned off)
        public Device(TextWriter output, params string[] options)
        {
            this.output = output;
            MessageBox.Output = output;
            Deployment.Start(options.Contains("--light"), options.Contains("--agents-disabled"));
            new BingImages.App();
            PhoneApplicationService.Current.OnLaunching();
            string page = (string)Deployment.Manifest.Descendants("DefaultTask").First().Attribute("NavigationPage");
            PhoneApplicationFrame.Root.Navigate(new Uri("/" + page, UriKind.Relative));
            Settle();
        }

        public bool Ended { get; private set; }
        public PhoneApplicationPage Page => (PhoneApplicationPage)PhoneApplicationFrame.Root.Content;

        public static int Main(string[] args)
        {
            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                for (string line; (line = Console.ReadLine()) != null;)
                    lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();
            try
            {
                var device = new Device(Console.Out, args);
                while (!device.Ended && !lines.IsCompleted)
                {
                    string line;
                    if (lines.TryTake(out line, 20))
                        device.Do(line);
                    else
                        device.Settle();
                }
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine("[the app ended on an unhandled exception] " + e);
                return 1;
            }
        }

        // Carries out one command, then runs the UI queue until it is empty and the last wait has passed.
        public void Do(string command)
        {
            Action input = null;
            string[] words = command.Trim().Split(' ', 2);
            try
            {
                input = Input(words[0], words.Length > 1 ? words[1] : "");
            }
            catch (Exception e)
            {
                output.WriteLine("cannot " + command + ": " + e.Message);
            }
            if (input != null)
                Deployment.Current.Dispatcher.BeginInvoke(input);
            Settle();
        }

        public void Settle()
        {
            while (true)
            {
                TimeSpan left = waitUntil - DateTime.Now;
                if (!Deployment.Current.Dispatcher.RunOne(left > TimeSpan.Zero ? left : TimeSpan.Zero) && left <= TimeSpan.Zero)
                    return;
            }
        }

        // What the command does to the app, for the UI queue; null when it is done here.
        Action Input(string verb, string argument)
        {
            PhoneApplicationPage page = Page;
            switch (verb)
            {
                case "screen":
                    Screen(page, output);
                    return null;
                case "tap":
                    Screen(page, TextWriter.Null);
                    UIElement element = tappable[int.Parse(argument) - 1];
                    return () => Tap(element);
                case "button":
                case "menu":
                    ApplicationBarMenuItem item = (verb == "button" ? page.ApplicationBar.Buttons.ToList<ApplicationBarMenuItem>() : page.ApplicationBar.MenuItems)
                        .First(i => i.Text == argument && page.ApplicationBar.IsVisible);
                    if (item.IsEnabled)
                        return item.OnClick;
                    output.WriteLine(argument + " is disabled");
                    return null;
                case "pan":
                    Panorama panorama = Tree(page).OfType<Panorama>().First();
                    int index = int.Parse(argument);
                    return () => panorama.Select(index);
                case "flick":
                case "pinch":
                case "doubletap":
                    UIElement touched = Tree(page).First(e => e.GestureListener != null);
                    if (verb == "flick")
                        return () => touched.GestureListener.OnFlick(touched, argument == "left" ? -1000 : argument == "right" ? 1000 : throw new FormatException());
                    if (verb == "pinch")
                    {
                        double ratio = double.Parse(argument, CultureInfo.InvariantCulture);
                        return () => touched.GestureListener.OnPinch(touched, ratio);
                    }
                    return () => touched.GestureListener.OnDoubleTap(touched);
                case "rotate":
                    PageOrientation orientation = argument == "landscape" ? PageOrientation.LandscapeLeft
                        : argument == "portrait" ? PageOrientation.PortraitUp : throw new FormatException();
                    if (page.SupportedOrientations != SupportedPageOrientation.PortraitOrLandscape)
                        return null;
                    return () =>
                    {
                        page.Orientation = orientation;
                        page.OnOrientationChanged(new OrientationChangedEventArgs(orientation));
                    };
                case "back":
                    if (PhoneApplicationFrame.Root.CanGoBack)
                        return PhoneApplicationFrame.Root.GoBack;
                    Ended = true;
                    output.WriteLine("[the app has closed]");
                    return PhoneApplicationService.Current.OnClosing;
                case "wait":
                    waitUntil = DateTime.Now.AddSeconds(double.Parse(argument, CultureInfo.InvariantCulture));
                    return null;
                case "tiles":
                    foreach (ShellTile tile in ShellTile.ActiveTiles)
                        output.WriteLine("tile " + tile.NavigationUri + " \"" + tile.Title + "\" background " + tile.BackgroundImage);
                    return null;
                case "quit":
                    Ended = true;
                    return null;
            }
            throw new FormatException("no such command");
        }

        // The user first pans the panorama to the item that holds the element.
        static void Tap(UIElement element)
        {
            for (UIElement e = element; e.VisualParent != null; e = e.VisualParent)
            {
                if (e.VisualParent is Panorama panorama && panorama.SelectedIndex != panorama.Items.IndexOf(e))
                    panorama.Select(panorama.Items.IndexOf(e));
            }
            element.OnTap();
        }

        static IEnumerable<UIElement> Tree(UIElement element)
        {
            return new[] { element }.Concat(element.VisualChildren.SelectMany(Tree));
        }

        // Numbers the elements that take a tap as it prints them.
        void Screen(PhoneApplicationPage page, TextWriter output)
        {
            tappable.Clear();
            output.WriteLine(page.GetType().Name);
            foreach (UIElement child in page.VisualChildren)
                Print(child, 1, output);
            ApplicationBar bar = page.ApplicationBar;
            if (bar == null || !bar.IsVisible)
                return;
            foreach (ApplicationBarIconButton button in bar.Buttons)
                output.WriteLine("  button " + button.Text + " (" + button.IconUri + ")" + (button.IsEnabled ? " enabled" : " disabled"));
            foreach (ApplicationBarMenuItem item in bar.MenuItems)
                output.WriteLine("  menu " + item.Text + (item.IsEnabled ? " enabled" : " disabled"));
        }

        // An element and its visible children, each a line: #N when it takes a tap, type, name, text,
        // picture, grid cell, size, zoom.
        void Print(UIElement element, int depth, TextWriter output)
        {
            if (element.Visibility != Visibility.Visible)
                return;
            var frameworkElement = (FrameworkElement)element;
            string line = new string(' ', 2 * depth);
            if (element.HasTap)
            {
                tappable.Add(element);
                line += "#" + tappable.Count + " ";
            }
            line += element.GetType().Name + (string.IsNullOrEmpty(frameworkElement.Name) ? "" : " " + frameworkElement.Name);
            if (element is TextBlock text)
                line += " \"" + text.Text + "\"";
            if (element is Panorama panorama)
                line += " \"" + panorama.Title + "\" at item " + panorama.SelectedIndex;
            if (element is PanoramaItem panoramaItem)
                line += " \"" + panoramaItem.Header + "\"";
            if (element is Image image && image.Source is BitmapSource picture)
            {
                line += picture is BitmapImage downloaded && downloaded.UriSource != null ? " " + downloaded.UriSource : " stored";
                if (picture.PixelWidth > 0)
                    line += " " + picture.PixelWidth + "x" + picture.PixelHeight;
            }
            if (element.VisualParent is Grid)
                line += " row " + element.Row + " col " + element.Column;
            if (!double.IsNaN(frameworkElement.Width))
                line += " size " + frameworkElement.Width + "x" + frameworkElement.Height;
            if (element.RenderTransform is ScaleTransform zoom)
                line += " zoom " + zoom.ScaleX.ToString(CultureInfo.InvariantCulture);
            if (element is ScrollViewer scroller)
                line += scroller.HorizontalScrollBarVisibility == ScrollBarVisibility.Disabled ? " scrolling off" : " scrolling on";
            output.WriteLine(line);
            foreach (UIElement child in element.VisualChildren)
                Print(child, depth + 1, output);
        }
    }
}
