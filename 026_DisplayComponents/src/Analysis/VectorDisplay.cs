/*
 * Passes vectors through unchanged while attaching display metadata to each non-null one. That
 * metadata can be an anchor point, a stroke weight, an arrow style, and a colour taken from a
 * gradient over the vector lengths, optionally reshaped by a function first. Each optional input
 * is applied in its own pass over one shared metadata array. Inputs with fewer items than vectors
 * repeat their last item. Null input entries are flagged once and skipped by every pass, and the
 * vectors, metadata and flags are then assembled into the output twig.
 */
using System;
using System.Collections.Generic;
using Eto.Forms;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Display;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Functions;
using Grasshopper2.UI;
using Grasshopper2.UI.InputPanel;
using GrasshopperIO;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Render;

namespace DisplayComponents.Analysis
{
  [IoId("00000000-08e4-41b9-ab23-c36018777f94")]
  [Author("ObleDor")]
  public sealed class VectorDisplay : ModularComponent
  {
    public VectorDisplay()
      : base(new Nomen("Vector Display","Draw vectors with the available display styling options.","Display","Visuals",1,Rank.Normal))
    {
    }
    public VectorDisplay(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(ModularInputAdder inputs)
    {
      // The default data places 50 unit-sphere points scaled to radius 3, each with a radial
      // vector of length 2(1+z), so a point at z = 1 gets length 4 and one at z = -1 gets length
      // 0.
      PseudoRandom.FibonacciUnitSphere(50,out var x,out var y,out var z);
      var po = new Point3d[x.Length];
      var vo = new Vector3d[x.Length];
      for (int i = 0; i < x.Length; i++)
      {
        po[i] = 3 * new Point3d(x[i],y[i],z[i]);
        vo[i] = 2 * (1+z[i]) * new Vector3d(x[i],y[i],z[i]);
      }

      inputs.RegularAdder.AddVector("Vectors","Vc","Vectors to style.",access:Access.Twig,requirement:Requirement.MustExist).Set(vo);
      inputs.RegularAdder.AddPoint("Anchors","Pt","Optional vector anchor points. If not specified, the incoming vectors must already have anchors.",access:Access.Twig,requirement:Requirement.MayBeMissing).Set(po);
      inputs.AddHiddenEnum<ArrowStyle>("Style","St","Optional vector shape style.","Shape",OpenColor.Cyan4,requirement:Requirement.MayBeMissing);
      inputs.AddHiddenNumber("Weights","Wg","Optional line weights for each vector.","Shape",OpenColor.Teal4,access:Access.Twig,requirement:Requirement.MayBeMissing);
      inputs.AddGradient("Gradient","Gr","Optional gradient to apply to vector lengths.","Colour",OpenColor.Yellow6,requirement:Requirement.MayBeMissing).Set(StandardGradients.Matter.WithAutomaticLimits());
      inputs.AddHiddenFunction("Function","Fn","Optional function to apply to vector lengths prior to gradient colouring.","Colour",OpenColor.Yellow7,requirement:Requirement.MayBeMissing).Set(new IdentityFunction());
    }

    protected override void AddOutputs(ModularOutputAdder outputs)
    {
      outputs.RegularAdder.AddVector("Vectors","Vs","Styled vectors.",Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetTwig(0,out Twig<Vector3d> inputs);
      var anchorActive = access.GetTwig(1,out Twig<Point3d> anchors) && anchors.LeafCount > 0;
      var arrowActive = access.GetItem<ArrowStyle>(2,out var arrow);
      var weightActive = access.GetTwig(3,out Twig<double> weights) && weights.LeafCount > 0;
      var gradientActive = access.GetItem(4,out Gradient gradient);
      var functionActive = access.GetItem(5,out Function function);

      // ok[i] is set true for null input entries; every later pass skips those slots, and the
      // flags go into the output twig alongside the vectors.
      var ok = new bool[inputs.LeafCount];
      var vs = new Vector3d[inputs.LeafCount];
      var md = new MetaData[inputs.LeafCount];

      for (int i = 0; i < vs.Length; i++)
      {
        if(inputs.NullAt(i))
        {
          ok[i] = true;
          continue;
        }
        ok[i] = false;
        vs[i] = inputs.ItemAt(i);
        // Metadata already on an input vector is kept, so each pass adds to or removes from what
        // the vector already carried.
        md[i] = inputs.MetaAt(i) ?? MetaData.Empty;
      }

      if(anchorActive)
      {
        for (int i = 0; i < vs.Length; i++)
        {
          if(ok[i]) continue;
          // Clamping repeats the last anchor: with 3 anchors and 5 vectors, vectors 3 and 4 both
          // use anchor 2.
          var index = Math.Min(i,anchors.LeafCount-1);
          // A null anchor strips any anchor the vector already had, whereas an invalid anchor
          // below only warns and leaves the existing one in place.
          if(anchors.NullAt(index)) {md[i] = md[i].Remove(StandardNames.Display.Anchor); continue;}
          var anchor = anchors.ItemAt(index);
          if(!anchor.IsValid) {access.AddWarning("Invalid Anchor","Vector anchor points must be valid coordinates. Invalid anchors will be ignored."); continue;}
          md[i] = md[i].Add(StandardNames.Display.Anchor,anchor);
        }
      }

      if(weightActive)
      {
        for (int i = 0; i < vs.Length; i++)
        {
          if(ok[i]) continue;
          var index = Math.Min(i,weights.LeafCount-1);
          if(weights.NullAt(index)) {md[i] = md[i].Remove(StandardNames.Display.Stroke); continue;}
          var weight = weights.ItemAt(index);
          // NaN, infinite and negative weights are rejected with a warning, while zero is
          // accepted.
          if(!RhinoMath.IsValidDouble(weight) || weight < 0) {access.AddWarning("Invalid Weight","Vector stroke weights must be valid, positive numbers."); continue;}
          md[i] = md[i].Add(StandardNames.Display.Stroke,weight);
        }
      }

      if(arrowActive)
      {
        for (int i = 0; i < vs.Length; i++)
        {
          if(ok[i]) continue;
          md[i] = md[i].Add(StandardNames.Display.Arrow,(int)arrow);
        }
      }

      if(gradientActive)
      {
        // Because min starts above max, the test min <= max only holds once at least one valid
        // magnitude has been found.
        var max = double.NegativeInfinity;
        var min = double.PositiveInfinity;
        var mags = new double[inputs.LeafCount];
        for (int i = 0; i < vs.Length; i++)
        {
          if(ok[i]) continue;
          var mag = vs[i].Length;
          // The function reshapes the length before the range is measured, so the gradient limits
          // follow the transformed values.
          if(functionActive) mag = function.Y(mag);
          if(RhinoMath.IsValidDouble(mag)) {mags[i] = mag; max = Math.Max(max,mag); min = Math.Min(min,mag);}
          else {mags[i] = double.NaN;}
        }

        if(min <= max)
        {
          // The observed range is passed to the gradient's automatic remapping; for example,
          // lengths from 0 to 4 give min 0 and max 4.
          gradient = gradient.RemapAutomatic(min,max);
          for (int i = 0; i < vs.Length; i++)
          {
            if(ok[i] || double.IsNaN(mags[i])) continue;
            // A vector whose value the gradient cannot colour keeps its other metadata but gets no
            // colour.
            if(!gradient.ColourAt(mags[i],out var colour)) continue;
            md[i] = md[i].Add(StandardNames.Display.Colour,colour);
          }
        }
        
      }

      access.SetTwig(0,Garden.TwigFromList(vs,md,ok));
    }
  }
}
