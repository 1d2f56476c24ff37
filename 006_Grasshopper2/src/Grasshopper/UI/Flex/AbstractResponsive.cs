using System;
using Grasshopper.Extensions;

namespace Grasshopper.UI.Flex
{
  /// <summary>
  /// Basic implementation of the IResponsive interface.
  /// </summary>
  public abstract class AbstractResponsive : IResponsive
  {
    #region interface

    private bool _focus;
    public bool HasFocus
    {
      get => _focus;

      // HadFocus latches true. Clearing focus, including on Release, never resets it.
      set
      {
        _focus = value;
        if (_focus)
          HadFocus = true;
      }
    }

    /// <summary>
    /// Indicates whether this object at some point during its lifetime possessed focus or not.
    /// </summary>
    public bool HadFocus { get; private set; }

    /// <summary>
    /// Associated control.
    /// </summary>
    public IFlexControl Control
    {
      get; private set;
    }

    /// <summary>
    /// Virtual 'IsInterruptable' property. Returns true by default.
    /// </summary>
    public virtual bool IsInterruptable
    {
      get { return true; }
    }

    /// <summary>
    /// Associate this IResponsive object with a control. If this object was already bound
    /// to the same control, the call has no effect.
    /// </summary>
    public void Bind(IFlexControl control)
    {
      if (control == null)
        throw new ArgumentNullException("control");

      // Compared by reference, so only the same control instance counts as a duplicate.
      if (Control == control)
        return; // ok to ignore duplicate binding requests

      if (Control != null)
        throw new InvalidOperationException("A response object may not be bound to more than one control.");

      Control = control;
      OnBind();
    }

    /// <summary>
    /// Undo a control association.
    /// </summary>
    public void Release(IFlexControl control)
    {
      if (control == null)
        throw new ArgumentNullException("control");

      if (control != Control)
        throw new InvalidOperationException("This object cannot be released by a control which did not bind it.");

      // OnRelease runs while Control still refers to the releasing control, so overrides can use
      // it.
      OnRelease();
      Control = null;

      HasFocus = false;
    }

    protected virtual void OnBind()
    {}

    protected virtual void OnRelease()
    {}


    /// <summary>
    /// The captive child is asked first. The others are then tried from the end of the array back
    /// to the start, which means from most recently added to oldest. The first non-Ignored response
    /// stops dispatch. A captive child that ignores the event is not asked again.
    /// </summary>
    private Response ChildResponse(EventArgs e, EventType type)
    {
      // Local copies let a handler add or remove children during dispatch without affecting this
      // loop, because those calls replace the array instead of modifying it.
      var children = _children;
      if (children == null || children.Length == 0)
        return Response.Ignored;

      var captive = _captiveChild;
      if (captive != null)
      {
        var response = HandleChildResponseFunction(e, type, captive);
        if (response != Response.Ignored) return response;
      }

      for (int i = children.Length - 1; i >= 0; i--)
      {
        if (captive == children[i])
          continue;

        var response = HandleChildResponseFunction(e, type, children[i]);
        if (response != Response.Ignored) return response;
      }

      return Response.Ignored;
    }

    private Response HandleChildResponseFunction(EventArgs e, EventType type, IResponsive child)
    {
      var result = InvokeChildResponseFunction(e, type, child);
      switch (result)
      {
        case Response.Ignored:
          break;
        case Response.Handled:
          break;
        // Release clears capture only if this child holds it. Release from a non-captive child
        // still ends dispatch as a non-Ignored response.
        case Response.Release:
          if (_captiveChild == child)
            _captiveChild = null;
          break;
        // Capture makes the child the first recipient of all later event types, not just the
        // current one, until it releases or is removed.
        case Response.Capture:
          _captiveChild = child;
          break;
        default:
          throw new ArgumentOutOfRangeException("response", result, null);
      }

      return result;
    }
    private enum EventType
    {
      Down, Move, Up, Click, DoubleClick, Wheel, KeyDown, KeyUp, TextInput
    }

    private Response InvokeChildResponseFunction(EventArgs e, EventType type, IResponsive child)
    {
      switch (type)
      {
        case EventType.Down:
          // The cast matches the EventType chosen by the public Respond method, so each type
          // always arrives with its matching args class.
          return child.RespondToMouseDown((Eto.Forms.MouseEventArgs)e);
        case EventType.Move:
          return child.RespondToMouseMove((Eto.Forms.MouseEventArgs)e);
        case EventType.Up:
          return child.RespondToMouseUp((Eto.Forms.MouseEventArgs)e);
        case EventType.Click:
          return child.RespondToMouseSingleClick((Eto.Forms.MouseEventArgs)e);
        case EventType.DoubleClick:
          return child.RespondToMouseDoubleClick((Eto.Forms.MouseEventArgs)e);
        case EventType.Wheel:
          return child.RespondToMouseWheel((Eto.Forms.MouseEventArgs)e);
        case EventType.KeyDown:
          return child.RespondToKeyDown((Eto.Forms.KeyEventArgs)e);
        case EventType.KeyUp:
          return child.RespondToKeyUp((Eto.Forms.KeyEventArgs)e);
        case EventType.TextInput:
          return child.RespondToTextInput((Eto.Forms.TextInputEventArgs)e);
        default:
          throw new ArgumentOutOfRangeException("type", type, null);
      }
    }


