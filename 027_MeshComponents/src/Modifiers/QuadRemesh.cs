/*
 * Exposes RhinoCommon quad remeshing as components. QuadRemesh reads each remeshing setting from
 * its own input and fills a QuadRemeshParameters object. QuadRemeshOld reads its settings from a
 * single options tuple parsed by QuadRemeshOptions. Both accept a mesh, or anything SurfaceBroker
 * can turn into a Brep, and can optionally pass guide curves. They output the remeshed result with
 * rebuilt normals plus its face count. The three enums supply input choices, and two of them are
 * forwarded as integers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Fields;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Types.Shapes;
using MeshComponents.Modifiers.Options;

using Rhino.Geometry;

namespace MeshComponents.Modifiers;

/// <summary>
/// Forwarded to PreserveMeshArrayEdgesMode as its integer value, so member order sets the value
/// sent: None is 0 and AllBoundaries is 3. Reordering the members changes behaviour.
/// </summary>
public enum QuadRemeshEdgeBehaviour
{
  None,
  ToleranceAngle,
  ToleranceConcavity,
  AllBoundaries
}

/// <summary>
/// Cast to int for GuideCurveInfluence, so declaration order fixes the values: Approximate 0, Align
/// 1, Ignore 2.
/// </summary>
public enum QuadRemeshGuideInfluence
{
  Approximate,
  Align,
  Ignore
}

/// <summary>
/// Translated member by member into QuadRemeshSymmetryAxis; None leaves that parameter at its
/// default.
/// </summary>
public enum QuadRemeshSymmetry
{
  None,
  X,
  Y,
  Z
}

[IoId("00000000-e7a7-4dd7-b7cb-5d67bfc2a2a0")]
[Author("ObleDor")]
public sealed class QuadRemesh : ModularComponent
{
  public QuadRemesh() : base(new Nomen("Quad Remesh", "Create a new quad mesh based on an existing shape.", "Mesh", "Topology", 1, Rank.Normal, null))
  {
  }

  public QuadRemesh(IReader reader) : base(reader)
  {
  }

  /// <summary>
  /// Inputs are added in the order Process reads them: index 0 is the shape, and indices 1 to 9
  /// follow the declarations below. The icon assignments at the end rely on the same numbering.
  /// </summary>
  protected override void AddInputs(ModularInputAdder inputs)
  {
    var shape = new Tube(Plane.WorldXY, 5, 4, 2, 0.5);
    inputs.RegularAdder.AddGeneric("Shape", "Sh", "Base shape. Must be either a mesh or a surface.", Access.Item).Set(shape)!.Display = ObjectDisplay.Hidden;

    // Count and length are alternatives. Process uses the count whenever it is present and reads
    // the length only when the count is missing.
    inputs.AddInteger("Target Count", "Tc", "Optional target quad count. When unset, the 'Target Length' will be used instead.", "Reduction", OpenColor.Teal4, Access.Item, Requirement.MayBeMissing)!.Set(2_000);
    inputs.AddNumber("Target Length", "Tl", "Optional target edge length. When unset, the 'Target Count' will be used instead.", "Reduction", OpenColor.Teal5, Access.Item, Requirement.MayBeMissing)!.Set(1.0);

    inputs.AddHiddenInteger("Adaptive Size", "As", "A number between zero and one hundred controlling how quad sizes change depending on curvature.", "Adaptive", OpenColor.Lime5, Access.Item, Requirement.MustExist)!.Set(50);
    inputs.AddHiddenBoolean("Adaptive Count", "Ac", "If true, allows high curvature areas to affect the target quad count.", "Adaptive", OpenColor.Lime6, Access.Item, Requirement.MustExist)!.Set(true);

    inputs.AddHiddenEnum<QuadRemeshEdgeBehaviour>("Maintain Edges", "Me", "Specifies how surface edges are maintained during remeshing.", "Orientation", OpenColor.Yellow6, QuadRemeshEdgeBehaviour.None, Access.Item, Requirement.MustExist);
    inputs.AddHiddenBoolean("Maintain Creases", "Mc", "If true, sharp creases in the underlying surface are maintained.", "Orientation", OpenColor.Yellow7, Access.Item, Requirement.MustExist)!.Set(true);
    inputs.AddHiddenCurve("Guide Curves", "Gd", "Optional guide curves for local remeshing directions.", "Orientation", OpenColor.Yellow8, Access.Twig, Requirement.MayBeMissing);
    inputs.AddHiddenEnum<QuadRemeshGuideInfluence>("Guide Influence", "Gf", "Guide curve influence behaviour.", "Orientation", OpenColor.Yellow9, QuadRemeshGuideInfluence.Approximate, Access.Item, Requirement.MustExist);

    inputs.AddHiddenEnum<QuadRemeshSymmetry>("Symmetry", "Sy", "Symmetry axis to apply during remeshing.", "Orientation", OpenColor.Pink6, QuadRemeshSymmetry.None, Access.Item, Requirement.MustExist); 

    // Icon keys are set per input, so these indices must stay in step with the order of the Add
    // calls above.
    inputs[1].CustomValues.Set("__icon", "QuadCount");
    inputs[2].CustomValues.Set("__icon", "QuadLength");
    inputs[3].CustomValues.Set("__icon", "QuadAdaptiveSize");
    inputs[4].CustomValues.Set("__icon", "QuadAdaptiveCount");
    inputs[5].CustomValues.Set("__icon", "QuadMaintainEdges");
    inputs[6].CustomValues.Set("__icon", "QuadMaintainCreases");
    inputs[7].CustomValues.Set("__icon", "QuadGuideCurves");
    inputs[8].CustomValues.Set("__icon", "QuadGuideInfluence");
    inputs[9].CustomValues.Set("__icon", "QuadSymmetry");
  }

  protected override void AddOutputs(ModularOutputAdder outputs)
  {
    outputs.RegularAdder.AddMesh("Mesh", "Ms", "Resulting mesh.", Access.Item);
    outputs.RegularAdder.AddInteger("Count", "Cn", "Final number of mesh facets.", Access.Item);
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out object shape);

    // Properties left unset keep the defaults of QuadRemeshParameters.
    QuadRemeshParameters parameters = new();

    // GetItem reports whether a value arrived, which makes the count optional. Only one of the two
    // sizing properties is set per run.
    if (access.GetItem(1, out int count))
    {
      parameters.TargetQuadCount = count;
    }
    else
    {
      access.GetItem(2, out double length);
      parameters.TargetEdgeLength = length;
    }

    access.GetItem(3, out int size);
    parameters.AdaptiveSize = size;

    access.GetItem(4, out bool adaptive_count);
    parameters.AdaptiveQuadCount = adaptive_count;

    access.GetItem(6, out bool hard_edges);
    parameters.DetectHardEdges = hard_edges;

    access.GetItem(5, out QuadRemeshEdgeBehaviour edge_handling);
    parameters.PreserveMeshArrayEdgesMode = (int) edge_handling;

    access.GetItem(8, out QuadRemeshGuideInfluence influence);
    parameters.GuideCurveInfluence = (int) influence;

    Curve[] guides = null;

    // Null items and curves that CurveBroker cannot convert are dropped. If nothing remains,
    // guides stays null, so the overloads without curves are called.
    access.GetITwig(7, out var guide_twig);
    if (guide_twig != null)
    {
      guides = CurveBroker.ToRhinoCurves(guide_twig.NonNullItems).ToArray().RemoveAll(c => c == null);

      if (guides.IsNullOrEmpty())
      {
        guides = null;
      }
    }

    access.GetItem(9, out QuadRemeshSymmetry symmetry);
    switch (symmetry)
    {
      case QuadRemeshSymmetry.X:
        parameters.SymmetryAxis = QuadRemeshSymmetryAxis.X;
        break;
      case QuadRemeshSymmetry.Y:
        parameters.SymmetryAxis = QuadRemeshSymmetryAxis.Y;
        break;
      case QuadRemeshSymmetry.Z:
        parameters.SymmetryAxis = QuadRemeshSymmetryAxis.Z;
        break;
      default:
        break;
    }

    Mesh output = null;
    // Meshes are remeshed directly, and any other shape goes through SurfaceBroker. A failed
    // conversion ends the run with an error and no outputs set.
    if (shape is Mesh mesh)
    {
      if (guides == null)
      {
        output = mesh.QuadRemesh(parameters);
      }
      else
      {
        output = mesh.QuadRemesh(parameters, guides);
      }
    }
    else
    {
      var brep = SurfaceBroker.ToBrep(shape);

      if (brep == null)
      {
        access.AddError("Invalid Input", "The input shape must be either a mesh or a surface.");
        return;
      }

      if (guides == null)
      {
        output = Mesh.QuadRemeshBrep(brep, parameters);
      }
      else
      {
        output = Mesh.QuadRemeshBrep(brep, parameters, guides);
      }
    }

    // A null result from the remesher is reported as an error, and no outputs are set.
    if (output == null)
    {
      access.AddError("Failed Remesh", "The remeshing failed to yield a result.");
      return;
    }

    output.RebuildNormals();

    access.SetItem(0, output);
    // The face count is read from the finished mesh, so it reports the actual number rather than
    // the requested target.
    access.SetItem(1, output.Faces.Count);
  }
}

/// <summary>
/// Marked Obsolete. It takes all remeshing settings as a single tuple instead of separate inputs
/// and otherwise follows the same mesh-or-surface flow.
/// </summary>
[Obsolete]
[IoId("00000000-b119-496d-a7e2-e448f07702b4")]
[Author("ObleDor")]
public sealed class QuadRemeshOld : Component
{
  public QuadRemeshOld() : base(new Nomen("Quad Remesh", "Create a new quad mesh based on an existing shape.", "Mesh", "Topology", 1, Rank.Normal, null))
  {
  }

  public QuadRemeshOld(IReader reader) : base(reader)
  {
  }

  protected override void AddInputs(InputAdder inputs)
  {
    // The default options are a count of 500 with creases maintained. They are built by growing an
    // empty tuple one named entry at a time.
    var options = NTuple.Empty;
    options = options.Grow("count", 500);
    options = options.Grow("maintain-creases", true);

    var shape = new Tube(Plane.WorldXY, 5, 4, 2, 0.5);
    // Unlike the newer component, this one meshes the default tube up front.
    inputs.AddGeneric("Shape", "Sh", "Base shape. Must be either a mesh or a surface.", Access.Item)!.Set(shape.ToMesh(60, 1, 1)).Display = ObjectDisplay.Hidden;
    inputs.AddTuple("Options", "Op", "Quad remeshing options. These can be created using a dedicated component.", Access.Item)!.Set(options);

    inputs.AddCurve("Guides", "Gd", "Optional guide curves for local remeshing directions.", Access.Twig, Requirement.MayBeMissing);
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddMesh("Mesh", "Ms", "Resulting mesh.", Access.Item);
    outputs.AddInteger("Count", "Cn", "Final number of mesh facets.", Access.Item);
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out object shape);
    access.GetItem(1, out NTuple options);
    access.GetITwig(2, out var guides);

    QuadRemeshParameters parameters;
    // Parsing failures are caught and shown as an error that names the options input and appends
    // the parser's message. No outputs are set.
    try
    {
      parameters = QuadRemeshOptions.Parse(options);
    }
    catch (Exception e)
    {
      access.AddError("Invalid Remesh Options.", $"The '{access.NameIn(1)}' input contains invalid remeshing options: {e.Message}");
      return;
    }

    Mesh output = null;

    if (IsMesh(shape, out var mesh))
    {
      // Guides count as absent when the twig is missing, empty, or converts to no usable curves.
      // Each of these cases calls the overload without curves.
      if (guides == null || guides.ItemCount == 0)
      {
        output = mesh.QuadRemesh(parameters);
      }
      else
      {
        var edge_curves = CurveBroker.ToRhinoCurves(guides.NonNullItems).ToArray().RemoveAll(c => c == null);
        if (edge_curves.IsNullOrEmpty())
        {
          output = mesh.QuadRemesh(parameters);
        }
        else
        {
          output = mesh.QuadRemesh(parameters, edge_curves);
        }
      }
    }
    else if (IsBrep(shape, out var brep))
    {
      if (guides == null || guides.ItemCount == 0)
      {
        output = Mesh.QuadRemeshBrep(brep, parameters);
      }
      else
      {
        var edge_curves = CurveBroker.ToRhinoCurves(guides.NonNullItems).ToArray().RemoveAll(c => c == null);
        if (edge_curves.IsNullOrEmpty())
        {
          output = Mesh.QuadRemeshBrep(brep, parameters);
        }
        else
        {
          output = Mesh.QuadRemeshBrep(brep, parameters, edge_curves);
        }
      }
    }
    else
    {
      access.AddError("Invalid Input", "The input shape must be either a mesh or a surface.");
      return;
    }

    if (output == null)
    {
      access.AddError("Failed Remesh", "The remeshing failed to yield a result.");
      return;
    }

    output.RebuildNormals();

    access.SetItem(0, output);
    access.SetItem(1, output.Faces.Count);
  }

  /// <summary>
  /// A plain type test written in Try form, so Process can chain it with IsBrep.
  /// </summary>
  private static bool IsMesh(object shape, out Mesh mesh)
  {
    if (shape is Mesh m)
    {
      mesh = m;
      return true;
    }

    mesh = null;
    return false;
  }


  /// <summary>
  /// Succeeds whenever SurfaceBroker produces a Brep. Because IsMesh runs first, a Mesh never
  /// reaches this conversion.
  /// </summary>
  private static bool IsBrep(object shape, out Brep brep)
  {
    brep = SurfaceBroker.ToBrep(shape);
    return brep != null;
  }
}
