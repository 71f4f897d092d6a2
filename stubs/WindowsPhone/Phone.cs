// Stand-in of the Windows Phone runtime (Microsoft.Phone and the phone toolkit's gestures), written from this app's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Xml.Linq;

namespace Microsoft.Phone.Controls
{
    /// <summary>
    /// The members count up from 0 here, whereas the phone gives them combinable flag values, so a
    /// test such as (orientation &amp; PageOrientation.Landscape) works differently; PortraitDown
    /// is missing.
    /// </summary>
    public enum PageOrientation { None, Portrait, Landscape, PortraitUp, LandscapeLeft, LandscapeRight }
    public enum SupportedPageOrientation { Portrait, PortraitOrLandscape }

    public class OrientationChangedEventArgs : EventArgs
    {
        internal OrientationChangedEventArgs(PageOrientation orientation)
        {
            Orientation = orientation;
        }

        public PageOrientation Orientation { get; private set; }
    }

    public class PhoneApplicationPage : ContentControl
    {
        public Shell.ApplicationBar ApplicationBar { get; set; }
        public PageOrientation Orientation { get; set; }
        public SupportedPageOrientation SupportedOrientations { get; set; }
        public NavigationService NavigationService { get; internal set; }

        protected internal virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected internal virtual void OnOrientationChanged(OrientationChangedEventArgs e)
        {
        }
    }

    // Shows one page at a time and keeps the pages left behind; navigation runs on the UI queue, as on a phone.
    public class PhoneApplicationFrame : ContentControl
    {
        readonly Stack<PhoneApplicationPage> backStack = new Stack<PhoneApplicationPage>();

        public PhoneApplicationFrame()
        {
            Root = this;
        }

        // The app's frame, which the device navigates.
        internal static PhoneApplicationFrame Root;

        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        public bool CanGoBack => backStack.Count > 0;

