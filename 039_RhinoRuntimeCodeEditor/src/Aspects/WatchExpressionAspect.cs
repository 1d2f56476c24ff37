using Rhino.Runtime.Code.Execution;
using System.Collections.Generic;

namespace Rhino.Runtime.Code.Editor.Aspects
{
    //- this aspect does NOT deal with projection of results,
    //- this aspect does deal with code context projections and what code should be compiled,
    //- this aspect does NOT handle error transports,
    public class WatchExpressionAspect :
        ListAspect<ExecExpression>,
        IWatchExpressionAspect
    {
        /// <summary>
        /// Linear scan using Equals, so lookup cost grows with the number of watched expressions.
        /// </summary>
        public bool IsWatching(ExecExpression expression)
        {
            ExecExpression resExpr;
            return TryFind(expression, out resExpr);
        }
        /// <summary>
        /// Adds without checking IsWatching, so the same expression can be watched twice.
        /// </summary>
        public void BeginWatch(ExecExpression expression)
        {
            this.m_items.Add(expression);
        }
        /// <summary>
        /// Removes only the first match found; a duplicate added earlier stays in the list.
        /// </summary>
        public void EndWatch(ExecExpression expression)
        {
            ExecExpression resExpr;
            if (TryFind(expression, out resExpr))
            { this.m_items.Remove(resExpr); }
        }
        public void EndWatch()
        {
            this.m_items.RemoveAny();
        }

        /// <summary>
        /// Returns false with expr left at default when nothing matches, including on an empty
        /// list.
        /// </summary>
        protected bool TryFind(ExecExpression expression, out ExecExpression expr)
        {
            expr = default;
            foreach (var expr1 in this.m_items)
            {
                if (expr1.Equals(expression))
                { expr = expr1; return true; }
            }
            return false;
        }
    }
}
