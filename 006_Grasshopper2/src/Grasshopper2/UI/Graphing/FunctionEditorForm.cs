using System;
using System.ComponentModel;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.UI.TabbedPanel;
using GrasshopperIO;
using TabControl = Grasshopper2.UI.TabbedPanel.TabControl;
using Grasshopper2.Framework;

namespace Grasshopper2.UI.Graphing
{
  /// <summary>
  /// Administer a windowed <see cref="FunctionEditorControl"/>, Content of which is
  /// populated by quasi-genric input.
  /// </summary>
  public sealed class FunctionEditorForm
  {
    #region Constants
    #region Fields
    /// <summary>
    /// The hosting behaviour.
    /// </summary>
    private readonly IFunctionEditorHost _host;
    /// <summary>
    /// The window in which the <see cref="FunctionEditorControl"/> will live.
    /// </summary>
    private Form _form;
    /// <summary>
    /// The control being administered.
    /// </summary>
    private FunctionEditorControl _control;
    /// <summary>
    /// Flag that controls whether the window's frame should follow the control's projection and
    /// vice-versa.
    /// </summary>
    private bool _echoProjection;
    #endregion
    #endregion

    #region Constructors
    /// <summary>
    /// Instantiate a new form for editing <see cref="FunctionUi"/>.
    /// </summary>
    /// <param name="host">The host behaviour that will be invoked.</param>
    /// <exception cref="ArgumentNullException"><paramref name="host"/> is null.</exception>
    public FunctionEditorForm(IFunctionEditorHost host)
    {
      // The host is dereferenced on every open and callback, so a null one is refused here rather
      // than failing later.
      _host = host ?? throw new ArgumentNullException(nameof(host));
    }
    #endregion

    #region Properties
    /// <summary>
    /// Test whether the <see cref="Form"/> is visible.
    /// </summary>
    public bool IsOpen => _form != null;
    #endregion

    #region Methods
    /// <summary>
    /// Present the <see cref="Form"/> and back the <see cref="FunctionEditorControl"/> with
    /// Functions.
    /// </summary>
    public void Show()
    {
      // Only one window exists per instance; a second Show brings the existing one forward instead
      // of building another control.
      if (_form != null)
      {
        _form.BringToFront();
        return;
      }

      // First construct the pieces.
      var tabControl = CreateTabs();
      // The control is kept in a field so callbacks can reach it; it is cleared again when the
      // window closes.
      _control = CreateControl();

      // Add the controls to the Form.
      var layout = new StackLayout
      {
        Orientation = Orientation.Vertical,
        VerticalContentAlignment = VerticalAlignment.Top,
        HorizontalContentAlignment = HorizontalAlignment.Stretch
      };
      layout.Items.Add(new StackLayoutItem(tabControl));
      layout.Items.Add(new StackLayoutItem(_control, true));

      // Projection is tracked in document space; windows live in screen coords.
      var projection = _host.Frame;
      // The frame's boundary is only a fallback size; when a main editor exists the window opens
      // over its canvas instead.
      var bounds = projection.Boundary;
      var editor = Editor.Instance;
      if (editor != null)
        bounds = editor.Canvas.ScreenBounds;

      // The Form is assigned before Show so that IsOpen reports true from here on, even while the
      // window is still appearing.
      _form = new Form
      {
        Title = _host.Title,
        ShowInTaskbar = false,
        Bounds = bounds.ToRectangle(),
        Content = layout,
        Owner = Editor.ThisOrRhino
      };

      // Set limits to self-limit axial panning.
      _control.SetFrameLimits(projection.X.Min, projection.X.Max, projection.Y.Min, projection.Y.Max);

      // When closing, forget the window and the control.
      _form.Closing += (s, e) =>
      {
        // Echo is switched off first so no late display change is forwarded to the host once the
        // window is going away.
        _echoProjection = false;
        _form = null;
        _control = null;
      };

      // And away...
      _form.Show();

      // After show Bounds (width/height) are finalised, so the content aspect can be fixed.
      _host.Opened();

      // Deferred because the content size is only final after layout runs; the null check covers a
      // window closed before the deferred call fires.
      Application.Instance.AsyncInvoke(() =>
      {
        if (_control == null)
          return;

        // Echo is enabled only after the aspect is fixed, so the resize done by PrepareAspect is
        // never reported back to the host as a user change.
        PrepareAspect(_control, _host.Ratio);
        _echoProjection = true;
      });
    }

