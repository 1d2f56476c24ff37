/*
 * Supplies native AppKit handles for stacked dialog pages and panels: images become NSImage
 * handles, and Eto controls or NSViews become NSView handles that also serve as the host object.
 * The five-argument GetNativePageWindow unwraps object-properties and options pages to their page
 * control, delegates to the four-argument version, then enforces minimum sizes on options pages.
 * The constructor stores the latest instance in a static field that Service returns, and
 * native-handle and native-parent requests throw NotSupportedException.
 */
using System;
using System.Drawing;
using AppKit;
using CoreGraphics;
using Eto.Forms;
using ObjCRuntime;
using Rhino;
using Rhino.UI;

#pragma warning disable CA1416 // This call site is reachable on all platforms. 'StackedDialogs' is unsupported on: 'macOS' 11.0 and later
namespace RhinoMac.Runtime
{
    class StackedDialogPageService : IStackedDialogPageService
    {
        /// <summary>
        /// Holds the most recently constructed service; null until one is created.
        /// </summary>
        static StackedDialogPageService g_service;
        public StackedDialogPageService()
        {
            g_service = this;
        }

        public static StackedDialogPageService Service => g_service;

        #region IStackedDialogPageService Members
        public IntPtr GetImageHandle(Image image, bool canBeNull)
        {
            // A missing image is replaced by the built-in plug-in icon only when the caller cannot
            // accept null; otherwise a null image yields IntPtr.Zero.
            if (image == null && !canBeNull)
            {
                image = image = DrawingUtilities.ImageFromResource("RhinoMac.Resources.plug-in@16.png", null);
            }

            NSImage nsImage = image is null ? null : MacPlatformService.ToNSImage(image);
            return nsImage?.Handle ?? IntPtr.Zero;
        }

        public IntPtr GetImageHandle(Icon icon, bool canBeNull)
        {
            // A missing required icon falls back to the plug-in resource image and goes through
            // the image overload; a present icon returns its own handle.
            if (icon == null && !canBeNull)
            {
                return GetImageHandle(DrawingUtilities.ImageFromResource("RhinoMac.Resources.plug-in@16.png", null), canBeNull);
            }

            return icon?.Handle ?? IntPtr.Zero;
        }

        public IntPtr GetNativePageWindow(object pageObject, bool isRhinoPanel, bool applyPanelStyles, out object host)
        {
            // An NSView page is used as is, an Eto Control is styled as a panel and converted to a
            // native view, and any other object leaves host null and returns IntPtr.Zero.
            NSView nsView = pageObject as NSView;
            if (nsView is null &&  pageObject is Control pageControl)
            {
                pageControl.Style = Rhino.UI.Panels.EtoPanelStyleName;
                nsView = pageControl.ToNative(true);
                pageControl.SetAutoAttach(true);
                if (nsView != null)
                {
                    // Letting the view stretch in both directions lets the hosting container
                    // resize the page.
                    nsView.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;

                    // This ensures that the width never shrinks below the default width of the
                    // panel when being used in a dock. Leave the dock as the only place that is
                    // altering the width of the panel.
                    if (isRhinoPanel)
                    {
                        var widthConstraint = NSLayoutConstraint.Create(
                            nsView,
                            NSLayoutAttribute.Width,
                            NSLayoutRelation.GreaterThanOrEqual,
                            1,
                            265);
                        nsView.AddConstraint(widthConstraint);
                    }

                    // Applies the new width constraint before the view is handed to the host.
                    nsView.UpdateConstraintsForSubtreeIfNeeded();
                }
            }

            host = nsView;
            return nsView?.Handle ?? IntPtr.Zero;
        }

        public IntPtr GetNativePageWindow(object pageObject, bool isRhinoPanel, bool applyPanelStyles, out object nativeWindowObject, out object host)
        {
            // Object-properties and options pages are unwrapped to their PageControl; any other
            // object is treated as the page control itself.
            var optionsPageObject = pageObject as ObjectPropertiesPage;
            var stackedDialogPageObject = pageObject as OptionsDialogPage;
            var pageControlObject = optionsPageObject?.PageControl ??
                                    stackedDialogPageObject?.PageControl ??
                                    pageObject;

            GetNativePageWindow(pageControlObject, isRhinoPanel, applyPanelStyles, out host);

            nativeWindowObject = host;

            // Only options pages backed by an Eto Control get minimum sizes. For example, a
            // General page of 600 by 150 becomes 900 wide and 500 high, while a General2 page only
            // has its height raised to 600 when it is below 200.
            if (stackedDialogPageObject != null && pageControlObject is Control pageControl)
            {
                switch (stackedDialogPageObject.OptionsPageType)
                {
                    case OptionsDialogPage.PageType.General:
                        if (pageControl.Width < 900)
                        {
                            pageControl.Width = 900;
                        }
                        if (pageControl.Height < 200)
                        {
                            pageControl.Height = 500;
                        }
                        break;
                    case OptionsDialogPage.PageType.General2:
                        if(pageControl.Height < 200)
                        {
                            pageControl.Height = 600;
                        }
                        break;
                }
            }

            // Returns the same view handle the inner call produced, read back from host.
            return (host as NSView)?.Handle ?? IntPtr.Zero;
        }

        public IntPtr NativeHandle(object host)
        {
            throw new NotSupportedException();
        }

        public bool SetNativeParent(IntPtr hwndParent, object host)
        {
            throw new NotSupportedException();
        }

        public void RedrawPageControl(object pageControl)
        {
            (pageControl as Control)?.Invalidate();
        }

        public bool TryGetControlMinimumSize(object controlObject, out SizeF size)
        {
            // Eto panels report their declared MinimumSize and native views their FittingSize;
            // anything else gives an empty size and false.
            if (controlObject is Panel pageControl)
            {
                size = new SizeF(pageControl.MinimumSize.Width, pageControl.MinimumSize.Height);
                return true;
            }
            if (controlObject is NSView view)
            {
                CGSize controlSize = view.FittingSize;
                size = new SizeF((float)controlSize.Width, (float)controlSize.Height);
                return true;
            }
            size = SizeF.Empty;
            return false;
        }
        #endregion
    }
}
