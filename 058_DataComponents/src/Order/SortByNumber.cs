/*
 * Sorts a list of numeric keys and reorders any number of companion value lists the same way.
 * Process builds one index map from the keys. It takes a typed path for double, int, BigInteger
 * and Angle twigs, and converts items one by one to double for anything else. The map is then
 * applied to the keys and to every value input of matching length. Value parameters are added and
 * removed as input-output pairs, so value input i always feeds value output i.
 */
using System;
using System.Linq;
using System.Numerics;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using GrasshopperIO;

namespace DataComponents.Order
{
    [IoId("00000000-3181-486b-93f8-48ee14ce5c35")]
    [Author("ObleDor")]
    public sealed class SortByNumber : Component
    {
        public SortByNumber() 
          : base(new Nomen("Sort By Number", "Reorder values based on a given numeric sorting order.", "Data", "Order", 1, Rank.Obscure))
        { }

        public SortByNumber(IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddNumeric("Keys", "Ky", "Numeric sorting keys.", Access.Twig, Requirement.MustExist).ExoticFilter = NumericFilter.All;
            inputs.AddGeneric(string.Empty, string.Empty, string.Empty, Access.Twig, Requirement.MustExist);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddNumeric("Sorted Keys", "Ky", "Sorted keys.", Access.Twig);
            outputs.AddGeneric(string.Empty, string.Empty, string.Empty, Access.Twig);
        }

        /// <summary>
        /// Index 0 is the fixed key slot; only the value slots after it can be added or removed.
        /// </summary>
        public override bool CanCreateParameter(Side side, int index)
            => index > 0;

        public override bool CanRemoveParameter(Side side, int index)
            => CanCreateParameter(side, index);

        public override void DoCreateParameter(Side side, int index, Grasshopper2.Undo.ActionList undo)
        {
            Parameters.AddInput(new GenericParameter(Nomen.Empty, Access.Twig), index, undo);
            Parameters.AddOutput(new GenericParameter(Nomen.Empty, Access.Twig), index, undo);
        }

        public override void DoRemoveParameter(Side side, int index, Grasshopper2.Undo.ActionList undo)
        {
            Parameters.RemoveInput(index, undo);
            Parameters.RemoveOutput(index, undo);
        }

        /// <summary>
        /// Renames each value pair by its position, so the first pair is V1 with a "first"
        /// description, the second V2, and so on.
        /// </summary>
        public override void VariableParameterMaintenance()
        {
            for (int i = 1; i < Parameters.InputCount; i++)
            {
                var input  = Parameters.Input(i);
                var output = Parameters.Output(i);

                string ordinal = i.ToEnglishOrdinal();
                    
                input.FallbackName = $"V{i}";
                input.ModifyNameAndInfo("Values", $"{ordinal} list of values to sort in tandem with the keys.");

                output.FallbackName = $"V{i}";
                output.ModifyNameAndInfo("Values", $"{ordinal} list of values sorted in tandem with the keys.");
            }
        }
        
        protected override void Process(IDataAccess access)
        {
            access.GetITwig(0, out ITwig keys);

            if (keys.NullCount > 0)
                access.AddWarning("Null sorting keys.", "The sorting keys collection contains null values which will be sorted before all valid numerics.");

            IndexMap mapping;

            if  (keys is Twig<double>           d) mapping = ToMap(d);
            else if(keys is Twig<int>           i) mapping = ToMap(i);
            else if(keys is Twig<BigInteger>    n) mapping = ToMap(n);
            else if(keys is Twig<Angle>         a) mapping = ToMap(a); 
            else                                   mapping = ToMap(keys, access);


            access.SetTwig(0, keys.Map(mapping));

            // A value list whose length differs from the key count gets an error and its output is
            // left unset. The other value lists are still reordered.
            for (int i = 1; i < access.CountIn; i++)
            {
                access.GetITwig(i, out var values);

                if (values.LeafCount != mapping.Length)
                    access.AddError("The key and value inputs are mismatched.", "All input lists must have the exact same length for key-value sorting.", CommonMessages.ShortestLists(Parameters.Inputs.ToArray(), this), CommonMessages.LongestLists(Parameters.Inputs.ToArray(), this));
                else
                    access.SetTwig(i, values.Map(mapping));
            }
        }

        private static IndexMap ToMap(Twig<double> twig)
        {
            // SortMap's sorted array is discarded and only the index map is kept. Null keys become
            // negative infinity, which ties with any genuine negative-infinity key.
            _ = ToArray(twig, num => num, double.NegativeInfinity).SortMap(out var mapping);
            return mapping;
        }

        private static IndexMap ToMap(Twig<Angle> twig)
        {
            // Angles are compared by their radian value, and nulls again take negative infinity.
            _ = ToArray(twig, a => a.Radians, double.NegativeInfinity).SortMap(out var mapping);
            return mapping;
        }

        private static IndexMap ToMap(Twig<int> twig)
        {
            // Keys are widened to BigInteger so that the null sentinel, int.MinValue minus one,
            // can sit below every possible int without overflowing.
            _ = ToArray(twig, num => (BigInteger)num, (BigInteger)int.MinValue - 1).SortMap(out var mapping);
            return mapping;
        }

        private static IndexMap ToMap(Twig<BigInteger> twig)
        {
            // Starting from zero and subtracting one keeps the sentinel strictly below every key.
            // With keys 5, -3 and a null, dn becomes -3 and then -4. With only positive keys it
            // becomes -1.
            BigInteger dn = BigInteger.Zero;

            if (twig.NullCount > 0)
            {
                foreach (var num in twig.NonNullItems)
                    dn = BigInteger.Min(dn, num);

                dn--;
            }

            _ = ToArray(twig, num => num, dn).SortMap(out var mapping);
            return mapping;
        }

        /// <summary>
        /// Fallback for twigs of mixed or other types. Every item becomes a double key, so very
        /// large BigInteger values lose precision on this path.
        /// </summary>
        private static IndexMap ToMap(ITwig twig, IDataAccess access)
        {
            double[] keys = new double[twig.LeafCount];

            int i = 0;
            foreach (var pear in twig.Pears)
            {
                if (pear is null)
                    keys[i++] = double.NegativeInfinity;
                else 
                    keys[i++] = ToDouble(pear.Item, access);
            }

            _ = keys.SortMap(out var mapping);
            return mapping;
        }

        /// <summary>
        /// Unrecognised types report an error but still return negative infinity, so they sort
        /// alongside nulls instead of stopping the sort.
        /// </summary>
        private static double ToDouble(object value, IDataAccess access)
        {
            if (value is double   dbl) return dbl;
            if (value is int      itg) return itg;
            if (value is BigInteger bg) return (double)bg;
            if (value is Angle    agl) return agl.Radians;

            if (value is null)
                return double.NegativeInfinity;

            access.AddError("Unknown key data.", $"Data of type '{value.GetType().Format()}' is not recognised as a sortable numeric key.");
            return double.NegativeInfinity;
        }

        /// <summary>
        /// Copies a typed twig into a flat array of keys in Pears order, putting whenNull wherever
        /// an entry is null.
        /// </summary>
        private static TOut[] ToArray<TOut, TIn>(Twig<TIn> twig, Func<TIn, TOut> inToOut, TOut whenNull)
        {
            var array = new TOut[twig.LeafCount];

            int i = 0;
            foreach (var pear in twig.Pears)
            {
                if (pear is null)
                    array[i++] = whenNull;
                else
                    array[i++] = inToOut.Invoke(pear.Item);
            }

            return array;
        }
    }
}
