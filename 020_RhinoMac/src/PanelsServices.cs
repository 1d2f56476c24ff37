/*
 * Implements the panel service on macOS: which panel types are accepted, how hosted panels are
 * disposed, and how dock bars are created, shown and dragged. CreateDockBar either builds a
 * floating Eto window, recorded in FloatingContainers under the bar id, or hands the content's
 * native page window to a named host callback that creates a docked bar. Showing, visibility
 * queries and dragging work only on bars in that dictionary. Dragging takes two steps:
 * StartDraggingDockBar records the container and grab point and subscribes to its mouse events,
 * and mouse-up applies the last move and unsubscribes. Several members do nothing or return false.
 */
using Eto.Drawing;
using Eto.Forms;
using System;
using System.Collections.Concurrent;
using Rhino;
using Rhino.UI;
using Rhino.UI.Internal;
using Rhino.UI.Internal.RuiIo;
using Rhino.UI.Internal.TabPanels;
using Rhino.UI.Internal.TabPanels.Controls;
using Control = Eto.Forms.Control;
using NativeApp = RhinoMac.UnsafeNativeMethods;

namespace RhinoMac
{
    class PanelsServices : IPanelsService
    {
        public bool SupportedType(Type type, out string exceptionMessage)
        {
            exceptionMessage = "panelType must be derived from MonoMac.AppKit.NSView or Eto.Forms.Controls";
            // IsSubclassOf excludes the type itself, so Control or NSView exactly is rejected; the
            // message is set whatever the result.
            return (type.IsSubclassOf(typeof(Control)) || type.IsSubclassOf(typeof(AppKit.NSView)));
        }

        /// <summary>
        /// Floating dock bar windows keyed by bar id; CreateDockBar adds entries and no member here
        /// removes them.
        /// </summary>
        readonly ConcurrentDictionary<Guid, MacTabPanelFloatingContainer> FloatingContainers = new ConcurrentDictionary<Guid, MacTabPanelFloatingContainer>();

        /// <summary>
        /// Location value treated as the floating dock position.
        /// </summary>
        const uint RuiDockBarFloating = 59423;

        #region Text field hooks

        internal delegate IntPtr TextFieldWillReturnFiledEditorDelegate(IntPtr nsTextField);
        /// <summary>
        /// The static field keeps the delegate reachable while native code holds the function
        /// pointer made from it; otherwise the garbage collector could collect the delegate.
        /// </summary>
        internal static TextFieldWillReturnFiledEditorDelegate g_text_field_will_return_field_editor;
        static IntPtr TextFieldWillReturnFiledEditorProc(IntPtr nsTextField)
        {
            // Returns the native handle of Eto's field editor for the given text field, or zero
            // when there is none.
            var field_editor = Eto.Forms.MacOSHelpers.GetFieldEditor(nsTextField);
            if (field_editor != null)
                return field_editor.Handle;
            return IntPtr.Zero;
        }
        internal static void SetHooks()
        {
            // Created once and reused, but registered again on every call.
            if (g_text_field_will_return_field_editor == null)
                g_text_field_will_return_field_editor = TextFieldWillReturnFiledEditorProc;
            NativeApp.RUI_SetTextFieldWillReturnFieldEditorProc(g_text_field_will_return_field_editor);
        }

        #endregion

        public void ChangePanelIcon(Guid panelId, System.Drawing.Icon icon)
        {
            // Not currently supported on macOS
        }

        public void DestroyNativeWindow(object host, object nativeObject, bool disposeOfNativeObject)
        {
            var objectPropertiesPage = host as ObjectPropertiesPage;
            var optionsPage = host as OptionsDialogPage;

            // The Eto control is taken from the host itself or, for option and property pages,
            // from their page control.
            var control = host as Control
                          ?? objectPropertiesPage?.PageControl as Control
                          ?? optionsPage?.PageControl as Control;

            if (control != null)
            {
                // An already disposed control returns at once, so nothing is disposed, including
                // the native object.
                if (control.IsDisposed)
                    return;

                // When the native object is the control's own native view, disposing the control
                // covers it, so it is not disposed a second time.
                if (control.ToNative() == nativeObject)
                    disposeOfNativeObject = false;

                control.Dispose();
            }
            else (host as IDisposable)?.Dispose();

            // The host is excluded so an object passed as both host and native object is not
            // disposed twice.
            if (disposeOfNativeObject && host != nativeObject)
                (nativeObject as IDisposable)?.Dispose();
        }

        public void SetF1Hook(object nativeObject, EventHandler hook)
        {
        }

