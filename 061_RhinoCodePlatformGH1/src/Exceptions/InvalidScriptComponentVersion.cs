/*
 * A sealed IOException with no message, told apart only by type.
 */
using System.IO;

namespace RhinoCodePlatform.GH1.Exceptions
{
    public sealed class InvalidScriptComponentVersion : IOException
    {
        public InvalidScriptComponentVersion()
        {

        }
    }
}
