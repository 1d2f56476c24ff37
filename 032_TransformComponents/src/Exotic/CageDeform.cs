/*
 * Turns the target cage into a deformation relative to the source box and always outputs it. The
 * optional shape is deformed only when one is supplied.
 */
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace TransformComponents.Exotic
{
  [Author("JaneDoe")]
  [IoId("00000000-7289-4c74-9969-8e1098974ca4")]
  public sealed class CageDeform : Component, IPinCushion
  {
    public CageDeform() : base(
      new Nomen(
        "Cage Deform",
        "Create a cage deformation. If an input shape is provided, it will be deformed accordingly.",
        "Transform",
        "Exotic",
        20,
        Rank.Important))
    {
    }

    public CageDeform(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric(
        "Shape",
        "Sh",
        "Optional shape to deform.",
        Access.Item,
        Requirement.MayBeMissing);

      inputs.AddBox(
        "Source",
        "Sr",
        "Simple box representing the initial form.",
        Access.Item);

      inputs.AddCage(
        "Target",
        "Tr",
        "Twisted cage representing the final form.",
        Access.Item);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric(
       "Morphed Shape",
       "Sh",
       "Shape with applied deformation.",
       Access.Item);

      outputs.AddDeform(
          "Deformation",
          "Df",
          "Cage morph deformation.",
          Access.Item);
    }

    /// <summary>
    /// Absolute tolerance is the only pin this component declares.
    /// </summary>
    IEnumerable<System.Guid> IPinCushion.SupportedPins
    {
      get
      {
        yield return AbsoluteTolerancePin.Id;
      }
    }

    protected override void Process(IDataAccess access)
    {
      // The result of GetIPear records whether the optional shape was supplied, and it later
      // decides whether output 0 is set.
      bool iAny = access.GetIPear(0, out IPear pAny);
      access.GetItem(1, out Box source);
      access.GetItem(2, out Cage target);

      // The type is namespace-qualified because this component class is also named CageDeform.
      Grasshopper2.Types.Shapes.CageDeform morph = target.ToMorph(source);

      access.SetItem(1, morph);

      // The morph is cast to Deform so that TryTransform applies it as a deformation; when no
      // shape is supplied, output 0 stays unset.
      if (iAny)
        access.SetPear(
          0,
          access.TryTransform(pAny, (Deform)morph));
    }
  }
}
