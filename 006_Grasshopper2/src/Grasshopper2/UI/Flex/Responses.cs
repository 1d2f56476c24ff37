/*
 * Base for objects that react to input within a region, routing mouse, key, text and rotation
 * events to hooks that subscribers attach. Each Response-returning handler walks its hook's
 * subscribers in subscription order and stops at the first that does not return Response.Ignored,
 * so earlier subscribers take precedence; MouseOver and MouseLeave instead notify every
 * subscriber. HasFocus raises GotFocus or LostFocus only when its value changes, and IsCoincident
 * tests a point against the region in the coordinate space chosen at construction.
 */
using System;
using System.Linq;


using Eto.Drawing;
using Eto.Forms;

using Grasshopper2.Diagnostics;

namespace Grasshopper2.UI.Flex
{
  /// <summary>
  /// Base class for responses.
  /// </summary>
  abstract public class Responses
  {
    private Boolean _focus;

    protected Responses(CoordinateSystem system = CoordinateSystem.Content)
    {
      this.CoordinatesContext = system;
    }

    /// <summary>
    /// The <see cref="HadEffect"/> property can be used to determine if a
    /// <see cref="Response"/> actually affected anything. The return value would
    /// be <c>true</c> in most cases, but when a mouse is not over a
    /// <see cref="Rectangle"/> for instance, <see cref="HadEffect"/>
    /// could be <c>false</c>.
    /// </summary>
    public virtual Boolean HadEffect
    {
      get { return true; }
    }

