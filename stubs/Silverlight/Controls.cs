// Stand-in for the part of Silverlight's element tree and controls that the two programs use: the
// elements their XAML names, built by LoadComponent, and visual states applied by GoToState.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }

    public class RoutedEventArgs : EventArgs
    {
    }

    public class FrameworkElement
    {
        internal readonly List<FrameworkElement> Children = new List<FrameworkElement>();
        internal XElement States;

        public string Name { get; set; }

        public Visibility Visibility { get; set; }

        public object FindName(string name)
        {
            return Name == name ? this : Children.Select(c => c.FindName(name)).FirstOrDefault(found => found != null);
        }

        /// <summary>The element's line on the text screen, or null for a layout element.</summary>
        internal virtual string Line => null;

        internal virtual void Input(string value)
        {
        }

        internal void Show(List<FrameworkElement> shown)
        {
            if (Visibility == Visibility.Collapsed) return;
            shown.Add(this);
            foreach (var child in Children) child.Show(shown);
        }
    }

    public static class VisualStateManager
    {
        /// <summary>For each state group, what undoes the setters of its current state.</summary>
        private static readonly Dictionary<XElement, Action> leave = new Dictionary<XElement, Action>();

        /// <summary>
        /// useTransitions is ignored, and only ObjectAnimationUsingKeyFrames entries are applied,
        /// each by setting its target property straight to its last key frame's value; Silverlight
        /// runs the state's whole Storyboard, with other animation types and transitions too.
        /// </summary>
        public static bool GoToState(FrameworkElement control, string stateName, bool useTransitions)
        {
            var state = control.States?.Descendants(Xaml.Presentation + "VisualState").FirstOrDefault(s => (string)s.Attribute(Xaml.X + "Name") == stateName);
            if (state == null) return false;
            if (leave.Remove(state.Parent, out var undo)) undo?.Invoke();
            undo = null;
            foreach (var animation in state.Descendants(Xaml.Presentation + "ObjectAnimationUsingKeyFrames"))
            {
                var target = control.FindName((string)animation.Attribute("Storyboard.TargetName"));
                var property = target.GetType().GetProperty((string)animation.Attribute("Storyboard.TargetProperty"));
                var old = property.GetValue(target);
                Xaml.Set(target, property, (string)animation.Elements().Last().Attribute("Value"));
                undo += () => property.SetValue(target, old);
            }
            leave[state.Parent] = undo;
            return true;
        }
    }

    internal static class Xaml
    {
        internal static readonly XNamespace Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        /// <summary>
        /// Applies an element's attributes (x:Name, plain properties, handlers on the root) and builds its
        /// child elements; layout attributes and property elements are read and ignored.
        /// </summary>
        internal static void Build(XElement xaml, FrameworkElement element, FrameworkElement root)
        {
            foreach (var attribute in xaml.Attributes())
            {
                var type = element.GetType();
                if (attribute.Name == X + "Name") element.Name = attribute.Value;
                else if (type.GetEvent(attribute.Name.LocalName) is EventInfo handled)
                    handled.AddEventHandler(element, Delegate.CreateDelegate(handled.EventHandlerType, root, attribute.Value));
                else if (attribute.Name.Namespace == XNamespace.None) Set(element, type.GetProperty(attribute.Name.LocalName), attribute.Value);
            }
            foreach (var child in xaml.Elements())
            {
                if (child.Name == Presentation + "VisualStateManager.VisualStateGroups") root.States = child;
                var type = typeof(Xaml).Assembly.GetType("System.Windows.Controls." + child.Name.LocalName);
                // An element of a type this stub does not define is skipped with all its children,
                // whereas Silverlight builds every type it knows and throws on an unknown one.
                if (type == null) continue;
                var built = (FrameworkElement)Activator.CreateInstance(type);
                element.Children.Add(built);
                Build(child, built, root);
            }
        }

        /// <summary>
        /// Only enum, string and object properties take a value here, so an attribute such as
        /// IsEnabled="False" leaves the default, whereas Silverlight's parser also converts text to
        /// bool, numbers and other types.
        /// </summary>
        internal static void Set(object target, PropertyInfo property, string value)
        {
            if (property == null || !property.CanWrite) return;
            if (property.PropertyType.IsEnum) property.SetValue(target, Enum.Parse(property.PropertyType, value));
            else if (property.PropertyType == typeof(string) || property.PropertyType == typeof(object)) property.SetValue(target, value);
        }
    }
}

namespace System.Windows.Controls
{
    public class UserControl : FrameworkElement
    {
    }

    public class Grid : FrameworkElement
    {
    }

    public class Canvas : FrameworkElement
    {
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";

        internal override string Line => Name == null ? Text : Name + ": " + Text;
    }

    public class TextBox : FrameworkElement
    {
        public string Text { get; set; } = "";

        public int SelectionStart { get; set; }

        internal override string Line => Name + " = " + Text;

        internal override void Input(string value)
        {
            Text = value ?? "";
        }
    }

    public class Button : FrameworkElement
    {
        public event EventHandler<RoutedEventArgs> Click;

        public object Content { get; set; }
        public bool IsEnabled { get; set; } = true;

        internal override string Line => Name + " [" + Content + "]" + (IsEnabled ? "" : " (disabled)");

        internal override void Input(string value)
        {
            if (IsEnabled) Click?.Invoke(this, new RoutedEventArgs());
        }
    }

    /// <summary>
    /// Unlike Silverlight's arguments, these carry no AddedItems or RemovedItems, so handlers here
    /// can only read the list box's SelectedItem.
    /// </summary>
    public class SelectionChangedEventArgs : RoutedEventArgs
    {
    }

    public class ListBox : FrameworkElement
    {
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
        public ObservableCollection<object> Items { get; } = new ObservableCollection<object>();
        /// <summary>
        /// The setter is private, unlike Silverlight, where code may set SelectedItem; here only
        /// Input and removal from Items change it.
        /// </summary>
        public object SelectedItem { get; private set; }

        public ListBox()
        {
            // An item that leaves the list takes the selection with it, as Clear does.
            Items.CollectionChanged += (sender, e) =>
            {
                if (SelectedItem != null && !Items.Contains(SelectedItem)) Select(null);
            };
        }

        private void Select(object item)
        {
            SelectedItem = item;
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
        }

        internal override string Line =>
            Name + ":" + string.Concat(Items.Select((item, i) => "\n  " + (item == SelectedItem ? "> " : "  ") + (i + 1) + ". " + item));

        internal override void Input(string value)
        {
            if (int.TryParse(value, out var number) && number > 0 && number <= Items.Count && Items[number - 1] != SelectedItem)
                Select(Items[number - 1]);
        }
    }
}

namespace System.Windows.Ink
{
    // Only so that the pages' using line compiles.
    public class Stroke { }
}

namespace System.Windows.Media.Animation
{
    // Only so that the pages' using line compiles.
    public class Storyboard { }
}
