/*
 * Exposes a tree-access parameter that accepts data of any type, parses typed text with every
 * parser, and draws or bakes items through type assistants. Preview and bake follow one rule. When
 * a tree-wide type assistant is present it decides for all items; otherwise an assistant is looked
 * up for each item. Both bake members read the tree from State?.Data, so they report nothing until
 * the parameter holds data.
 */
using System;
using System.Linq;
using System.Threading;
using GrasshopperIO;
using Grasshopper.Bake;
using Grasshopper.Data;
using Grasshopper.Doc;
using Grasshopper.Interop;
using Grasshopper.Parameters.Special;
using Grasshopper.Preview;
using Grasshopper.Types.Assistant;
using Grasshopper.UI;
using Grasshopper.UI.Icon;

namespace Grasshopper.Parameters.Standard
{
    [IoId("00000000-C218-4F8A-87B9-D6DCCB507842")]
    public class GenericParameter : Parameter, IBakeAware
    {
        public GenericParameter()
          : base(new UI.Nomen("Generic", "Generic data. This parameter can contain any known kind of data.", "Params", "Data", 0, UI.Rank.Normal), Grasshopper.Parameters.Access.Tree)
        {
        }

        public GenericParameter(UI.Nomen nomen, Access access = Grasshopper.Parameters.Access.Tree)
          : base(nomen, access)
        {
        }

        public GenericParameter(string name, string userName, string info, Access access = Grasshopper.Parameters.Access.Tree)
          : base(name, userName, info, access)
        {
        }

        public GenericParameter(IReader reader)
          : base(reader)
        {
        }

        protected override IIcon IconInternal
        {
            get
            {
                return StandardIcons.Parameters.Generic();
            }
        }

        /// <summary>
        /// Accepts every string: the parser that Interpret reports is ignored and true is returned,
        /// so value is whatever Interpret produced for the text.
        /// </summary>
        protected override bool TryParseTypedValue(string text, out object value)
        {
            ValueObject.Interpret(text, Parser.All, out value);
            return true;
        }

        public override bool PreviewCapable
        {
            get
            {
                return true;
            }
        }

        protected override void CreatePreviewFromTree(ITree tree, PreviewBag bag, CancellationToken token)
        {
            if (tree == null)
                return;
            if (tree.ItemCount == 0)
                return;
            // A tree-wide assistant that cannot draw stops the preview for every item. A null
            // assistant falls through to the per-item lookup below.
            ITypeAssistant typeAssistant = tree.TypeAssistant;
            if (typeAssistant != null && !typeAssistant.ZupportsDraw)
                return;
            foreach (IPear allPear in tree.AllPears)
            {
                if (!allPear.IsEmpty)
                {
                    // Cancellation is checked once per non-empty item, so a long tree can be
                    // abandoned part-way; empty pears are skipped without a check.
                    token.ThrowIfCancellationRequested();
                    // Each item falls back to an assistant found from its own Type, and items with
                    // no drawing assistant are skipped silently.
                    ITypeAssistant typeAssistant1 = typeAssistant ?? TypeAssistantServer.FindByType(allPear.Type);
                    if (typeAssistant1 != null && typeAssistant1.ZupportsDraw)
                        typeAssistant1.Draw(allPear, bag);
                }
            }
        }

        bool IBakeAware.BakeCapable
        {
            get
            {
                // Null-conditional access makes a parameter with no state or data report false
                // rather than throw.
                ITree tree = State?.Data?.Tree();
                if (tree == null)
                    return false;
                if (tree.ItemCount == 0)
                    return false;
                ITypeAssistant typeAssistant = tree.TypeAssistant;
                if (typeAssistant != null)
                    return typeAssistant.ZupportsBake;
                // Without a tree-wide assistant, the parameter is bake-capable as soon as any
                // non-null item's runtime type has an assistant that supports baking. For example,
                // one bakeable item among many unsupported ones is enough.
                return tree.NonNullItems.Any(x =>
                {
                    ITypeAssistant typeAssistant1 = TypeAssistantServer.FindByType(x.GetType());
                    return typeAssistant1 != null && typeAssistant1.ZupportsBake;
                });
            }
        }

        /// <summary>
        /// Returns the identifiers produced by context.BakeTree. It returns an empty array when
        /// there is no data or the tree-wide assistant cannot bake. With no tree-wide assistant,
        /// the whole tree is passed on without per-item filtering.
        /// </summary>
        string[] IBakeAware.BakeShapes(BakeContext context, BakeUpdateMode mode)
        {
            ITree tree = State?.Data?.Tree();
            if (tree == null)
                return new string[0];
            if (tree.ItemCount == 0)
                return new string[0];
            ITypeAssistant typeAssistant = tree.TypeAssistant;
            if (typeAssistant != null && !typeAssistant.ZupportsBake)
                return new string[0];
            return context.BakeTree(tree, mode);
        }
    }
}
