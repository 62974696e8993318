// Stand-in for the macOS UI framework's WebKit, CoreGraphics and the event monitors of AppKit
// (a host program that is not here): only the members that Dratavo.Radium.Mac calls. There is no
// web view on this machine: a request is taken and nothing is loaded.
using System;
using Foundation;

namespace CoreGraphics
{
    public struct CGRect
    {
        public CGRect(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; }
        public double Y { get; }
        public double Width { get; }
        public double Height { get; }
    }
}

namespace WebKit
{
    public class WebFrame
    {
        public NSUrlRequest LastRequest { get; private set; }

        public void LoadRequest(NSUrlRequest request)
        {
            LastRequest = request;
        }
    }

    public class WebView : NSObject
    {
        public WebView(CoreGraphics.CGRect frame, string frameName, string groupName)
        {
            MainFrame = new WebFrame();
        }

        public WebFrame MainFrame { get; }

        public event EventHandler OnFinishedLoading;
    }
}

namespace AppKit
{
    [Flags]
    public enum NSEventMask : ulong
    {
        LeftMouseDown = 1 << 1,
        LeftMouseUp = 1 << 2,
        RightMouseDown = 1 << 3,
        RightMouseUp = 1 << 4,
        MouseMoved = 1 << 5,
        KeyDown = 1 << 10,
        KeyUp = 1 << 11,
        FlagsChanged = 1 << 12,
        OtherMouseDown = 1 << 25,
        OtherMouseUp = 1 << 26
    }

    public class NSEvent : NSObject
    {
        /// <summary>
        /// No input events arrive on this machine: the monitor is registered and never called.
        /// </summary>
        public static NSObject AddLocalMonitorForEventsMatchingMask(NSEventMask mask, Func<NSEvent, NSEvent> handler)
        {
            return new NSObject();
        }

        public static NSObject AddGlobalMonitorForEventsMatchingMask(NSEventMask mask, Action<NSEvent> handler)
        {
            return new NSObject();
        }
    }
}
