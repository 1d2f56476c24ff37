/*
 * A sealed IOException with no message, distinguishable from other IO failures only by its type.
 */
using System.IO;

namespace RhinoCodePlatform.GH1.Exceptions
{
    public sealed class InvalidScriptParameterVersion : IOException
    {
        public InvalidScriptParameterVersion()
        {

        }
    }
}
