using System;
using Eto.Drawing;
using Grasshopper2.Display;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Skinning;
using GrasshopperIO;

namespace Grasshopper2.Doc
{
  /// <summary>
  /// Object attributes, used to manage the area a graphical object occupies within the <see cref="Canvas"/>.
  /// </summary>
  public interface IAttributes
  {
    /// <summary>
    /// Gets the master object that owns these attributes.
    /// </summary>
    IDocumentObject Owner { get; }

    /// <summary>
    /// Gets the canvas-specific top-left corner of the attributes boundings box.
    /// </summary>
    PointF Pivot { get; set; }

    /// <summary>
    /// Gets the canvas-specific boundings box of these attributes.
    /// This describes the 'physical' bounds of the attributes.
    /// </summary>
    RectangleF Bounds { get; }

    /// <summary>
    /// Gets the canvas-specific  aggregated boundings box of these attributes.
    /// This describes all 'virtual' and physical bounds of attributes.
    /// </summary>
    RectangleF AggregateBounds { get; }

    /// <summary>
    /// Move the object by a relative distance.
    /// </summary>
    /// <param name="dx"></param>
    /// <param name="dy"></param>
    void Move(float dx, float dy);

    /// <summary>
    /// Checks whether a point is within the bounds of the attributes.
    /// </summary>
    bool IsCoincident(PointF point);

    /// <summary>
    /// Test whether any area of the attributes is intersected by a box.
    /// </summary>
    bool Intersects(RectangleF box);

    /// <summary>
    /// Check whether the bounds of the attributes are fully enclosed by the provided box.
    /// </summary>
    bool IsContained(RectangleF box);

    /// <summary>
    /// Indicate whether the object has special tooltips for a particular point.
    /// </summary>
    bool ShowTooltipAt(PointF point);

    /// <summary>
    /// Method fires when a double-click is detected inside the physical bounds.
    /// </summary>
    bool HandleDoubleClick(PointF point);

    /// <summary>
    /// Client aims to connect another object to an existing object with a wire,
    /// indicating whether this object can accept wire ends, and if true, whether that end
    /// comes from the beginning of a wire (a sender), or the end of a wire (a receiver).
    /// </summary>
    bool Snappable { get; }

    /// <summary>
    /// Calculates the layout of this object on a certain <see cref="Shape"/>.
    /// </summary>
    void Layout(Shape shape);

    /// <summary>
    /// Indicate that anything caching old <see cref="Layout(Shape)"/> results is now invalid,
    /// and recalculations and <see cref="Skin"/> results are now out-of-date.
    /// Note that this method is not concerned with the object model; see <see cref="InvalidateDisplay"/> for that.
    /// </summary>
    void InvalidateLayout();

    /// <summary>
    /// Flag object display to be recomputed. Old information will not be thrown away,
    /// but recalculations for new data will take place.
    /// </summary>
    void InvalidateDisplay();

    /// <summary>
    /// Draw the object onto the canvas.
    /// </summary>
    void Draw(Grasshopper2.Eto.Drawing.Context context, Skin skin);
  }
}
