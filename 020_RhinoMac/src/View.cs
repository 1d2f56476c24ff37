/*
 * Creates a native view from a nib through native calls and pairs it with a view model. FromNib
 * and FromApplicationNib differ only in the id passed along: the plug-in found from the view
 * model's assembly, or the application id. FromNibHelper checks its arguments, converts the image,
 * asks native code for a controller, registers the view model and the new View with that
 * controller, and wraps the controller's native view. After that each PropertyChanged from the
 * view model is forwarded by name to the controller.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using AppKit;
using ObjCRuntime;
using UnsafeInteropNS = RhinoMac.UnsafeNativeMethods;

namespace RhinoMac
{
    [CLSCompliant(false)]
    public class View : NSView
    {
        IntPtr m_controller_pointer = IntPtr.Zero;

        /// <summary>
        /// Private, so instances come only from FromNibHelper, wrapping a native view that already
        /// exists.
        /// </summary>
        View(INotifyPropertyChanged viewmodel, IntPtr pController, IntPtr pWindow)
            : base(pWindow)
        {
            m_controller_pointer = pController;
            ViewModel = viewmodel;
            ViewModel.PropertyChanged += HandlePropertyChanged;

            // If the view model has a property named View of type View, it is given this instance,
            // so the model can reach its view.
            var pinfo = ViewModel.GetType().GetProperty("View", typeof(View));
            if (null != pinfo)
            {
                pinfo.SetValue(ViewModel, this, null);
            }
        }

        public IntPtr ViewControllerPointer
        {
            get { return m_controller_pointer; }
        }

        public INotifyPropertyChanged ViewModel { get; private set; }

        void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Nothing is forwarded while the controller pointer is zero.
            if (ViewControllerPointer != IntPtr.Zero)
            {
                UnsafeInteropNS.RUI_ValueChanged(ViewControllerPointer, e.PropertyName);
            }
        }

        public static View FromNib(string nib, INotifyPropertyChanged viewModel, string title, string identifier, Image image, Eto.Forms.Panel window)
        {
            return FromNibHelper(true, nib, viewModel, title, identifier, image, window);
        }

        public static View FromApplicationNib(string nib, INotifyPropertyChanged viewModel, string title, string identifier, Image image, Eto.Forms.Panel window)
        {
            return FromNibHelper(false, nib, viewModel, title, identifier, image, window);
        }

        static View FromNibHelper(bool plugInNib, string nib, INotifyPropertyChanged viewModel, string title, string identifier, Image image, Eto.Forms.Panel window)
        {
            // Blank or whitespace strings are rejected like nulls, each with
            // ArgumentNullException.
            if (String.IsNullOrWhiteSpace(nib))
                throw new ArgumentNullException("nib");
            if (viewModel == null)
                throw new ArgumentNullException("viewModel");
            if (String.IsNullOrWhiteSpace(title))
                throw new ArgumentNullException("title");
            if (String.IsNullOrWhiteSpace(identifier))
                throw new ArgumentNullException("identifier");
            if (image == null)
                throw new ArgumentNullException("image");

            var ctl = window.ControlObject as NSView;
            // Zero when the panel's control object is not an NSView.
            var hwnd = ctl != null ? ctl.Handle : NativeHandle.Zero;
            Guid plugin_id = Rhino.RhinoApp.Rhino5Id;
            if (plugInNib)
            {
                var plugin = Rhino.PlugIns.PlugIn.Find(viewModel.GetType().Assembly);
                if (plugin == null)
                    throw new Exception("Unable to determine plug-in using viewModel assembly");
                plugin_id = plugin.Id;
            }

            var imagehandle = ToNSImage(image).Handle;

            IntPtr pController = UnsafeInteropNS.RUI_CreateView(nib, plugin_id, title, identifier, imagehandle, hwnd);
            // A failed native creation returns null rather than throwing.
            if (pController == IntPtr.Zero)
                return null;

            Interop.RegisterRhinoWindowController(pController, viewModel);

            IntPtr pWindow = UnsafeInteropNS.RUI_GetView(pController);
            View view = new View(viewModel, pController, pWindow);
            Interop.RegisterRhinoViewController(pController, view);
            return view;
        }

        public static NSImage ToNSImage(Image image)
        {
            if (image == null)
                throw new ArgumentNullException("image");

            // The image is round-tripped through a temporary file into memory; the file is deleted
            // before decoding, and a failed delete is reported through the host instead of thrown.
            string tempfile = System.IO.Path.GetTempFileName();
            image.Save(tempfile);

            using (var stream = new MemoryStream(File.ReadAllBytes(tempfile), false))
            {
                try { File.Delete(tempfile); }
                catch (Exception ex) { Rhino.Runtime.HostUtils.ExceptionReport(ex); }
                stream.Seek(0, SeekOrigin.Begin);
                return NSImage.FromStream(stream);
            }
        }
    }
}