        // "/Name.xaml?query" creates the page that Name.xaml names in x:Class.
        public bool Navigate(Uri source)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                PhoneApplicationPage page;
                try
                {
                    Assembly app = Application.Current.GetType().Assembly;
                    XElement xaml = Xaml.Read(app, source.OriginalString.TrimStart('/').Split('?')[0]);
                    page = (PhoneApplicationPage)Activator.CreateInstance(app.GetType((string)xaml.Attribute(Xaml.X + "Class"), true));
                }
                catch (Exception e)
                {
                    var failed = new NavigationFailedEventArgs(e);
                    NavigationFailed?.Invoke(this, failed);
                    if (!failed.Handled)
                        throw;
                    return;
                }
                if (Content != null)
                    backStack.Push((PhoneApplicationPage)Content);
                Show(page);
            });
            return true;
        }

        public void GoBack()
        {
            // With an empty back stack, Stack.Pop throws later on the UI queue, not inside GoBack
            // as on the phone.
            Deployment.Current.Dispatcher.BeginInvoke(() => Show(backStack.Pop()));
        }

        /// <summary>
        /// The page being left gets no OnNavigatedFrom or OnNavigatingFrom here, unlike on the
        /// phone.
        /// </summary>
        void Show(PhoneApplicationPage page)
        {
            Content = page;
            page.NavigationService = new NavigationService(this);
            var e = new NavigationEventArgs();
            page.OnNavigatedTo(e);
            Navigated?.Invoke(this, e);
        }
    }

    public class Panorama : Control
    {
        public Panorama()
        {
            Items = new UIElementCollection(this);
        }

        public object Title { get; set; }
        public UIElementCollection Items { get; private set; }
        public int SelectedIndex { get; private set; }
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        // The user pans to the item.
        internal void Select(int index)
        {
            SelectedIndex = index;
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
        }

        internal override IEnumerable<UIElement> VisualChildren => Items;
    }

    public class PanoramaItem : ContentControl
    {
        public object Header { get; set; }
        public System.Windows.Controls.Orientation Orientation { get; set; }
    }

    public static class GestureService
    {
        public static void SetGestureListener(DependencyObject obj, GestureListener value)
        {
            ((UIElement)obj).GestureListener = value;
        }
    }

    // The toolkit's gestures on an element; the device's fingers raise them.
    public class GestureListener
    {
        public event EventHandler<PinchStartedGestureEventArgs> PinchStarted;
        public event EventHandler<PinchGestureEventArgs> PinchDelta;
        public event EventHandler<FlickGestureEventArgs> Flick;
        public event EventHandler<GestureEventArgs> DoubleTap;

        internal void OnFlick(UIElement element, double horizontalVelocity)
        {
            // Only HorizontalVelocity is set; the toolkit's event also gives VerticalVelocity,
            // Direction and Angle, which this stub lacks.
            Flick?.Invoke(element, new FlickGestureEventArgs { HorizontalVelocity = horizontalVelocity });
        }

        // Two fingers 200 apart around (400, 240) move to distanceRatio times that.
        internal void OnPinch(UIElement element, double distanceRatio)
        {
            PinchStarted?.Invoke(element, new PinchStartedGestureEventArgs { Fingers = new[] { new Point(300, 240), new Point(500, 240) } });
            var fingers = new[] { new Point(400 - 100 * distanceRatio, 240), new Point(400 + 100 * distanceRatio, 240) };
            PinchDelta?.Invoke(element, new PinchGestureEventArgs { Fingers = fingers, DistanceRatio = distanceRatio });
        }

        internal void OnDoubleTap(UIElement element)
        {
            DoubleTap?.Invoke(element, new GestureEventArgs());
        }
    }

    public class GestureEventArgs : EventArgs
    {
    }

    public class FlickGestureEventArgs : GestureEventArgs
    {
        public double HorizontalVelocity { get; internal set; }
    }

    public class MultiTouchGestureEventArgs : GestureEventArgs
    {
        internal Point[] Fingers;

        public Point GetPosition(UIElement relativeTo, int index)
        {
            // relativeTo is ignored, so the same fixed points come back whatever the element,
            // while the toolkit measures against that element.
            return Fingers[index];
        }
    }

    public class PinchStartedGestureEventArgs : MultiTouchGestureEventArgs
    {
    }

    public class PinchGestureEventArgs : MultiTouchGestureEventArgs
    {
        public double DistanceRatio { get; internal set; }
    }
}

namespace Microsoft.Phone.Shell
{
    public enum ApplicationBarMode { Default, Minimized }

    public class ApplicationBar
    {
        public List<ApplicationBarIconButton> Buttons { get; } = new List<ApplicationBarIconButton>();
        public List<ApplicationBarMenuItem> MenuItems { get; } = new List<ApplicationBarMenuItem>();
        public ApplicationBarMode Mode { get; set; }
        /// <summary>
        /// Opacity starts at 0 here, while the phone's bar starts fully opaque at 1.
        /// </summary>
        public double Opacity { get; set; }
        public Color BackgroundColor { get; set; }
        public bool IsVisible { get; set; } = true;
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }
        public bool IsEnabled { get; set; } = true;
        public event EventHandler Click;

        internal void OnClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public ApplicationBarIconButton()
        {
        }

        public ApplicationBarIconButton(Uri iconUri)
        {
            IconUri = iconUri;
        }

