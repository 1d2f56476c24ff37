/*
 * Takes a dictionary mapping Guids to Guids through ApplyIdMap.
 */
using System;
using System.Collections.Generic;

namespace Grasshopper.Doc
{
    public interface IGuidAware
    {
        void ApplyIdMap(Dictionary<Guid, Guid> map);
    }
}
