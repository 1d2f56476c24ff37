/*
 * Stores an editor window's position relative to its screen's working area, together with its
 * client size, so it can be saved and reopened. GetBoundedWindow turns the relative position back
 * into an absolute one on the current screen. It returns Empty when no screen contains that point.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Serialization;

namespace RhinoCodeEditor.Models;

public class WorkspaceEditorWindow : ISerializable
{
  public static WorkspaceEditorWindow Empty { get; } = new();


  public Point Location { get; private set; } = Point.Empty;

  public Size Size { get; private set; } = Size.Empty;


  [DataConstructor]
  public WorkspaceEditorWindow() { }

  /// <summary>
  /// A zero size forces the location to Point.Empty.
  /// </summary>
  public WorkspaceEditorWindow(Point location, Size size) 
  {
    Location = size.IsZero ? Point.Empty : location;
    Size = size;
  }

  public WorkspaceEditorWindow(Form form)
  {
    // Uses the owner's screen when the form has one. For example, a form at (2020, 100) on a
    // screen whose working area starts at (1920, 0) is stored with location (100, 100).
    var screen = form.Owner?.Screen ?? form.Screen;
    Location = form.ClientSize.IsZero
      ? Point.Empty
      : form.Location - (Point)screen.WorkingArea.TopLeft;
    Size = form.ClientSize;
  }


  public WorkspaceEditorWindow GetBoundedWindow(Form form)
  {
    var initialScreen = form.Owner?.Screen ?? form.Screen;
    // The returned location is absolute again. A stored (100, 100) on a screen whose working area
    // starts at (1920, 0) becomes (2020, 100), provided some screen's working area contains that
    // point.
    if (AdjustForDesktop(Location, initialScreen,
      out var adjustedPoint, out _))
      return new WorkspaceEditorWindow(adjustedPoint!.Value, Size);

    return Empty;
  }

  static bool AdjustForDesktop(Point location, Screen screen, out Point? adjustedPoint, 
    out Screen? adjustedScreen)
  {
    adjustedScreen = null;
    adjustedPoint = null;

    var possible = (Point)screen.WorkingArea.TopLeft + location;
    // Any screen may match, not only the starting one, but only the point is used by
    // GetBoundedWindow.
    var newScreen = Screen.Screens.FirstOrDefault(s
      => s.WorkingArea.Contains(possible));
    if (newScreen is not null)
    {
      adjustedScreen = newScreen;
      adjustedPoint = possible;
      return true;
    }
    return false;
  }

  // comparisons
  public static bool operator !=(WorkspaceEditorWindow left, WorkspaceEditorWindow right)
  {
    return !(left == right);
  }

  public static bool operator ==(WorkspaceEditorWindow left, WorkspaceEditorWindow right)
  {
    if (left is null)
      return right is null;
    return left.Equals(right);
  }

  public bool Equals(WorkspaceEditorWindow? other)
  {
    if (other is null)
      return false;
    // Equality compares Location and Size only.
    return Location == other.Location && Size == other.Size;
  }

  public override bool Equals(object? obj)
  {
    return Equals(obj as WorkspaceEditorWindow);
  }

  public override int GetHashCode()
  {
    return unchecked((17 * 23) + Location.GetHashCode()) * 23 + Size.GetHashCode();
  }

  public void Read(IReader reader)
  {
    // The TryReadInt32 results are not checked, so for a missing key the location or size takes
    // whatever value each call outputs.
    reader.TryReadInt32("x", out var x);
    reader.TryReadInt32("y", out var y);
    Location = new Point(x, y);

    reader.TryReadInt32("width", out var width);
    reader.TryReadInt32("height", out var height);
    Size = new Size(width, height);
  }

  public void Write(IWriter writer)
  {
    // Location (0, 0) and an empty size are not written.
    if (Location != Point.Empty)
    {
      writer.WriteInt32("x", Location.X);
      writer.WriteInt32("y", Location.Y);
    }
    if (Size != Size.Empty)
    {
      writer.WriteInt32("width", Size.Width);
      writer.WriteInt32("height", Size.Height);
    }
  }
}
