// Stand-in for the phone toolkit (its part of Microsoft.Phone.Controls): context menus, the wrap
// panel and the gesture listener. The host raises the gestures that a finger would make.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Microsoft.Phone.Controls
{
    public static class ContextMenuService
    {
        public static ContextMenu GetContextMenu(DependencyObject element)
        {
            return element.Attached.TryGetValue("ContextMenu", out object menu) ? (ContextMenu)menu : null;
        }

        public static void SetContextMenu(DependencyObject element, ContextMenu value)
        {
            element.Attached["ContextMenu"] = value;
        }
    }

    public class ContextMenu : ItemsControl { }

    public class MenuItem : ButtonBase
    {
        public object Header { get; set; }
    }

    public class WrapPanel : Panel { }

    public static class GestureService
    {
        public static GestureListener GetGestureListener(DependencyObject element)
        {
            return element.Attached.TryGetValue("GestureListener", out object listener) ? (GestureListener)listener : null;
        }

        public static void SetGestureListener(DependencyObject element, GestureListener value)
        {
            element.Attached["GestureListener"] = value;
        }
    }

    public class PinchStartedGestureEventArgs : EventArgs
    {
        internal Point[] Points;

        public Point GetPosition(UIElement relativeTo, int index)
        {
            // relativeTo is ignored and the raw point given to RaisePinch comes back; the toolkit
            // converts the touch point into relativeTo's coordinates.
            return Points[index];
        }
    }

    public class PinchGestureEventArgs : PinchStartedGestureEventArgs
    {
        public double DistanceRatio { get; internal set; }
    }

    public class DragDeltaGestureEventArgs : EventArgs
    {
        public double HorizontalChange { get; internal set; }
        public double VerticalChange { get; internal set; }
    }

    public class FlickGestureEventArgs : EventArgs
    {
        public Orientation Direction { get; internal set; }
        public double HorizontalVelocity { get; internal set; }
    }

    public class GestureListener
    {
        public event EventHandler<PinchStartedGestureEventArgs> PinchStarted;
        public event EventHandler<PinchGestureEventArgs> PinchDelta;
        public event EventHandler<DragDeltaGestureEventArgs> DragDelta;
        public event EventHandler<FlickGestureEventArgs> Flick;

        internal void RaisePinch(object element, Point first, Point second, double distanceRatio)
        {
            PinchStarted?.Invoke(element, new PinchStartedGestureEventArgs { Points = new[] { first, second } });
            PinchDelta?.Invoke(element, new PinchGestureEventArgs { Points = new[] { first, second }, DistanceRatio = distanceRatio });
        }

        internal void RaiseDrag(object element, double horizontalChange, double verticalChange)
        {
            DragDelta?.Invoke(element, new DragDeltaGestureEventArgs { HorizontalChange = horizontalChange, VerticalChange = verticalChange });
        }

        internal void RaiseFlick(object element, double horizontalVelocity)
        {
            // Direction is always Horizontal here, whatever the velocity; the toolkit reports the
            // flick's actual direction.
            Flick?.Invoke(element, new FlickGestureEventArgs { Direction = Orientation.Horizontal, HorizontalVelocity = horizontalVelocity });
        }
    }
}
