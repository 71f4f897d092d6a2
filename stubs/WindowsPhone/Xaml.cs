// Stand-in of the Windows Phone runtime's XAML reader, written from this app's XAML: it builds the tree of a
// component's embedded XAML into the component.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace System.Windows
{
    internal static class Xaml
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        static readonly string[] PresentationNamespaces = { "System.Windows", "System.Windows.Controls", "System.Windows.Media" };

        // Attributes that only style what is drawn; nothing reads them here.
        static readonly string[] Skipped = { "FontFamily", "FontSize", "Foreground", "Background", "Style", "TextWrapping", "SystemTray.IsVisible" };

        // The XAML file of that name embedded in the assembly.
        internal static XElement Read(Assembly assembly, string name)
        {
            using (Stream stream = assembly.GetManifestResourceStream(name))
            {
                if (stream == null)
                    throw new FileNotFoundException("No XAML " + name + " in " + assembly.GetName().Name);
                return XElement.Load(stream);
            }
        }

        // resourceLocator: "/Assembly;component/Name.xaml"
        internal static void Load(object component, Uri resourceLocator)
        {
            string path = resourceLocator.OriginalString;
            Fill(component, Read(component.GetType().Assembly, path.Substring(path.IndexOf("component/") + 10)), component);
        }

        static void Fill(object target, XElement element, object component)
        {
            foreach (XAttribute attribute in element.Attributes())
            {
                if (attribute.IsNamespaceDeclaration || attribute.Name == X + "Class")
                    continue;
                if (attribute.Name == X + "Name")
                {
                    FrameworkElement scope = (FrameworkElement)component;
                    (scope.Names ??= new Dictionary<string, object>())[attribute.Value] = target;
                    if (target is FrameworkElement named)
                        named.Name = attribute.Value;
                    continue;
                }
                SetAttribute(target, attribute, component);
            }

            foreach (XElement child in element.Elements())
            {
                string name = child.Name.LocalName;
                int dot = name.IndexOf('.');
                if (dot < 0)
                {
                    AddContent(target, Create(child, component));
                    continue;
                }

                // A property element: its children are the property's value, or the items of its collection.
                string property = name.Substring(dot + 1);
                object[] values = child.Elements().Select(e => Create(e, component)).ToArray();
                PropertyInfo info = target.GetType().GetProperty(property);
                if (info != null && !info.CanWrite)
                {
                    foreach (object value in values)
                        ((IList)info.GetValue(target)).Add(value);
                }
                else if (info != null)
                    info.SetValue(target, values[0]);
                else
                    TypeOf(child.Name.NamespaceName, name.Substring(0, dot)).GetMethod("Set" + property).Invoke(null, new[] { target, values[0] });
            }
        }

        static object Create(XElement element, object component)
        {
            object created = Activator.CreateInstance(TypeOf(element.Name.NamespaceName, element.Name.LocalName));
            Fill(created, element, component);
            return created;
        }

        // Elements of the presentation namespace are looked up in its namespaces, clr-namespace ones by their namespace alone.
        static Type TypeOf(string xmlNamespace, string name)
        {
            string[] namespaces = xmlNamespace == Presentation || xmlNamespace == ""
                ? PresentationNamespaces
                : new[] { xmlNamespace.Substring(xmlNamespace.IndexOf(':') + 1).Split(';')[0] };
            foreach (string ns in namespaces)
            {
                // Types come only from the assembly that holds this reader, where the platform's
                // XAML reader finds them in whatever assembly an XML namespace maps to.
                Type type = typeof(Xaml).Assembly.GetType(ns + "." + name);
                if (type != null)
                    return type;
            }
            throw new InvalidOperationException("Unknown XAML element " + name);
        }

        static void SetAttribute(object target, XAttribute attribute, object component)
        {
            string name = attribute.Name.LocalName;
            int dot = name.IndexOf('.');
            if (Skipped.Contains(name) && target.GetType().GetProperty(name) == null)
                return;
            if (dot > 0)
            {
                MethodInfo setter = TypeOf(attribute.Name.NamespaceName, name.Substring(0, dot)).GetMethod("Set" + name.Substring(dot + 1));
                setter.Invoke(null, new[] { target, Convert(attribute.Value, setter.GetParameters()[1].ParameterType) });
                return;
            }

            // An event is wired to the component's own method of that name.
            EventInfo handled = target.GetType().GetEvent(name);
            if (handled != null)
            {
                MethodInfo handler = component.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                handled.AddEventHandler(target, Delegate.CreateDelegate(handled.EventHandlerType, component, handler));
                return;
            }

            PropertyInfo property = target.GetType().GetProperty(name);
            if (property == null)
                throw new InvalidOperationException("Unknown XAML attribute " + name + " on " + target.GetType().Name);
            property.SetValue(target, Convert(attribute.Value, property.PropertyType));
        }

        static void AddContent(object target, object child)
        {
            // Content goes only to a Panel, a Panorama or a ContentControl, and any other parent
            // fails the cast, where the platform's reader uses the content property of any type.
            if (target is Panel panel)
                panel.Children.Add((UIElement)child);
            else if (target is Panorama panorama)
                panorama.Items.Add((UIElement)child);
            else
                ((ContentControl)target).Content = child;
        }

        static object Convert(string text, Type type)
        {
            // Of the markup extensions only {StaticResource} is read, and only from the theme
            // table. Silverlight's reader also looks in page and application resources and handles
            // others such as {Binding}, which here arrive as literal text or fail to convert.
            if (text.StartsWith("{StaticResource "))
                return Theme.Get(text.Substring(16).TrimEnd('}'));
            if (type.IsEnum)
                return Enum.Parse(type, text);
            if (type == typeof(Thickness))
            {
                double[] sides = text.Split(',').Select(side => double.Parse(side, CultureInfo.InvariantCulture)).ToArray();
                return sides.Length == 1 ? new Thickness(sides[0]) : new Thickness(sides[0], sides[1], sides[2], sides[3]);
            }
            if (type == typeof(GridLength))
            {
                if (text == "Auto")
                    return GridLength.Auto;
                if (text.EndsWith("*"))
                    return new GridLength(text == "*" ? 1 : double.Parse(text.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star);
                return new GridLength(double.Parse(text, CultureInfo.InvariantCulture));
            }
            if (type == typeof(object))
                return text;
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
