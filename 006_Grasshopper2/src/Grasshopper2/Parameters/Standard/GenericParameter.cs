/*
 * Accepts any kind of data, and can both draw and bake it. Drawing and baking both consult the
 * tree's type assistant first. When the tree has none, they look up a helper for each item type. A
 * tree-level assistant that lacks draw or bake support switches that feature off for every item. A
 * migrator turns the Grasshopper 1.0 generic parameter into a default instance.
 */
using GrasshopperIO;
using System.Threading;
using Grasshopper2.Bake;
using Grasshopper2.Data;
using Grasshopper2.Display;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Icon;
namespace Grasshopper2.Parameters.Standard
{
    /// <summary>
    /// A generic parameter has an access determined by its data tree and is capable of storing any geometry.
    /// </summary>
    [IoId("00000000-C218-4F8A-87B9-D6DCCB507842")]
    [Author("ObleDor")]
    public class GenericParameter
      : Parameter, IBakeAware
    {
        /// <summary>
        /// Initialise a new GenericParameter.
        /// </summary>
        public GenericParameter() 
          : base(new Nomen("Generic", "Generic data. This parameter can contain any kind of data.", "Params", "Data", 0, Rank.Normal))
        {
        }
        /// <summary>
        /// Initialise a new GenericParameter.
        /// </summary>
        public GenericParameter(Nomen nomen, Access access = Access.Tree)
          : base(nomen, access)
        {
        }
        /// <summary>
        /// Initialise a new GenericParameter.
        /// </summary>
        public GenericParameter(string name, string userName, string info, Access access = Access.Tree)
          : base(name, userName, info, access)
        {
        }
        /// <summary>
        /// Initialise a new GenericParameter.
        /// </summary>
        public GenericParameter(IReader reader)
          : base(reader) { }

        /// <inheritdoc/>
        protected override IIcon IconInternal => StandardIcons.Parameters.Generic;

        /// <inheritdoc/>
        public override ITypeAssistant? TypeAssistantWeak => null;

        /// <inheritdoc/>
        public override bool DisplayCapable => true;

        /// <inheritdoc/>
        protected override void CreateDisplayFromTree(ITree? tree, DisplayBag bag, CancellationToken token)
        {
            // A null or empty tree draws nothing.
            if (tree is null)
                return;
            if (tree.ItemCount == 0)
                return;

            // A tree-level assistant that cannot draw stops all drawing, even if individual item
            // types could be drawn.
            var assistant = tree.TypeAssistant;
            if (assistant != null && !assistant.ZupportsDraw)
                return;
            foreach (var item in tree.NonNullPears)
            {
                // Cancellation is checked before each item, so a long tree stops promptly.
                token.ThrowIfCancellationRequested();
                // Without a tree-level assistant, a helper is looked up per item type, so mixed
                // trees draw each item that has a capable helper.
                var helper = assistant ?? TypeAssistantServer.FindByType(item.Type);
                if (helper != null && helper.ZupportsDraw)
                    helper.Draw(item, bag);
            }
        }

        #region ABake
        bool IBakeAware.BakeCapable
        {
            get
            {
                // Baking depends on the solved data held in State. With no state, no data or no
                // items, nothing can be baked.
                var tree = State?.Data?.Tree();
                if (tree is null)
                    return false;
                if (tree.ItemCount == 0)
                    return false;

                var assistant = tree.TypeAssistant;
                // A tree-level assistant decides on its own. Otherwise, the tree is bake-capable
                // if at least one non-null item has a helper that supports baking.
                if (assistant is not null)
                    return assistant.ZupportsBake;

                foreach (var item in tree.NonNullItems)
                {
                    var helper = TypeAssistantServer.FindByType(item.GetType());
                    if (helper is not null && helper.ZupportsBake)
                        return true;
                }
                return false;
            }
        }
        string[] IBakeAware.BakeShapes(BakeContext context, BakeUpdateMode mode)
        {
            var tree = State?.Data?.Tree();
            if (tree is null)
                return System.Array.Empty<string>();
            if (tree.ItemCount == 0)
                return System.Array.Empty<string>();

            // The same tree-assistant rule as BakeCapable applies here. When no bake happens, an
            // empty array is returned, not null.
            var assistant = tree.TypeAssistant;
            if (assistant is not null && !assistant.ZupportsBake)
                return System.Array.Empty<string>();

            // The actual baking, and the strings returned, come from the context.
            return context.BakeTree(tree, mode);
        }
        #endregion ABake
    }

    /// <summary>
    /// Machinery for migrating from Grasshopper 1.0.
    /// </summary>
    public sealed class GenericParameterMigrator
      : Doc.Migration.IMigrateParameter
    {
        System.Guid Doc.Migration.IMigrateBase.Grasshopper1Id => new("8ec86459-bf01-4409-baee-174d0d2b13d0");
        Doc.IDocumentObject Doc.Migration.IMigrateParameter.Migrate(Interop.IGH_Param wrapper)
        {
            // The wrapper is not read: migration always produces a default GenericParameter.
            return new GenericParameter();
        }
    }
}
