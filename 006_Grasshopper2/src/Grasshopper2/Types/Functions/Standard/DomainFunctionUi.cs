/*
 * Edits a DomainFunction with the base function at index 0 and a pair of grips for each interval:
 * a start grip at +k and an end grip at −k linked to it. Every grip moves only horizontally along
 * a shared height, _level, which SetupDrawing keeps at the vertical middle of the graph frame.
 * CreateFromArguments pairs each positive grip with its negative partner to form intervals.
 * Inserting adds a new pair, removal works through start grips only, and DrawHints hatches the
 * uncovered parts.
 */
using System;
using System.Collections.Generic;

using Eto.Drawing;
using Eto.Forms;

using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;

using GrasshopperIO;

using Rhino.Geometry;

namespace Grasshopper2.Types.Functions.Standard;

[IoId("00000000-5a24-421e-8161-1667a22bdfcf")]
internal sealed class DomainFunctionUi : FunctionUi<DomainFunction>
  {
  //***************************************************************************
  public DomainFunctionUi(DomainFunction function)
    : base(function,AbstractIcon.FromName("DomainFunction"))
    {
    Arguments.AddReferent(
      0,
      int.MinValue,
      new("F","Base function"),
      UiNumber.Standard(-10.0M,10.0M),
      function.F);
    for(int i = 0; i<function.Domains.Length; i++)
      {
      var b = function.Domains[i];
      var index = i+1;
      // Interval i gets index i+1 because index 0 is taken by F; e.g. the second interval uses
      // grips 2 and −2.
      Arguments.AddVector(index,Nomen0(index),new(b.T0,_level)).Motion = GripMotion.Horizontal;
      // The end grip names the start index as its second argument and is drawn with a line from
      // its parent, which visually joins the pair.
      Arguments.AddVector(-index,index,Nomen1(index),new(b.T1,_level),GripShape.SolidDisc,GripFlourish.LineFromParent)
        .Motion = GripMotion.Horizontal;
      }
    }

  //***************************************************************************
  public DomainFunctionUi(IReader reader)
    : base(reader)
    {
    // Reapplies horizontal-only motion to every loaded grip, as the other constructor does when it
    // creates them.
    foreach(var v in Arguments.AllVectors) v.Motion = GripMotion.Horizontal;
    }

  //***************************************************************************
  static Nomen Nomen0(int index)
    => new($"{index}₀","Start of " + index.ToEnglishOrdinal() + " domain.");

  //***************************************************************************
  static Nomen Nomen1(int index)
    => new($"{index}₁","End of " + index.ToEnglishOrdinal() + " domain.");

  //***************************************************************************
  protected override DomainFunction CreateFromArguments()
    {
    var intrvls = new List<Interval>();
    foreach(var v0 in Arguments.AllVectors)
      {
      // Only positive indices start an interval. A start grip without a matching −index grip is
      // skipped, and a pair dragged out of order gives an interval whose start exceeds its end.
      if(v0.Index>0)
        {
        if(Arguments[-v0.Index] is VectorArgument v1)
          intrvls.Add(new(v0.Location.X,v1.Location.X));
        }
      }
    return new(Arguments[0].ToFunction(),intrvls.ToArray());
    }

  //***************************************************************************
  protected override bool VariableArguments => true;

  //***************************************************************************
  public override bool CanInsertVector(Point2d location,out Point2d actualLocation)
    {
    // Insertion is allowed anywhere, and the clicked location is kept as is.
    actualLocation = location;
    return true;
    }

  //***************************************************************************
  public override bool TryInsertVector(Point2d location)
    {
    // Events are suspended while both grips are added, so one OnArgumentsAdded call reports the
    // complete pair. If the lowest unused index is 3, grips 3 and −3 land at x and x+1.
    int index = Arguments.LowestUnusedIndex();
    Arguments.SuspendEvents = true;
    Arguments.AddVector(index,Nomen0(index),new(location.X,_level)).Motion = GripMotion.Horizontal;
    Arguments.AddVector(-index,index,Nomen1(index),new(location.X+1.0,_level),GripShape.SolidDisc,GripFlourish.LineFromParent)
      .Motion = GripMotion.Horizontal;
    Arguments.SuspendEvents = false;
    Arguments.OnArgumentsAdded(new int[] { index,-index });
    return true;
    }

  //***************************************************************************
  protected override bool CanRemoveVector(VectorArgument vector)
    => vector.Index>0;

  //***************************************************************************
  public override bool TryRemoveVectors(VectorArgument[] vectors)
    {
    bool result = false;
    foreach(var v in vectors)
      {
      // Stops once two or fewer vector arguments remain, so the last start/end pair is never
      // deleted.
      if(Arguments.VectorCount<=2) break;
      if(v.Index>0)
        {
        result = true;
        Arguments.Delete(v.Index,true);
        }
      }
    return result;
    }

  //***************************************************************************
  double _level;

  //***************************************************************************
  public override void SetupDrawing(FunctionGraphics graphics,bool animate = true)
    {
    // The grip height is the midpoint of the frame's Y range; e.g. a frame from −2 to 4 gives 1.
    double y0 = 0.5*graphics.Frame.Y.Min+0.5*graphics.Frame.Y.Max;
    
    // Grips move only when the midpoint actually changes. The function captured before the moves
    // is put back with OverrideFunctionCache, so this purely visual shift keeps the current
    // function.
    if(!_level.Equals(y0))
      {
      _level = y0;
      var func = Func;
      foreach(var v in Arguments.AllVectors)
        v.TryAssignValue(new(v.Location.X,y0));
      OverrideFunctionCache(func);
      }
    base.SetupDrawing(graphics,animate);
    }

  //***************************************************************************
  public override void DrawHints(FunctionGraphics graphics)
    {
    base.DrawHints(graphics);
    var func = Func;
    if(func is null) return;
    var region = func.Region;
    // Nothing is hatched for an empty or a full region.
    if(region.IsEmpty) return;
    if(region.IsFull) return;

    // The negated region is the complement, and each of its intervals is hatched as an excluded
    // span.
    var region_ = -region;
    for(int i = 0; i<region_.IntervalCount; i++)
      {
      region_.IntervalBoundaries(i,out var t0,out var t1);
      DrawHatch(graphics,t0,t1);
      }
    }

  //***************************************************************************
  void DrawHatch(FunctionGraphics graphics,double t0,double t1)
    {
    // Spans entirely left or right of the visible x range are skipped, and the rest are clipped to
    // the frame.
    if(t1<=graphics.Frame.X.Min) return;
    if(t0>=graphics.Frame.X.Max) return;
    var t0_ = Math.Max(t0,graphics.Frame.X.Min);
    var t1_ = Math.Min(t1,graphics.Frame.X.Max);

    // The hatch is a band 20 pixels tall, centred on the pixel row of _level where the grips sit.
    float y0 = (float)graphics.Frame.Y.PixelAt(_level) - 10.0f;
    float y1 = y0+20.0f;
    float t0p = (float)graphics.Frame.X.PixelAt(t0_);
    float t1p = (float)graphics.Frame.X.PixelAt(t1_);

    graphics.Context.Graphics.FillMotif(
      RectangleF.FromSides(t0p,y0,t1p,y1),
      MotifFlavour.Lines,
      strength:MotifStrength.Medium,
      colour:TintFor(graphics.Background));
    }
  }