    /// <summary>
    /// Determines whether this response has currently been awarded managing focus over
    /// its context.
    /// </summary>
    public Boolean HasFocus
    {
      get { return this._focus; }
      set
      {
        // Assigning the same value is a no-op, so repeated sets, such as FocusStack re-focusing
        // its current head, raise no duplicate events.
        if (value == this._focus)
          return;

        this._focus = value;

        if (value)
          GotFocus?.Invoke(this, EventArgs.Empty);
        else
          LostFocus?.Invoke(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Raised only from the HasFocus setter after the field has changed, so handlers reading
    /// HasFocus see the new value.
    /// </summary>
    public event EventHandler GotFocus;
    public event EventHandler LostFocus;

    public event EventHandler RedrawRequired;

    public void OnRedrawRequired()
      => this.RedrawRequired?.Invoke(this, EventArgs.Empty);

    public CoordinateSystem CoordinatesContext { get; }

    public RectangleF RegionBoundary { get; set; }

    public Func<PointF, Boolean> RegionFilter { get; set; }

    public Boolean IsCoincident(PointF controlPoint, PointF contentPoint)
    {
      // Picks the point matching CoordinatesContext; with the default Content context the control
      // point is ignored.
      var variation = this.CoordinatesContext == CoordinateSystem.Control
                        ? controlPoint
                        : contentPoint;

      if (!this.RegionBoundary.Contains(variation))
        return false;

      // The filter narrows the rectangular boundary; if it throws, the exception is swallowed and
      // the point counts as inside, as it would with no filter.
      if (this.RegionFilter is Func<PointF, Boolean> filter)
      {
        try
        {
          return filter(variation);
        }
        catch
        {
        }
      }

      return true;
    }

    protected static Response InvokeMouseRelay(
      Func<ResponseMouseArgs, Response> hook, ResponseMouseArgs e)
    {
      if (hook is null)
        return Response.Ignored;

      // Invoking a multicast delegate directly would return only the last subscriber's result, so
      // the invocation list is walked by hand to stop at the first non-Ignored response; later
      // subscribers are not called.
      foreach (var zone in hook.GetInvocationList().OfType<Func<ResponseMouseArgs, Response>>())
      {
        var response = zone(e);
        if (response != Response.Ignored)
          return response;
      }

      return Response.Ignored;
    }

    protected static Response InvokeKeyRelay(Func<KeyEventArgs, Response> hook, KeyEventArgs e)
    {
      if (hook is null)
        return Response.Ignored;

      foreach (var zone in hook.GetInvocationList().OfType<Func<KeyEventArgs, Response>>())
      {
        var response = zone(e);
        if (response != Response.Ignored)
          return response;
      }

      return Response.Ignored;
    }

    protected static Response InvokeTextInputRelay(
      Func<TextInputEventArgs, Response> hook, TextInputEventArgs e)
    {
      if (hook is null)
        return Response.Ignored;

      foreach (var zone in hook.GetInvocationList().OfType<Func<TextInputEventArgs, Response>>())
      {
        var response = zone(e);
        if (response != Response.Ignored)
          return response;
      }

      return Response.Ignored;
    }

    protected static Response InvokeRotationRelay(
      Func<ResponseRotationArgs, Response> hook, ResponseRotationArgs e)
    {
      if (hook is null)
        return Response.Ignored;

      foreach (var zone in hook.GetInvocationList().OfType<Func<ResponseRotationArgs, Response>>())
      {
        var response = zone(e);
        if (response != Response.Ignored)
          return response;
      }

      return Response.Ignored;
    }

    #region Mouse Event Handler

    public virtual void MouseOver(ResponseMouseArgs e)
    {
      // The hook returns nothing, so every subscriber runs with no short-circuit.
      this.MouseOverHook?.Invoke(e);
    }

    public event Action<ResponseMouseArgs> MouseOverHook;

    public virtual void MouseLeave()
    {
      this.MouseLeaveHook?.Invoke();
    }

    public event Action MouseLeaveHook;

    /// <summary>
    /// Derived classes can override this to respond without the hook; with no subscribers the
    /// result is Response.Ignored.
    /// </summary>
    public virtual Response MouseDown(ResponseMouseArgs e)
      => InvokeMouseRelay(this.MouseDownHook, e);

    public event Func<ResponseMouseArgs, Response> MouseDownHook;

    public virtual Response MouseDrag(ResponseMouseArgs e)
      => InvokeMouseRelay(this.MouseDragHook, e);

    public event Func<ResponseMouseArgs, Response> MouseDragHook;

    public virtual Response MouseUp(ResponseMouseArgs e)
      => InvokeMouseRelay(this.MouseUpHook, e);

    public event Func<ResponseMouseArgs, Response> MouseUpHook;

    public virtual Response MouseWheel(ResponseMouseArgs e)
      => InvokeMouseRelay(this.MouseWheelHook, e);

    public event Func<ResponseMouseArgs, Response> MouseWheelHook;

    public virtual Response MouseSingleClick(ResponseMouseArgs e)
      => InvokeMouseRelay(this.MouseSingleClickHook, e);

    public event Func<ResponseMouseArgs, Response> MouseSingleClickHook;

    public virtual Response MouseDoubleClick(ResponseMouseArgs e)
      => InvokeMouseRelay(this.MouseDoubleClickHook, e);

    public event Func<ResponseMouseArgs, Response> MouseDoubleClickHook;

    #endregion

    #region Key, Visual

    /// <summary>
    /// Key, text and rotation handlers follow the same first-non-Ignored rule as the mouse
    /// handlers.
    /// </summary>
    public virtual Response KeyDown(KeyEventArgs e)
      => InvokeKeyRelay(this.KeyDownHook, e);

    public event Func<KeyEventArgs, Response> KeyDownHook;

    public virtual Response KeyUp(KeyEventArgs e)
      => InvokeKeyRelay(this.KeyUpHook, e);

    public event Func<KeyEventArgs, Response> KeyUpHook;

    public virtual Response TextInput(TextInputEventArgs e)
      => InvokeTextInputRelay(this.TextInputHook, e);

    public event Func<TextInputEventArgs, Response> TextInputHook;

    public virtual Response Rotation(ResponseRotationArgs e)
      => InvokeRotationRelay(this.RotationHook, e);

    public event Func<ResponseRotationArgs, Response> RotationHook;

    #endregion
  }
}
