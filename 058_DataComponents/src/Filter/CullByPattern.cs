/*
 * Removes list items paired with true in a boolean pattern and reports how many were removed.
 * Empty or all-null patterns are errors. Null entries are dropped before use, and a single-value
 * pattern is handled directly as either keep everything or remove everything.
 */
using System.Linq;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;


namespace DataComponents.Filter
{
  [IoId("00000000-CD07-429e-A2F2-50D9357D34FA")]
  [Author("JDoe")]
  public sealed class CullByPattern : Component
  {
    public CullByPattern()
    : base(new Nomen("Cull By Pattern", "Remove all indicated items from a list.", "Data", "Filter", 10, Rank.Normal))
    { }


    public CullByPattern(IReader reader)
    : base(reader)
    { }


    protected override void AddInputs(InputAdder inputs)
    {
      var tmpList = new object[] { "Apricot", "Banana", "Cherry", "Dewberry", "Eggplant" };
      inputs.AddGeneric("List", "Li", "List whose values to cull.", Access.Twig)
            .Set(tmpList);

      var tmpFlags = new bool[] { false, true };
      inputs.AddBoolean("Pattern", "Pt", "Culling pattern. Items paired up with the value `false` in the pattern are retained, while those paired up with the value `true` are culled.", Access.Twig)
            .Set(tmpFlags);
    }


    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Culled List", "Li", "List without the culled items.", Access.Twig);
      outputs.AddInteger("Count", "Ct", "Number of removed items.", Access.Item);
    }


    protected override void Process(IDataAccess access)
    {
      access.GetITwig(0, out ITwig data);
      access.GetTwig(1, out Twig<bool> pattern);


      // Input validation
      if (pattern.LeafCount == 0)
      {
        access.AddError($"The '{access.NameIn(1)}' input contains no values.", "The culling pattern must consist of at least one 'true' or 'false' value.");
        return;
      }

      if (pattern.LeafCount == pattern.NullCount)
      {
        access.AddError($"The '{access.NameIn(1)}' input contains only nulls.", "The culling pattern must consist of at least one 'true' or 'false' value.");
        return;
      }


      // Dropping nulls shifts later values left: the pattern false, null, true becomes false,
      // true, so the true then pairs with the second item rather than the third.
      var tmpPattern = pattern.NonNullItems.ToArray();

      if (tmpPattern.Length == 1)
      {
        // A single false/true is easy to pass on.
        if (tmpPattern[0])
        {
          access.SetTwig(0, Garden.ITwigEmpty());
          access.SetItem(1, data.LeafCount);
        }
        else
        {
          access.SetTwig(0, data);
          access.SetItem(1, 0);
        }
      }
      else
      {
        // Just cull items.
        var culled = data.RemovePattern(tmpPattern, RemovalMethod.RemoveWhenTrue);
        access.SetTwig(0, culled);
        access.SetItem(1, data.LeafCount - culled.LeafCount);
      }
    }
  }
}
