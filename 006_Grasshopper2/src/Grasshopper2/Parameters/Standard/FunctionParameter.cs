/*
 * Holds univariate functions. When a colour override is set, every non-null item is tagged with
 * graph-tint metadata carrying that colour, and any existing tint is overwritten. Every
 * constructor subscribes to ColourOverrideModified, so a colour change schedules a delayed expiry
 * and the tint is reapplied on the next solution.
 */
using System.Linq;
using GrasshopperIO;
using Grasshopper2.Data;
using Grasshopper2.Types.Colour;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Icon;
namespace Grasshopper2.Parameters.Standard
{
    /// <summary>
    /// A function parameter.
    /// </summary>
    [IoId("00000000-BE60-4B67-81F4-BA26E9161519")]
    [Author("ObleDor")]
    public class FunctionParameter
      : Parameter<Types.Functions.Function>, IColourOverrideAwareParameter
    {
        /// <summary>
        /// Initialise a new FunctionParameter.
        /// </summary>
        public FunctionParameter()
          : base(new Nomen("Function", "Mathematical Function. A univariate function of the form $f:X→Y$, with both $X$ and $Y$ being normal numbers.", "Params", "Numeric", 2, Rank.Obscure))
        {
            ColourOverrideModified += (_, __) => Document?.Solution.DelayedExpire(this);
        }
        /// <summary>
        /// Initialise a new FunctionParameter.
        /// </summary>
        public FunctionParameter(Nomen nomen, Access access = Access.Tree)
          : base(nomen, access)
        {
            ColourOverrideModified += (_, __) => Document?.Solution.DelayedExpire(this);
        }
        /// <summary>
        /// Initialise a new FunctionParameter.
        /// </summary>
        public FunctionParameter(string name, string userName, string info, Access access = Access.Tree)
          : base(name, userName, info, access)
        {
            ColourOverrideModified += (_, __) => Document?.Solution.DelayedExpire(this);
        }
        /// <summary>
        /// Initialise a new FunctionParameter.
        /// </summary>
        public FunctionParameter(IReader reader)
          : base(reader)
        {
            ColourOverrideModified += (_, __) => Document?.Solution.DelayedExpire(this);
        }

        /// <inheritdoc/>
        protected override IIcon IconInternal => StandardIcons.Parameters.Function;

        /// <inheritdoc />
        protected override SolutionData ProcessResult(Solution solution, SolutionData intermediateResult)
        {
            // Without an override the data passes through unchanged.
            var col = ColourOverride;
            if (col is not null)
            {
                var meta = MetaData.Empty.Add(StandardNames.Display.GraphTint, col);
                var tree = intermediateResult.Tree();
                // The tree is rebuilt twig by twig. Null entries stay null, so item positions are
                // kept.
                var twigs = tree.AllTwigs.ToArray();
                for (int i = 0; i < twigs.Length; i++)
                {
                    var pears = twigs[i].ToPearArray(Data.ToArrayMethod.Always);
                    for (int p = 0; p < pears.Length; p++)
                    {
                        if(pears[p] is not null)
                            pears[p] = pears[p].MergeMetaData(meta, MergeBehaviour.Overwrite);
                    }
                    twigs[i] = Garden.ITwigFromPears(pears);
                }
                // The rebuilt twigs are paired with the original paths, so the branch structure
                // does not change.
                tree = Garden.ITreeFromITwigs(tree.Paths, twigs);
                intermediateResult.SetTree(tree);
            }
            return intermediateResult;
        }
    }
}
