/*
 * Models exponential decay. The value holds at Y0 up to X0 and then halves every HalfLife units of
 * x. DecayFunction stores its three parameters and supplies DecayDerivative, an analytic
 * derivative built from the same parameters. DecayFunctionUi shows the start point as a vector
 * grip and the half-life as a scalar, and rebuilds a DecayFunction from them on every edit.
 */
using System;

using Eto.Drawing;
using Eto.Forms;

using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;

using GrasshopperIO;

using Rhino.Geometry;

namespace Grasshopper2.Types.Functions.Standard;

/// <summary>
/// The stored keys "X0", "Y0" and "HalfLife" written by Store must match those read by the IReader
/// constructor.
/// </summary>
[IoId("00000000-886d-4f8c-a763-bde59b97ea82")]
public class DecayFunction : FunctionWithCaching
  {
  //***************************************************************************
  public DecayFunction() : this(0.0,1.0,1.0)
    { }

  //***************************************************************************
  public DecayFunction(double x0,double y0,double halfLife)
    : base(_name)
    {
    X0 = x0;
    Y0 = y0;
    HalfLife = halfLife;
    }

  //***************************************************************************
  public override void Store(IWriter writer)
    {
    writer.Number64("X0",X0);
    writer.Number64("Y0",Y0);
    writer.Number64("HalfLife",HalfLife);
    }

  //***************************************************************************
  public DecayFunction(IReader reader)
    : base(_name)
    {
    X0 = reader.Number64("X0");
    Y0 = reader.Number64("Y0");
    HalfLife = reader.Number64("HalfLife");
    }

  //***************************************************************************
  internal static readonly Nomen _name = new("Decay","Function modelling exponential decay due to halflifes.",chapter:"Functions",section:"Statistics",slot:2);

  //***************************************************************************
  public override FunctionUi Ui => new DecayFunctionUi(this);

  //***************************************************************************
  public double X0 { get; }

  //***************************************************************************
  public double Y0 { get; }

  //***************************************************************************
  public double HalfLife { get; }

  //***************************************************************************
  public override void DomainEstimate(
    out double x0,
    out double x1,
    out double y0,
    out double y1)
    {
    x0 = X0;
    // The estimated domain spans five half-lives, by which the value is down to 1/32 of Y0; e.g.
    // X0=0 and HalfLife=2 give x from 0 to 10.
    x1 = x0+5.0*HalfLife;
    AutoCoDomain(x0,x1,out y0,out y1);
    }

  //***************************************************************************
  public override double Y(double x)
    {
    // For every x up to and including X0 the curve is flat at Y0.
    if(x<=X0) return Y0;
    // t counts elapsed half-lives; e.g. X0=0, Y0=1, HalfLife=1 and x=2 give t=2, so Y=0.25. A
    // negative half-life makes t negative, and the value grows instead.
    var t = (x-X0)/HalfLife;
    return Y0*Math.Pow(2.0,-t);
    }

  //***************************************************************************
  protected override Function EmitDerivative()
    => new DecayDerivative(X0,Y0,HalfLife);

  //***************************************************************************
  [IoId("00000000-3985-4c9a-a6a1-29265ecb08fa")]
  public sealed class DecayDerivative: FunctionWithCaching
    {
    /// <summary>
    /// This equals 1/ln 2, so the slope factor ln 2 / HalfLife is 1/(Log2Reciprocal*HalfLife).
    /// </summary>
    const double Log2Reciprocal = 1.4426950408889634;

    //*************************************************************************
    public DecayDerivative(
      double x0,
      double y0,
      double halfLife)
      : base(new Nomen(
        name: "Decay Derivative",
        info: "The derivative of a halflife decay function.",
        slot: 0,
        rank: Rank.Hidden))
      {
      X0 = x0;
      Y0 = y0;
      HalfLife = halfLife;
      }

    //*************************************************************************
    public override void Store(IWriter writer)
      {
      // Uses the same keys as the outer function's Store.
      writer.Number64("X0",X0);
      writer.Number64("Y0",Y0);
      writer.Number64("HalfLife",HalfLife);
      }

    //*************************************************************************
    public DecayDerivative(IReader reader)
      : base(_name)
      {
      X0 = reader.Number64("X0");
      Y0 = reader.Number64("Y0");
      HalfLife = reader.Number64("HalfLife");
      }

    //*************************************************************************
    public double X0 { get; }

    //*************************************************************************
    public double Y0 { get; }

    //*************************************************************************
    public double HalfLife { get; }

    //*************************************************************************
    public override double Y(double x)
      {
      // The derivative is zero over the flat part, including X0 itself, even though the slope just
      // past X0 is already −Y0·ln 2/HalfLife.
      if(x<=X0) return 0.0;
      // E.g. Y0=1 and HalfLife=1 give a slope of about −0.693 just past X0, and half of that one
      // unit later.
      var t = (x-X0)/HalfLife;
      // The slope per unit of x is -ln 2 / HalfLife times the value.
      return Y0*(-1.0/(Log2Reciprocal*HalfLife))*Math.Pow(2.0,-t);
      }
    }
  }

[IoId("00000000-9323-49f0-b4b5-6c7ab918ba6d")]
class DecayFunctionUi: FunctionUi<DecayFunction>
  {
  //***************************************************************************
  public DecayFunctionUi(DecayFunction function)
    : base(function,AbstractIcon.FromName("DecayFunction"))
    {
    // Vector index 0 holds the start point (X0,Y0), and scalar index 1 holds the half-life;
    // CreateFromArguments looks both up by these indices.
    Arguments.AddVector(
      0,
      new("T","Start of decay process."),
      new(function.X0,function.Y0));
    Arguments.AddScalar(
      1,
      0,
      new("Halflife","Halflife duration."),
      new UiNumber(2,(decimal)function.HalfLife,0.01M,100.0M)).CanBeReferenced = false;
    }

  //***************************************************************************
  public DecayFunctionUi(IReader reader)
    : base(reader)
    { }

  //***************************************************************************
  protected override DecayFunction CreateFromArguments()
    {
    var vector = Arguments.FindVector(0);
    var halflife = Arguments.FindScalar(1);
    // The scalar's decimal value is cast back to double to become the new half-life.
    return new DecayFunction(vector.Location.X,vector.Location.Y,(double)halflife.Number.Value);
    }
  }
