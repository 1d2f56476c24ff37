/*
 * Copies meta data from a source item onto a target item, optionally overwriting target entries
 * that share a name. If either item is missing, or the source has no meta data, the target passes
 * through with a count of zero. A target without meta data simply receives the source's meta data.
 * Otherwise the two are merged with Overwrite or Keep behaviour, and Count reports how many source
 * entries ended up in the result.
 */
using Grasshopper2;
using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.UI;

namespace MetaComponents.Extract
{
    [Author("ObleDor")]
    [IoId("00000000-7478-418E-8F7C-1948272EDDD5")]
    public sealed class SiphonMetaData : Component
    {
        public SiphonMetaData(IReader reader)
            : base(reader)
        {
        }

        public SiphonMetaData()
            : base(new Nomen(
                "Siphon Meta Data",
                "Copy meta data from one primary value to another.",
                "Data",
                "Meta",
                1,
                Rank.Normal))
        {
        }

        protected override void AddInputs(Grasshopper2.Components.InputAdder inputs)
        {
            inputs.AddGeneric(
                "Source",
                "Sr",
                "Source of meta data transfer.");
            inputs.AddGeneric(
                "Target",
                "Tr",
                "Target of meta data transfer.");
            ((Grasshopper2.Parameters.Parameter<bool>)inputs.AddBoolean(
                "Overwrite",
                "Ow",
                "Specifies whether existing data is overwritten in case of naming conflicts.", ("Overwrite", "Overwrite old data in case of naming conflicts."), ("Keep", "Keep old data in case of naming conflicts."))).Set(new[] { false });
        }

        protected override void AddOutputs(Grasshopper2.Components.OutputAdder outputs)
        {
            outputs.AddGeneric(
                "Value",
                "Vl",
                "Value with meta data from both the target and the source values.");
            outputs.AddInteger(
                "Count",
                "Cn",
                "Number of meta data transferred from source.");
        }

        protected override void Process(Grasshopper2.Components.IDataAccess access)
        {
            access.GetIPear(0, out IPear source);
            access.GetIPear(1, out IPear target);
            access.GetItem(2, out bool overwrite);

            // A null target is output as null.
            if (target is null || source is null || !Pear.HasMeta(source))
            {
                access.SetPear(0, target);
                access.SetItem(1, 0);
                return;
            }

            if (!Pear.HasMeta(target))
            {
                // There is nothing to conflict with, so every source entry is transferred.
                access.SetPear(0, Pear.WithMeta(target, source.Meta));
                access.SetItem(1, source.Meta?.Count ?? 0);
                return;
            }

            //Prepare
            var oldMeta = target.Meta;
            var newMeta = source.Meta;

            //Merge
            var mergedMeta = MetaData.Merge(
                overwrite ? MergeBehaviour.Overwrite : MergeBehaviour.Keep,
                oldMeta,
                newMeta);

            //Count
            int count = newMeta.Count;
            // Under Keep, source names already on the target are not transferred and are
            // subtracted. Example: source a, b, c with target b, d gives 3 - 1 = 2, while
            // Overwrite gives 3.
            if (!overwrite)
            {
                foreach (MetaName name in newMeta.Names())
                {
                    if (oldMeta.ContainsName(name))
                    {
                        count--;
                    }
                }
            }
            // The merged meta data replaces the target's own on the output pear.
            access.SetPear(0, Pear.WithMeta(target, mergedMeta));
            access.SetItem(1, count);
        }
    }
}
