// Stand-in for the phone that runs the app: starts it from its manifest, prints its pages on the
// console as the screen, and passes the commands typed there to them as the user's touches.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Telerik.Windows.Controls;

namespace PhoneHost
{
    public static class Program
    {
        private class UnknownException : Exception
        {
            public UnknownException(string message) : base(message) { }
        }

        private static PhoneApplicationFrame Frame => PhoneApplicationFrame.Current;

        public static int Main(string[] args)
        {
            Console.InputEncoding = Console.OutputEncoding = System.Text.Encoding.UTF8;
            string token = args.Length > 1 && args[0] == "--token" ? args[1] : null;
            XElement manifest = XElement.Load(Path.Combine(AppContext.BaseDirectory, "Properties", "WMAppManifest.xml"));
            string start = manifest.Descendants("DefaultTask").First().Attribute("NavigationPage").Value;
            Type appType = Assembly.Load("App").GetTypes().First(t => t.IsSubclassOf(typeof(Application)));
            int? end = Step(() =>
            {
                Activator.CreateInstance(appType);
                PhoneApplicationService.Current.RaiseLaunching();
                Frame.Navigate(new Uri("/" + start + (token == null ? "" : "?token=" + Uri.EscapeDataString(token)), UriKind.Relative));
                return true;
            });
            string line;
            while (end == null && (line = Console.ReadLine()?.Trim()) != null && line != "quit")
            {
                Console.WriteLine("> " + line);
                end = Step(() => Run(line));
            }
            if (end == 1)
            {
                return 1;
            }
            PhoneApplicationService.Current.RaiseClosing();
            Console.WriteLine("[the app closed]");
            return 0;
        }

        // Does one step, lets 0.5 s pass and prints the screen; 0 when the step closed the app, 1 when the app ended on an exception.
        private static int? Step(Func<bool> step)
        {
            try
            {
                if (!step())
                {
                    return 0;
                }
                // On the phone, timers run on wall-clock time by themselves. Here the started
                // timers advance only through this call, which adds half a second of virtual time
                // after each command, or through the wait command.
                DispatcherTimer.PassTime(TimeSpan.FromMilliseconds(500));
                Print();
            }
            catch (UnknownException e)
            {
                Console.WriteLine(e.Message);
            }
            catch (Exception e)
            {
                e = e is TargetInvocationException ? e.InnerException : e;
                if (Application.Current == null || !Application.Current.RaiseUnhandledException(e))
                {
                    Console.WriteLine("[the app ended] unhandled " + e);
                    return 1;
                }
            }
            return null;
        }

