/*
 * Carries the collection that raised an argument event and the indices of the affected arguments,
 * rather than the arguments themselves, so handlers look them up through Collection.
 */
using System;

namespace Grasshopper.UI.Graphing
{
    #region class: ArgumentEventArgs
    //==========================================================================================================
    //
    //  class: ArgumentEventArgs
    //
    //==========================================================================================================
    public sealed class ArgumentEventArgs : EventArgs
    {
        public ArgumentEventArgs(FunctionArguments collection, int[] arguments)
        {
            this.Collection = collection;
            this.Arguments = arguments;
        }

        public FunctionArguments Collection { get; }
        public int[] Arguments { get; }
    }
    #endregion // ArgumentEventArgs
}
