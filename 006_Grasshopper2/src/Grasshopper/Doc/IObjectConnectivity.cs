/*
 * Gives the Guids of an owner's inputs and outputs, both by count and index and as enumerations.
 */
using System;
using System.Collections.Generic;

namespace Grasshopper.Doc
{
    public interface IObjectConnectivity
    {
        Guid Owner { get; }

        int     InputCount { get; }
        int     OutputCount { get; }
        
        Guid    Input(int index);
        Guid    Output(int index);

        IEnumerable<Guid> Inputs { get; }
        IEnumerable<Guid> Outputs { get; }
    }
}
