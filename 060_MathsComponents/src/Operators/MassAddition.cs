/*
 * Collapses every item of a list or a whole tree into one sum. Process looks at the input's
 * current access level and sends a twig to SumTwig or a tree to SumTree. Any other access level
 * gets an error. Both methods share one plan. Containers typed as double, int, BigInteger, bool or
 * Vector3d are summed directly in native arithmetic. Anything else is folded pairwise through
 * Grasshopper2.Arithmetic, starting from the first non-null item. A null or empty input leaves the
 * output unset.
 */
using System.Linq;
using System.Numerics;

using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;

using Grasshopper2.Documentation;

using Rhino.Geometry;

using Numeri = Grasshopper2.Types.Numeric;

namespace MathsComponents.Operators {
  /// <summary>
  /// Holds a component which adds all the values in a list or a tree together.
  /// </summary>
  [IoId("00000000-5a28-4b8f-9e8a-f71e5b276064"), Author("ObleDor")]
  public sealed class MassAddition : Grasshopper2.Components.Component {

    /// <summary>
    /// Initializes a new instance of the <see cref="MassAddition"/> class.
    /// </summary>
    public MassAddition ( ) : base ( new Nomen ( "Mass Addition", "Add all the values in a list or a tree together.", "Maths", "Operator", 10 ) ) {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MassAddition"/> class from a reader.
    /// </summary>
    /// <param name="reader"> An object that is currently deserializing.</param>
    public MassAddition ( IReader reader ) : base ( reader ) {
    }


    protected override void AddInputs(InputAdder inputs) {
      inputs.AddGeneric("Values", "Vl", "Values to add.", Access.Twig, Requirement.MustExist);
      inputs[0].AccessVariability = AccessVariability.None;
    }

    protected override void AddOutputs(OutputAdder outputs) {
      outputs.AddGeneric("Sum Total", "Σ", "Summation result.");
    }


    protected override void Process(IDataAccess access) {

      // The access level read at run time picks which summing method runs. Both write the single
      // output item.
      switch (access.AccessIn(0)) {

        case Access.Twig: access.GetITwig(0, out Grasshopper2.Data.ITwig twig); SumTwig(access, twig); break;
        case Access.Tree: access.GetITree(0, out Grasshopper2.Data.ITree tree); SumTree(access, tree); break;

        default: access.AddError($"The '{access.NameIn(0)}' input has an invalid access level.", $"The input must either have twig or a tree access level."); break;
      }

      return;
    }

    private static void SumTwig(IDataAccess access, Grasshopper2.Data.ITwig twig) {
      if (twig is null) return;
      // With no items, nothing is written, so the output stays empty instead of being zero.
      if (twig.ItemCount == 0) return;

      switch (twig) {

        case Grasshopper2.Data.Twig<double> c: {
          double total = default;
          foreach (var item in c.NonNullItems) total += item;
          access.SetItem(0, total);
          return;
        }

        // Ints are added into a BigInteger, so the total cannot wrap. For example, two
        // int.MaxValue items total 4294967294 rather than -2. The total goes through Simplify
        // before output.
        case Grasshopper2.Data.Twig<int> c: {
          var total = BigInteger.Zero;
          foreach (var item in c.NonNullItems) total += item;
          access.SetItem(0, total.Simplify());
          return;
        }

        case Grasshopper2.Data.Twig<BigInteger> c: {
          var total = BigInteger.Zero;
          foreach (var item in c.NonNullItems) total += item;
          access.SetItem(0, total.Simplify());
          return;
        }

        // Booleans are counted rather than added: [true, false, true] gives 2.
        case Grasshopper2.Data.Twig<bool> c: {
          int total = 0;
          foreach (var item in c.NonNullItems) if (item) total++;
          access.SetItem(0, total);
          return;
        }

        case Grasshopper2.Data.Twig<Vector3d> c: {
          var total = Vector3d.Zero;
          foreach (var item in c.NonNullItems) total += item;
          access.SetItem(0, total);
          return;
        }
      }



      // This generic path handles mixed types or any type the typed cases above do not match.
      object sum = null;

      foreach (var item in twig.NonNullItems) {

            // The first non-null item seeds the sum, with a bool turned into 1 or 0 so it can take
            // part in later arithmetic.
            if (sum is null) {
              sum = item switch{ 
                
                bool b => b ? 1 : 0, 
                _ => item };

              continue; 
            }

        try {
          var inew = Grasshopper2.Arithmetic.Apply ( Grasshopper2.Arithmetic.Operation.Add, sum, item );
          // A null result keeps the previous sum, so that item is skipped and an error is reported
          // for it.
          sum = inew ?? sum;

          if (inew is null) access.AddError ( "Failed arithmetic operation.", $"The '{sum.GetType().Format()}+{item.GetType().Format()}' operation yielded a null intermediate result and will be omitted from the final result." );
        }
        catch {
          // An exception also leaves the sum unchanged and skips the item. The remaining items are
          // still added.
          access.AddError ( "Failed arithmetic operation.", $"The '{sum.GetType().Format()}+{item.GetType().Format()}' operation yielded an error and will be omitted from the final result." );
        }
      }

      // If every addition fails, the output is the first non-null item, or its 1/0 form for a
      // bool.
      access.SetItem ( 0, sum );

      return;
    }

    /// <summary>
    /// Mirrors SumTwig over every item in every branch of the tree and yields one value for the
    /// whole tree, not one per branch.
    /// </summary>
    private static void SumTree(IDataAccess access, Grasshopper2.Data.ITree tree) {
      if (tree is null) return;
      if (tree.ItemCount == 0) return;


      switch (tree) {

        case Grasshopper2.Data.Tree<double> c: {
          double total = default;
          foreach (var item in c.NonNullItems) total += item;
          access.SetItem(0, total);
          return;
        }

        // As in the twig path, ints are widened to BigInteger before adding.
        case Grasshopper2.Data.Tree<int> c: {
          var total = BigInteger.Zero;
          foreach (var item in c.NonNullItems) total += item;
          access.SetItem(0, total.Simplify());
          return;
        }

        case Grasshopper2.Data.Tree<BigInteger> c: {
          var total = BigInteger.Zero;
          foreach (var item in c.NonNullItems) total += item;
          access.SetItem(0, total.Simplify());
          return;
        }

        // Counts true items across all branches.
        case Grasshopper2.Data.Tree<bool> c: {
          int total = 0;
          foreach (var item in c.NonNullItems) if (item) total++;
          access.SetItem(0, total);
          return;
        }

        case Grasshopper2.Data.Tree<Vector3d> c: {
          var total = Vector3d.Zero;
          foreach (var item in c.NonNullItems) total += item;
          access.SetItem(0, total);
          return;
        }
      }



      object sum = null;

      // The first non-null item in tree enumeration order seeds the sum, and the others are folded
      // onto it one at a time.
      foreach (var item in tree.NonNullItems) {

        if (sum is null) {
          sum = item switch {

            bool b => b ? 1 : 0,
            _ => item
          };

          continue;
        }

        try {
          var inew = Grasshopper2.Arithmetic.Apply ( Grasshopper2.Arithmetic.Operation.Add, sum, item );
          // On a null result, the sum stays as it was and the error names the operand types.
          sum = inew ?? sum;

          if (inew is null) access.AddError("Failed arithmetic operation.", $"The '{sum.GetType ( ).Format ( )}+{item.GetType ( ).Format ( )}' operation yielded a null intermediate result and will be omitted from the final result.");
        }
        catch {
          access.AddError ( "Failed arithmetic operation.", $"The '{sum.GetType ( ).Format ( )}+{item.GetType ( ).Format ( )}' operation yielded an error and will be omitted from the final result." );
        }
      }

      access.SetItem ( 0, sum );

      return;
    }

  }
}
