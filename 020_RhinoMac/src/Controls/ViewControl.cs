/*
 * Hosts a Rhino view's native window inside an Eto control on macOS. ViewControl wraps the native
 * view pointer from the CRhinoView, adds it as a subview that resizes with its host, and keeps
 * only the view's runtime serial number, looking the RhinoView up again on every access. The two
 * handler classes are identical: each builds a ViewControl in Create, exposes it as the container,
 * reports a transparent background and redraws the looked-up view on Refresh.
 */
using AppKit;
using CoreGraphics;
using Eto.Drawing;
using Eto.Forms;
using Eto.Mac.Drawing;
using Eto.Mac.Forms;
using Eto.Mac.Forms.Controls;
using ObjCRuntime;
using Rhino.Display;
using Rhino.UI.Controls;
using Foundation;
using System;
using Eto;
using Rhino.Runtime.InteropWrappers;

namespace RhinoMac.Controls
{
    class ViewControl : NSView
    {
        private NSView _nsView;
        private IntPtr _nsViewPointer = IntPtr.Zero;

        /// <summary>
        /// Starts with a 100 by 100 frame; the native view takes the same bounds and its
        /// autoresizing mask makes it follow later size changes.
        /// </summary>
        public ViewControl(Rhino.UI.Controls.ViewControl.CRhinoView crhinoView) : base(new CGRect(0, 0, 100, 100))
        {
            _viewRuntimeSerialNumber = crhinoView.RuntimeSerialNumber;

            _nsViewPointer = crhinoView.Window;
            _nsView = ObjCRuntime.Runtime.GetNSObject<NSView>(_nsViewPointer);
            _nsView.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
            _nsView.TranslatesAutoresizingMaskIntoConstraints = true; // instead of manual constraints
            _nsView.Frame = Bounds;
            AddSubview(_nsView);
            // Zooms only if the serial number resolves to a view with a main viewport.
            Viewport?.ZoomExtents();
        }

        /// <summary>
        /// The field initializer runs before the constructor body, so the value stored there is
        /// kept.
        /// </summary>
        private uint _viewRuntimeSerialNumber = 0;
        /// <summary>
        /// Resolved on each access, so it yields null once the view no longer exists, and Viewport
        /// and Refresh then do nothing.
        /// </summary>
        public RhinoView View => RhinoView.FromRuntimeSerialNumber(_viewRuntimeSerialNumber);

        public RhinoViewport Viewport => View?.MainViewport;
    }

    class ViewControlHandler : MacView<ViewControl, Rhino.UI.Controls.ViewControl, Control.ICallback>, Rhino.UI.Controls.ViewControl.IViewControlHandler
    {
        public void Create(Rhino.UI.Controls.ViewControl.CRhinoView crhinoView)
        {
            Control = new ViewControl(crhinoView);
        }

        public override NSView ContainerControl
        {
            get
            {
                return Control;
            }
        }

        public override Eto.Drawing.Color BackgroundColor
        {
            get
            {
                return Colors.Transparent;
            }
            // Setting is ignored; the getter always reports transparent.
            set
            {
            }
        }

        public RhinoView View => Control.View;
        public RhinoViewport Viewport => Control.Viewport;

        public void Refresh() => View?.Redraw();
    }

    class ViewportControlHandler : MacView<ViewControl, Rhino.UI.Controls.ViewportControl, Control.ICallback>, Rhino.UI.Controls.ViewportControl.IViewportControlHandler
    {
        public void Create(Rhino.UI.Controls.ViewControl.CRhinoView crhinoView)
        {
            Control = new ViewControl(crhinoView);
        }

        public override NSView ContainerControl
        {
            get
            {
                return Control;
            }
        }

        public override Eto.Drawing.Color BackgroundColor
        {
            get
            {
                return Colors.Transparent;
            }
            set
            {
            }
        }

        public RhinoView View => Control.View;
        public RhinoViewport Viewport => Control.Viewport;

        public void Refresh() => View?.Redraw();
    }

    public class ViewportControl
    {
    }
}