        public bool CreateDockBar(object optionsObject)
        {
            var retval = false;
            if (optionsObject is ControlBarCreateOptions optionsObj)
            {
                var id = optionsObj.Id;
                if (id == Guid.Empty)
                    throw new ArgumentNullException(nameof(optionsObj.Id));

                var visible = optionsObj.Visible;
                var floatPoint = optionsObj.FloatPoint;
                var floatSize = optionsObj.FloatSize;
                var controlLocation = (uint)optionsObj.ControlLocation;

                // A non-empty float point, then saved placement info, each override the location;
                // placement also replaces visibility, point and size.
                if (!floatPoint.IsEmpty)
                    controlLocation = RuiDockBarFloating;

                if (optionsObj.PlacementInfo != null)
                {
                    var placement = optionsObj.PlacementInfo;
                    visible = placement.Visible;
                    floatPoint = placement.MruFloatPos;
                    floatSize = placement.SizeFloating;
                    if (placement.Floating)
                        controlLocation = RuiDockBarFloating;
                    else
                        controlLocation = placement.MruDockId;
                }

                // This tests the location as requested, not controlLocation as adjusted above, so
                // the adjusted value reaches only the docked branch's callback.
                if ((uint)optionsObj.ControlLocation == RuiDockBarFloating)
                {
                    if (DockBarIdInUse(id))
                        throw new ArgumentException("Dock bar Id must in use");

                    if (!(optionsObj.Content is Control content))
                        throw new ArgumentException("Content is not an Eto control");

                    var point = new PointF(floatPoint.X, floatPoint.Y);

                    // Invert the y-coordinate
                    // `Screen.FromPoint` doesn't work when drag/copy a floating tools panel to another screen
                    var screen = Screen.FromPoint(point) ?? Screen.PrimaryScreen;
                    if (screen != null)
                        point.Y = screen.Bounds.Height - point.Y;

                    var container = new MacTabPanelFloatingContainer
                    {
                        Location = new Point((int)point.X, (int)point.Y),
                        Content = content
                    };

                    if (content is TabPanelCollectionControl tpc)
                        container.Title = tpc.Controller.Name;

                    if (!floatSize.IsEmpty)
                        container.Size = new Size(floatSize.Width, floatSize.Height);

                    // Recorded before showing, so the bar id counts as in use from here on.
                    FloatingContainers[id] = container;
                    container.Show();
                    retval = true;
                }
                else
                {
                    var content = optionsObj.Content;
                    // The docked case passes the content's native page window and layout values by
                    // name to a host callback and takes its result from the success value the
                    // callback sets.
                    var pageHandle = Runtime.StackedDialogPageService.Service.GetNativePageWindow(content, false, false, out _);
                    var args = new Rhino.Runtime.NamedParametersEventArgs();
                    args.Set("dockBarId", id);
                    args.Set("runtimeSerialNumber", optionsObj.RuntimeSerialNumber);
                    args.Set("caption", optionsObj.LocalizedCaption);
                    args.SetWindowHandle("handle", pageHandle);
                    args.Set("dockLocation", controlLocation);
                    args.Set("isSidebar", optionsObj.Sidebar);
                    args.Set("visible", visible);
                    args.Set("floatPointX", floatPoint.X);
                    args.Set("floatPointY", floatPoint.Y);
                    args.Set("floatWidth", floatSize.Width);
                    args.Set("floatHeight", floatSize.Height);
                    Rhino.Runtime.HostUtils.ExecuteNamedCallback("DNInspectorWindowController.CreateEtoDockBar", args);
                    args.TryGetBool("success", out retval);
                }
            }
            return retval;
        }

        MacTabPanelFloatingContainer _movingContainer;
        PointF _movingStartPoint;

        public bool StartDraggingDockBar(Guid barId, System.Drawing.Point mouseDownPoint, System.Drawing.Point screenStartPoint)
        {
            FloatingContainers.TryGetValue(barId, out MacTabPanelFloatingContainer container);
            if (container == null)
                return false;

            _movingContainer = container;
            // Grab point in the container's own coordinates; mouse moves keep it under the
            // pointer.
            _movingStartPoint = new PointF(mouseDownPoint.X, mouseDownPoint.Y);
            container.MouseMove += MoveContainerOnMouseMove;
            container.MouseUp += MoveContainerOnMouseUp;
            return true;
        }

        void MoveContainerOnMouseMove(object sender, MouseEventArgs args)
        {
            if (MovingContainerIsValid)
            {
                // Example: grabbed at (10, 5) with the pointer now at (30, 25) in form
                // coordinates, the offset (20, 20) converted to screen becomes the new location,
                // moving the window 20 each way.
                var newPoint = _movingContainer.PointToScreen(args.Location - _movingStartPoint);
                _movingContainer.Location = new Point((int)newPoint.X, (int)newPoint.Y);
            }
        }

        void MoveContainerOnMouseUp(object sender, MouseEventArgs args)
        {
            if (MovingContainerIsValid)
            {
                // The final position is applied before the handlers are removed and the drag state
                // cleared.
                MoveContainerOnMouseMove(sender, args);
                _movingContainer.MouseMove -= MoveContainerOnMouseMove;
                _movingContainer.MouseUp -= MoveContainerOnMouseUp;
                _movingContainer = null;
                _movingStartPoint = PointF.Empty;
            }
        }

        /// <summary>
        /// Guards the drag handlers against a container that was disposed or hidden mid-drag.
        /// </summary>
        bool MovingContainerIsValid => _movingContainer != null
                                       && !_movingContainer.IsDisposed
                                       && _movingContainer.Visible;

        // `barID` is the id for the pane
        public bool ResizeFloating(Guid barId, System.Drawing.Size size)
        {
            return false;
        }

        public bool ToggleDocking(Guid barId)
        {
            return false;
        }

        public bool ShowDockBar(Guid barId, bool show)
        {
            FloatingContainers.TryGetValue(barId, out MacTabPanelFloatingContainer container);
            if (container == null)
                return false;

            container.Visible = show;
            return true;
        }

        public bool DockBarIdInUse(Guid barId) => FloatingContainers.ContainsKey(barId);

        public bool DockBarIsVisible(Guid barId)
        {
            FloatingContainers.TryGetValue(barId, out MacTabPanelFloatingContainer container);
            // Unknown ids report false.
            return container?.Visible ?? false;
        }

        public bool Float(Guid barId, System.Drawing.Point point)
        {
            return false;
        }

        public bool UnhookDeleteAndDestroyDockBar(Guid id)
        {
            return false;
        }

        public void FactoryResetSettings()
        {
        }
    }
}
