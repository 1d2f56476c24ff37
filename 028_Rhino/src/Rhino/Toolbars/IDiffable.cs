/*
 * Lets an implementer receive a Guid through UpdateIds.
 */
using System;

namespace Rhino.Toolbars
{
    internal interface IDiffable
    {
        public void UpdateIds(Guid id);
    }
}
