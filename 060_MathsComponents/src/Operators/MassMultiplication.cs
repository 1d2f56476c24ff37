/*
 * Multiplies every item of a list or a whole tree into one product. Process reads the input's
 * access level at run time and routes a twig to MulTwig or a tree to MulTree. Any other level gets
 * an error. Each method has direct paths for containers typed as double, int, BigInteger or bool,
 * and may stop early once the product becomes zero. Anything else falls back to a pairwise fold
 * through Grasshopper2.Arithmetic, starting from the first non-null item. A null or empty input
 * leaves the output unset.
 */
using System;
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

using Numeri = Grasshopper2.Types.Numeric;

namespace MathsComponents.Operators {
  /// <summary>
  /// Holds a component which multiplies all the values in a list or a tree with each other.
  /// </summary>
  [IoId("00000000-c5e0-4b5e-8be7-2bb438e99dbf"), Author("ObleDor")]
  public sealed class MassMultiplication : Grasshopper2.Components.Component {

    /// <summary>
    /// Initializes a new instance of the <see cref="MassMultiplication"/> class.
    /// </summary>
    public MassMultiplication ( ) : base ( new Nomen ( "Mass Multiplication", "Multiply all the values in a list or a tree with each other.", "Maths", "Operator", 10 ) ) {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MassMultiplication"/> class from a reader.
    /// </summary>
    /// <param name="reader"> An object that is currently deserializing.</param>
    public MassMultiplication ( IReader reader ) : base ( reader ) {
    }


    protected override void AddInputs(InputAdder inputs) {
      inputs.AddGeneric("Values", "Vl", "Values to multiply.", Access.Twig, Requirement.MustExist);
      inputs[0].AccessVariability = AccessVariability.None;
    }

    protected override void AddOutputs(OutputAdder outputs) {
      outputs.AddGeneric("Product Total", "Π", "Multiplication result.");
    }


    protected override void Process(IDataAccess access) {

      // The access level decides between the list and tree versions, and both write a single
      // output item.
      switch (access.AccessIn(0)) {

        case Access.Twig: access.GetITwig(0, out Grasshopper2.Data.ITwig twig); MulTwig(access, twig); break;
        case Access.Tree: access.GetITree(0, out Grasshopper2.Data.ITree tree); MulTree(access, tree); break;

        default: access.AddError($"The '{access.NameIn(0)}' input has an invalid access level.", $"The input must either have twig or a tree access level."); break;
      }

      return;
    }

    private static void MulTwig(IDataAccess access, Grasshopper2.Data.ITwig twig) {
      if (twig is null) return;
      // With no items, nothing is written, so the output stays empty instead of being one.
      if (twig.ItemCount == 0) return;

      switch (twig) {

        case Grasshopper2.Data.Twig<double> c: {
          // The product starts at 1. The loop stops as soon as it becomes 0 or NaN and outputs
          // that value. For example, [2, 0, 5] stops after the second item with 0.
          var total = 1.0;
          foreach(var item in c.NonNullItems) {
            total *= item;
            if (total.Equals(0)) break;
            if (double.IsNaN(total)) break;
          }
          access.SetItem(0, total);
          return;
        }

        case Grasshopper2.Data.Twig<int> c: {
          // Ints are multiplied as BigInteger, so [100000, 100000] gives 10000000000 instead of
          // overflowing. Hitting zero ends the loop early.
          var total = BigInteger.One;
          foreach(var item in c.NonNullItems) {
            total *= item;
            if (total == 0) break;
          }
          access.SetItem(0, total.Simplify());
          return;
        }

        case Grasshopper2.Data.Twig<BigInteger> c: {
          var total = BigInteger.One;
          foreach (var item in c.NonNullItems) {
            total *= item;
            if (total == BigInteger.Zero) break;
          }
          access.SetItem(0, total.Simplify());
          return;
        }

        // A boolean product acts as logical AND written as an int: any false gives 0 at once,
        // otherwise 1.
        case Grasshopper2.Data.Twig<bool> c: {
          foreach (var item in c.NonNullItems)
            if (!item) { access.SetItem(0, 0); return; }
          access.SetItem(0, 1);
          return;
        }
      }



      // This generic path handles mixed types or any type not matched above.
      object product = null;

      foreach (var item in twig.NonNullItems) {

        // The first non-null item seeds the product, with a bool mapped to 1 or 0.
        if (product is null) {
          product = item switch {

            bool b => b ? 1 : 0,
            _ => item
          };

          continue;
        }

        try {
          var inew = Grasshopper2.Arithmetic.Apply ( Grasshopper2.Arithmetic.Operation.Mul, product, item );
          // A null result leaves the product unchanged, so that item is skipped and an error is
          // reported.
          product = inew ?? product;

          if (inew is null) access.AddError ( "Failed arithmetic operation.", $"The '{product.GetType().Format()}×{item.GetType().Format()}' operation yielded a null intermediate result and will be omitted from the final result." );
        }
        catch {
          // An exception also leaves the product unchanged. Multiplication continues with the next
          // item.
          access.AddError ( "Failed arithmetic operation.", $"The '{product.GetType().Format()}×{item.GetType().Format()}' operation yielded an error and will be omitted from the final result." );
        }
      }

      // If every multiplication fails, the output is the first non-null item, or its 1/0 form for
      // a bool.
      access.SetItem ( 0, product );

      return;
    }

    /// <summary>
    /// Mirrors MulTwig over every item in every branch and produces one product for the whole tree,
    /// not one per branch.
    /// </summary>
    private static void MulTree(IDataAccess access, Grasshopper2.Data.ITree tree) {
      if (tree is null) return;
      if (tree.ItemCount == 0) return;

      switch (tree) {

        case Grasshopper2.Data.Tree<double> c: {
          // As in the twig path, the loop ends at the first 0 or NaN total, so later items in any
          // branch are not examined.
          var total = 1.0;
          foreach (var item in c.NonNullItems) {
            total *= item;
            if (total.Equals(0)) break;
            if (double.IsNaN(total)) break;
          }
          access.SetItem(0, total);
          return;
        }

        case Grasshopper2.Data.Tree<int> c: {
          var total = BigInteger.One;
          foreach (var item in c.NonNullItems) {
            total *= item;
            if (total == 0) break;
          }
          access.SetItem(0, total.Simplify());
          return;
        }

        case Grasshopper2.Data.Tree<BigInteger> c: {
          var total = BigInteger.One;
          foreach (var item in c.NonNullItems) {
            total *= item;
            if (total == 0) break;
          }
          access.SetItem(0, total.Simplify());
          return;
        }

        case Grasshopper2.Data.Tree<bool> c: {
          // This gives the same result as the twig version: 0 if any item is false, otherwise 1.
          // The result is stored in a variable before writing.
          var total = 1;
          foreach (var item in c.NonNullItems)
            if (!item) { total = 0; break;}
          access.SetItem(0, total);
          return;
        }
      }



      object product = null;

      // Items are folded in tree enumeration order, with the first non-null item as the seed.
      foreach (var item in tree.NonNullItems) {

        if (product is null) {
          product = item switch {

            bool b => b ? 1 : 0,
            _ => item
          };

          continue;
        }

        try {
          var inew = Grasshopper2.Arithmetic.Apply ( Grasshopper2.Arithmetic.Operation.Mul, product, item );
          product = inew ?? product;

          if (inew is null) access.AddError ( "Failed arithmetic operation.", $"The '{product.GetType().Format()}×{item.GetType().Format()}' operation yielded a null intermediate result and will be omitted from the final result.");
        }
        catch {
          access.AddError ( "Failed arithmetic operation.", $"The '{product.GetType().Format()}×{item.GetType().Format()}' operation yielded an error and will be omitted from the final result." );
        }
      }

      // The accumulated product, or the seed if nothing could be multiplied, becomes the single
      // output.
      access.SetItem ( 0, product );

      return;
    }

  }
}