    /// <summary>
    /// Adopt a projection arriving from the outside world, ie a Zoom-To-Extents in the main window.
    /// </summary>
    /// <param name="frame">The projection to adopt.</param>
    public void SynchroniseProjection(FrameF frame)
    {
      // Nothing to synchronise while the window is closed.
      if (_control == null)
        return;

      // Silence the display-changed callback for a moment.
      _control.DisplayChanged -= ControlDisplayChanged;

      // The handler is detached around this call so an adopted projection is not echoed back to
      // the host, which would loop between the two views.
      _control.AdoptProjection(frame);

      _control.DisplayChanged += ControlDisplayChanged;
      _control.InvalidateSafe();
    }

    /// <summary>
    /// Create the graph-editing area, backed by duplicates of every registered Function.
    /// </summary>
    /// <returns>The populated <see cref="FunctionEditorControl"/>.</returns>
    private FunctionEditorControl CreateControl()
    {
      // Every host Function is added as a duplicate, so edits touch only the copies until they are
      // reported through FunctionsEdited.
      var control = new FunctionEditorControl();

      // Shelve every registered Function. Duplicates are made so Editing leaves the Definition untouched.
      foreach (var ui in _host.Functions)
        control.Add(IO.Duplicate(ui));

      // Start from a clean piece of paper.
      control.BeginUndoTracking();

      // Handlers are attached after undo tracking starts, so the initial population raises no
      // callbacks and leaves no undo history.
      control.DisplayChanged += ControlDisplayChanged;
      control.FunctionsChanged += ControlFunctionsChanged;

      return control;
    }

    /// <summary>
    /// Create the <see cref="TabControl"/> that shelves every <see cref="FunctionProxy"/>.
    /// </summary>
    /// <returns>The populated <see cref="TabControl"/>.</returns>
    private static TabControl CreateTabs()
    {
      var composition = Composition.FromItems(FunctionProxies.Proxies, p => p.Nomen, p => p.Icon, p => p.Id);
      return new TabControl("FunctionTabs", 2, FunctionProxies.DefaultRules)
      {
        Organisation = composition,
        Height = TabbedPanel.Layout.HeightOfControl(2)
      };
    }

    /// <summary>
    /// Invoked when the embedded control's display changes. Gatehouse for the echo flag.
    /// </summary>
    private void ControlDisplayChanged(object sender, EventArgs e)
    {
      // Stays false until the aspect is prepared and after closing, so only user-driven view
      // changes reach the host.
      if (!_echoProjection)
        return;

      if (_control != null)
        _host.FrameChanged(_control.EditorFrame);
    }

    /// <summary>
    /// Invoked when the embedded control's Functions change.
    /// </summary>
    private void ControlFunctionsChanged(object sender, FunctionsChangedEventArgs e)
    {
      // Falls back to the host's own frame when the control is already gone.
      var frame = _control == null ? _host.Frame : _control.EditorFrame;
      _host.FunctionsEdited(e.All, frame);
    }

    /// <summary>
    /// Match the bounds' aspect to the supplied ratio and ensure the vertical frame limits
    /// follow suit. Run after <see cref="Form.Show"/> so the bounds are final.
    /// </summary>
    private static void PrepareAspect(FunctionEditorControl control, double ratio)
    {
      // A zero or negative ratio means there is no aspect to enforce; the frame is left as it is.
      if (ratio <= 0)
        return;

      var frame = control.EditorFrame;
      var boundary = frame.Boundary;
      // A control that has not been laid out yet has an empty boundary, which would divide by zero
      // below.
      if (boundary.Width <= 0 || boundary.Height <= 0)
        return;

      var width = frame.X.Max - frame.X.Min;
      if (width <= 0)
        return;

      // Honour the ratio whenever the control resizes itself.
      control.Constraints = control.Constraints.WithRatio(ratio);

      // Work out how much vertical domain is now available and extend both ends equally.
      var unitsPerPixel = width / boundary.Width;
      // Example: an x span of 10 over 500 pixels gives 0.02 units per pixel; with a height of 300
      // pixels and ratio 1 the y span becomes 6.
      var extendedHeight = ratio * unitsPerPixel * boundary.Height;
      var centre = 0.5 * (frame.Y.Min + frame.Y.Max);

      // Only the y limits change; they stay centred on the current middle so the graph does not
      // jump vertically.
      control.SetFrameLimits(frame.X.Min, frame.X.Max, centre - 0.5 * extendedHeight, centre + 0.5 * extendedHeight, false);
    }
    #endregion
  }
}
