// Stand-in of the Windows Phone runtime (Silverlight's controls and media types), written from this app's calls.
using System.Collections.Generic;

namespace System.Windows.Controls
{
    /// <summary>
    /// Both ScrollViewer properties below start at Disabled, this enum's first value; in
    /// Silverlight the vertical bar's default lets content scroll.
    /// </summary>
    public enum ScrollBarVisibility { Disabled, Auto, Hidden, Visible }
    public enum Orientation { Vertical, Horizontal }

    public class Control : FrameworkElement
    {
    }

    public class ContentControl : Control
    {
        object content;

        public object Content
        {
            get { return content; }
            set
            {
                content = value;
                if (value is UIElement element)
                    element.VisualParent = this;
            }
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get
            {
                if (content is UIElement element)
                    yield return element;
            }
        }
    }

    public class Panel : FrameworkElement
    {
        public Panel()
        {
            Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; private set; }

        internal override IEnumerable<UIElement> VisualChildren => Children;
    }

    public class StackPanel : Panel
    {
    }

    public class Grid : Panel
    {
        public List<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
        public List<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();

        public static void SetRow(UIElement element, int value)
        {
            element.Row = value;
        }

        public static int GetRow(UIElement element)
        {
            return element.Row;
        }

        public static void SetColumn(UIElement element, int value)
        {
            element.Column = value;
        }

        public static int GetColumn(UIElement element)
        {
            return element.Column;
        }

        public static void SetRowSpan(UIElement element, int value)
        {
            element.RowSpan = value;
        }
    }

    public class RowDefinition
    {
        public GridLength Height { get; set; }
    }

    public class ColumnDefinition
    {
        public GridLength Width { get; set; }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
        public double FontSize { get; set; }
    }

    public class Image : FrameworkElement
    {
        public Media.ImageSource Source { get; set; }
        /// <summary>
        /// Stretch starts at None here, while Silverlight's Image defaults to Uniform.
        /// </summary>
        public Media.Stretch Stretch { get; set; }
    }

    public class ProgressBar : Control
    {
        public bool IsIndeterminate { get; set; }
    }

    public class ScrollViewer : ContentControl
    {
        public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }

        // Nothing is laid out, so there is no offset to keep.
        public void ScrollToVerticalOffset(double offset)
        {
        }
    }

    /// <summary>
    /// These args carry nothing, while Silverlight's give AddedItems and RemovedItems.
    /// </summary>
    public class SelectionChangedEventArgs : EventArgs
    {
    }
}

namespace System.Windows.Media
{
    public enum Stretch { None, Fill, Uniform, UniformToFill }

    public struct Color
    {
        public byte A, R, G, B;

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }
    }

    public static class VisualTreeHelper
    {
        public static DependencyObject GetParent(DependencyObject reference)
        {
            // Gives the element that holds this one directly, even for a ContentControl's content,
            // where Silverlight puts templated parts such as a ContentPresenter in between.
            return (reference as UIElement)?.VisualParent;
        }
    }

    public class Transform : DependencyObject
    {
    }

    public class ScaleTransform : Transform
    {
        public double ScaleX { get; set; } = 1;
        public double ScaleY { get; set; } = 1;
        public double CenterX { get; set; }
        public double CenterY { get; set; }
    }

    public class ImageSource : DependencyObject
    {
    }
}
