/*
 * Sorts a list of text keys using the ordering rules of a language and reorders any number of
 * companion value lists the same way. The language is read through the data access. The component
 * lists the linguistic culture pin as its only supported pin. Value inputs and outputs are added
 * and removed in pairs after the fixed key slot, and each pair is named by its position.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Linguistic;
using Grasshopper2.UI;
using GrasshopperIO;
using System;
using System.Collections.Generic;

namespace DataComponents.Order
{
    [IoId("00000000-e867-4eb0-aa38-ecd7020de44c")]
    [Author("ObleDor")]
    public sealed class SortByText : Component, IPinCushion
    {
        public SortByText() 
          : base(new Nomen("Sort By Text", "Reorder values based on a given textual sorting order.", "Data", "Order", 1, Rank.Vital))
        { }

        public SortByText(IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddText("Keys", "Ky", "Textual sorting keys.", Access.Twig, Requirement.MustExist).Set("Banana", "Dewberry", "Apricot");
            inputs.AddGeneric(string.Empty, string.Empty, string.Empty, Access.Twig, Requirement.MustExist).Set(1, 2, 3);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddText("Sorted Keys", "Ky", "Sorted keys.", Access.Twig);
            outputs.AddGeneric(string.Empty, string.Empty, string.Empty, Access.Twig);
        }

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

        IEnumerable<Guid> IPinCushion.SupportedPins
        {
            get 
            {
                yield return LinguisticCulturePin.Id;
            }
        }

        protected override void Process(IDataAccess access)
        {
            access.GetTwig(0, out Twig<string> keys);
            Language language = default;
            access.GetLanguage(out language);

            string[] text = keys.ToItemArray(ToArrayMethod.Always);

            // Nulls are replaced with empty text only in the array used for ordering. The sorted
            // key output is built from keys itself, so it still holds the nulls, placed wherever
            // empty text sorts.
            if (keys.NullCount > 0)
            {
                access.AddWarning("Null sorting keys.", "The sorting keys collection contains null values which will be be treated as empty text.");

                for (int i = 0; i < text.Length; i++)
                {
                    if (text[i] is null) text[i] = string.Empty;
                }
            }

            // Under an alphabetical ordering, the default keys Banana, Dewberry and Apricot come
            // out as Apricot, Banana and Dewberry. The default values 1, 2 and 3 follow as 3, 1
            // and 2.
            var mapping = language.StringOrdering(text);

            access.SetTwig(0, keys.Map( mapping));

            // A value list whose length differs from the key count gets an error. It is then
            // passed through in its original order, so that output still carries data.
            for (int i = 1; i < Parameters.InputCount; i++)
            {
                access.GetITwig(i, out var values);

                if (values.LeafCount != mapping.Length)
                {
                    access.AddError("Bijection fault.", $"The '{access.NameIn(i)}' input contains a different number of values than the sorting key input.");
                    access.SetTwig(i, values);
                }
                else
                    access.SetTwig(i, values.Map(mapping));
            }
        }
    }
}
