/*
 * Produces a running sum over a list. Each non-null input position receives the sum of every
 * non-null item up to and including it, and null positions stay null. Process walks the list once
 * and carries the sum forward. Three index-aligned arrays hold the value, metadata and null flag
 * for each position, and Garden.TwigFromList rebuilds the output list from them. Additions go
 * through Grasshopper2.Arithmetic, so any pair of types it can add is accepted. When an addition
 * fails, an error is reported and that position gets no value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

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

namespace MathsComponents.Operators {
  [IoId("00000000-357a-4a3d-a149-f70ef8d66749"), Author("ObleDor")]
  public sealed class ListAddition : Grasshopper2.Components.Component {

    /// <summary>
    /// Initializes a new instance of the <see cref="ListAddition"/> class.
    /// </summary>
    public ListAddition ( ) : base ( new Nomen ( "List Addition", "Add together all the values in a list one at a time.", "Maths", "Operator", 10 ) ) {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ListAddition"/> class from a reader.
    /// </summary>
    /// <param name="reader"> An object that is currently deserializing.</param>
    public ListAddition ( IReader reader ) : base ( reader ) {
    }

    
    protected override void AddInputs(InputAdder inputs) {
      // Twig access hands the whole list to one Process call, which the running sum needs.
      inputs.AddGeneric("Values", "Vl", "Values to add together.", Access.Twig, Requirement.MustExist);
    }
      
    protected override void AddOutputs(OutputAdder outputs) {
      outputs.AddGeneric("List Sums", "Sp", "A list of intermediate sums and the final, total sum.", Access.Twig);
    }

    protected override void Process(IDataAccess access) {
      access.GetITwig(0, out var input);
      if (input is null) return;

      // A list with zero or one item is passed through unchanged, with nothing to add.
      if (input.LeafCount <= 1) {
        access.SetTwig(0, input);
        return;
      }

      // All three arrays share the input's indexing, so position i of the output lines up with
      // item i of the input.
      var output = new object [input.LeafCount];
      var metas = new Grasshopper2.Data.Meta.MetaData[input.LeafCount];
      var nils = new bool [input.LeafCount];

      object sum = null;

      for (int i = 0; i < input.LeafCount; i++) {
        nils[i] = input.NullAt ( i );

        if (nils[i]) continue;

        // The first non-null item starts the sum without any addition. For example, [2, null, 3,
        // 4] gives [2, null, 5, 9].
        if (sum is null) {  // First element.
          sum = input.ItemAt ( i );
          output[i] = sum;
          metas[i] = input.MetaAt ( i );
          continue;
        }

        var next = input.ItemAt ( i );

        try {   // Try to add together the items.
          var inew = Grasshopper2.Arithmetic.Apply ( Grasshopper2.Arithmetic.Operation.Add, sum, next );
          // A null result is turned into an exception so it is handled by the same catch as a
          // failed addition.
          if (inew is null) throw new System.NullReferenceException ( );

          output[i] = inew;
          metas[i] = input.MetaAt ( i );
          sum = inew;
        }
        catch {
          // After a failure, sum keeps its previous value, so later items continue from the last
          // good total. Slot i is left with no value, no metadata and a false null flag.
          access.AddError ( "Failed arithmetic operation.", $"The '{sum.GetType ( ).Format ( )}+{next.GetType ( ).Format ( )}' operation yielded an error and will be omitted from the final result." );
          continue;
        }
      }


      access.SetTwig(0, Grasshopper2.Data.Garden.TwigFromList (
        output, metas, nils));

      return;
    }
  }

}
