using GrasshopperIO;

namespace Grasshopper2.Animation
{
  /// <summary>
  /// Interface for animation states that must additionally support serialization/deserialization.
  /// </summary>
  public interface IObjectState : IStorable
  {
    /// <summary>
    /// Draws the state inside the given bounds over the given background colour.
    /// </summary>
    void Display(Grasshopper2.Eto.Drawing.Context context, global::Eto.Drawing.RectangleF bounds, global::Eto.Drawing.Color background);
  }
}
