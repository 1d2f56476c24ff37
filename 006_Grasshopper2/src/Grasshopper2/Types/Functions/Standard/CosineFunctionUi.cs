/*
 * Edits a CosineFunction with two grips: a base where the cosine argument is zero, at height C+A,
 * and a unit half a period later at C−A. CosineFunction.FromPoints turns those two locations back
 * into the same A, B, C and D whenever D is not near zero.
 */
using System;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Functions.Standard;

[IoId("00000000-9058-48f9-833f-b974a5f9abde")]
class CosineFunctionUi : FunctionUi<CosineFunction>
{
  const float BezierToCosineOffset = (float)0.36425;

  public CosineFunctionUi(CosineFunction function) : base(function, AbstractIcon.FromName(nameof(CosineFunction)))
  {
    var nomenBase = new Nomen("Base", "Base vertex controlling the origin of the cosine wave.");
    var nomenUnit = new Nomen("Unit", "Unit vertex controlling the amplitude and frequency of the cosine wave.");

    var periodStartX = 0.0;
    var periodEndX = 0.0;
    // For a near-zero frequency, both grips sit at x=0.
    if (Math.Abs(function.D) > 1e-64)
    {
      periodStartX = function.B / function.D;
      periodEndX = (function.B + Math.PI) / function.D;
    }

    var argBase = new Point2d(periodStartX, function.C + function.A);
    var argUnit = new Point2d(periodEndX, function.C - function.A);

    Arguments.AddVector(0, nomenBase, argBase);
    Arguments.AddVector(1, 0, nomenUnit, argUnit, GripShape.SolidDisc, GripFlourish.BoxFromParent);
  }

  public CosineFunctionUi(IReader reader) : base(reader)
  {
  }

  protected override CosineFunction CreateFromArguments()
  {
    var argBase = Arguments.FindVector(0);
    var argUnit = Arguments.FindVector(1);
    return CosineFunction.FromPoints(argBase.Location, argUnit.Location);
  }
}
