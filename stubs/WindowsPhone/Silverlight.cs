// Stand-in for Silverlight's System.Windows as the phone has it: the application, the element
// tree, the controls, input, navigation, message boxes and timers that the app and its views use.
// Nothing is laid out or drawn; the host in stubs/PhoneHost prints the tree instead.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }

    public struct Thickness
    {
        public double Left, Top, Right, Bottom;
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left; Top = top; Right = right; Bottom = bottom;
        }
    }

    public struct Point
    {
        public double X, Y;
        public Point(double x, double y)
        {
            X = x; Y = y;
        }
    }

    public struct Duration
    {
        public TimeSpan TimeSpan;
        public Duration(TimeSpan timeSpan)
        {
            TimeSpan = timeSpan;
        }
    }

    public class RoutedEventArgs : EventArgs { }
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class DependencyObject
    {
        // Values of attached properties (ContextMenuService.ContextMenu, GestureService.GestureListener).
        internal readonly Dictionary<string, object> Attached = new Dictionary<string, object>();
    }

    public class ResourceDictionary : Dictionary<object, object> { }

    public class Style : DependencyObject
    {
        public Type TargetType { get; set; }
    }

    public class DataTemplate : DependencyObject
    {
        internal XamlLoader Loader;
        internal System.Xml.Linq.XElement Root;

        // The template's element for that item, with {Binding} read from it.
        internal UIElement LoadContent(object item)
        {
            return Loader.LoadTemplate(Root, item);
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public Exception ExceptionObject { get; internal set; }
        public bool Handled { get; set; }
    }

    public class Application
    {
        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public IList ApplicationLifetimeObjects { get; } = new List<object>();
        public UIElement RootVisual { get; set; }
        public SilverlightHost Host { get; } = new SilverlightHost();
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public Application()
        {
            Current = this;
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.LoadComponent(component, resourceLocator);
        }

        internal bool RaiseUnhandledException(Exception e)
        {
            var args = new ApplicationUnhandledExceptionEventArgs { ExceptionObject = e };
            UnhandledException?.Invoke(this, args);
            return args.Handled;
        }
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public Transform RenderTransform { get; set; }
        public event EventHandler<GestureEventArgs> Tap;
        public event KeyEventHandler KeyUp;

        internal void RaiseTap()
        {
            Tap?.Invoke(this, new GestureEventArgs());
        }

        internal void RaiseKeyUp(Key key)
        {
            KeyUp?.Invoke(this, new KeyEventArgs { Key = key });
        }
    }

    public class FrameworkElement : UIElement
    {
        internal Dictionary<string, object> NameScope;
        public string Name { get; set; }
        public object Tag { get; set; }
        public Thickness Margin { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        // No layout: an element is as large as it is set to be.
        public double ActualWidth => double.IsNaN(Width) ? 0 : Width;
        public double ActualHeight => double.IsNaN(Height) ? 0 : Height;
        public object DataContext { get; set; }
        public Style Style { get; set; }
        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;

        public object FindName(string name)
        {
            return NameScope != null && NameScope.TryGetValue(name, out object found) ? found : null;
        }

        internal void RaiseLoaded()
        {
            Loaded?.Invoke(this, new RoutedEventArgs());
        }

        internal void RaiseUnloaded()
        {
            Unloaded?.Invoke(this, new RoutedEventArgs());
        }
    }

    public enum MessageBoxButton { OK, OKCancel }
    public enum MessageBoxResult { None, OK, Cancel }

    // Writes to the console; with OKCancel the answer, ok or cancel, is the console's next input line.
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, "", MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Console.WriteLine("[message] " + (caption == "" ? "" : caption + ": ") + messageBoxText + (button == MessageBoxButton.OKCancel ? " (ok/cancel)" : ""));
            if (button == MessageBoxButton.OK)
            {
                return MessageBoxResult.OK;
            }
            string answer = Console.ReadLine();
            Console.WriteLine("[answer] " + answer);
            return answer != null && answer.Trim() == "ok" ? MessageBoxResult.OK : MessageBoxResult.Cancel;
        }
    }
}

namespace System.Windows.Interop
{
    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }

    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }
}

namespace System.Windows.Markup
{
    // Names the property that an element's child elements in XAML go to.
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public string Name { get; }
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }
    }
}

namespace System.Windows.Input
{
    public enum Key { None, Enter }

    public class GestureEventArgs : RoutedEventArgs { }

    public class KeyEventArgs : RoutedEventArgs
    {
        public Key Key { get; internal set; }
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);
}

namespace System.Windows.Media
{
    public class Brush : DependencyObject { }
    public class SolidColorBrush : Brush { }
    public class Transform : DependencyObject { }

    public class CompositeTransform : Transform
    {
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        public double ScaleX { get; set; } = 1;
        public double ScaleY { get; set; } = 1;
        public double TranslateX { get; set; }
        public double TranslateY { get; set; }
    }