    /// <summary>
    /// Responsives respond to screen messages sequentially: captured object first, then
    /// children from front to back. Overloads can easily implement their own messaging system.
    /// </summary>
    public virtual Response RespondToMouseDown(Eto.Forms.MouseEventArgs e)
    {
      return ChildResponse(e, EventType.Down);
    }

    /// <summary>
    /// Responsives respond to screen messages sequentially: captured object first, then
    /// children from front to back. Overloads can easily implement their own messaging system.
    /// </summary>
    public virtual Response RespondToMouseMove(Eto.Forms.MouseEventArgs e)
    {
      return ChildResponse(e, EventType.Move);
    }

    /// <summary>
    /// Responsives respond to screen messages sequentially: captured object first, then
    /// children from front to back. Overloads can easily implement their own messaging system.
    /// </summary>
    public virtual Response RespondToMouseUp(Eto.Forms.MouseEventArgs e)
    {
      return ChildResponse(e, EventType.Up);
    }

    /// <summary>
    /// Responsives respond to screen messages sequentially: captured object first, then
    /// children from front to back. Overloads can easily implement their own messaging system.
    /// </summary>
    public virtual Response RespondToMouseSingleClick(Eto.Forms.MouseEventArgs e)
    {
      return ChildResponse(e, EventType.Click);
    }

    /// <summary>
    /// Responsives respond to screen messages sequentially: captured object first, then
    /// children from front to back. Overloads can easily implement their own messaging system.
    /// </summary>
    public virtual Response RespondToMouseDoubleClick(Eto.Forms.MouseEventArgs e)
    {
      return ChildResponse(e, EventType.DoubleClick);
    }

    /// <summary>
    /// Responsives respond to screen messages sequentially: captured object first, then
    /// children from front to back. Overloads can easily implement their own messaging system.
    /// </summary>
    public virtual Response RespondToMouseWheel(Eto.Forms.MouseEventArgs e)
    {
      return ChildResponse(e, EventType.Wheel);
    }

    /// <summary>
    /// Window selection is never forwarded to children. Overrides must route it themselves.
    /// </summary>
    public virtual Response RespondToWindowSelect(WindowSelectionEventArgs e)
    {
      return Response.Ignored;
    }

    public virtual Response RespondToKeyDown(Eto.Forms.KeyEventArgs e)
    {
      return ChildResponse(e, EventType.KeyDown);
    }

    public virtual Response RespondToKeyUp(Eto.Forms.KeyEventArgs e)
    {
      return ChildResponse(e, EventType.KeyUp);
    }

    public virtual Response RespondToTextInput(Eto.Forms.TextInputEventArgs e)
    {
      return ChildResponse(e, EventType.TextInput);
    }

    /// <summary>
    /// Adds child object to this IResponsive object's list of children.
    /// The child will thereby be a candidate for message handling. If the child already existed,
    /// the function silently ignores the request. Children are not bound or un-bound on add-remove,
    /// this is the responsibility of client code.
    /// </summary>
    /// <param name="child">The object to add to this object's list of children</param>
    /// <returns>Returns true if the child object was added (it was not already present), false otherwise</returns>
    public bool AddChild(IResponsive child)
    {
      // A null child is rejected without an exception.
      if (child == null)
        return false;

      if (_children == null)
      {
        // Adding builds a new array each time instead of growing it in place. The newest child
        // goes at the end, so it is asked first during dispatch.
        _children = new[] { child };
      }
      else
      {
        // Duplicates are detected by reference.
        for (int i = 0; i < _children.Length; i++)
          if (_children[i] == child)
            return false;

        _children = _children.Insert(_children.Length, child);
      }

      return true;
    }

    /// <summary>
    /// Removes child object from this IResponsive object's list of children. The child
    /// will not longer be a candidate for message handling. If the child did not already exist,
    /// the function silently ignores the request.
    /// </summary>
    /// <param name="child">The object to remove from this object's list of children</param>
    /// <returns>Returns true if the child object was removed, false otherwise</returns>
    public bool RemoveChild(IResponsive child)
    {
      // Capture is cleared even when the child is not in the list. Passing null also clears
      // capture, because a null comparison matches when nothing is captured.
      if (_captiveChild == child)
        _captiveChild = null;

      if (child == null)
        return false;

      if (_children == null)
        return false;

      for (int i = 0; i < _children.Length; i++)
      {
        if (_children[i] == child)
        {
          _children = _children.RemoveAt(i);
          // An empty list is stored as null, which ChildResponse and AddChild both treat as "no
          // children".
          if (_children.Length == 0)
            _children = null;

          return true;
        }
      }

      return false;
    }

    #endregion
    #region implementation

    private IResponsive _captiveChild;
    private IResponsive[] _children;

    #endregion
  }
}