        // Carries out one command; false when it closes the app.
        private static bool Run(string line)
        {
            string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0)
            {
                return true;
            }
            object element = w.Length > 1 && w[0] != "appbar" && w[0] != "wait" ? Find(w[1]) : null;
            switch (w[0] + "/" + w.Length)
            {
                case "type/2":
                case "type/3":
                    string text = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries).ElementAtOrDefault(2) ?? "";
                    if (element is PasswordBox box)
                    {
                        box.Password = text;
                    }
                    else
                    {
                        As<TextBox>(element).Text = text;
                    }
                    break;
                case "key/3":
                    As<UIElement>(element).RaiseKeyUp(w[2] == "enter" ? Key.Enter : Key.None);
                    break;
                case "tap/2":
                    Tap(element);
                    break;
                case "tap/4":
                    Tap(Find(w[3], Item(element, w[2])));
                    break;
                case "select/3":
                    var list = As<ListBox>(element);
                    Item(list, w[2]);
                    list.SelectedItem = list.Items[int.Parse(w[2])];
                    break;
                case "flick/3":
                    Listener(element).RaiseFlick(element, w[2] == "left" ? -1000 : 1000);
                    break;
                case "pinch/3":
                    var area = As<FrameworkElement>(element);
                    Listener(element).RaisePinch(element, new Point(area.ActualWidth / 4, area.ActualHeight / 4), new Point(area.ActualWidth * 3 / 4, area.ActualHeight * 3 / 4), Number(w[2]));
                    break;
                case "drag/4":
                    Listener(element).RaiseDrag(element, Number(w[2]), Number(w[3]));
                    break;
                case "back/1":
                    if (!Frame.CanGoBack)
                    {
                        return false;
                    }
                    Frame.GoBack();
                    break;
                case "wait/2":
                    DispatcherTimer.PassTime(TimeSpan.FromMilliseconds(Number(w[1])));
                    break;
                default:
                    if (w[0] != "appbar" || w.Length < 2)
                    {
                        throw new UnknownException("unknown command: " + line);
                    }
                    string label = line.Substring(6).Trim();
                    ApplicationBar bar = Page.ApplicationBar;
                    var item = bar?.Buttons.Cast<ApplicationBarMenuItem>().Concat(bar.MenuItems.Cast<ApplicationBarMenuItem>()).FirstOrDefault(b => b.Text == label);
                    (item ?? throw new UnknownException("no app bar button or menu item " + label)).RaiseClick();
                    break;
            }
            return true;
        }

        private static PhoneApplicationPage Page => (PhoneApplicationPage)Frame.Content;

        private static T As<T>(object element) where T : class
        {
            return element as T ?? throw new UnknownException(((FrameworkElement)element).Name + " is no " + typeof(T).Name);
        }

        private static double Number(string text)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double n) ? n : throw new UnknownException("not a number: " + text);
        }

        private static UIElement Item(object list, string index)
        {
            var items = list as ItemsControl ?? throw new UnknownException("not a list");
            return int.TryParse(index, out int i) && i >= 0 && i < items.Containers.Count ? items.Containers[i] : throw new UnknownException("no item " + index);
        }

        private static GestureListener Listener(object element)
        {
            return GestureService.GetGestureListener(As<DependencyObject>(element)) ?? throw new UnknownException("no gestures on that element");
        }

        private static void Tap(object element)
        {
            if (element is ButtonBase button)
            {
                button.RaiseClick();
            }
            else
            {
                As<UIElement>(element).RaiseTap();
            }
        }

        // NAME or OWNER.NAME, the first visible one on the screen (or in the item given).
        private static object Find(string name, object within = null)
        {
            object found = within ?? Page;
            foreach (string part in name.Split('.'))
            {
                found = Visible(found).FirstOrDefault(e => e is FrameworkElement f && f.Name == part) ?? throw new UnknownException("no element " + name + " on the screen");
            }
            return found;
        }

        private static IEnumerable<object> Children(object element)
        {
            IEnumerable<object> children = element switch
            {
                Panel panel => panel.Children,
                UserControl control => new object[] { control.Content },
                ContentControl control when !(control is ButtonBase) => new[] { control.Content }.OfType<UIElement>(),
                Popup popup => popup.IsOpen ? new object[] { popup.Child } : new object[0],
                _ => new object[0]
            };
            ContextMenu menu = element is DependencyObject d ? ContextMenuService.GetContextMenu(d) : null;
            return menu == null ? children : children.Concat(menu.Items.Cast<object>());
        }

        private static IEnumerable<object> Visible(object element)
        {
            if (element == null || element is UIElement u && u.Visibility == Visibility.Collapsed)
            {
                return new object[0];
            }
            return new[] { element }.Concat(Children(element).SelectMany(Visible));
        }

        private static string Describe(object element)
        {
            string name = element is FrameworkElement f && f.Name != null ? " " + f.Name : "";
            string text = element switch
            {
                TextBlock block => "text" + name + ": " + block.Text,
                TextBox box => "textbox" + name + ": [" + box.Text + "]",
                PasswordBox box => "password" + name + ": [" + new string('*', box.Password.Length) + "]",
                RadBusyIndicator busy => busy.IsRunning ? "busy: " + busy.Content : null,
                MenuItem item => "menu item" + name + ": " + item.Header,
                ButtonBase button => "button" + name + ": " + (button.Content is Image image ? Picture(image) : button.Content),
                Image image => "image" + name + ": " + Picture(image),
                _ => null
            };
            if (element is UIElement e && e.RenderTransform is CompositeTransform t)
            {
                text += string.Format(CultureInfo.InvariantCulture, " (scale {0:0.##}, translate {1:0.##},{2:0.##})", t.ScaleX, t.TranslateX, t.TranslateY);
            }
            return text;
        }

        private static string Picture(Image image)
        {
            return image.Source is BitmapImage { UriSource: not null } uri ? uri.UriSource.OriginalString
                : image.Source is BitmapSource bitmap ? bitmap.PixelWidth + "x" + bitmap.PixelHeight : "none";
        }

        private static void Print()
        {
            Console.WriteLine("--- " + Page.Source.OriginalString);
            Print(Page.Content, "");
            ApplicationBar bar = Page.ApplicationBar;
            if (bar != null && bar.IsVisible)
            {
                Console.WriteLine("appbar: " + string.Join(" | ", bar.Buttons.Cast<ApplicationBarMenuItem>().Select(b => b.Text)));
                if (bar.MenuItems.Count > 0)
                {
                    Console.WriteLine("menu: " + string.Join(" | ", bar.MenuItems.Cast<ApplicationBarMenuItem>().Select(b => b.Text)));
                }
            }
        }

        private static void Print(object element, string indent)
        {
            if (!Visible(element).Any())
            {
                return;
            }
            string text = Describe(element);
            if (text != null)
            {
                Console.WriteLine(indent + text);
            }
            if (element is ItemsControl list)
            {
                Console.WriteLine(indent + "list" + (list.Name == null ? "" : " " + list.Name) + ":");
                for (int i = 0; i < list.Containers.Count; i++)
                {
                    Console.WriteLine(indent + "  [" + i + "] " + string.Join(" | ", Visible(list.Containers[i]).Select(Describe).Where(d => d != null)));
                }
            }
            else if (!(element is ButtonBase))
            {
                foreach (object child in Children(element))
                {
                    Print(child, text == null ? indent : indent + "  ");
                }
            }
        }
    }
}
