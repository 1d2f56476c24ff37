/*
 * An exception type whose only constructor takes just a message string.
 */
using System;

namespace Grasshopper2.Doc
{
    public sealed class UpgradeException : Exception
    {
        public UpgradeException(string message)
            : base(message)
        {
        }
    }
}
