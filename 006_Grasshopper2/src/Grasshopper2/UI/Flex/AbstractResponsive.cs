/*
 * Routes mouse, keyboard and text events from a bound control to a list of child responders, and
 * tracks which child holds capture. Every public Respond method except window selection calls
 * ChildResponse, which chooses the order of children to ask. HandleChildResponseFunction updates
 * capture from each answer, and InvokeChildResponseFunction calls the matching child method. An
 * object binds to one control at a time, and Release clears that link and its focus.
 */
using System;
using Eto.Forms;
using Grasshopper2.Extensions;

namespace Grasshopper2.UI.Flex;

public abstract class AbstractResponsive : IResponsive
{
  private enum EventType
  {
    Down,
    Move,
    Up,
    Click,
    DoubleClick,
    Wheel,
    KeyDown,
    KeyUp,
    TextInput
  }

  private bool _focus;
  /// <summary>
  /// Child that answered Capture most recently; it is asked first for every later event until it
  /// answers Release or is removed.
  /// </summary>
  private IResponsive? _captiveChild;
  /// <summary>
  /// Null when there are no children; RemoveChild resets it to null rather than leaving an empty
  /// array.
  /// </summary>
  private IResponsive[]? _children;

  public bool HasFocus
  {
    get => _focus;
    // HadFocus latches: once focus is granted it stays true, even after focus is lost or the
    // object is released.
    set
    {
      _focus = value;
      
      if (_focus)
        HadFocus = true;
    }
  }

  public bool HadFocus { get; private set; }
  public IFlexControl? Control { get; private set; }
  public virtual bool IsInterruptable => true;
  
  public void Bind(IFlexControl control)
  {
    if (control is null)
      throw new ArgumentNullException(nameof(control));

    // Rebinding to the same control does nothing, so OnBind runs once per binding.
    if (ReferenceEquals(Control, control))
      return;
    
    if (Control is not null)
      throw new InvalidOperationException($"A response object may not be bound to more than one control.");

    Control = control;
    OnBind();
  }

  public void Release(IFlexControl control)
  {
    if (control is null)
      throw new ArgumentNullException(nameof(control));

    if (!ReferenceEquals(control, Control))
      throw new InvalidOperationException($"This object cannot be released by a control which did not bind it.");

    // OnRelease runs while Control still points at the releasing control, so overrides can still
    // use it.
    OnRelease();
    Control = null;
    HasFocus = false;
  }

  protected virtual void OnBind(){}
  protected virtual void OnRelease(){}

  /// <summary>
  /// Asks the captive child first; if it ignores the event, the remaining children are tried from
  /// last added to first, and the first answer that is not Ignored wins. Example: with children A,
  /// B and C and B captive, the order is B, C, A.
  /// </summary>
  private Response ChildResponse(EventArgs e, EventType type)
  {
    IResponsive[]? children = _children;
    if (children is null || children.Length == 0)
      return Response.Ignored;

    IResponsive? captiveChild = _captiveChild;
    if (captiveChild is not null)
    {
      Response response = HandleChildResponseFunction(e, type, captiveChild);
      if (response != Response.Ignored)
        return response;
    }

    for (int i = children.Length - 1; i >= 0; i--)
    {
      if (!ReferenceEquals(captiveChild, children[i]))
      {
        Response response = HandleChildResponseFunction(e, type, children[i]);
        if (response != Response.Ignored)
          return response;
      }
    }

    return Response.Ignored;
  }

  private Response HandleChildResponseFunction(EventArgs e, EventType type, IResponsive child)
  {
    Response response = InvokeChildResponseFunction(e, type, child);
    switch (response)
    {
      // Only the captive child can drop capture; a Release from any other child leaves the current
      // captive in place.
      case Response.Release:
        if (ReferenceEquals(_captiveChild, child))
          _captiveChild = null;
        
        return response;
      case Response.Capture:
        _captiveChild = child;
        return response;
      case Response.Ignored:
      case Response.Handled:
        return response;
      default:
        throw new ArgumentOutOfRangeException(nameof(response), response, null);
    }
  }

  /// <summary>
  /// Each EventType fixes the args subtype, and the public Respond methods pass matching args, so
  /// these casts hold.
  /// </summary>
  private Response InvokeChildResponseFunction(EventArgs e, EventType type, IResponsive child)
  {
    switch (type)
    {
      case EventType.Down:
        return child.RespondToMouseDown((MouseEventArgs) e);
      case EventType.Move:
        return child.RespondToMouseMove((MouseEventArgs) e);
      case EventType.Up:
        return child.RespondToMouseUp((MouseEventArgs) e);
      case EventType.Click:
        return child.RespondToMouseSingleClick((MouseEventArgs) e);
      case EventType.DoubleClick:
        return child.RespondToMouseDoubleClick((MouseEventArgs) e);
      case EventType.Wheel:
        return child.RespondToMouseWheel((MouseEventArgs) e);
      case EventType.KeyDown:
        return child.RespondToKeyDown((KeyEventArgs) e);
      case EventType.KeyUp:
        return child.RespondToKeyUp((KeyEventArgs) e);
      case EventType.TextInput:
        return child.RespondToTextInput((TextInputEventArgs) e);
      default:
        throw new ArgumentOutOfRangeException(nameof(type), type, null);
    }
  }

  public virtual Response RespondToMouseDown(MouseEventArgs e) => ChildResponse(e, EventType.Down);
  public virtual Response RespondToMouseMove(MouseEventArgs e) => ChildResponse(e, EventType.Move);
  public virtual Response RespondToMouseUp(MouseEventArgs e) => ChildResponse(e, EventType.Up);
  public virtual Response RespondToMouseSingleClick(MouseEventArgs e) => ChildResponse(e, EventType.Click);
  public virtual Response RespondToMouseDoubleClick(MouseEventArgs e) => ChildResponse(e, EventType.DoubleClick);
  public virtual Response RespondToMouseWheel(MouseEventArgs e) => ChildResponse(e, EventType.Wheel);
  public virtual Response RespondToWindowSelect(WindowSelectionEventArgs e) => Response.Ignored;
  public virtual Response RespondToKeyDown(KeyEventArgs e) => ChildResponse(e, EventType.KeyDown);
  public virtual Response RespondToKeyUp(KeyEventArgs e) => ChildResponse(e, EventType.KeyUp);
  public virtual Response RespondToTextInput(TextInputEventArgs e) => ChildResponse(e, EventType.TextInput);

  public bool AddChild(IResponsive? child)
  {
    if (child is null)
      return false;
    
    if (_children is null)
      _children = [child];
    else
    {
      // Duplicates are rejected by reference and return false without changing the list; new
      // children go at the end, which puts them first in dispatch order.
      foreach (IResponsive existing in _children)
      {
        if (ReferenceEquals(existing, child))
          return false;
      }
      
      _children = _children.Insert(_children.Length, child);
    }

    return true;
  }
  
  public bool RemoveChild(IResponsive? child)
  {
    // Capture is dropped before the lookup, so a removed child stops getting events even if it was
    // captive.
    if (ReferenceEquals(_captiveChild, child))
      _captiveChild = null;
    
    if (child is null)
      return false;

    if (_children is null)
      return false;
    
    for (int i = 0; i < _children.Length; i++)
    {
      if (ReferenceEquals(_children[i], child))
      {
        _children = _children.RemoveAt(i);

        if (_children.Length == 0)
          _children = null;
        return true;
      }
    }

    return false;
  }
}
