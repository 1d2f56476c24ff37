using Eto.Drawing;
using Grasshopper.Extensions;
using GrasshopperIO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper.Doc
{
  /// <summary>
  /// Represents a view label on the document canvas.
  /// </summary>
  public sealed class NamedView : IStorable, IComparable<NamedView>
  {
    private readonly RectangleF? _focus;

    /// <summary>
    /// Initializes a new instance of the <see cref="NamedView"/> class.
    /// </summary>
    /// <param name="category">Category of the named view (required, cannot be empty or null).</param>
    /// <param name="name">Name of the named view (required, cannot be empty or null).</param>
    /// <param name="frame">Focus frame.</param>
    public NamedView([NotNull] string category, [NotNull] string name, RectangleF frame)
    {
      // Null arguments become empty strings rather than throwing.
      Category = category ?? string.Empty;
      Name = name ?? string.Empty;

      _focus = frame;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="NamedView"/> class.
    /// </summary>
    /// <param name="category">Category of the named view (required, cannot be empty or null).</param>
    /// <param name="name">Name of the named view (required, cannot be empty or null).</param>
    /// <param name="objects">List of objects to be framed.</param>
    public NamedView([NotNull] string category, [NotNull] string name, IEnumerable<Guid> objects)
    {
      Category = category ?? string.Empty;
      Name = name ?? string.Empty;
      // The objects are copied once here. An empty sequence is rejected because the view would
      // then have nothing to frame.
      Objects = objects.ToArray();
      if (Objects.Length == 0) { throw new ArgumentException("At least a single object is required."); }
    }

    /// <summary>
    /// Constructs a named view from a storage node.
    /// </summary>
    /// <param name="reader">Reader to deserialise from.</param>
    /// <exception cref="StorableException">The supplied chunk does not contain a NamedView definition.</exception>
    public NamedView(IReader reader)
    {
      Name = reader.String((Name)"Name");
      Category = reader.String((Name)"Category");

      // Missing or unreadable entries become null instead of failing. Only the absence of both a
      // frame and objects is an error.
      try { Objects = reader.GuidArray((Name)"Objects"); } catch { Objects = null; }
      try { _focus = reader.EtoRectangleF((Name)"Frame"); } catch { _focus = null; }
      if (!Frame.HasValue && Objects.IsNullOrEmpty()) { throw new StorableException("A named view requires either a focus frame or a list of objects."); }
    }

    /// <summary>
    /// Serialises this named view to <paramref name="writer"/>.
    /// </summary>
    /// <param name="writer">Writer to serialise with.</param>
    public void Store(IWriter writer)
    {
      writer.String((Name)"Name", Name);
      writer.String((Name)"Category", Category);
      if (Frame.HasValue) { writer.EtoRectangleF((Name)"Frame", Frame.Value); }
      if (!Objects.IsNullOrEmpty()) { writer.GuidArray((Name)"Objects", Objects); }
    }

    /// <summary>
    /// Gets the name of this NamedView; i.e. "Main page."
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Gets the category of this NamedView, i.e. "BHoM."
    /// </summary>
    public string Category { get; }

    /// <summary>
    /// Returns the focus frame of this NamedView. If there is no focus frame, it returns null.
    /// </summary>
    [CanBeNull]
    public RectangleF? Frame => _focus;

    /// <summary>
    /// Null when the view was built from a frame. A stored frame takes precedence over objects when
    /// resolving.
    /// </summary>
    [CanBeNull]
    public Guid[] Objects { get; }

    /// <summary>
    /// Returns a focus rectangle or bounding box of the tree of objects.
    /// </summary>
    /// <param name="doc">Document to base the bounding box calculation on.</param>
    /// <param name="rectangle">Rectangle of interest.</param>
    /// <returns>Boolean true on success, or false on failure.</returns>
    public bool ResolveRectangle(Document doc, out RectangleF rectangle)
    {
      if (Frame.HasValue)
      {
        rectangle = Frame.Value;
        // Enforces a minimum 10 by 10 size around the original centre, so a degenerate frame still
        // gives a usable zoom target. For example, width 4 centred at x=50 becomes x=45, width 10.
        if (rectangle.Width < 10.0f)
        {
          rectangle.X = rectangle.MiddleX - 5.0f;
          rectangle.Width = 10.0f;
        }
        if (rectangle.Height < 10.0f)
        {
          rectangle.Y = rectangle.MiddleY - 5.0f;
          rectangle.Height = 10.0f;
        }
        return true;
      }

      if(!Objects.IsNullOrEmpty())
      {
        rectangle = RectangleF.Empty;
        // Ids not found in the document are skipped. If none are found the method fails rather
        // than returning an empty rectangle.
        foreach(var objId in Objects)
        {
          var obj = doc.Objects.Find(objId);
          if(obj != null)
          {
            if(rectangle.IsEmpty)
            { rectangle = obj.Attributes.Bounds; }
            else
            {
              rectangle.Union(obj.Attributes.Bounds);
            }
          }
        }

        if (rectangle.IsEmpty)
          return false;

        rectangle = rectangle.AdjustSides(20, 20); // add a small margin
        return true;
      }

      rectangle = RectangleF.Empty;
      return false;
    }

    /// <summary>
    /// Categories compare case-insensitively, while names within a category compare
    /// case-sensitively.
    /// </summary>
    public int CompareTo(NamedView other)
    {
      int comparison = string.Compare(Category, other.Category, StringComparison.OrdinalIgnoreCase);
      return comparison != 0 ? comparison : string.Compare(Name, other.Name, StringComparison.Ordinal);
    }
  }
}
