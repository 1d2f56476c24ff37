/*
 * Routes each incoming item to one of two outputs, depending on whether its meta data matches any
 * of a set of name patterns. The pattern tree is reduced to an array of non-null strings. That
 * array is cached together with the tree it came from, so repeated Process calls for the same tree
 * reuse it. The lock guards that shared pair across calls. Items with no meta data, or with no
 * usable patterns, go to Negative.
 */
using System.Linq;
using Grasshopper2;
using Grasshopper2.Extensions;
using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.UI;

namespace MetaComponents.Extract
{
    [Author("ObleDor")]
    [IoId("00000000-74DF-439E-9DF3-D900A388FCBF")]
    public sealed class FilterMetaData : Component
    {
        public FilterMetaData(IReader reader)
            : base(reader)
        {
        }

        public FilterMetaData()
            : base(new Nomen(
                "Filter Meta Data",
                "Filter meta data by name.",
                "Data",
                "Meta",
                2))
        {
        }

        protected override void AddInputs(Grasshopper2.Components.InputAdder inputs)
        {
            inputs.AddGeneric(
                "Data",
                "Dt",
                "Data to filter.");
            ((Grasshopper2.Parameters.Parameter<string>)inputs.AddText(
                "Name Patterns",
                "Np",
                "Name patterns for filtering. All patterns are applied to all items.",
                Grasshopper2.Parameters.Access.Tree)).Set(new[] { "*" });
        }

        protected override void AddOutputs(Grasshopper2.Components.OutputAdder outputs)
        {
            outputs.AddGeneric(
                "Positive",
                "Ps",
                "Data with meta data that matches at least one of the patterns.");
            outputs.AddGeneric(
                "Negative",
                "Ng",
                "Data without meta data, or whose meta data does not match any of the patterns.");
        }
        /// <summary>
        /// Holds the last pattern tree seen and the string array built from it.
        /// </summary>
        private (ITree Cache, string[] names) _cache;
        private readonly object _cacheLock = new();

        protected override void Process(Grasshopper2.Components.IDataAccess access)
        {
            access.GetIPear(0, out IPear data);

            access.GetTree<string>(1, out Tree<string> names);

            // The tuple is copied and replaced under the lock, as a tuple copy is not atomic.
            (ITree Cache, string[] names) cache;
            lock (_cacheLock)
            {
                cache = _cache;
            }
            var target = cache.names;
            // Reuse is decided by tree identity, not content, so a new tree object with the same
            // strings still rebuilds the array.
            if (!ReferenceEquals(cache.Item1, names))
            {
                target = names.NonNullItems.ToArray();
                lock (_cacheLock)
                {
                    _cache = (names, target);
                }
            }

            var meta = data?.Meta;
            // If every pattern is null, the array is empty and all items go to Negative, even
            // items that carry meta data.
            if (meta.IsNullOrEmpty() || target.IsNullOrEmpty())
            {
                access.SetPear(1, data);
            }
            else
            {
                // Going by the output descriptions, one matching pattern is enough to send the
                // item to Positive.
                if (meta != null && meta.Matches(target))
                {
                    access.SetPear(0, data);
                }
                else
                {
                    access.SetPear(1, data);
                }
            }
        }
    }
}
