using Rhino.Toolbars.IO.Structures;
using System.Collections.Generic;

namespace Rhino.Toolbars.IO.Helpers
{
    /// <summary>
    /// Copy helpers for icons and toolbar nodes that delegate to each type's own ReturnCopy and
    /// cast the result to the requested type. The recursive flag is passed through unchanged.
    /// </summary>
    internal static class Copier
    {
        /// <summary>
        /// Only SvgIcon and BitmapIcon are copied; any other icon, null included, yields a new
        /// EmptyIcon.
        /// </summary>
        public static IMacroIcon ReturnCopy(IMacroIcon icon, bool recursive = true)
        {
            return icon switch
            {
                SvgIcon svg => (SvgIcon)svg.ReturnCopy(recursive),
                BitmapIcon bitmap => (BitmapIcon)bitmap.ReturnCopy(recursive),
                _ => new EmptyIcon(),
            };
        }

        /// <summary>
        /// A null node gives default(TNode), and a copy of another type makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public static TNode ReturnCopy<TNode>(IToolbarNode node, bool recursive = true) where TNode : IToolbarNode
        {
            return (TNode)node?.ReturnCopy(recursive);
        }

        /// <summary>
        /// Unlike ReturnCopy, a null node or a copy of the wrong type returns false and leaves copy
        /// at default.
        /// </summary>
        public static bool TryReturnCopy<TNode>(IToolbarNode node, bool recursive, out TNode copy) where TNode : IToolbarNode
        {
            copy = default;
            if (node is null)
                return false;
            if (node.ReturnCopy(recursive) is TNode returned)
                copy = returned;
            else
                return false;
            return copy is not null;
        }

        /// <summary>
        /// Every item must be non-null and must copy to TData, or the call throws. The output keeps
        /// the input order.
        /// </summary>
        public static List<TData> CopyMany<TData>(IEnumerable<TData> items, bool recursive) where TData : IToolbarNode
        {
            var collection = new List<TData>();
            foreach (var item in items)
                collection.Add((TData)item.ReturnCopy(recursive));
            return collection;
        }
    }
}
