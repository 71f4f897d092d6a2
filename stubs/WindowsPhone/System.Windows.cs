// Stand-in of the Windows Phone runtime (Silverlight's System.Windows), written from this app's calls.
// There is no drawing and no layout: an element is an object with its properties, its children and its parent.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Threading;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;

namespace System.Windows
{
    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }
        /// <summary>
        /// Its Settings only keeps EnableFrameRateCounter; setting it shows no counter here, unlike
        /// the phone.
        /// </summary>
        public Interop.SilverlightHost Host { get; } = new Interop.SilverlightHost();
        public UIElement RootVisual { get; set; }
        public IList ApplicationLifetimeObjects { get; } = new List<object>();
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            Xaml.Load(component, resourceLocator);
        }

        // True when a handler marked the exception handled.
        internal bool Handle(Exception exception)
        {
            var args = new ApplicationUnhandledExceptionEventArgs(exception);
            UnhandledException?.Invoke(this, args);
            return args.Handled;
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        internal ApplicationUnhandledExceptionEventArgs(Exception exception)
        {
            ExceptionObject = exception;
        }

        public Exception ExceptionObject { get; private set; }
        public bool Handled { get; set; }
    }

    public class Deployment
    {
        public static Deployment Current { get; private set; } = new Deployment();
        public Dispatcher Dispatcher { get; } = new Dispatcher();

        // The app's WMAppManifest.xml, which the build puts beside it.
        internal static XElement Manifest => XElement.Load(Path.Combine(AppContext.BaseDirectory, "WMAppManifest.xml"));

        // A new start of the phone: a new UI queue, no tiles, no scheduled actions, settings read anew.
        internal static void Start(bool light, bool agentsDisabled)
        {
            Current = new Deployment();
            Theme.Light = light;
            ShellTile.Tiles.Clear();
            ScheduledActionService.Actions.Clear();
            ScheduledActionService.AgentsDisabled = agentsDisabled;
            IsolatedStorageSettings.Loaded = null;
        }
    }

    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum GridUnitType { Auto, Pixel, Star }

    public class DependencyObject
    {
    }

    public class UIElement : DependencyObject
    {
        internal UIElement VisualParent;
        internal int Row, Column, RowSpan = 1;
        internal Microsoft.Phone.Controls.GestureListener GestureListener;

        public Visibility Visibility { get; set; }
        public Transform RenderTransform { get; set; }
        public event EventHandler<GestureEventArgs> Tap;

        /// <summary>
        /// Empty: nothing is measured or arranged, where Silverlight's UpdateLayout runs layout at
        /// once so sizes are current afterwards.
        /// </summary>
        public void UpdateLayout()
        {
        }

        internal bool HasTap => Tap != null;

        internal void OnTap()
        {
            Tap(this, new GestureEventArgs());
        }

        internal virtual IEnumerable<UIElement> VisualChildren => new UIElement[0];
    }

    public class FrameworkElement : UIElement
    {
        // The names that x:Name gives in this component's XAML.
        internal Dictionary<string, object> Names;

        public string Name { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public Thickness Margin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public object DataContext { get; set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();

        public object FindName(string name)
        {
            object element = null;
            Names?.TryGetValue(name, out element);
            return element;
        }
    }

    // The elements of a panel or a panorama; each one added gets its parent.
    public class UIElementCollection : Collection<UIElement>
    {
        readonly UIElement owner;

        internal UIElementCollection(UIElement owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            item.VisualParent = owner;
            base.InsertItem(index, item);
        }
    }

    // A page's resources are the phone theme's.
    public class ResourceDictionary
    {
        /// <summary>
        /// Every key is read from the theme table and nothing can be added, unlike Silverlight's
        /// ResourceDictionary, which holds an element's own resources. A key outside the theme
        /// throws KeyNotFoundException.
        /// </summary>
        public object this[object key] => Theme.Get((string)key);
    }

    // The phone theme's resources that the app and its XAML name: dark unless the device says light.
    internal static class Theme
    {
        internal static bool Light;

        internal static object Get(string key)
        {
            switch (key)
            {
                case "PhoneBackgroundColor":
                    return Light ? Color.FromArgb(255, 255, 255, 255) : Color.FromArgb(255, 0, 0, 0);
                case "PhoneFontSizeNormal":
                    return 20.0;
                case "PhoneFontSizeLarge":
                    return 32.0;
            }
            throw new KeyNotFoundException("No theme resource " + key);
        }
    }

    public struct Thickness
    {
        public Thickness(double uniformLength) : this(uniformLength, uniformLength, uniformLength, uniformLength)
        {
        }

        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left, Top, Right, Bottom;
    }

    public struct GridLength
    {
        public GridLength(double pixels) : this(pixels, GridUnitType.Pixel)
        {
        }

        public GridLength(double value, GridUnitType type)
        {
            Value = value;
            GridUnitType = type;
        }

        public static GridLength Auto => new GridLength(1, GridUnitType.Auto);
        public double Value { get; private set; }
        public GridUnitType GridUnitType { get; private set; }
    }

    public struct Point
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    public static class MessageBox
    {
        // Where the device prints what the phone shows.
        internal static TextWriter Output = Console.Out;

        /// <summary>
        /// Prints the text and returns at once, where the phone's MessageBox.Show waits until the
        /// user dismisses the box and returns a MessageBoxResult.
        /// </summary>
        public static void Show(string messageBoxText)
        {
            Output.WriteLine("[message] " + messageBoxText);
        }
    }

    public class ExceptionRoutedEventArgs : EventArgs
    {
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }
}

namespace System.Windows.Input
{
    public class GestureEventArgs : EventArgs
    {
    }
}

namespace System.Windows.Threading
{
    // The UI thread's queue: work comes from any thread, the device's loop runs it.
    public class Dispatcher
    {
        readonly Queue<Action> queue = new Queue<Action>();

        /// <summary>
        /// Returns nothing, where Silverlight's BeginInvoke returns a DispatcherOperation.
        /// </summary>
        public void BeginInvoke(Action a)
        {
            lock (queue)
            {
                queue.Enqueue(a);
                Monitor.Pulse(queue);
            }
        }

        // Runs the next queued work, waiting up to the given time for some; false when none came.
        // An exception that the app's UnhandledException handlers leave unhandled goes on to the device.
        internal bool RunOne(TimeSpan wait)
        {
            Action work;
            lock (queue)
            {
                if (queue.Count == 0)
                    Monitor.Wait(queue, wait);
                if (queue.Count == 0)
                    return false;
                work = queue.Dequeue();
            }
            try
            {
                work();
            }
            catch (Exception e)
            {
                if (Application.Current == null || !Application.Current.Handle(e))
                    throw;
            }
            return true;
        }
    }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        internal NavigationFailedEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
        public bool Handled { get; set; }
    }

    public sealed class NavigationService
    {
        readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame)
        {
            this.frame = frame;
        }

        public bool Navigate(Uri source)
        {
            return frame.Navigate(source);
        }

        public void GoBack()
        {
            frame.GoBack();
        }
    }
}
