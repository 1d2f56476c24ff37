using System;
using Eto.Drawing;

namespace Grasshopper2.UI.Icon.Vector;

///<summary>Vector shape within an icon.</summary>
public interface IShape : IStateDependent, GrasshopperIO.IStorable {
  /// <summary>
  /// Shape that can be drawn, glued into a path and written out as SVG path code.
  /// </summary>
  void Draw(IconContext context, VectorStyle style);
  void Glue(IconContext context, GraphicsPath path);
  string SvgPathCode { get; }
}

///<summary>Object which changes with icon states.</summary>
public interface IStateDependent : GrasshopperIO.IStorable {
  /// <summary>
  /// Called with the name and value of a state, so that the object can match its look to that
  /// state.
  /// </summary>
  void Update(string stateName, double value);
}
