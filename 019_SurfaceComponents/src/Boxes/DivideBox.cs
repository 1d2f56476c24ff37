/*
 * Splits a box into a grid of equal sub-boxes, xCount by yCount by zCount, all in the original box
 * plane. Each piece is tagged with its X, Y and Z grid indices as metadata, and all pieces go out
 * together as one twig. The local Slice function maps a cell index to a sub-interval of an axis
 * interval.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using GrasshopperIO;

using Rhino;
using Rhino.Geometry;

namespace SurfaceComponents.Boxes
{
  /// <summary>
  /// Divide a box array
  /// </summary>
  [IoId("00000000-6874-40A7-A826-92ADC0595C15")]
  [Author("ObleDor")]
  public sealed class DivideBox : Component
  {
    /// <summary>
    /// Instance a new <see cref="DivideBox"/> component.
    /// </summary>
    public DivideBox()
      : base(new Grasshopper2.UI.Nomen("Divide Box", "Divide a box into smaller boxes.",
        "Surface", "Primitive", 11))
    {
    }

    /// <summary>
    /// Instance a new <see cref="DivideBox"/> component.
    /// Used during de-serialisation.
    /// </summary>
    public DivideBox(IReader reader) : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      Box @default = new Box(Plane.WorldXY, new Interval(-2.0, 2.0), new Interval(-2.0, 2.0), new Interval(-2.0, 2.0));
      Parameter<Box> box = inputs.AddBox(
        "Base Box", "Bx", "Box to divide.");
      box.Set(@default);

      inputs.AddInteger(
        "X Count", "Nx", "Number of equal divisions in the box X direction.",
        new Grasshopper2.UI.UiInteger(4, 1, 100));
      inputs.AddInteger(
        "Y Count", "Ny", "Number of equal divisions in the box Y direction.",
        new Grasshopper2.UI.UiInteger(4, 1, 100));
      inputs.AddInteger(
        "Z Count", "Nz", "Number of equal divisions in the box Z direction.",
        new Grasshopper2.UI.UiInteger(1, 1, 100));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddBox("Boxes", "Bx",
        "Division boxes.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Box box);
      access.GetItem(1, out int xCount);
      access.GetItem(2, out int yCount);
      access.GetItem(3, out int zCount);

      // The counts pass through RectifyPositive before they size the array and drive the loops
      // below.
      access.RectifyPositive(ref xCount, "x count");
      access.RectifyPositive(ref yCount, "y count");
      access.RectifyPositive(ref zCount, "z count");

      // The loops run x outermost and z innermost, so a piece lands at ix * yCount * zCount + iy *
      // zCount + iz; a 2 by 2 by 1 grid yields (x, y) cells in the order (0,0), (0,1), (1,0),
      // (1,1).
      var pears = new Pear<Box>[xCount * yCount * zCount];
      int index = 0;

      for (int ix = 0; ix < xCount; ix++)
      {
        for (int iy = 0; iy < yCount; iy++)
        {
          for (int iz = 0; iz < zCount; iz++)
          {
            Box fragment = new Box(box.Plane, Slice(box.X, ix, xCount), Slice(box.Y, iy, yCount), Slice(box.Z, iz, zCount));

            MetaData meta = MetaData.Empty;
            meta = meta.Add("X", ix);
            meta = meta.Add("Y", iy);
            meta = meta.Add("Z", iz);

            pears[index++] = Garden.Pear(fragment, meta);
          }
        }
      }

      access.SetTwig(0, Garden.TwigFromPears(pears));

      // Local methods

      static Interval Slice(Interval interval, int index, int limit)
      {
        // The cell index and count become normalised parameters that ParameterAt maps onto the
        // interval, so the slices follow the interval's own direction; for [-2, 2] with limit 4
        // and index 1 this gives 0.25 and 0.5, and so the slice [-1, 0].
        double t0 = (double)(index + 0) / limit;
        double t1 = (double)(index + 1) / limit;

        t0 = interval.ParameterAt(t0);
        t1 = interval.ParameterAt(t1);

        return new Interval(t0, t1);
      }
    }
  }
}