        public Uri IconUri { get; set; }
    }

    public class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }
        public IDictionary<string, object> State { get; } = new Dictionary<string, object>();
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ClosingEventArgs> Closing;
        /// <summary>
        /// Activated and Deactivated are never raised in this stub, so the app is never deactivated
        /// or tombstoned, and State is never restored.
        /// </summary>
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;

        internal void OnLaunching()
        {
            Launching?.Invoke(this, new LaunchingEventArgs());
        }

        internal void OnClosing()
        {
            Closing?.Invoke(this, new ClosingEventArgs());
        }
    }

    public class LaunchingEventArgs : EventArgs
    {
    }

    public class ClosingEventArgs : EventArgs
    {
    }

    public class ActivatedEventArgs : EventArgs
    {
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }

    public class ShellTileData
    {
    }

    public class StandardTileData : ShellTileData
    {
        public string Title { get; set; }
        public Uri BackgroundImage { get; set; }
    }

    // The start screen's tiles, for the device's life.
    public sealed class ShellTile
    {
        internal static readonly List<ShellTile> Tiles = new List<ShellTile>();
        internal string Title;
        internal Uri BackgroundImage;

        public Uri NavigationUri { get; private set; }
        /// <summary>
        /// Only tiles made by Create are listed here; on the phone, the app's own tile always comes
        /// first in ActiveTiles.
        /// </summary>
        public static IEnumerable<ShellTile> ActiveTiles => Tiles;

        /// <summary>
        /// Creating a second tile with the same NavigationUri just adds another one here, whereas
        /// the phone throws InvalidOperationException.
        /// </summary>
        public static void Create(Uri navigationUri, ShellTileData initialData)
        {
            var tile = new ShellTile { NavigationUri = navigationUri };
            tile.Update(initialData);
            Tiles.Add(tile);
        }

        // A value left null keeps the tile's own.
        public void Update(ShellTileData data)
        {
            var standard = (StandardTileData)data;
            Title = standard.Title ?? Title;
            BackgroundImage = standard.BackgroundImage ?? BackgroundImage;
        }
    }
}

namespace Microsoft.Phone.Scheduler
{
    public abstract class ScheduledAction
    {
        protected ScheduledAction(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public abstract class ScheduledTask : ScheduledAction
    {
        protected ScheduledTask(string name) : base(name)
        {
        }

        public string Description { get; set; }
    }

    public sealed class PeriodicTask : ScheduledTask
    {
        public PeriodicTask(string name) : base(name)
        {
        }
    }

    public abstract class BackgroundAgent
    {
        // The run ends when OnInvoke returns; nothing else is kept of it.
        protected void NotifyComplete()
        {
        }
    }

    public abstract class ScheduledTaskAgent : BackgroundAgent
    {
        protected internal virtual void OnInvoke(ScheduledTask task)
        {
        }
    }

    public static class ScheduledActionService
    {
        internal static readonly Dictionary<string, ScheduledAction> Actions = new Dictionary<string, ScheduledAction>();
        internal static bool AgentsDisabled;

        public static ScheduledAction Find(string name)
        {
            ScheduledAction action;
            Actions.TryGetValue(name, out action);
            return action;
        }

        /// <summary>
        /// No Description is required here, whereas the phone refuses to add a PeriodicTask that
        /// has none.
        /// </summary>
        public static void Add(ScheduledAction action)
        {
            if (AgentsDisabled)
                throw new InvalidOperationException("BNS Error: The action is disabled");
            if (Actions.ContainsKey(action.Name))
                throw new InvalidOperationException("BNS Error: The action already exists");
            Actions.Add(action.Name, action);
        }

        public static void Remove(string name)
        {
            Actions.Remove(name);
        }

        // After the delay, the UI thread runs the agent that WMAppManifest.xml's BackgroundServiceAgent names.
        public static void LaunchForTest(string name, TimeSpan delay)
        {
            Dispatcher ui = Deployment.Current.Dispatcher;
            // The agent runs in the app's own process here, sharing its static state, while the
            // phone runs background agents in a separate process.
            Task.Delay(delay).ContinueWith(_ => ui.BeginInvoke(() =>
            {
                XElement agent = Deployment.Manifest.Descendants("BackgroundServiceAgent").First();
                Type type = Assembly.Load((string)agent.Attribute("Source")).GetType((string)agent.Attribute("Type"), true);
                ((ScheduledTaskAgent)Activator.CreateInstance(type)).OnInvoke((ScheduledTask)Find(name));
            }));
        }
    }
}
