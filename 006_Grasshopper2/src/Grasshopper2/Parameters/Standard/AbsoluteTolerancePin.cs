/*
 * Pin that supplies an absolute tolerance for fuzzy calculations, whose four named presets hold
 * negative code numbers rather than real tolerances. Its default is the Rhino code, and during
 * solving ProcessResult swaps each code for a concrete tolerance before base processing runs.
 */
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino;
using System;

namespace Grasshopper2.Parameters.Standard {
  [IoId("00000000-0f7d-494e-a35f-84f8485680df")]
  [Author("ObleDor")]
  public sealed class AbsoluteTolerancePin : Pin<double> {
    public static readonly Guid Id = GrasshopperIO.IO.GetIoId(typeof(AbsoluteTolerancePin));

    /// <summary>
    /// ProcessResult only inspects values below zero, so these negative codes cannot collide with
    /// any non-negative tolerance a user types in.
    /// </summary>
    private const int RhinoTolerance = -1;
    private const int TightTolerance = -2;
    private const int MediumTolerance = -3;
    private const int LooseTolerance = -4;

    public AbsoluteTolerancePin()
    : base(new Nomen("Absolute Tolerance", "An absolute tolerance override for approximate or fuzzy calculations.", "Params", "Util", 100, Rank.Obscure)) {
      UserName = "abs";

      Presets.Add("Rhino", "Revert to current Rhino document absolute unit tolerance.", RhinoTolerance);
      Presets.Add("Tight", "Constant tolerance for high accuracy. One millionth of a unit.", TightTolerance);
      Presets.Add("Medium", "Constant tolerance for medium accuracy. One thousandth of a unit.", MediumTolerance);
      Presets.Add("Loose", "Constant tolerance for low accuracy. One hundredth of a unit.", LooseTolerance);

      Set(RhinoTolerance);
    }

    public AbsoluteTolerancePin(IReader reader)
      : base(reader) { }

    public override Guid PinTypeId => Id;

    protected override SolutionData ProcessResult(Solution solution, SolutionData intermediateResult) {
      var doc = RhinoDoc.ActiveDoc;

      // When the data is not a tree of doubles, the cast yields null and the result reaches base
      // processing unchanged.
      var tree = intermediateResult.Tree() as Data.Tree<double>;
      if (tree is not null) {
        tree = tree.ConvertItems(d => {
          if (d < 0d) {
            // Example: -3 becomes 1E-3, and -1 becomes the active document's model absolute
            // tolerance, or 1E-4 when no document is active. Any other negative, such as -5, is
            // kept as it is.
            if (d == RhinoTolerance)
              return doc?.ModelAbsoluteTolerance ?? 1E-4;
            else if (d == TightTolerance)
              return 1E-6;
            else if (d == MediumTolerance)
              return 1E-3;
            else if (d == LooseTolerance)
              return 1E-2;
            else
              return d;
          } else
            return d;
        }, token: solution.Token);

        intermediateResult.SetTree(tree);
      }

      return base.ProcessResult(solution, intermediateResult);
    }
  }
}
