/*
 * Contracts for vector icon shapes. IStateDependent updates itself from a named state value, and
 * IShape adds drawing with a VectorStyle, gluing into a GraphicsPath, emitting construction code
 * through a CodeBuilder, and exposing construction and SVG path text. Both are IStorable.
 */
using Eto.Drawing;
using Grasshopper.UI.Primitives;
using Grasshopper.Undo;
using Grasshopper.UI.Skinning;
using Brush = Eto.Drawing.Brush;
using Pen = Eto.Drawing.Pen;
using Point = Grasshopper.UI.Text.Point;
using GrasshopperIO;
using Grasshopper.Animation.Core;
using System.Collections.Concurrent;
using Grasshopper.UI.Grid;
using Grasshopper.UI.Slider;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Animation;
using Grasshopper.UI.ColourPicker.Models;
using Grasshopper.UI.Icon;
using Grasshopper.Expressions;
using Grasshopper.UI.Skinning.Preference.ColourScheme;

namespace Grasshopper.UI.Icon.Vector
{
  using Pancake.Core;

  public interface IShape : IStateDependent, IStorable
  {
    void Draw(IconContext context, VectorStyle style);
    void Glue(IconContext context, GraphicsPath path);
    void Build(CodeBuilder code, string builder);
    string Construct { get; }
    string SvgPathCode { get; }
  }

  public interface IStateDependent : IStorable
  {
    void Update(string stateName, double value);
  }
}
