/*
 * Computes the step from each item in a list to the one before it, with the first non-null item
 * always mapping to a zero-like identity value. Process reads the list and a null-handling mode,
 * then passes the list to Compute. Compute picks a subtraction and an identity for the runtime
 * element type and hands both to the generic ComputeT, which walks the list once. If Compute finds
 * no matching type, Process converts the non-null values to one common type with a vector-leaning
 * unifier, rebuilds the list with the original metadata and nulls in place, and tries Compute
 * again before reporting an error.
 */
using System;
using System.Collections.Generic;
using System.Numerics;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Components.Standard;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;

using GrasshopperIO;

using Rhino.Geometry;

namespace MathsComponents.Operators
{
  [IoId("00000000-93bd-49e1-8eeb-e256dadb705e")]
  [Author("ObleDor")]
  public sealed class Differences : Component
  {
    public Differences()
     : base(new Nomen("Differences", "Compute the differences between consecutive items in a list.", "Maths", "Operator", 10, Rank.Important))
    {
    }

    public Differences(IReader reader)
     : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("Values", "Vl", "Values to compare.", Access.Twig);
      inputs.AddEnum<DifferenceNullsMethod>("Null Method", "Mt", "Method for handling null values.", DifferenceNullsMethod.SkipOver);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Differences", "Df", "Differences between items.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetITwig(0, out ITwig values);
      access.GetItem(1, out DifferenceNullsMethod method);

      // Stops before Compute because ComputeT reads index 0 without checking, so it needs at least
      // one leaf.
      if (values.LeafCount == 0)
        return;

      // A list of nulls only has no differences, so it is passed through as it is.
      if (values.NullCount == values.LeafCount)
      {
        access.SetTwig(0, values);
        return;
      }

      if (Compute(values, method) is not ITwig diffs)
      {
        // Compute gave null, so no branch matched the element type; unifying towards a common type
        // gives it a second chance.
        var unifier = TypeUnification.TowardsVector();

        for (int i = 0; i < values.LeafCount; i++)
        {
          if (values.NullAt(i))
            continue;

          // Values are added in list order, and the unifier's results are read back in that same
          // order below.
          if (unifier.AddValue(values.ItemAt(i)))
            continue;

          var dataTypeName = Naming.Format(values.TypeAt(i), Prose.GrammarNumber.Plural);
          access.AddError("Unsupported Type", $"Differences are not defined for value pairs including {dataTypeName}.");
          return;
        }

        var pears = new IPear[values.LeafCount];
        // Counts only non-null items, so it follows the unifier's indices while i follows the
        // list's, e.g. [a, null, b] reads unifier[0] and unifier[1] into slots 0 and 2.
        int unifiedIndex = 0;

        for (int i = 0; i < values.LeafCount; i++)
        {
          pears[i] = values.NullAt(i) ? null : Garden.Pear(unifier[unifiedIndex++], values.MetaAt(i));
        }

        values = Garden.ITwigFromPears(pears);

        // A second null means the unified type also has no subtraction branch.
        if (Compute(values, method) is not ITwig postDiffs)
        {
          access.AddError("Unsupported Types", "Differences are not defined for (some) of the supplied values.");
          return;
        }

        diffs = postDiffs;
      }

      access.SetTwig(0, diffs);
    }