    public abstract class ImageSource : DependencyObject { }
}

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }

    public class Control : FrameworkElement
    {
        public Brush Background { get; set; }

        /// <summary>
        /// This only reports whether the control is visible; it moves no focus and raises no focus
        /// events. Silverlight sets keyboard focus and returns whether that worked.
        /// </summary>
        public bool Focus()
        {
            return Visibility == Visibility.Visible;
        }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        public virtual object Content { get; set; }
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        public UIElement Content { get; set; }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public Brush Background { get; set; }
        public IList<UIElement> Children { get; } = new List<UIElement>();
    }

    public class Grid : Panel { }
    public class StackPanel : Panel { }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";
    }

    public class TextBox : Control
    {
        public string Text { get; set; } = "";
    }

    public class PasswordBox : Control
    {
        public string Password { get; set; } = "";
    }

    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        internal void RaiseClick()
        {
            Click?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class Button : ButtonBase { }

    public class HyperlinkButton : ButtonBase
    {
        /// <summary>
        /// Clicking here raises only Click, and the NavigateUri is not followed. In Silverlight a
        /// click on a HyperlinkButton with a NavigateUri navigates to it.
        /// </summary>
        public Uri NavigateUri { get; set; }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs { }
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    // Items holds the data items; each is shown by an element made from ItemTemplate with the item as its DataContext.
    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        private IEnumerable itemsSource;
        internal readonly List<UIElement> Containers = new List<UIElement>();
        public IList Items { get; } = new List<object>();
        public DataTemplate ItemTemplate { get; set; }

        public IEnumerable ItemsSource
        {
            get
            {
                return itemsSource;
            }
            // Items and Containers are filled once from the sequence as it is at this moment.
            // Later changes to an observable collection are not followed here, as they are in
            // Silverlight.
            set
            {
                itemsSource = value;
                Items.Clear();
                Containers.Clear();
                foreach (object item in value ?? new object[0])
                {
                    Items.Add(item);
                    Containers.Add(ItemTemplate == null ? item as UIElement : ItemTemplate.LoadContent(item));
                }
                OnItemsSourceChanged();
            }
        }

        protected virtual void OnItemsSourceChanged() { }
    }

    public class ListBox : ItemsControl
    {
        private object selectedItem;
        public event SelectionChangedEventHandler SelectionChanged;

        public object SelectedItem
        {
            get
            {
                return selectedItem;
            }
            // SelectionChanged is raised on every set, even when the same item is set again, and
            // its arguments carry no added or removed items. Silverlight raises it only when the
            // selection actually changes.
            set
            {
                selectedItem = value;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
            }
        }

        protected override void OnItemsSourceChanged()
        {
            selectedItem = null;
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    [ContentProperty("Child")]
    public class Popup : FrameworkElement
    {
        public UIElement Child { get; set; }
        public bool IsOpen { get; set; }
    }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
        public object Content { get; internal set; }
        public Uri Uri { get; internal set; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public Exception Exception { get; internal set; }
        public Uri Uri { get; internal set; }
        public bool Handled { get; set; }
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public sealed class NavigationContext
    {
        public IDictionary<string, string> QueryString { get; } = new Dictionary<string, string>();
    }

    public sealed class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame)
        {
            this.frame = frame;
        }

        public bool CanGoBack => frame.CanGoBack;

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

namespace System.Windows.Threading
{
    // Time on the stand-in phone is virtual: started timers tick only inside PassTime.
    public class DispatcherTimer
    {
        private static readonly List<DispatcherTimer> started = new List<DispatcherTimer>();
        private static TimeSpan now;
        private TimeSpan due;
        public TimeSpan Interval { get; set; }
        public bool IsEnabled => started.Contains(this);
        public event EventHandler Tick;

        public void Start()
        {
            due = now + Interval;
            if (!started.Contains(this))
            {
                started.Add(this);
            }
        }

        public void Stop()
        {
            started.Remove(this);
        }

        // Lets that much time pass on the phone, ticking each started timer as often as it falls due.
        public static void PassTime(TimeSpan time)
        {
            TimeSpan end = now + time;
            while (true)
            {
                DispatcherTimer next = started.OrderBy(t => t.due).FirstOrDefault();
                if (next == null || next.due > end)
                {
                    break;
                }
                now = next.due;
                next.due = now + next.Interval;
                next.Tick?.Invoke(next, EventArgs.Empty);
            }
            now = end;
        }
    }
}

// Namespaces the app only imports; one type of each is here so the imports resolve.
namespace System.Windows.Ink
{
    public class Stroke { }
}

namespace System.Windows.Documents
{
    public class Run { }
}

namespace System.Windows.Media.Animation
{
    public class Storyboard { }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo { }
}
