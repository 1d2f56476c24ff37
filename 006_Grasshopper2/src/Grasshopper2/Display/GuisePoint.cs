/*
 * Holds an immutable point decoration of colour, size and symbol, any of which may be unset, and
 * turns it into Rhino point display attributes. With and Without methods return changed copies,
 * Resolve fills members from a fallback, and Attributes builds its Rhino object on first access
 * and then reuses it, which holds because no member can change.
 */
using System;
using GrasshopperIO;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Skinning;
using Rhino.Display;

namespace Grasshopper2.Display
{
  /// <summary>
  /// A remedial set of settings used for point decoration in the canvas.
  /// </summary>
  [IoId("00000000-1A12-4741-AEDF-14433B596F8A")]
  public sealed class GuisePoint : IStorable
  {
    public GuisePoint(Color colour, float size, Symbol symbol)
    {
      this.Colour = colour;
      this.Size = size;
      this.Symbol = symbol;
    }
    public GuisePoint(GrasshopperIO.IReader reader)
    {
      this.Colour = reader.EtoColor("Colour");
      // Data may carry the size under Radius instead of Size, and with neither key the standard
      // point size is used; Store writes only Size, so a point read from Radius is saved back
      // under Size.
      if (reader.HasItem("Size"))
        this.Size = reader.Number32("Size");
      else if (reader.HasItem("Radius"))
        this.Size = reader.Number32("Radius");
      else
        this.Size = Defaults.PointSizeStandard;
      // The stored integer is cast straight to Symbol; a value matching no named case falls to the
      // default branch of the Attributes switch.
      this.Symbol = (Symbol)reader.Integer32("Symbol");
    }

    public void Store(GrasshopperIO.IWriter writer)
    {
      writer.EtoColor("Colour", Colour);
      writer.Number32("Size", Size);
      writer.Integer32("Symbol", (int)Symbol);
    }


    /// <summary>
    /// <para>A positive Unit/Screen dependent height marker.</para>
    /// </summary>
    public float Size { get; }
    public bool HasSize => !float.IsNaN(Size);

    public Color Colour { get; }
    public bool HasColour => Colour != Defaults.UnsetColour;

    public Symbol Symbol { get; }
    public bool HasSymbol => Symbol != Symbol.Unset;

    /// <summary>
    /// Rhino Attributes.
    /// </summary>
    public DisplayPointAttributes Attributes
    {
      get
      {
        if (_atts is null)
        {
          DisplayPointAttributes a = new DisplayPointAttributes();
          if (HasSymbol)
          {
            switch (Symbol)
            {
              case Symbol.Unset:
                a.PointStyle = PointStyle.Default;
                break;
              case Symbol.Circle:
                a.PointStyle = PointStyle.RoundSimple;
                break;
              case Symbol.Square:
                a.PointStyle = PointStyle.Simple;
                a.RotationRadians = 0;
                break;
              case Symbol.Diamond:
                a.PointStyle = PointStyle.Simple;
                // 0.5 * π / 2 is π/4, a 45 degree turn that stands the square on a corner.
                a.RotationRadians = (float)(0.5 * Math.PI / 2);
                break;
              case Symbol.Plus:
                a.PointStyle = PointStyle.X;
                // The X style turned by the same 45 degrees shows as a plus.
                a.RotationRadians = (float)(0.5 * Math.PI / 2);
                break;
              case Symbol.Cross:
                a.PointStyle = PointStyle.X;
                a.RotationRadians = 0;
                break;
              default:
                a.PointStyle = (PointStyle)8;
                a.RotationRadians = 0;
                break;
            }
          }

          if (HasSize)
            a.Diameter = Size * Screen.PrimaryScreen.LogicalPixelSize;

          if (HasColour)
            a.FillColor = Colour.ToGdi();

          _atts = a;
        }

        return _atts;
      }
    }
    private DisplayPointAttributes _atts;

    public GuisePoint WithColour(Color colour) => new GuisePoint(colour, Size, Symbol);
    public GuisePoint WithSize(float size) => new GuisePoint(Colour, size, Symbol);
    public GuisePoint WithSymbol(Symbol symbol) => new GuisePoint(Colour, Size, symbol);
    public GuisePoint WithoutColour() => new GuisePoint(Defaults.UnsetColour, Size, Symbol);
    public GuisePoint WithoutSize() => new GuisePoint(Colour, Defaults.UnsetNumber, Symbol);
    public GuisePoint WithoutSymbol() => new GuisePoint(Colour, Size, Symbol.Unset);

    internal static GuisePoint Resolve(GuisePoint basis, GuisePoint fallback)
    {
      Color colour = basis.Colour;
      float size = basis.Size;
      Symbol symbol = basis.Symbol;

      // Each basis member goes by ref to Defaults.Resolve with the matching fallback member, which
      // may overwrite it; the result is a new instance and neither input is changed.
      Defaults.Resolve(ref colour, fallback.Colour);
      Defaults.Resolve(ref size, fallback.Size);
      Defaults.Resolve(ref symbol, fallback.Symbol);

      return new GuisePoint(colour, size, symbol);
    }
  }
}
