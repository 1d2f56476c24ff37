/*
 * Declares an empty, sealed, internal attribute in the Microsoft.CodeAnalysis namespace, with the
 * listed analyzer warnings turned off.
 */
using System;

#pragma warning disable IDE1006 // Naming Styles
#pragma warning disable RS0016 // Add public types and members to the declared API
#pragma warning disable SA1516  // Elements should be separated by blank line
namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : Attribute
    {
        public EmbeddedAttribute()
        {
        }
    }
}
