/*
 * Compares two values of any supported type and outputs whether A is less than B and whether A is
 * less than or equal to B. Process reads both items, skips the call if either is missing, and
 * passes them to the static Compare, which returns a (less, equal) pair and an error text. Compare
 * tries a type switch first: int, BigInteger and double in any mix, then two Angles, then two
 * Colours. If none of these match, it falls back to the type assistant registered for the item
 * types. Process reports any error and writes `less` and `less || equal` to the two outputs.
 */
using System;
using System.Linq;
using System.Numerics;

using GrasshopperIO;

using Eto.Drawing;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;

using Grasshopper2.Documentation;

using Numeri = Grasshopper2.Types.Numeric;

namespace MathsComponents.Operators {
  /// <summary>
  /// Holds a component which compares the magnitude of two values.
  /// </summary>
  [IoId("00000000-741d-4a04-8f21-9f0eb4f41550"), Author("ObleDor")]
  public sealed class LessThan : Grasshopper2.Components.Component {

    /// <summary>
    /// Initializes a new instance of the <see cref="LessThan"/> class.
    /// </summary>
    public LessThan ( ) : base ( new Nomen ( "Less Than", "Compare the magnitude of two values.", "Maths", "Operator", 60, Rank.Normal, "comp0" ) ) {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LessThan"/> class from a reader.
    /// </summary>
    /// <param name="reader"> An object that is currently deserializing.</param>
    public LessThan( IReader reader ) : base ( reader ) {
    }


    /// <summary>
    /// Both inputs use item access, so Process runs once per matched A/B pair.
    /// </summary>
    protected override void AddInputs(InputAdder inputs) {
      inputs.AddGeneric("Value A", "A", "First value to compare.", Access.Item, Requirement.MustExist);
      inputs.AddGeneric("Value B", "B", "Second value to compare.", Access.Item, Requirement.MustExist);
    }

    protected override void AddOutputs(OutputAdder outputs) {
      outputs.AddBoolean("Less Than", "<", "True if A is less than B.");
      outputs.AddBoolean("Less Than Or Equal", "<=", "True if A is less than or equal to B.");
    }    
    
    /// <summary>
    /// Gets an icon implementation which represents this component.
    /// </summary>
    protected override Grasshopper2.UI.Icon.IIcon IconInternal => Grasshopper2.UI.Icon.AbstractIcon.FromResource("LessThan", typeof(Grasshopper2.Maths));


    protected override void Process(IDataAccess access) {

      access.GetIPear(0, out var a);  // Get the two inputs.
      access.GetIPear(1, out var b);
      // If either item is missing, Process returns without setting either output.
      if (a is null || b is null) return;


      var result = Compare(a, b, out var error);
      // A non-empty error means no comparison rule fits these types, so both outputs are left
      // unset rather than written with the default pair.
      if (!string.IsNullOrWhiteSpace(error)) {
        access.AddError("Invalid Inputs", error);
        return;
      }

      var (less, equal) = result;

      access.SetItem(0, less);
      // The second output is built from the pair: for A = 3 and B = 3, less is false and equal is
      // true, so the outputs are false and true.
      access.SetItem(1, less || equal);
         

      return;
    }
       

    /// <summary>
    /// Returns (less, equal) and leaves error null whenever a rule applies. Rules are tried in
    /// order: numeric pairs, Angle pairs, Colour pairs, then an assistant for the same type, then
    /// assistants for two different types.
    /// </summary>
    public static (bool, bool) Compare (Grasshopper2.Data.IPear a, Grasshopper2.Data.IPear b, out string error) {

      error = null;

      switch (a.Item) {

        case int ai:
          switch (b.Item) {
            case int bi: return ( ai < bi, ai == bi);
            case double bi: return ( ai < bi, ai == bi);
            // The int converts implicitly to BigInteger, so this comparison is exact.
            case BigInteger bi: return ( ai < bi, ai == bi);
          }
          // Reaching a break means B is not one of the handled numeric types, and control drops to
          // the assistant-based fallback below.
          break;

        case BigInteger ai:
          switch (b.Item) {
            case int bi: return (ai < bi, ai == bi);
            // The BigInteger is converted to double here, so both checks run in floating point.
            case double bi: return ((double)ai < bi, (double)ai == bi);
            case BigInteger bi: return (ai < bi, ai == bi);
          }
          break;

        case double ai:
          switch (b.Item) {
            case int bi: return (ai < bi, ai == bi);
            case double bi: return (ai < bi, ai == bi);
            case BigInteger bi: return (ai < (double)bi, ai == (double)bi);
          }
          break;

        case Numeri.Angle ai: {
          if (b.Item is Numeri.Angle bi) return Compare(ai, bi);

          break;
        }

        case Colour ai: {
          if (b.Item is Colour bi)
            return Compare(ai, bi);

          break;
        }
      }

      // For two items of one type, the assistant's Sort decides order (negative means A comes
      // first) and Same decides equality.
      if (a.Type == b.Type) {

        var assistant = TypeAssistantServer.FindByType(a.Type);
        if (assistant != null) {
          int order = assistant.Sort(a.Item, b.Item);
          bool same = assistant.Same(a.Item, b.Item);
          return (order < 0, same);
        }
      }
      else {

        // For two different types, ordering comes from comparing the assistants' Text of each
        // item, and equality is always reported as false.
        var assistantA = TypeAssistantServer.FindByType(a.Type);
        var assistantB = TypeAssistantServer.FindByType(b.Type);
        if (assistantA != null && assistantB != null) {
          var user2A = assistantA.Text(a.Item);
          var user2B = assistantB.Text(b.Item);
          return (user2A.CompareTo(user2B) < 0, false);
        }
      }

      // The returned pair is (false, false), but Process discards it because the error is set.
      error = $"The less-than operation is undefined for types {Naming.Format(a.Type)} < {Naming.Format(b.Type)}.";
      return ( default, default );

    }


    /// <summary>
    /// If both angles share the Turn or Degree kind, they are compared in that unit. Every other
    /// case, including differing kinds, compares Radians.
    /// </summary>
    private static (bool, bool) Compare (Numeri.Angle a, Numeri.Angle b) {

      if (a.Kind == b.Kind) {

        switch (a.Kind) {

          case Numeri.AngleKind.Turn: return (a.Turns < b.Turns, a.Turns == b.Turns);

          case Numeri.AngleKind.Degree: return (a.Degrees < b.Degrees, a.Degrees == b.Degrees);
        }
      }

      return (a.Radians < b.Radians, a.Radians == b.Radians);
    }


    /// <summary>
    /// Colours are ordered by the luminance of their Eto equivalents, but equality uses full Eto
    /// colour equality. Two different colours with equal luminance therefore give less false and
    /// equal false.
    /// </summary>
    private static (bool, bool) Compare ( Colour a, Colour b) {

      var c0 = a.ToEto ();
      var c1 = b.ToEto ();

      return (c0.GetLuminance () < c1.GetLuminance (), c0 == c1);
    }
      
  }
}