    private static ITwig Compute(ITwig twig, DifferenceNullsMethod method)
    {
      // Each branch pairs a subtraction with the identity its result type uses for the first item.
      if (twig is Twig<double> doubles)
        return ComputeT(doubles, (a, b) => a - b, 0.0, method);

      static object IntegerSubtraction(int a, int b)
      {
        // Subtracting in long cannot wrap, e.g. int.MaxValue - (-1) = 2147483648 falls outside int
        // and is returned as a BigInteger, while in-range results stay int.
        long diff = (long)a - b;
        if (diff < int.MinValue || diff > int.MaxValue)
          return (BigInteger)diff;
        return (int)diff;
      }

      if (twig is Twig<int> ints)
        return ComputeT(ints, IntegerSubtraction, 0, method);

      if (twig is Twig<BigInteger> bigints)
        return ComputeT(bigints, (a, b) => a - b, BigInteger.Zero, method);

      if (twig is Twig<Complex> complexes)
        return ComputeT(complexes, (a, b) => a - b, Complex.Zero, method);

      if (twig is Twig<Angle> angles)
        return ComputeT(angles, (a, b) => a - b, Angle.FromDegrees(0), method);

      // Two points subtract to a vector, so the identity is the zero vector and not a point.
      if (twig is Twig<Point3d> points)
        return ComputeT(points, (a, b) => a - b, Vector3d.Zero, method);

      if (twig is Twig<Vector3d> vectors)
        return ComputeT(vectors, (a, b) => a - b, Vector3d.Zero, method);

      static Rhino.Geometry.Transform SubtractPlanes(Rhino.Geometry.Plane a, Rhino.Geometry.Plane b)
      {
        // The previous plane b is the source and the current plane a the target, so each output is
        // the transform carrying one plane to the next; the first non-null item gets the identity
        // transform.
        return Rhino.Geometry.Transform.PlaneToPlane(b, a);
      }

      if (twig is Twig<Rhino.Geometry.Plane> planes)
        return ComputeT(planes, SubtractPlanes, Rhino.Geometry.Transform.Identity, method);

      // Functions and fields are checked by the list's constraint type, not its runtime type, and
      // converted before subtracting.
      if (typeof(Function).IsAssignableFrom(twig.Constraint))
        return ComputeT(twig.TryConvert<Function>(System.Threading.CancellationToken.None), (a, b) => a - b, 0.0, method);
      
      if (typeof(Field).IsAssignableFrom(twig.Constraint))
        return ComputeT(twig.TryConvert<Field>(System.Threading.CancellationToken.None), (a, b) => a - b, 0.0, method);

      return null;
    }

    /// <summary>
    /// Assumes at least one leaf. prev and havePrev hold the last non-null item so that SkipOver
    /// can reach back across a run of nulls.
    /// </summary>
    private static ITwig ComputeT<TIn, TOut>(Twig<TIn> twig, Func<TIn, TIn, TOut> subtract, TOut identity, DifferenceNullsMethod method)
    {
      TIn Item(int i) => twig.ItemAt(i);
      bool Null(int i) => twig.NullAt(i);
      Grasshopper2.Data.Meta.MetaData Meta(int i) => twig.MetaAt(i);

      var prev = default(TIn);
      bool havePrev = false;

      var pears = new Pear<TOut>[twig.LeafCount];

      // First index is always identity (handled separately so we can
      // always assume a previous as in-bounds).

      if (Null(0))
      {
        pears[0] = null;
      }
      else
      {
        // The first output keeps the first item's metadata but carries the identity, since it has
        // no predecessor.
        pears[0] = Garden.Pear(identity, twig.MetaAt(0));
        prev = Item(0);
        havePrev = true;
      }

      // Remainder of indices subtract their predecessors.

      for (int i = 1; i < twig.LeafCount; i++)
      {
        // A null item stays null in the output and leaves prev untouched.
        if (Null(i))
        {
          pears[i] = null;
          continue;
        }

        // Only a null right before a non-null item triggers the chosen mode. For [5, null, 8],
        // Propagate gives [0, null, null], Identity gives [0, null, 0], and SkipOver gives [0,
        // null, 3].
        if (twig.NullAt(i - 1))
        {
          switch (method)
          {
            case DifferenceNullsMethod.Propagate:
              pears[i] = null;
              break;
            case DifferenceNullsMethod.Identity:
              pears[i] = Garden.Pear(identity, Meta(i));
              break;
            case DifferenceNullsMethod.SkipOver:
              if (havePrev)
              {
                pears[i] = Garden.Pear(subtract(Item(i), prev), Meta(i));
              }
              else
              {
                // With leading nulls there is nothing to reach back to. [null, 4, 6] under
                // SkipOver gives [null, null, 2], so no item gets the identity.
                pears[i] = null;
              }
              break;
          }
        }
        else
        {
          // The predecessor is non-null, so the subtraction uses it directly. prev was already set
          // to this same item on the previous pass.
          pears[i] = Garden.Pear(subtract(Item(i), Item(i - 1)), Meta(i));
        }

        prev = Item(i);
        havePrev = true;
      }

      return Garden.TwigFromPears(pears);
    }
  }
}
